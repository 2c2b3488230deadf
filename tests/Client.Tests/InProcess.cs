using System.IO;
using System.Linq;
using Godot;
using Riptide;

/// <summary>
/// The game booted once inside the test process on the game scene, with a client that is never
/// connected: rule tests hand messages to the scripts' handlers and run frames themselves.
/// </summary>
public static class InProcess
{
	private static SceneTree _tree;

	public static SceneTree Tree
	{
		get
		{
			lock (typeof(InProcess))
			{
				if (_tree != null) return _tree;
				ProjectSettings.Load(Path.Combine(Play.Repo, "src"), Play.NewFolder());
				Scenes.Register();
				_tree = SceneTree.Boot();
				GlobalsNetworking.Instance._Client = new Client("TEST");
				_tree.ChangeSceneToFile("res://Scenes/game.tscn");
				Frames(2);
				return _tree;
			}
		}
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++) Tree.Iterate();
	}

	public static T Node<T>(string path) where T : class => Tree.Root.GetNode<T>(path);

	/// <summary>The children that are not queued for freeing.</summary>
	public static Node[] Live(Node parent) => parent.GetChildren().Where(c => !c.IsQueuedForDeletion()).ToArray();

	/// <summary>A message for a handler, once the game is up to take it.</summary>
	public static Message Msg() => Tree == null ? null : Message.Create(MessageSendMode.Reliable, 0);

	public static byte[] Gzip(string text)
	{
		using var buffer = new MemoryStream();
		using (var gzip = new System.IO.Compression.GZipStream(buffer, System.IO.Compression.CompressionLevel.Fastest))
			gzip.Write(System.Text.Encoding.UTF8.GetBytes(text));
		return buffer.ToArray();
	}
}
