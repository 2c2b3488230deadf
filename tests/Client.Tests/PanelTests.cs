/*
 * End-to-end checks for the collection and daily quest panels. Item and Block find a row by its
 * label text, progress is read from the printed bar values, and each claim is pressed again to
 * show that it only counts once.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

public class PanelTests
{
	private const string Collections = "Game/Collection/CollectionControl/CollectionHolder", Quests = "Game/Quests/QuestLayer/QuestHolder";

	[Fact]
	public void CollectionsShowProgressIconsAndClaimOnce()
	{
		using var server = Play.Server(Play.Data(d =>
		{
			// Case index 4 drops only skin 5, and collection index 2 lists only skin 5, so the
			// single opening below completes that collection.
			d["cases"][4]["drops"] = JsonNode.Parse("[{\"skin\": 5, \"weight\": 1}]");
			d["collections"][2]["skins"] = JsonNode.Parse("[5]");
		}));
		using var client = Play.Client().Guest();
		string retro = client.Item("Game/Tabs/Shop", "Retro Arcade Case");
		client.Do("hover " + retro, "press " + retro + "/HoverControl/Sell", "wait 0.3", "press Game/Tabs/Cases/Refresh");
		client.Do("press " + client.Item("Game/Tabs/Cases", "Retro Arcade Case"), "wait 0.3");

		client.Do("press Game/Collection/CollectionShow");
		string first = client.Item(Collections, "Default Collection", "CName");
		client.Until(Collections, first + "/ItemHolder/Icon4");
		// The default collection shows four icons, three of them dimmed to alpha 0.33, with
		// progress 1 of 4 and no claim button.
		string[] icons = client.Do("tree " + first + "/ItemHolder").Split('\n').Where(l => l.Contains("(TextureRect)")).ToArray();
		Assert.Equal(4, icons.Length);
		Assert.Equal(3, icons.Count(l => l.Contains("modulate=(1, 1, 1, 0.33)")));
		Assert.Contains("value=1 min=0 max=4", client.Line(first + "/CProgress"));
		Assert.Null(client.Line(first + "/ClaimButton"));

		string done = client.Item(Collections, "Retro Arcade Collection", "CName");
		Assert.Contains("value=1 min=0 max=1", client.Line(done + "/CProgress"));
		client.Do("press " + done + "/ClaimButton");
		client.Printed("Collection successfully claimed!");
		// Once claimed, the button becomes a disabled Claim, a second press is answered with an
		// error, and one Purple Case appears in the Cases tab.
		client.Eventually(() => client.Block(Collections, "Retro Arcade Collection", "CName").Any(l => l.Contains("/ClaimButton (Button) text=\"Claim\" disabled")), "Sammlung abgeholt");
		Assert.Contains("> geht nicht", client.Do("press " + client.Item(Collections, "Retro Arcade Collection", "CName") + "/ClaimButton"));
		client.Do("wait 0.3", "press Game/Tabs/Cases/Refresh");
		Assert.Contains("text=\"1\"", client.Block("Game/Tabs/Cases", "Purple Case").First(l => l.Contains("/QTY")));
	}

	[Fact]
	public void DailyQuestsCountAndClaimOnce()
	{
		using var server = Play.Server();
		using var client = Play.Client().Guest();
		client.Do("press Game/Quests/QuestButton");
		// The Open 5 cases quest starts at 0 of 5 with no Claim button, while Log in today is
		// already complete.
		string open = client.Item(Quests, "Open 5 cases", "Label");
		Assert.Contains("value=0 min=0 max=5", client.Line(open + "/Progress"));
		Assert.Null(client.Line(open + "/Claim"));
		string login = client.Item(Quests, "Log in today", "Label");
		Assert.Contains("value=1 min=0 max=1", client.Line(login + "/Progress"));

		client.Do("press " + login + "/Claim");
		client.Printed("Quest successfully claimed!");
		client.Do("press Game/Tabs/Cases/Refresh");
		client.Do("press " + client.Item("Game/Tabs/Cases", "Standard Case"), "wait 0.3");
		client.Do("press Game/Quests/QuestLayer/CloseButton", "press Game/Quests/QuestButton");
		// After one case is opened, the quest shows 1 of 5, the claimed login quest has no Claim
		// button, and the success message appears only once in the log.
		client.Until(Quests, "/Progress", "value=1 min=0 max=5");
		Assert.DoesNotContain(client.Block(Quests, "Log in today", "Label"), l => l.Contains("/Claim ("));
		Assert.Single(client.Log.Split('\n'), l => l.StartsWith("Quest successfully claimed!"));
	}
}
