/*
 * Exercises the Cases, Skins, Shop and Settings tabs and the tab list of a guest client against a
 * live server, plus one settings check on the in-process scene tree. Tests send press, hover and
 * wait commands, and they reload inventories by pressing a tab's Refresh button. The gold totals
 * they assert let each price be read off.
 */
using System.IO;
using Godot;
using Xunit;

public class TabTests
{
	private const string Shop = "Game/Tabs/Shop", Cases = "Game/Tabs/Cases", Skins = "Game/Tabs/Skins";

	/// <summary>
	/// Buys a shop item by hovering it and pressing its HoverControl/Sell button the given number
	/// of times. It then waits and refreshes the Cases tab so that the bought cases show up.
	/// </summary>
	private static void Buy(Play client, string name, int times = 1)
	{
		string item = client.Item(Shop, name);
		client.Do("hover " + item);
		for (int i = 0; i < times; i++)
			client.Do("press " + item + "/HoverControl/Sell");
		client.Do("wait 0.2", "press Game/Tabs/Cases/Refresh");
	}

	[Fact]
	public void CasesTabListsOpensAndSellsCases()
	{
		using var server = Play.Server();
		using var client = Play.Client().Guest();
		Buy(client, "Standard Case", 3);
		client.Until(Cases, "/QTY", "\"3\"");
		string item = client.Item(Cases, "Standard Case");
		Assert.Contains("CASE_COMMON_DEFAULT.png", client.Line(item + "/Sprite"));

		client.Do("press " + item);
		client.Until("CaseScene", "CaseScene/CanvasLayer/OpenCaseButton (Button)");
		client.Do("press CaseScene/CanvasLayer/OpenCaseButton", "wait 0.1", "press CaseScene/CanvasLayer/SkipButton", "press CaseScene/CanvasLayer/GetSkinButton",
			"press Game/Tabs/Cases/Refresh");
		client.Until(Cases, "/QTY", "\"2\"");

		item = client.Item(Cases, "Standard Case");
		client.Do("hover " + item);
		Assert.Contains("text=\"20\"", client.Line(item + "/HoverControl/Sell"));
		client.Do("press " + item + "/HoverControl/Sell");
		// With 200 starting gold, buying three cases and then selling one for 20 leaves 70, so
		// each case cost 50.
		client.Until("Game/Header", "GoldAmount", "\"70\"");
		client.Do("press Game/Tabs/Cases/Refresh");
		client.Until(Cases, "/QTY", "\"1\"");
	}

	[Fact]
	public void SkinsTabListsAndSellsSkins()
	{
		// This leaves skin 3 as the only drop of the first case, so the test knows which skin
		// appears.
		using var server = Play.Server(Play.Data(d => d["cases"][0]["drops"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"skin\": 3, \"weight\": 1}]")));
		using var client = Play.Client().Guest();
		Buy(client, "Standard Case");
		client.Do("press " + client.Item(Cases, "Standard Case"), "wait 0.3", "press Game/Tabs/Skins/Refresh");
		string item = client.Item(Skins, "AK-47 | Purple Haze");
		Assert.Contains("text=\"1\"", client.Line(item + "/QTY"));

		client.Do("hover " + item, "press " + item + "/HoverControl/Sell");
		// The 150 gold left after one 50-gold case, plus the skin's sale price, reaches 230, so
		// the skin sells for 80.
		client.Until("Game/Header", "GoldAmount", "\"230\"");
		client.Do("press Game/Tabs/Skins/Refresh");
		client.Eventually(() => !client.Do("tree " + Skins).Contains("InventoryItem"), "Skin verkauft");
	}

	[Fact]
	public void ShopSellsWhatGoldAllows()
	{
		using var server = Play.Server();
		using var client = Play.Client().Guest();
		client.Item(Shop, "Halloween Case");
		string dragon = client.Item(Shop, "Dragon Case");
		client.Do("hover " + dragon);
		Assert.Contains("text=\"500\"", client.Line(dragon + "/HoverControl/Sell"));
		// The Dragon Case costs 500, which is more than the 200 gold still shown after the press,
		// so no case reaches the Cases tab.
		client.Do("press " + dragon + "/HoverControl/Sell", "wait 0.3", "press Game/Tabs/Cases/Refresh", "wait 0.3");
		Assert.Contains("text=\"200\"", client.Line("Game/Header/GoldAmount"));
		Assert.DoesNotContain("InventoryItem", client.Do("tree " + Cases));

		Buy(client, "Purple Case");
		client.Item(Cases, "Purple Case");
		// 200 minus the Purple Case's price leaves 50, so the case costs 150.
		Assert.Contains("text=\"50\"", client.Line("Game/Header/GoldAmount"));
	}

	[Fact]
	public void SettingsSaveTheVolumeAndReadItBack()
	{
		// The saved value must reach audio bus 1 and settings.cfg. A client started on the same
		// user folder must then show 0.4 on its slider.
		var settings = InProcess.Node<Control>("/root/Game/Tabs/SETTINGS");
		var slider = settings.GetNode<HSlider>("BGM_Volume");
		Assert.Equal(1, slider.Value);
		slider.Value = 0.4;
		settings.GetNode<Button>("Save").EmitSignal("pressed");
		Assert.Equal(0.4f, AudioServer.GetBusVolumeLinear(1));
		Assert.Contains("BGM=0.4", File.ReadAllText(Path.Combine(ProjectSettings.UserDir, "settings.cfg")));

		using var server = Play.Server();
		using var client = Play.Client(ProjectSettings.UserDir).Guest();
		client.Until("Game/Tabs/Settings", "Settings/BGM_Volume", "value=0.4");
	}

	[Fact]
	public void TabTitlesComeFromTheTranslation()
	{
		using var server = Play.Server();
		using var client = Play.Client().Guest();
		string tabs = client.Until("Game/Tabs", "Game/Tabs/Settings (Settings)");
		foreach (string title in new[] { "Skins (Skins)", "Cases (Cases)", "Shop (Shop)", "Season (Season)" })
			Assert.Contains("Game/Tabs/" + title, tabs);
	}
}
