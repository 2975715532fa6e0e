using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Instruction;
using UnityEngine;
using Xunit;

namespace EverClicker.Tests
{
	/// <summary>
	/// The parts of the running game that the mission, achievement, daily reward and tutorial
	/// tests lean on, set up as the program leaves them after loading: the Game object (inactive,
	/// so its boot coroutine does not run) with its number abbreviator and UI canvas, the game
	/// client with its event manager, and a global stats table. Dispose puts everything back.
	/// </summary>
	public sealed class GameRig : IDisposable
	{
		private readonly List<UnityEngine.Object> m_objects = new List<UnityEngine.Object>();

		public readonly Game Game;
		public readonly Canvas Canvas;
		public readonly EventManager Events;

		public GameRig(params string[] a_bigIntStats)
		{
			GameObject root = Keep(new GameObject("GameRoot"));
			GameObject gameObject = new GameObject("Game");
			gameObject.SetActive(false);
			gameObject.transform.SetParent(root.transform, false);
			Game = gameObject.AddComponent<Game>();
			Game.instance = Game;
			Game.m_numericAbbreviator = new NumericAbbreviator();
			Game.uiManager = gameObject.AddComponent<UIManager>();
			GameObject canvas = new GameObject("Canvas");
			canvas.transform.SetParent(root.transform, false);
			Canvas = canvas.AddComponent<Canvas>();
			Game.uiManager.ClearCanvas(new List<string>());

			GameClient client = GameClient.Instance;
			Events = client.gameObject.AddComponent<EventManager>();
			typeof(GameClient).GetField("m_clientEventManager", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(client, Events);

			StatsContainer stats = ScriptableObject.CreateInstance<StatsContainer>();
			List<StatDescription> descriptions = new List<StatDescription>();
			foreach (string name in a_bigIntStats)
			{
				descriptions.Add(new StatDescription { m_name = name, m_type = StatDescription.StatType.StatBigInt });
			}
			typeof(StatsContainer).GetField("m_stats", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(stats, descriptions);
			Keep(stats);
			GlobalStats.SetStatsContainer(stats);
		}

		public T Keep<T>(T a_object) where T : UnityEngine.Object
		{
			m_objects.Add(a_object);
			return a_object;
		}

		public static void RunFrames(int a_count)
		{
			for (int i = 0; i < a_count; i++)
			{
				EngineLoop.RunFrame(0.02f);
			}
		}

		/// <summary>Runs engine frames until a_done holds (at most 10 seconds).</summary>
		public static void RunUntil(Func<bool> a_done)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!a_done() && clock.Elapsed < TimeSpan.FromSeconds(10))
			{
				EngineLoop.RunFrame(0.02f);
				Thread.Sleep(2);
			}
			Assert.True(a_done(), "not done after 10 seconds");
		}

		/// <summary>A port of this machine that nothing listens on.</summary>
		public static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public static void SetField(object a_target, string a_name, object a_value)
		{
			Type type = a_target.GetType();
			FieldInfo field = null;
			while (field == null && type != null)
			{
				field = type.GetField(a_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				type = type.BaseType;
			}
			field.SetValue(a_target, a_value);
		}

		private static void DestroySingleton(Component a_singleton)
		{
			if (a_singleton != null)
			{
				UnityEngine.Object.DestroyImmediate(a_singleton.gameObject);
			}
		}

		public void Dispose()
		{
			Leftovers.Settle();
			GlobalStats.SetStatsContainer(null);
			if (TutorialManager.HasInstance)
			{
				DestroySingleton(TutorialManager.Instance);
			}
			if (PelletixServerTime.HasInstance)
			{
				DestroySingleton(PelletixServerTime.Instance);
			}
			Leftovers.EndCoreManagers();
			DestroySingleton(GameClient.Instance);
			Game.instance = null;
			foreach (UnityEngine.Object o in m_objects)
			{
				if (o != null)
				{
					UnityEngine.Object.DestroyImmediate(o);
				}
			}
			EngineLoop.RunFrame(0.02f);
		}
	}
}
