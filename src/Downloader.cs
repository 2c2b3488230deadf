/*
 * Runs the content-download screen: on entering the tree it subscribes to the UpdateManager
 * autoload's events and starts syncing content against the app's configured version. Status,
 * progress and per-pack events update the labels and bar. SyncFinished either shows success and
 * opens the login scene after a one-second pause, or shows an error and reveals a retry button
 * that restarts the same sync. Handlers are removed on exit so the autoload stops calling into a
 * freed scene.
 */
using Godot;

public partial class Downloader : Node2D
{
	[Export] public ProgressBar    ProgressBar;
	[Export] public Label          TitleLabel;
	[Export] public Label          DetailLabel;
	[Export] public Button         RetryButton;

	/// <summary>
	/// Read on every access, with the literal used only when the project setting is absent.
	/// </summary>
	private static string ManifestUrl => (string)ProjectSettings.GetSetting("update/manifest_url", "https://games.example/caseclicker/api/Packs.json");
	private const string LoginScene  = "res://Scenes/login.tscn";

	private bool _ok;

	private UpdateManager       _updateManager;

	/* ---------- Godot ---------- */
	public override void _Ready()
	{
		_updateManager = GetNode<UpdateManager>("/root/UpdateManager");
		
		RetryButton.Visible = false;
		RetryButton.Pressed += OnRetry;

		/* Events abonnieren */
		_updateManager.StatusChanged += OnStatus;
		_updateManager.Progress      += OnProgress;
		_updateManager.PackStarted   += OnPackStarted;
		_updateManager.PackFinished  += OnPackFinished;
		_updateManager.SyncFinished  += OnSyncFinished;

		StartSync();
	}

	/* ---------- Sync anstossen ---------- */
	private void StartSync()
	{
		TitleLabel.Text = "DATA_LOADING";
		DetailLabel.Text  = "";
		_ok            = false;
		ProgressBar.Value = 0;
		RetryButton.Visible = false;

		string version = (string)ProjectSettings.GetSetting("application/config/version");
		_updateManager.SyncContent(ManifestUrl, version);
	}

	/* ---------- Signal-Handler ---------- */

	private void OnStatus(string t) => DetailLabel.Text = t;
	
	private void OnProgress(long done, long total)
	{
		if (total > 0)
		{
			// Known total gives a real percentage, e.g. done 30 of 120 gives 25.
			float pct = Mathf.Clamp(100f * done / total, 0, 100);
			ProgressBar.Value = pct;
		}
		else
		{
			// Unknown total creeps up one step per event and stops at 99, so only a successful
			// SyncFinished shows 100.
			ProgressBar.Value = Mathf.Min(99, (int)ProgressBar.Value + 1); // unsicherer Fortschritt
		}
	}

	private void OnPackStarted(string name) =>
		DetailLabel.Text = Tr("DOWNLOAD") + " " + name + " …";

	private void OnPackFinished(string name, bool ok)
	{
		if (!ok)
			DetailLabel.Text = Tr("DOWNLOAD_ERROR") + " " + name;
	}

	private async void OnSyncFinished(bool success, string[] mounted)
	{
		_ok = success;

		if (success)
		{
			TitleLabel.Text = Tr("UPDATE_FINISHED");
			DetailLabel.Text  = Tr("READY");
			ProgressBar.Value = 100;
			// Keeps the ready message visible for a second before the scene is replaced.
			await ToSignal(GetTree().CreateTimer(1.0), SceneTreeTimer.SignalName.Timeout);
			GetTree().ChangeSceneToFile(LoginScene);
		}
		else
		{
			TitleLabel.Text = Tr("UPDATE_ERROR");
			RetryButton.Visible = true;
		}
	}

	private void OnRetry() => StartSync();

	public override void _ExitTree()
	{
		// Skips unsubscribing if the manager was never fetched.
		if (_updateManager == null)
			return;

		_updateManager.StatusChanged -= OnStatus;
		_updateManager.Progress      -= OnProgress;
		_updateManager.PackStarted   -= OnPackStarted;
		_updateManager.PackFinished  -= OnPackFinished;
		_updateManager.SyncFinished  -= OnSyncFinished;
	}
}
