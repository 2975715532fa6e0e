// Stand-in for the device's touch screen and keys: the Player reads typed actions from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Lines typed on standard input, read on a background thread while frames run, and applied one a
/// frame on the main loop, between frames. A NAME is an active object's name (or path, "a/b"), in
/// double quotes where it holds spaces.
///   press NAME        taps the object: pointer down, up and click through ExecuteEvents
///   type NAME TEXT    taps the input field and types the text into it
///   enter NAME [TEXT] types the text, then Enter (Input.GetKey(KeyCode.Return) is true that frame)
///   back              the device's back key (KeyCode.Escape)
///   pause, resume     the app goes to the background or comes back (OnApplicationPause(true/false))
///   quit              Application.Quit
/// A line naming no object, or an unknown action, is reported and ignored.
/// </summary>
internal static class TypedInput
{
	private static readonly ConcurrentQueue<string> s_lines = new ConcurrentQueue<string>();

	public static void Start()
	{
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				s_lines.Enqueue(line.Trim());
			}
		});
		reader.IsBackground = true;
		reader.Start();
	}

	/// <summary>Applies the next typed line, if one is waiting.</summary>
	public static void ApplyNext()
	{
		string line;
		if (!s_lines.TryDequeue(out line) || line.Length == 0)
		{
			return;
		}
		string action = Word(ref line);
		switch (action)
		{
			case "pause": EngineLoop.Pause(true); break;
			case "resume": EngineLoop.Pause(false); break;
			case "back": Input.PressKey(KeyCode.Escape); break;
			case "quit": Application.Quit(); break;
			case "press":
			case "type":
			case "enter":
				string name = Word(ref line);
				GameObject target = name.Length > 0 ? GameObject.Find(name) : null;
				if (target == null)
				{
					Console.WriteLine("Player: no active object named \"" + name + "\"; ignored");
				}
				else if (action == "press")
				{
					Tap(target);
				}
				else
				{
					Type(target, line, action == "enter");
				}
				break;
			default:
				Console.WriteLine("Player: unknown action \"" + action + "\"; ignored (press, type, enter, back, pause, resume, quit)");
				break;
		}
	}

	private static void Tap(GameObject a_target)
	{
		PointerEventData pointer = new PointerEventData(EventSystem.current);
		ExecuteEvents.Execute(a_target, pointer, ExecuteEvents.pointerDownHandler);
		ExecuteEvents.Execute(a_target, pointer, ExecuteEvents.pointerUpHandler);
		if (!ExecuteEvents.Execute(a_target, pointer, ExecuteEvents.pointerClickHandler))
		{
			Console.WriteLine("Player: \"" + a_target.name + "\" takes no click; ignored");
		}
	}

	private static void Type(GameObject a_target, string a_text, bool a_submit)
	{
		InputField field = a_target.GetComponent<InputField>();
		if (field == null)
		{
			Console.WriteLine("Player: \"" + a_target.name + "\" is no input field; ignored");
			return;
		}
		Tap(a_target);
		foreach (char c in a_text)
		{
			field.ProcessEvent(Event.KeyboardEvent(c.ToString()));
		}
		if (a_submit)
		{
			Input.PressKey(KeyCode.Return);
			field.ProcessEvent(Event.KeyboardEvent("return"));
		}
	}

	/// <summary>Takes the first word (or "quoted words") off the line.</summary>
	private static string Word(ref string a_line)
	{
		a_line = a_line.TrimStart();
		int end;
		string word;
		if (a_line.StartsWith("\""))
		{
			int close = a_line.IndexOf('"', 1);
			close = close < 0 ? a_line.Length : close;
			word = a_line.Substring(1, close - 1);
			end = close + 1;
		}
		else
		{
			end = a_line.IndexOf(' ');
			end = end < 0 ? a_line.Length : end;
			word = a_line.Substring(0, end);
		}
		a_line = end < a_line.Length ? a_line.Substring(end + 1) : string.Empty;
		return word;
	}
}
