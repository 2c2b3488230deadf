/*
 * Runs a crate clicker in which the player clicks a crate up to a server-given count. Reaching the
 * count asks the server to open that case and requests a new random crate. _Ready sends
 * getRequest, whose two-string response goes through the RequestReceived event to start music and
 * add an overlay. It also sends getCrateClicker, whose JSON becomes the static CurrentCrateData.
 * The static handlers reach the scene through _staticInstance and defer UI refreshes.
 */
using Godot;
using Riptide;
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

public partial class Game : Node2D
{
	[Export]
	private AudioStreamPlayer BGMPlayer;

	[Export]
	private Node OverlayCanvas;

	[ExportCategory("Clicker Logic")]
	[Export]
	private Button CrateClicker;

	[Export]
	private Label ClickText;

	[Export]
	private TextureProgressBar ClickProgress;

	[Export]
	private Label CrateLabel;

	[Export]
	private TextureRect CrateTexture;

	/// <summary>
	/// This is the shape of the getCrateClicker JSON. The JsonPropertyName keys must match the
	/// server's, so the required clicks arrive under ClickRequired.
	/// </summary>
	public class CurrentCase
	{
		[JsonPropertyName("case")]
		public CaseDetails Case { get; set; } = new CaseDetails();

		[JsonPropertyName("issue")]
		public IssueDetails Issue { get; set; } = new IssueDetails();
	}

	public class CaseDetails
	{
		[JsonPropertyName("CaseId")]
		public int CaseId { get; set; }

		[JsonPropertyName("Name")]
		public string Name { get; set; } = "";

		[JsonPropertyName("ClickRequired")]
		public int ClicksRequired { get; set; }

		[JsonPropertyName("LocalImagePath")]
		public string LocalImagePath { get; set; } = "";

	}

	public class IssueDetails
	{
		[JsonPropertyName("id")]
		public long Id { get; set; }

		[JsonPropertyName("nonce")]
		public string Nonce { get; set; } = "";

		[JsonPropertyName("status")]
		public string Status { get; set; } = "";
	}

	public static CurrentCase CurrentCrateData;
	public static int currentClicks;

	private static Game _staticInstance;

	public override void _Ready()
	{
		SetCurrentInstance(this);
		SendRequest();
		SendRandomCaseRequest();
		
		RequestReceived += onRequestReceived;
		CrateClicker.Pressed += onCrateClick;
	}

	private void onCrateClick() {
		if (CurrentCrateData == null) {
			return;
		}

		// The count is clamped to the required number, then reset once it is reached. With
		// ClicksRequired 10 and 9 clicks, this yields 10. The branch below resets it to 0 before
		// the deferred UpdateCrateUI runs, so the label shows 0/10. If ClicksRequired is 0, every
		// click opens the crate.
		currentClicks = Mathf.Min(currentClicks + 1, CurrentCrateData.Case.ClicksRequired);
		_staticInstance.CallDeferred(nameof(UpdateCrateUI));
		if (currentClicks >= CurrentCrateData.Case.ClicksRequired) {
			currentClicks = 0;
			SendRandomCaseRequest();

			// CurrentCrateData is replaced only when the getCrateClicker response handler runs, so
			// this id is still the crate just completed.
			Message message = Message.Create(MessageSendMode.Reliable, (ushort)ClientToServerId.openCase);
			message.AddInt(CurrentCrateData.Case.CaseId);
			GlobalsNetworking.Instance._Client.Send(message, true);
		}
	}

	public delegate void RequestResponseReceivedEventHandler(Message message);

	public event RequestResponseReceivedEventHandler RequestReceived;

	private void onRequestReceived(Message message) {
		// Two strings are read in the server's order, and an empty one skips the music or the
		// overlay.
		string bgmPath = message.GetString();
		string overlayPath = message.GetString();

		if (!string.IsNullOrEmpty(bgmPath)) {
			BGMPlayer.Stream = GD.Load(bgmPath) as AudioStream;
			if (!BGMPlayer.IsConnected("finished", Callable.From(onBGMPlayerFinished))) {
				BGMPlayer.Finished += onBGMPlayerFinished;
			}
			BGMPlayer.Play();
		}

		if (!string.IsNullOrEmpty(overlayPath)) {
			var openScene = GD.Load(overlayPath) as PackedScene;
			if (openScene != null) {
				OverlayCanvas.AddChild(openScene.Instantiate());
			}
		}
	}

	/// <summary>
	/// Restarts playback when the track ends, so the music loops.
	/// </summary>
	private void onBGMPlayerFinished() {
		BGMPlayer.StreamPaused = false;
		BGMPlayer.Play();
	}

	public static void SetCurrentInstance(Game instance)
	{
		_staticInstance = instance;
	}

	private void SendRequest() {
		Message message = Message.Create(MessageSendMode.Reliable, (ushort)ClientToServerId.getRequest);
		GlobalsNetworking.Instance._Client.Send(message, true);
	}

	private void SendRandomCaseRequest() {
		Message message = Message.Create(MessageSendMode.Reliable, (ushort)ClientToServerId.getCrateClicker);
		GlobalsNetworking.Instance._Client.Send(message, true);
	}

	[MessageHandler((ushort)ServerToClientId.getRequest)]
	public static void OnGetRequestResponse(Message message) {
		if (_staticInstance == null || !GodotObject.IsInstanceValid(_staticInstance)) {
			GD.PrintErr("HEADER_SCENE ERROR.");
			return;
		}
		_staticInstance.RequestReceived?.Invoke(message);
	}

	[MessageHandler((ushort)ServerToClientId.getCrateClicker)]
	public static void OnRandomCaseResponse(Message message) {
		if (_staticInstance == null || !GodotObject.IsInstanceValid(_staticInstance)) {
			GD.PrintErr("CRATE_DROP_SCENE ERROR: Instance ungültig.");
			return;
		}

		// Both values are read before branching. On success the text is CurrentCase JSON, and a
		// parse failure only logs, leaving the previous crate in place.
		bool isError = message.GetBool();
		string response = message.GetString();

		if (isError) {
			GD.PrintErr("CRATE DROP ERROR: " + response);
			return;
		}

		try {
			CurrentCrateData = JsonSerializer.Deserialize<CurrentCase>(response);
			_staticInstance.CallDeferred(nameof(UpdateCrateUI));
		} catch (Exception ex) {
			GD.PrintErr("CRATE DROP JSON ERROR: " + ex.Message);
		}
	}

	private void UpdateCrateUI() {
		if (CurrentCrateData == null) {
			return;
		}
		ClickText.Text = $"{currentClicks}/{CurrentCrateData.Case.ClicksRequired}";
		ClickProgress.MaxValue = CurrentCrateData.Case.ClicksRequired;
		ClickProgress.Value = currentClicks;
		CrateLabel.Text = Tr(CurrentCrateData.Case.Name);
		CrateTexture.Texture = GD.Load<Texture2D>(CurrentCrateData.Case.LocalImagePath);
	}
}
