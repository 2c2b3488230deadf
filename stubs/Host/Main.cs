// The client's host on the engine stand-in: boots the game and is its screen and mouse on the
// console. Frames run in real time; commands are read a line at a time between frames. A host
// that falls behind (a long frame, a busy machine) goes on from there instead of running the
// missed frames back to back, so game time never jumps ahead of the console in a burst.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Godot;

public static class Host
{
	/// <summary>Host [project folder] [user folder]</summary>
	public static void Main(string[] args)
	{
		string project = args.Length > 0 ? args[0] : "src";
		string name = File.ReadLines(Path.Combine(project, "project.godot")).FirstOrDefault(l => l.StartsWith("config/name="))?.Substring(12).Trim('"') ?? "Client";
		string user = args.Length > 1 ? args[1] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "godot", "app_userdata", name);
		ProjectSettings.Load(project, user);
		Scenes.Register();
		SceneTree tree = SceneTree.Boot();

		var lines = new BlockingCollection<string>();
		new Thread(() =>
		{
			for (string line; (line = Console.In.ReadLine()) != null;)
				lines.Add(line);
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		double waitUntil = 0;
		var clock = Stopwatch.StartNew();
		for (long frame = 0; ; frame++)
		{
			while (tree.Time >= waitUntil && lines.TryTake(out string line))
			{
				string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0) continue;
				if (words[0] == "quit") return;
				if (words[0] == "wait" && words.Length > 1)
					waitUntil = tree.Time + double.Parse(words[1], CultureInfo.InvariantCulture);
				else
					Command(tree, words);
			}
			if (lines.IsCompleted && lines.Count == 0 && tree.Time >= waitUntil)
				return;
			tree.Iterate();
			int ahead = (int)((frame + 1) * SceneTree.FrameTime * 1000 - clock.ElapsedMilliseconds);
			if (ahead > 0) Thread.Sleep(ahead);
			else if (ahead < -100) { clock.Restart(); frame = -1; }
		}
	}

	private static void Command(SceneTree tree, string[] words)
	{
		Node node = words.Length > 1 ? tree.Root.GetNodeOrNull(words[1]) : tree.Root;
		if (node == null)
		{
			Console.WriteLine($"> kein Knoten: {words[1]}");
			return;
		}
		bool shown = node is not CanvasItem item || item.IsVisibleInTree();
		switch (words[0])
		{
			case "tree":
				Print(tree.Root, node);
				break;
			case "press" when node is BaseButton button && shown && !button.Disabled:
				button.EmitSignal("pressed");
				break;
			case "type" when node is LineEdit edit && shown:
				edit.Text = words.Length > 2 ? words[2] : "";
				break;
			case "slide" when node is Godot.Range range && shown && words.Length > 2:
				range.Value = double.Parse(words[2], CultureInfo.InvariantCulture);
				break;
			case "hover" when node is Control control && shown:
				control.EmitSignal("mouse_entered");
				break;
			case "leave" when node is Control control:
				control.EmitSignal("mouse_exited");
				break;
			default:
				Console.WriteLine($"> geht nicht: {string.Join(' ', words)}");
				break;
		}
	}

	/// <summary>Prints each visible node below start, by its path from /root, with its state.</summary>
	private static void Print(Node root, Node node)
	{
		if ((node is CanvasItem c && !c.Visible) || (node is CanvasLayer l && !l.Visible))
			return;
		bool quiet = node is not CanvasItem && node is not CanvasLayer && ((string)node.Name).StartsWith('@') && node is not AudioStreamPlayer { Playing: true };
		string path = node == root ? "/root" : node.GetPath().Substring("/root/".Length);
		if (!quiet) Console.WriteLine($"{path} ({node.GetType().Name}){State(node)}");
		foreach (Node child in node.GetChildren())
			Print(root, child);
	}

	private static string State(Node node)
	{
		string s = "";
		if (node is Label label) s += $" text=\"{TranslationServer.Translate(label.Text)}\"";
		if (node is Button button) s += $" text=\"{TranslationServer.Translate(button.Text)}\"";
		if (node is LineEdit edit) s += $" text=\"{edit.Text}\"";
		if (node is BaseButton b && b.Disabled) s += " disabled";
		if (node is Godot.Range r) s += FormattableString.Invariant($" value={r.Value} min={r.MinValue} max={r.MaxValue}");
		if (node is TextureRect t && t.Texture != null) s += " texture=" + Texture(t.Texture);
		if (node is CanvasItem ci && ci.Modulate != Colors.White) s += " modulate=" + ci.Modulate;
		if (node is AudioStreamPlayer p && p.Stream != null) s += $" stream={p.Stream.ResourcePath}" + (p.Playing ? " playing" : "");
		return s;
	}

	private static string Texture(Texture2D texture) =>
		texture is GradientTexture2D g ? $"gradient{g.Gradient.Colors[0]}-{g.Gradient.Colors[1]}" : texture.ResourcePath;
}
