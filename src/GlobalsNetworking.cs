/*
 * Owns the Riptide TCP client: Connect creates it, _Process pumps it once per frame, and a
 * disconnect sends the game back to the connect scene.
 */
using Godot;
using Godot.Collections;
using Riptide;
using Riptide.Transports.Tcp;

public partial class GlobalsNetworking : Node
{
	public static GlobalsNetworking Instance;
	public Client _Client;
	
	
	
	public override void _Ready()
	{
		if (Instance == null){ Instance = this;}
		DisplayServer.WindowSetVsyncMode(DisplayServer.VSyncMode.Disabled);
		// Vsync is off, so this cap bounds the frame rate and with it how often the client is
		// polled.
		Engine.MaxFps = 60;
	}
	
	private void OnDisconnect(object sender, DisconnectedEventArgs e){
		GetTree().ChangeSceneToFile("res://Scenes/connect.tscn");
	}

	public override void _Process(double delta)
	{
		if (_Client == null){ return; }
		
		_Client.Update();
		
	}

	public override void _PhysicsProcess(double delta)
	{ 
	}

	public void Connect(bool Debug)
	{
		_Client = new Client("CLIENT");
		var transport = new TcpClient();
		_Client.ChangeTransport(transport);
		
		_Client.Disconnected += OnDisconnect;
		if (Debug)
		{
			_Client.Connect("127.0.0.1:5000");
		}
		else
		{
			_Client.Connect("203.0.113.10:5000");
		}
	}
}
