/*
 * Runs the game in a child dotnet process and drives it over standard input. The process is given
 * its own device id and prefs file through environment variables, so a later Client given the same
 * two values continues the same saved player. Standard output is gathered line by line into a
 * queue on a reader thread, and standard error is only counted. Screen asks the game for one
 * screen dump and reads it from that queue. WaitFor and Until poll Screen until a check passes or
 * fail the test after 15 seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>The game run through example/ as a child process, fed commands, its screen read.</summary>
sealed class Client : IDisposable
{
	static readonly string host = Path.Combine(AppContext.BaseDirectory, "example.dll");
	readonly Process process;
	/// <summary>
	/// Filled by the output reader thread and emptied only by Screen; lines that one Screen call
	/// does not take stay queued for the next one.
	/// </summary>
	readonly BlockingCollection<string> lines = new BlockingCollection<string>();
	public readonly string deviceId, prefs;
	public string lastScreen = "";
	/// <summary>
	/// Raised with Interlocked because the error reader runs on another thread; tests read it twice
	/// across a pause to see how fast errors arrive.
	/// </summary>
	public int errorLines;

	public Client(string _deviceId = null, string _prefs = null, string wwwServer = "127.0.0.1:2334")
	{
		deviceId = _deviceId ?? Guid.NewGuid().ToString("N");
		// Without a prefs path, the file is named after the device id in the temp folder, e.g. a
		// fresh id "ab12…" gives "ab12….prefs".
		prefs = _prefs ?? Path.Combine(Path.GetTempPath(), deviceId + ".prefs");
		var start = new ProcessStartInfo("dotnet", $"\"{host}\"")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			StandardOutputEncoding = Encoding.UTF8,
			StandardInputEncoding = new UTF8Encoding(false),
		};
		start.Environment["SERVER_HOST"] = "127.0.0.1";
		start.Environment["DEVICE_ID"] = deviceId;
		start.Environment["PLAYERPREFS"] = prefs;
		start.Environment["WWW_SERVER"] = wwwServer;
		process = Process.Start(start);
		// A null Data marks the end of the stream and is not queued.
		process.OutputDataReceived += (_, _line) => { if (_line.Data != null) lines.Add(_line.Data); };
		process.ErrorDataReceived += (_, _line) => Interlocked.Increment(ref errorLines);
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
	}

	public void Send(string command) => process.StandardInput.WriteLine(command);

	public string Screen()
	{
		Send("screen");
		var screen = new StringBuilder();
		string line;
		// A dump ends at its first empty line; if nothing arrives within 10 seconds, TryTake gives
		// false and the read stops with what it has.
		while (lines.TryTake(out line, 10000) && line.Length > 0)
			screen.AppendLine(line);
		return lastScreen = screen.ToString();
	}

	/// <summary>Reads the screen until it holds every text given, for up to 15 seconds.</summary>
	public string WaitFor(params string[] texts)
	{
		// Until runs Screen before each check, so lastScreen already holds the dump the check
		// looks at.
		Until(_screen => Array.TrueForAll(texts, _text => lastScreen.Contains(_text)), string.Join("\", \"", texts));
		return lastScreen;
	}

	/// <summary>Reads the screen until what it shows meets the condition, for up to 15 seconds.</summary>
	public Shown Until(Func<Shown, bool> condition, string what = "the condition")
	{
		var clock = Stopwatch.StartNew();
		while (clock.Elapsed.TotalSeconds < 15)
		{
			var shown = Shown.Parse(Screen());
			// A NullReferenceException counts as "not yet", so a check may index nodes the screen
			// does not show yet.
			try { if (condition(shown)) return shown; }
			catch (NullReferenceException) { }
			Thread.Sleep(200);
		}
		// Assert.Fail throws, ending the test here.
		Assert.Fail($"\"{what}\" not met on the screen of {deviceId}:\n{lastScreen}");
		return null;
	}

	public void Click(string path) => Send("click " + path);

	public bool Exited(int seconds) => process.WaitForExit(seconds * 1000);

	public void Dispose()
	{
		if (!process.HasExited)
		{
			// Closing input lets the game stop by itself; it is killed only if it is still running
			// 5 seconds later.
			try { process.StandardInput.Close(); } catch (IOException) { }
			if (!process.WaitForExit(5000)) process.Kill();
		}
		process.Dispose();
	}
}
