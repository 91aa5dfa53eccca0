// The engine's part of the program and no more: it makes the GameObject that holds Backbone, runs
// frames (60 a second) until the game quits or the script ends, and delivers the script's input.
//   dotnet run --project host -- [--script FILE] [--data DIR] [--user DIR]
// --data and --user set GAME_DATA_DIR and USER_DATA_DIR, the settings Backbone reads. A script has
// one step a line (blank lines and lines starting with # are skipped):
//   frames N        run N frames
//   key NAME        press a KeyCode for one frame, release it the next
//   mouse X Y       move the pointer (screen pixels from the lower left), then one frame
//   click [right]   press a mouse button at the pointer for one frame, release it the next
//   down [right]    press a mouse button and hold it (a drag: mouse steps, then up), then one frame
//   up [right]      release a held mouse button, then one frame
//   hold KEY        press a KeyCode and hold it (Shift with another key), then one frame
//   release KEY     release a held KeyCode, then one frame
//   clickui NAME    a pointer click on the active UI object of that name, then one frame
//   type TEXT       type into the focused input field, then one frame
//   quit            quit, as the game's own Quit does
// The log goes to standard output and error. Exit code: 0, or 1 when an exception was logged, or 2
// for a bad option or a script step that could not be carried out.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;

static class Program {
	const double FrameSeconds = 1.0 / 60.0;
	static readonly Stopwatch clock = Stopwatch.StartNew();
	static double nextFrame;

	static int Main(string[] args) {
		string script = null;
		for (int i = 0; i < args.Length; i++) {
			if (i + 1 >= args.Length) {
				return Exit(Fail("option " + args[i] + " needs a value"));
			}
			switch (args[i]) {
				case "--script":
					script = args[++i];
					break;
				case "--data":
					Environment.SetEnvironmentVariable(Backbone.GameDataVariable, args[++i]);
					break;
				case "--user":
					Environment.SetEnvironmentVariable(Backbone.UserDataVariable, args[++i]);
					break;
				default:
					return Exit(Fail("unknown option " + args[i]));
			}
		}
		string[] lines = script == null ? new string[0] : File.ReadAllLines(script);

		new GameObject("Backbone").AddComponent<Backbone>();
		int result = RunScript(lines);
		while (result == 0 && script == null && !Player.QuitRequested) {
			Frame();
		}
		Console.Out.WriteLine("host: " + Time.frameCount + " frames, " + LogSink.ErrorCount + " errors, " + LogSink.ExceptionCount + " exceptions logged");
		if (result == 0 && LogSink.ExceptionCount > 0) {
			result = 1;
		}
		return Exit(result);
	}

	// The process ends here, with the game's threads, as the engine's does.
	static int Exit(int result) {
		Console.Out.Flush();
		Console.Error.Flush();
		Environment.Exit(result);
		return result;
	}

	static int Fail(string message) {
		Console.Error.WriteLine("host: " + message);
		return 2;
	}

	static int RunScript(string[] lines) {
		foreach (string raw in lines) {
			string line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("#")) {
				continue;
			}
			if (Player.QuitRequested) {
				break;
			}
			Console.Out.WriteLine("host> " + line);
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
			switch (command) {
				case "frames":
					int frames;
					if (!int.TryParse(rest, out frames)) {
						return Fail("bad step: " + line);
					}
					for (int i = 0; i < frames && !Player.QuitRequested; i++) {
						Frame();
					}
					break;
				case "key":
				case "hold":
				case "release":
					KeyCode key;
					if (!Enum.TryParse(rest, out key)) {
						return Fail("no such key: " + rest);
					}
					if (command != "release") {
						Player.PressKey(key);
						Frame();
					}
					if (command != "hold") {
						Player.ReleaseKey(key);
						Frame();
					}
					break;
				case "mouse":
					string[] xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					float x, y;
					if (xy.Length != 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)) {
						return Fail("bad step: " + line);
					}
					Player.MovePointer(x, y);
					Frame();
					break;
				case "click":
					int button = rest == "right" ? 1 : 0;
					Player.PressMouseButton(button);
					Frame();
					Player.ReleaseMouseButton(button);
					Frame();
					break;
				case "down":
					Player.PressMouseButton(rest == "right" ? 1 : 0);
					Frame();
					break;
				case "up":
					Player.ReleaseMouseButton(rest == "right" ? 1 : 0);
					Frame();
					break;
				case "clickui":
					GameObject target = UIInput.Find(rest);
					if (target == null) {
						return Fail("no active UI object named " + rest);
					}
					UIInput.Click(target);
					Frame();
					break;
				case "type":
					if (!TextInput.Type(rest)) {
						return Fail("no input field has focus");
					}
					Frame();
					break;
				case "quit":
					Application.Quit();
					break;
				default:
					return Fail("bad step: " + line);
			}
		}
		return 0;
	}

	static void Frame() {
		nextFrame += FrameSeconds;
		double wait = nextFrame - clock.Elapsed.TotalSeconds;
		if (wait > 0) {
			Thread.Sleep(TimeSpan.FromSeconds(wait));
		} else if (wait < -0.25) {
			nextFrame = clock.Elapsed.TotalSeconds;
		}
		Player.Step();
	}
}
