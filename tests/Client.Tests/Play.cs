using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The server stand-in and the client host as child processes, driven as a player would.</summary>
public sealed class Play : IDisposable
{
	public static readonly string Bin = AppContext.BaseDirectory;
	public static readonly string Repo = FindRepo();
	private static int _marker;

	private readonly Process _process;
	private readonly BlockingCollection<string> _lines = new();
	private readonly Lines _log = new();

	private Play(string program, string args, Func<string, bool> ready = null)
	{
		_process = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(Bin, program)}\" {args}")
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Repo,
		});
		_process.OutputDataReceived += (_, e) => { if (e.Data != null) { _log.Add(e.Data); _lines.Add(e.Data); } };
		_process.ErrorDataReceived += (_, e) => { if (e.Data != null) { _log.Add(e.Data); _lines.Add(e.Data); } };
		_process.BeginOutputReadLine();
		_process.BeginErrorReadLine();
		if (ready != null)
			while (!ready(Next(TimeSpan.FromSeconds(20)))) { }
	}

	private static string FindRepo()
	{
		string dir = Bin;
		while (!File.Exists(Path.Combine(dir, "CaseClicker.slnx")))
			dir = Path.GetDirectoryName(dir);
		return dir;
	}

	/// <summary>The server on data.json (or the given one) and the content folder (or the given one).</summary>
	public static Play Server(string data = null, string content = null) =>
		new Play("Server.dll", $"\"{data ?? Path.Combine(Bin, "data.json")}\" \"{content ?? Path.Combine(Bin, "content")}\"", l => l.StartsWith("Server läuft"));

	/// <summary>A copy of data.json with one change.</summary>
	public static string Data(Action<JsonNode> change)
	{
		JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(Bin, "data.json")));
		change(data);
		string file = Path.Combine(NewFolder(), "data.json");
		File.WriteAllText(file, data.ToJsonString());
		return file;
	}

	public static string NewFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "client-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>The client host on the project folder, with its own user folder.</summary>
	public static Play Client(string user = null) => new Play("Host.dll", $"src \"{user ?? NewFolder()}\"");

	private string Next(TimeSpan timeout) =>
		_lines.TryTake(out string line, timeout) ? line : throw new TimeoutException("Keine Ausgabe. Bisher:\n" + _log);

	/// <summary>Runs console commands and returns what they printed.</summary>
	public string Do(params string[] commands)
	{
		string marker = "ende-" + Interlocked.Increment(ref _marker);
		foreach (string command in commands.Append("tree " + marker))
			_process.StandardInput.WriteLine(command);
		string output = "";
		for (string line; !(line = Next(TimeSpan.FromSeconds(60))).EndsWith(marker);)
			output += line + "\n";
		return output;
	}

	/// <summary>Looks at the tree (or a part) until a line has every given text; fails after the time.</summary>
	public string Until(string path, params string[] texts) => Until(path, 20, texts);

	public string Until(string path, double seconds, params string[] texts)
	{
		string output = "";
		Eventually(() => (output = Do("tree " + path)).Split('\n').Any(line => texts.All(line.Contains)),
			() => $"Nicht gesehen: {string.Join(" + ", texts)}\n{output}", seconds);
		return output;
	}

	/// <summary>Waits until the version reply has unlocked the login buttons.</summary>
	public void Unlocked() => Eventually(() => Line("Login/BTN_Guest")?.Contains("disabled") == false, "Login-Knöpfe frei");

	/// <summary>Plays as a guest once the buttons are unlocked, and waits for the game.</summary>
	public Play Guest()
	{
		Unlocked();
		Do("press Login/BTN_Guest");
		Until("Game/Header", "Game/Header/GoldAmount", "text=");
		return this;
	}

	/// <summary>Lets the game run until the check holds; fails after the time (20 seconds unless given).</summary>
	public void Eventually(Func<bool> check, string what) => Eventually(check, () => "Nicht eingetreten: " + what, 20);

	private void Eventually(Func<bool> check, Func<string> failure, double seconds)
	{
		var clock = Stopwatch.StartNew();
		while (!check())
		{
			if (clock.Elapsed.TotalSeconds > seconds)
				throw new Xunit.Sdk.XunitException($"{failure()}\nLog:\n{_log}");
			Do("wait 0.1");
		}
	}

	/// <summary>Waits until the game has printed the text.</summary>
	public void Printed(string text) => Eventually(() => Log.Contains(text), text);

	/// <summary>
	/// Waits for the item below a path whose label (Name unless given) shows the text, and gives the
	/// item's lines from that one look: the item first, then its children.
	/// </summary>
	public string[] Block(string path, string text, string label = "Name")
	{
		string part = $"/{label} (Label)";
		string[] tree = Until(path, part, text).Split('\n');
		string line = tree.First(l => l.Contains(part) && l.Contains(text));
		string item = line.Substring(0, line.IndexOf(part));
		return tree.Where(l => l.StartsWith(item + " ") || l.StartsWith(item + "/")).ToArray();
	}

	/// <summary>The path of the item that Block finds.</summary>
	public string Item(string path, string text, string label = "Name") => PathOf(Block(path, text, label)[0]);

	public static string PathOf(string line) => line.Substring(0, line.IndexOf(" ("));

	/// <summary>A line of the tree at a path, or null.</summary>
	public string Line(string path) => Line(Do("tree " + path), path);

	/// <summary>The line at a path in a look already taken, or null.</summary>
	public static string Line(string tree, string path) => tree.Split('\n').FirstOrDefault(l => l.StartsWith(path + " "));

	public string Log => _log.ToString();

	public void Dispose()
	{
		try { _process.Kill(true); } catch (InvalidOperationException) { }
		_process.WaitForExit();
	}

	private sealed class Lines
	{
		private readonly System.Text.StringBuilder _text = new();

		public void Add(string line) { lock (_text) _text.AppendLine(line); }

		public override string ToString() { lock (_text) return _text.ToString(); }
	}
}
