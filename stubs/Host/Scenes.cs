// Stand-in for the game's .tscn scenes: one builder per scene path the scripts load, and per item
// scene set as an export. Each builds just the nodes its script reads, in their start states.
using System;
using Godot;

/// <summary>
/// Register maps resource paths in PackedScene.Builders to functions that build a new node tree on
/// each call, and Scene wraps the builders for item scenes in a PackedScene. Part names a child and
/// runs its setup before adding it. When a script node is given, Part also stores the child in that
/// script's property of the same name; holders such as CanvasLayer or Tabs pass null, so only the
/// child link is made.
/// </summary>
public static class Scenes
{
	/// <summary>A child node of the given name, also set as the script's export of that name.</summary>
	private static T Part<T>(Node script, Node parent, string name, Action<T> init = null) where T : Node, new()
	{
		var node = new T { Name = name };
		init?.Invoke(node);
		parent.AddChild(node);
		script?.Set(name, node);
		return node;
	}

	private static T Root<T>(string name) where T : Node, new() => new T { Name = name };

	private static PackedScene Scene(Func<Node> build) => new PackedScene(build);

	public static void Register()
	{
		PackedScene.Builders["res://Scenes/connect.tscn"] = () =>
		{
			var connection = Root<Connection>("Connection");
			connection.Set("Debug", true);
			return connection;
		};
		PackedScene.Builders["res://Scenes/download.tscn"] = () =>
		{
			var downloader = Root<Downloader>("Downloader");
			Part<Label>(downloader, downloader, "TitleLabel");
			Part<ProgressBar>(downloader, downloader, "ProgressBar");
			Part<Label>(downloader, downloader, "DetailLabel");
			Part<Button>(downloader, downloader, "RetryButton", b => b.Text = "RETRY");
			return downloader;
		};
		PackedScene.Builders["res://Scenes/login.tscn"] = () =>
		{
			var login = Root<Login>("Login");
			Part<Label>(login, login, "VersionLabel");
			Part<LineEdit>(login, login, "Mail");
			Part<LineEdit>(login, login, "Password");
			foreach (string button in new[] { "BTN_Login", "BTN_Signup", "BTN_Guest" })
				Part<Button>(login, login, button, b => { b.Text = button.Substring(4).ToUpperInvariant(); b.Disabled = true; });
			Part<Label>(login, login, "ErrorLabel", l => l.Visible = false);
			return login;
		};
		PackedScene.Builders["res://Scenes/case_scene.tscn"] = BuildCaseScene;
		PackedScene.Builders["res://Scenes/game.tscn"] = BuildGame;
		PackedScene.Builders["res://Assets/Prefabs/collection_item.tscn"] = () =>
		{
			var item = Root<CollectionItem>("CollectionItem");
			Part<Label>(item, item, "CName");
			Part<TextureProgressBar>(item, item, "CProgress");
			Part<HBoxContainer>(item, item, "ItemHolder");
			Part<Button>(item, item, "ClaimButton", b => b.Text = "CLAIM");
			item.Item = Scene(() => new TextureRect { Name = "Icon", Size = new Vector2(64, 64) });
			return item;
		};
	}

	private static Node BuildCaseScene()
	{
		var scene = Root<CaseScene>("CaseScene");
		var layer = Part<CanvasLayer>(null, scene, "CanvasLayer");
		var panel = Part<Panel>(scene, layer, "Panel", p => p.Size = new Vector2(800, 200));
		Part<HBoxContainer>(scene, panel, "Reel");
		scene.CaseItem = Scene(() =>
		{
			var item = new Control { Name = "CaseItem", Size = new Vector2(128, 128) };
			item.AddChild(new TextureRect { Name = "Color" });
			item.AddChild(new TextureRect { Name = "Sprite" });
			return item;
		});
		Part<AudioStreamPlayer>(scene, scene, "TickPlayer", p => p.Stream = GD.Load<AudioStream>("res://Assets/SFX/Case_Opening/Tick.mp3"));
		Part<Button>(scene, layer, "OpenCaseButton", b => b.Text = "OPEN");
		Part<Button>(scene, layer, "SkipButton", b => { b.Text = "SKIP"; b.Visible = false; });
		Part<Button>(scene, layer, "GetSkinButton", b => b.Visible = false);
		return scene;
	}

	private static Node BuildGame()
	{
		var game = Root<Game>("Game");
		Part<AudioStreamPlayer>(game, game, "BGMPlayer");
		Part<CanvasLayer>(game, game, "OverlayCanvas");
		var header = Part<Header>(null, game, "Header");
		Part<Label>(header, header, "GoldAmount");
		Part<Label>(header, header, "LevelText");
		Part<TextureProgressBar>(header, header, "XPBar");
		Part<Button>(game, game, "CrateClicker", b => b.Text = "CLICK");
		Part<TextureRect>(game, game, "CrateTexture");
		Part<Label>(game, game, "CrateLabel");
		Part<Label>(game, game, "ClickText");
		Part<TextureProgressBar>(game, game, "ClickProgress");

		var tabs = Part<Control>(null, game, "Tabs");
		var helper = Part<TranslationHelper>(null, game, "TranslationHelper");
		var skins = Part<Skins>(null, tabs, "SKINS");
		var cases = Part<Cases>(null, tabs, "CASES");
		var shop = Part<Shop>(null, tabs, "SHOP");
		foreach (Control list in new Control[] { skins, cases, shop })
		{
			Part<Button>(list, list, "Refresh", b => b.Text = "REFRESH");
			Part<GridContainer>(list, list, "Container");
		}
		skins.Set("InventoryItem", Scene(BuildInventoryItem));
		cases.Set("InventoryItem", Scene(BuildInventoryItem));
		shop.Set("ShopItem", Scene(BuildInventoryItem));

		var season = Part<Season>(null, tabs, "SEASON");
		Part<Button>(season, season, "Refresh", b => b.Text = "REFRESH");
		Part<Label>(season, season, "no_season_label", l => l.Text = "NO_SEASON");
		var active = Part<Control>(season, season, "active_season");
		Part<Label>(season, active, "season_name");
		Part<Button>(season, active, "buy_premium", b => b.Text = "BUY_PREMIUM");
		Part<VBoxContainer>(season, active, "free_items");
		Part<VBoxContainer>(season, active, "premium_items");
		season.Set("season_item", Scene(() =>
		{
			var item = new SeasonItem { Name = "SeasonItem" };
			Part<Label>(item, item, "Tier");
			Part<TextureRect>(item, item, "Icon");
			Part<TextureButton>(item, item, "Button");
			return item;
		}));

		var settings = Part<Settings>(null, tabs, "SETTINGS");
		Part<HSlider>(settings, settings, "BGM_Volume", s => s.MaxValue = 1);
		Part<Button>(settings, settings, "Save", b => b.Text = "SAVE");

		// The tab pages are named by their title keys; TranslationHelper names them by their titles.
		helper.Set("Skins", skins);
		helper.Set("Cases", cases);
		helper.Set("Shop", shop);
		helper.Set("Season", season);
		helper.Set("Settings", settings);

		var collection = Part<Collection>(null, game, "Collection");
		Part<TextureButton>(collection, collection, "CollectionShow");
		var collections = Part<CanvasLayer>(collection, collection, "CollectionControl", l => l.Visible = false);
		Part<TextureButton>(collection, collections, "CloseButton");
		Part<VBoxContainer>(collection, collections, "CollectionHolder");

		var quests = Part<Quests>(null, game, "Quests");
		Part<TextureButton>(quests, quests, "QuestButton");
		var questLayer = Part<CanvasLayer>(quests, quests, "QuestLayer", l => l.Visible = false);
		Part<TextureButton>(quests, questLayer, "CloseButton");
		Part<VBoxContainer>(quests, questLayer, "QuestHolder");
		quests.Set("QuestItemScene", Scene(() =>
		{
			var item = new Control { Name = "QuestItem" };
			item.AddChild(new Label { Name = "Label" });
			item.AddChild(new TextureProgressBar { Name = "Progress" });
			item.AddChild(new Button { Name = "Claim", Text = "CLAIM" });
			return item;
		}));
		return game;
	}

	/// <summary>The inventory and shop item: Sell shows while the mouse is over the item.</summary>
	private static Node BuildInventoryItem()
	{
		var item = new InventoryItem { Size = new Vector2(128, 128) };
		((Node)item).Name = "InventoryItem";
		item.AddChild(new TextureRect { Name = "Sprite" });
		Part<Label>(item, item, "Name");
		Part<Label>(item, item, "QTY");
		var hover = Part<Control>(item, item, "HoverControl", c => c.Visible = false);
		Part<Button>(item, hover, "Sell");
		return item;
	}
}
