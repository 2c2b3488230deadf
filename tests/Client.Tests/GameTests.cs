/*
 * End-to-end checks that start the server and a client host as child processes through Play, log
 * in as a guest and steer the game with console commands such as press, hover and wait. Results
 * are read from printed tree lines. Until polls the tree until one line holds all the wanted
 * texts, so the tests wait for asynchronous server replies rather than sleeping for a set time.
 * Play.Data changes fields of the server's data so that drops and counters are predictable.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

public class GameTests
{
	[Fact]
	public void HeaderFollowsThePlayersData()
	{
		using var server = Play.Server();
		using var client = Play.Client().Guest();
		// A new guest starts with 200 gold, level 1 and an empty XP bar running from 0 to 100.
		client.Until("Game/Header", "GoldAmount", "\"200\"");
		Assert.Contains("text=\"Lvl 1\"", client.Line("Game/Header/LevelText"));
		Assert.Contains("value=0 min=0 max=100", client.Line("Game/Header/XPBar"));

		client.Until("Game/Tabs/Shop", "Shop/Container/InventoryItem (InventoryItem)");
		// Each of the three Sell presses on the shop item costs 50 gold (200 down to the 50
		// asserted below) and adds a case. The short wait lets the purchases land before the Cases
		// tab refreshes.
		client.Do("hover Game/Tabs/Shop/Container/InventoryItem", "press Game/Tabs/Shop/Container/InventoryItem/HoverControl/Sell",
			"press Game/Tabs/Shop/Container/InventoryItem/HoverControl/Sell", "press Game/Tabs/Shop/Container/InventoryItem/HoverControl/Sell",
			"wait 0.3", "press Game/Tabs/Cases/Refresh");
		client.Until("Game/Tabs/Cases", "Cases/Container/InventoryItem/QTY", "\"3\"");
		// Opening the three cases brings XP to 120, past the first level's cap of 100, so the bar
		// now runs from 100 to 200 and the level reads 2.
		client.Do("press Game/Tabs/Cases/Container/InventoryItem", "press Game/Tabs/Cases/Container/InventoryItem", "press Game/Tabs/Cases/Container/InventoryItem");
		client.Until("Game/Header", "XPBar", "value=120 min=100 max=200");
		Assert.Contains("text=\"Lvl 2\"", client.Line("Game/Header/LevelText"));
		Assert.Contains("text=\"50\"", client.Line("Game/Header/GoldAmount"));
	}

	[Fact]
	public void MusicPlaysAndOverlayIsAddedWhenItLoads()
	{
		using (Play.Server())
		using (var client = Play.Client().Guest())
		{
			client.Until("Game/BGMPlayer", "stream=res://Assets/Music/Main_Theme.mp3 playing");
			// Without an overlay in the data, OverlayCanvas has no children.
			Assert.Equal("Game/OverlayCanvas (CanvasLayer)\n", client.Do("tree Game/OverlayCanvas"));
		}
		// When the server data names a scene as the overlay, the client loads that scene under
		// OverlayCanvas.
		using (Play.Server(Play.Data(d => d["overlay"] = "res://Assets/Prefabs/collection_item.tscn")))
		using (var client = Play.Client().Guest())
			client.Until("Game/OverlayCanvas", "Game/OverlayCanvas/CollectionItem (CollectionItem)");
	}

	[Fact]
	public void CrateClickerCountsAndOpensTheCrate()
	{
		using var server = Play.Server(Play.Data(d => d["cases"][1]["clicks"] = 0));
		using var client = Play.Client().Guest();
		// With the changed data, the counter of the Standard Case starts at 0 of 10.
		client.Until("Game/ClickText", "text=\"0/10\"");
		Assert.Contains("text=\"Standard Case\"", client.Line("Game/CrateLabel"));
		Assert.Contains("texture=res://Assets/Sprites/Cases/CASE_COMMON_DEFAULT.png", client.Line("Game/CrateTexture"));

		client.Do("press Game/CrateClicker", "wait 0.1");
		Assert.Contains("text=\"1/10\"", client.Line("Game/ClickText"));
		Assert.Contains("value=1 min=0 max=10", client.Line("Game/ClickProgress"));
		// A single click does not open the case scene yet.
		Assert.Null(client.Line("CaseScene/CanvasLayer"));

		// Nine more presses reach 10 of 10, so the case scene opens and the counter starts over at
		// 0/10.
		client.Do(Enumerable.Repeat("press Game/CrateClicker", 9).ToArray());
		client.Until("CaseScene", "CaseScene/CanvasLayer/OpenCaseButton (Button)");
		Assert.Contains("text=\"0/10\"", client.Line("Game/ClickText"));
	}

	[Fact]
	public void CaseOpeningSpinsOrSkipsToThePrize()
	{
		using var server = Play.Server(Play.Data(d =>
		{
			// Each of the two cases drops a single skin with weight 1, so the prize of each
			// opening is fixed.
			d["cases"][0]["drops"] = JsonNode.Parse("[{\"skin\": 9, \"weight\": 1}]");
			d["cases"][4]["drops"] = JsonNode.Parse("[{\"skin\": 5, \"weight\": 1}]");
		}));
		using var client = Play.Client().Guest();
		client.Until("Game/Tabs/Shop", "Shop/Container/InventoryItem5 (InventoryItem)");
		// Buying the first shop item and InventoryItem5 gives two case rows in the Cases tab.
		client.Do("hover Game/Tabs/Shop/Container/InventoryItem", "press Game/Tabs/Shop/Container/InventoryItem/HoverControl/Sell",
			"hover Game/Tabs/Shop/Container/InventoryItem5", "press Game/Tabs/Shop/Container/InventoryItem5/HoverControl/Sell",
			"wait 0.3", "press Game/Tabs/Cases/Refresh");
		client.Until("Game/Tabs/Cases", "Cases/Container/InventoryItem2 (InventoryItem)");

		client.Do("press Game/Tabs/Cases/Container/InventoryItem");
		string reel = client.Until("CaseScene", "CaseScene/CanvasLayer/OpenCaseButton (Button)");
		// Reel entries are the lines named CaseItem with an optional number. The test expects 24
		// of them, with the prize at index 20 showing the knife texture and a gradient whose first
		// value begins 0.94.
		string[] items = reel.Split('\n').Where(l => Regex.IsMatch(l, @"Reel/CaseItem\d* \(")).ToArray();
		Assert.Equal(24, items.Length);
		Assert.Contains("KNIFE_RUSTY_DEFAULT.png", reel.Split('\n').First(l => l.StartsWith(items[20].Split(' ')[0] + "/Sprite")));
		Assert.Contains("gradient(0.94", reel.Split('\n').First(l => l.StartsWith(items[20].Split(' ')[0] + "/Color")));

		// Three seconds into the spin a sound is still playing and SkipButton is present.
		string spinning = client.Do("press CaseScene/CanvasLayer/OpenCaseButton", "wait 3", "tree CaseScene");
		Assert.Contains("playing", spinning);
		Assert.NotNull(Play.Line(spinning, "CaseScene/CanvasLayer/SkipButton"));
		// Without Skip, the spin ends within 15 seconds with the prize named on the button, and
		// the music director plays the legendary track.
		client.Until("CaseScene", 15, "GetSkinButton", "Knife | Rusty");
		Assert.Contains("Legendary.mp3 playing", client.Do("tree GlobalsMusicDirector"));
		client.Do("press CaseScene/CanvasLayer/GetSkinButton");
		// Taking the skin closes the case scene's canvas.
		Assert.Null(client.Line("CaseScene/CanvasLayer"));

		client.Do("press Game/Tabs/Cases/Container/InventoryItem2");
		client.Until("CaseScene", "CaseScene/CanvasLayer/OpenCaseButton (Button)");
		// The second case is skipped 0.1 seconds after it opens, so the result shows at once
		// without waiting for the spin.
		client.Do("press CaseScene/CanvasLayer/OpenCaseButton", "wait 0.1", "press CaseScene/CanvasLayer/SkipButton");
		Assert.Contains("Desert Eagle | Default", client.Line("CaseScene/CanvasLayer/GetSkinButton"));
		Assert.Contains("Epic.mp3 playing", client.Do("tree GlobalsMusicDirector"));

		// After a refresh, both won skins are listed in the Skins tab.
		client.Do("press Game/Tabs/Skins/Refresh");
		client.Until("Game/Tabs/Skins", "Skins/Container/InventoryItem", "Knife | Rusty");
		client.Until("Game/Tabs/Skins", "Skins/Container/InventoryItem", "Desert Eagle | Default");
	}
}
