/*
 * Shows the daily quests panel and keeps it in sync with the server. Showing the layer clears the
 * rows and requests the list. The static handler for message 22 parses the reply, stores it on the
 * live instance and defers UpdateUI to build one row per quest. A row's Claim button sends that
 * quest's id, and the handler for message 23 then reloads the list through the same visibility
 * handler. The static handlers reach the node only through _staticInstance, which is set in
 * _Ready.
 */
using Godot;
using Riptide;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

public partial class Quests : Control
{
	[Export] private TextureButton QuestButton;
	[Export] private TextureButton CloseButton;
	[Export] private CanvasLayer QuestLayer;
	[Export] private VBoxContainer QuestHolder;
	[Export] private PackedScene QuestItemScene;

	private List<DailyQuestData> _allDailyQuests = new();
	private static Quests _staticInstance;

	public override void _Ready()
	{
		// If several instances exist, the last one to be ready receives every server reply.
		_staticInstance = this;

		QuestLayer.VisibilityChanged += onVisibilityChanged;

		QuestButton.Pressed += () =>
		{
			QuestLayer.Visible = true;
		};

		CloseButton.Pressed += () =>
		{
			QuestLayer.Visible = false;
		};
	}

	private void onVisibilityChanged()
	{
		// Only showing the layer triggers a reload; hiding it does nothing.
		if (QuestLayer.Visible)
		{
			GlobalsHelper.Instance.ClearChildren(QuestHolder);
			_allDailyQuests.Clear();

			var message = Message.Create(MessageSendMode.Reliable, ClientToServerId.LoadDailyQuests);
			GlobalsNetworking.Instance._Client.Send(message, shouldRelease: true);
			GD.Print("Requesting Daily Quests (ID 22)");
		}
	}

	// MESSAGE 22: Loading the list
	[MessageHandler(22)]
	public static void OnDailyQuestsResponse(Message message)
	{
		// Replies that arrive before any instance is ready are dropped without reading their
		// fields.
		if (_staticInstance == null) return;

		bool isError = message.GetBool();
		string rawJson = message.GetString();

		if (isError)
		{
			GD.PrintErr("DAILY QUESTS LOAD ERROR: " + rawJson);
			return;
		}

		try
		{
			// The JSON is parsed twice: first into a loose dictionary, then the daily_quests value
			// is serialized again and read as typed quests, e.g.
			// {"daily_quests":[{"id":3,"target_count":5}]} gives one quest with Id 3 and
			// TargetCount 5.
			var response = JsonSerializer.Deserialize<Dictionary<string, object>>(rawJson);
			if (response != null && response.TryGetValue("daily_quests", out var questsObj))
			{
				var questsJsonStr = JsonSerializer.Serialize(questsObj);
				var quests = JsonSerializer.Deserialize<List<DailyQuestData>>(questsJsonStr);

				if (quests != null)
				{
					_staticInstance._allDailyQuests = quests;
					// Deferring runs the UI rebuild during idle time instead of inside the network
					// callback.
					_staticInstance.CallDeferred(nameof(UpdateUI));
				}
			}
		}
		catch (Exception ex)
		{
			GD.PrintErr("DAILY QUESTS JSON ERROR: " + ex.Message);
		}
	}

	// MESSAGE 23: Claiming the prize
	[MessageHandler(23)]
	public static void OnDailyQuestClaimResponse(Message message)
	{
		bool isError = message.GetBool();
		string rawJson = message.GetString();

		if (isError)
		{
			GD.PrintErr("QUEST CLAIM ERROR: " + rawJson);
			// Reloaded as after a claim, so the pressed button can be used again.
			_staticInstance?.CallDeferred(nameof(onVisibilityChanged));
			return;
		}

		GD.Print("Quest successfully claimed! Reward data: " + rawJson);

		if (_staticInstance != null)
		{
			// Reloading goes through onVisibilityChanged, so nothing is re-requested while the
			// layer is hidden.
			_staticInstance.CallDeferred(nameof(onVisibilityChanged));
		}
	}

	private void UpdateUI()
	{
		GlobalsHelper.Instance.ClearChildren(QuestHolder);

		if (QuestItemScene == null)
		{
			GD.PrintErr("QuestItemScene not set in inspector!");
			return;
		}

		foreach (var quest in _allDailyQuests)
		{
			// The row scene must have children named Label, Progress and Claim, or GetNode fails.
			var questPanel = QuestItemScene.Instantiate<Control>();

			var titleLabel = questPanel.GetNode<Label>("Label");
			titleLabel.Text = Tr(quest.Title); // Translate if using localisation

			var progressBar = questPanel.GetNode<TextureProgressBar>("Progress");
			progressBar.MinValue = 0;
			progressBar.MaxValue = quest.TargetCount;
			// For example, with TargetCount 5 and Progress 3 the bar shows three fifths.
			progressBar.Value = quest.Progress;

			var claimButton = questPanel.GetNode<Button>("Claim");

			// The button only appears for quests that are done but not yet claimed.
			claimButton.Visible = quest.Done && !quest.Claimed;
			claimButton.Pressed += () =>
			{
				// Disabling the button stops repeated sends until the reply reloads the rows.
				claimButton.Disabled = true;
				claimButton.Text = "Claiming...";

				var msg = Message.Create(MessageSendMode.Reliable, ClientToServerId.ClaimDailyQuestReward);
				// Each loop pass has its own quest variable, so each button sends its own quest's
				// id.
				msg.AddInt(quest.Id);
				GlobalsNetworking.Instance._Client.Send(msg, shouldRelease: true);
				GD.Print($"Sending Claim request for Quest ID: {quest.Id}");
			};

			QuestHolder.AddChild(questPanel);
		}
	}

	/// <summary>
	/// The property names match the server's snake_case keys, and any missing key keeps its default
	/// value.
	/// </summary>
	public class DailyQuestData
	{
		[JsonPropertyName("id")] public int Id { get; set; }
		[JsonPropertyName("title")] public string Title { get; set; } = "";
		[JsonPropertyName("description")] public string Description { get; set; } = "";
		[JsonPropertyName("event_key")] public string EventKey { get; set; } = "";
		[JsonPropertyName("target_count")] public int TargetCount { get; set; }
		[JsonPropertyName("reward_case_id")] public int RewardCaseId { get; set; }
		[JsonPropertyName("reward_qty")] public int RewardQty { get; set; }
		[JsonPropertyName("is_pool")] public bool IsPool { get; set; }

		[JsonPropertyName("progress")] public int Progress { get; set; }
		[JsonPropertyName("claimed")] public bool Claimed { get; set; }
		[JsonPropertyName("done")] public bool Done { get; set; }
	}
}
