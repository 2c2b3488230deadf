using Godot;
using System;

public partial class Connection : Node
{
	[Export] private bool Debug = false;
	
	public override void _Ready()
	{
		GlobalsNetworking.Instance.Connect(Debug);
		GlobalsNetworking.Instance._Client.Connected += OnConnected;
		GlobalsNetworking.Instance._Client.Disconnected += OnDisconnect;
	}

	private void OnDisconnect(object sender, Riptide.DisconnectedEventArgs e)
	{
		// Reconnects at once on every drop, with no delay or attempt limit here.
		GlobalsNetworking.Instance.Connect(Debug);
	}

	private void OnConnected(object sender, EventArgs e)
	{
		GetTree().ChangeSceneToFile("res://Scenes/download.tscn");
	}

	/// <summary>
	/// The client outlives this scene; once it is left, a drop is GlobalsNetworking's to handle,
	/// which brings this scene back.
	/// </summary>
	public override void _ExitTree()
	{
		GlobalsNetworking.Instance._Client.Connected -= OnConnected;
		GlobalsNetworking.Instance._Client.Disconnected -= OnDisconnect;
	}
}
