/*
 * Drives a login screen over a Riptide client. When ready, it shows the client version, wires its
 * own events and buttons, records itself as the static target for incoming replies and asks the
 * server for its version. Button presses build reliable messages with ids 2, 3 or 4 from the mail
 * and password fields and a device id. Replies arrive in static handlers tagged with ids 1 to 3,
 * which forward them through instance events. A version reply enables or disables the buttons, and
 * a successful login or signup reply loads the game scene.
 */
using Godot;
using Riptide;

public partial class Login : Node
{
	/// <summary>
	/// Falls back to the text NULL when the project has no version setting, so outside the editor
	/// the version check then passes only if the server also sends NULL.
	/// </summary>
	private string _currentClientVersion = ProjectSettings.GetSetting("application/config/version", "NULL").ToString();
	public event VersionReceivedEventHandler VersionReceived;
	public event LoginResponseReceivedEventHandler LoginDataReceived;
	public event SignupResponseReceivedEventHandler SignupReceived;

	public delegate void LoginResponseReceivedEventHandler(Message message);
	public delegate void SignupResponseReceivedEventHandler(Message message);
	public delegate void VersionReceivedEventHandler(string serverVersion);

	#region References
	[ExportCategory("Login References")]
	[Export] private LineEdit Mail;
	[Export] private LineEdit Password;

	[Export] private Button BTN_Login;
	[Export] private Button BTN_Signup;
	[Export] private Button BTN_Guest;

	[ExportCategory("News")]
	[Export] private PackedScene NewsItem;
	[Export] private VBoxContainer NewsContainer;
	[ExportCategory("Misc")]
	[Export] private Label ErrorLabel;
	[Export] private Label VersionLabel;
	#endregion

	// Set in _Ready; Riptide handlers (static) push into this instance.
	private static Login _staticInstance;

	public override void _Ready()
	{
		VersionLabel.Text = (OS.HasFeature("editor")? "DEBUG: " : "Version: ") + _currentClientVersion;
		VersionReceived += OnVersionReceived;
		LoginDataReceived += OnLoginReceived;
		SignupReceived += OnSignupReceived;
		// Must run before SendVersionRequest so the static reply handler finds this instance
		// instead of a null or stale one.
		SetCurrentLoginInstance(this);
		SendVersionRequest();

		BTN_Login.Pressed += onLoginPressed;
		BTN_Signup.Pressed += onSignupPressed;
		BTN_Guest.Pressed += onGuestPressed;
	}

	#region Button Events

	private void onLoginPressed()
	{
		SendLoginData();
	}

	private void onGuestPressed()
	{
		SendGuestData();
	}

	private void onSignupPressed()
	{
		SendSignupData();
	}

	#endregion

	#region Send Functions

	private void SendLoginData()
	{
		Message message = Message.Create(MessageSendMode.Reliable, 2);
		// Strings are appended in a fixed order, mail then password, and the receiving side has to
		// read them back in that same order.
		message.AddString(Mail.Text);
		message.AddString(Password.Text);
		GlobalsNetworking.Instance._Client.Send(message);
	}

	private void SendSignupData()
	{
		Message message = Message.Create(MessageSendMode.Reliable, 3);
		message.AddString(Mail.Text);
		message.AddString(Password.Text);
		message.AddString(GlobalsHelper.Instance.GetOrCreateDeviceId());
		GlobalsNetworking.Instance._Client.Send(message);
	}

	private void SendGuestData()
	{
		Message message = Message.Create(MessageSendMode.Reliable, 4);
		message.AddString(GlobalsHelper.Instance.GetOrCreateDeviceId());
		GlobalsNetworking.Instance._Client.Send(message);
	}

	#endregion

	#region Receive Functions

	private void OnLoginReceived(Message message)
	{
		// Reads follow the reply layout: a bool flag first, then an error text only when the flag
		// is true. A true flag just prints the text and stays on this scene.
		var errorState = message.GetBool();
		if (errorState)
		{
			GD.Print(message.GetString());
		}
		else
		{
			GetTree().ChangeSceneToFile("res://Scenes/game.tscn");
		}
	}

	private void OnSignupReceived(Message message)
	{
		var errorState = message.GetBool();
		if (errorState)
		{
			GD.Print(message.GetString());
		}
		else
		{
			GetTree().ChangeSceneToFile("res://Scenes/game.tscn");
		}
	}

	private void SendVersionRequest()
	{
		Message message = Message.Create(MessageSendMode.Reliable, 1);
		GlobalsNetworking.Instance._Client.Send(message);
	}

	private void OnVersionReceived(string serverVersion)
	{
		// In the editor, any version mismatch is ignored. Outside it, a mismatch locks all three
		// buttons and shows the translated VERSION_MISMATCH text.
		if (_currentClientVersion == serverVersion || OS.HasFeature("editor"))
		{
			BTN_Signup.Disabled = false;
			BTN_Guest.Disabled = false;
			BTN_Login.Disabled = false;
			return;
		}
		BTN_Signup.Disabled = true;
		BTN_Guest.Disabled = true;
		BTN_Login.Disabled = true;
		ErrorLabel.Visible = true;
		ErrorLabel.Text = Tr("VERSION_MISMATCH");
	}

	public static void SetCurrentLoginInstance(Login instance)
	{
		_staticInstance = instance;
	}

	[MessageHandler(1)]
	public static void HandleVersionCheckResponse(Message message)
	{
		// IsInstanceValid catches a Login that has been freed, for example after the change to the
		// game scene, so late replies are logged and dropped instead of touching a dead node.
		if (_staticInstance == null || !GodotObject.IsInstanceValid(_staticInstance))
		{
			GD.PrintErr("LOGIN_SCENE ERROR.");
			return;
		}
		string serverVersion = message.GetString();
		
		_staticInstance.VersionReceived?.Invoke(serverVersion);
	}

	[MessageHandler(2)]
	public static void HandleLoginResponse(Message message)
	{
		if (_staticInstance == null || !GodotObject.IsInstanceValid(_staticInstance))
		{
			GD.PrintErr("LOGIN_SCENE ERROR.");
			return;
		}
		_staticInstance.LoginDataReceived?.Invoke(message);
	}

	[MessageHandler(3)]
	public static void HandleSignupResponse(Message message)
	{
		if (_staticInstance == null || !GodotObject.IsInstanceValid(_staticInstance))
		{
			GD.PrintErr("LOGIN_SCENE ERROR.");
			return;
		}
		_staticInstance.SignupReceived?.Invoke(message);
	}

	#endregion
}
