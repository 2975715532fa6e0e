// Stand-in for the Unity engine's player: the console host that starts the game and runs its frames.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using StandInServer;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the game as the engine's player does: sets the run's folders, loads the first scene,
/// which holds the boot object with its Launcher component (and the canvas and audio objects the start looks for), and runs frames until the game quits
/// (Application.Quit), Ctrl+C, or the time given by --seconds. The game's log goes to the console.
/// Unless --no-server, it first starts the game's server stand-in (stubs/Server) on this machine, on
/// the port of the LoginURL in ClientConfig.xml (or --server-port), keeping its data in the run folder.
/// Usage: Player [--run FOLDER] [--seconds N] [--fps N] [--scene NAME] [--server-port N] [--no-server]
/// </summary>
internal static class Player
{
	private const float MaximumDeltaTime = 1f / 3f;
	private const string USAGE = "usage: Player [--run FOLDER] [--seconds N] [--fps N] [--scene NAME] [--server-port N] [--no-server]";

	private static int Main(string[] args)
	{
		string run = Path.Combine(AppContext.BaseDirectory, "run");
		string scene = "Loading";
		float seconds = float.PositiveInfinity;
		int fps = 30;
		int serverPort = 0;
		bool server = true;
		for (int i = 0; i < args.Length; ++i)
		{
			if (args[i] == "--no-server")
			{
				server = false;
				continue;
			}
			if (i + 1 == args.Length) { Console.Error.WriteLine(USAGE); return 2; }
			string value = args[++i];
			switch (args[i - 1])
			{
				case "--run": run = Path.GetFullPath(value); break;
				case "--seconds": seconds = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
				case "--fps": fps = int.Parse(value); break;
				case "--scene": scene = value; break;
				case "--server-port": serverPort = int.Parse(value); break;
				default: Console.Error.WriteLine(USAGE); return 2;
			}
		}

		Application.SetRunFolder(run);
		Console.WriteLine("Player: run folder " + run + ", data " + Application.dataPath);

		// Launcher is internal to the game's assembly and is looked up by name, so the player builds
		// while the game's assembly does not hold it yet.
		Type launcher = Type.GetType("Launcher, Assembly-CSharp");
		if (launcher == null)
		{
			Console.Error.WriteLine("Player: the game's assembly holds no Launcher yet (src/Launcher.cs is not built); nothing to start.");
			return 1;
		}

		Platform.Logging.Logger.InstallReactor(new ConsoleLog());

		GameServer gameServer = null;
		if (server)
		{
			// The game reaches its server at the addresses of ClientConfig.xml; the stand-in
			// listens on the LoginURL's port and publishes the version the config names as current.
			XmlDocument config = new XmlDocument();
			config.Load(Path.Combine(Application.streamingAssetsPath, "ClientConfig.xml"));
			XmlElement settings = config["Configuration"];
			if (serverPort == 0)
			{
				serverPort = new Uri(settings["LoginURL"].InnerText).Port;
			}
			string version = settings["AppVersion"].InnerText + "/" + (settings["Revision"] != null ? settings["Revision"].InnerText : string.Empty);
			gameServer = new GameServer(serverPort, Path.Combine(run, "Server"), version);
			gameServer.Start();
		}

		bool stop = false;
		Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop = true; };

		SceneManager.LoadScene(scene);
		EngineLoop.RunFrame(0f);
		new GameObject("Launcher").AddComponent(launcher);
		// The first scene's other objects that the start looks for: the UI canvas the title menu
		// goes on, and the audio plug-in's MasterAudio (kept across scenes) with its PlaylistController.
		new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
		GameObject audio = new GameObject("MasterAudio");
		audio.SetActive(false);
		audio.AddComponent<DarkTonic.MasterAudio.MasterAudio>().persistBetweenScenes = true;
		new GameObject("PlaylistController", typeof(DarkTonic.MasterAudio.PlaylistController)).transform.SetParent(audio.transform);
		audio.SetActive(true);

		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		while (!EngineLoop.HasQuit)
		{
			int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : fps;
			double now = clock.Elapsed.TotalSeconds;
			double wait = last + 1.0 / rate - now;
			if (wait > 0) { Thread.Sleep(TimeSpan.FromSeconds(wait)); now = clock.Elapsed.TotalSeconds; }
			EngineLoop.RunFrame((float)Math.Min(now - last, MaximumDeltaTime));
			last = now;
			if (stop || Time.unscaledTime >= seconds) Application.Quit();
		}
		Console.WriteLine("Player: quit after " + Time.frameCount + " frames");
		if (gameServer != null)
		{
			gameServer.Dispose();
		}
		return 0;
	}
}
