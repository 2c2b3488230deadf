/*
 * A tile button for an inventory or shop item that shows its price and quantity, shows a hover
 * panel while the mouse is over it, and sends network requests. Pressing the tile asks the server
 * to open a case by assetId. The Sell button sends either a sell or a buy request, depending on
 * isSell. The static handler for message 9 reads the server's case result and hands the loot to
 * the shared case opener scene.
 */
using Godot;
using Riptide;
using System;

public partial class InventoryItem : TextureButton
{
	public int qty = 1;
	[Export] private Control HoverControl;
	[Export] public Label Name;
	[Export] public Button Sell;
	[Export] public Label QTY;
	[Export] public string Type;
	[Export] private PackedScene CreateOpeningScene;
	public int assetId;
	public int sellPrice;
	public bool isSell;
	public override void _Ready()
	{
		// The labels are filled only once here, so sellPrice and qty must be set before the node
		// enters the tree.
		Sell.Text = sellPrice.ToString();
		QTY.Text = qty.ToString();
		Sell.Pressed += onSellPressed;
		MouseEntered += onMouseEntered;
		MouseExited += onMouseExited;
		Pressed += openCrate;

	}

	private void openCrate()
	{
		GD.Print($"Try open {assetId}");
		// An assetId of 0 means there is nothing to open, so no request is sent.
		if (assetId == 0) return;

		var message = Message.Create(MessageSendMode.Reliable, ClientToServerId.openCase);

		message.AddInt(assetId);
		GlobalsNetworking.Instance._Client.Send(message, shouldRelease: true);


	}

	[MessageHandler(9)]
	public static void GetCaseDrops(Message message)
	{
		GD.Print("Should open Case");
		GD.Load<PackedScene>("res://Scenes/case_scene.tscn");

		// The reads must follow the server's write order: int, then bool, then bytes.
		int caseId = message.GetInt();
		bool isError = message.GetBool();
		byte[] bytes = message.GetBytes();

		// Decompress first
		var str = "";
		try
		{
			// Both loot and error text arrive compressed, so a failed decompression returns before
			// the error flag is even checked.
			str = GlobalsHelper.DecompressString(bytes);
		}
		catch (Exception e)
		{
			GD.PrintErr("Failed to decompress loot JSON: " + e);
			return;
		}

		// Pass the caseId to GlobalsHelper → to CaseOpenerScene
		if (isError)
		{
			GD.PrintErr($"Case Opening Error (ID {caseId}): " + str);
		}
		else
		{
			var dict = (Godot.Collections.Dictionary)Json.ParseString(str);
			// An empty object means the case gave no loot, so it is logged and the opener stays
			// hidden.
			if (dict.Count > 0)
			{
				GlobalsHelper.Instance.CaseOpenerScene.SetupWithLoot(caseId, dict);
				GlobalsHelper.Instance.CaseOpenerScene.SetVisible(true);
			}
			else
			{
				GD.PrintErr("Case Empty");
			}
		}
	}

	private void onMouseExited()
	{
		if (HoverControl.Visible) HoverControl.Visible = false;
	}

	private void onMouseEntered()
	{
		if (!HoverControl.Visible) HoverControl.Visible = true;
	}

	private void SellRequest()
	{
		var message = Message.Create(MessageSendMode.Reliable, ClientToServerId.SellSkin);

		message.AddInt(assetId);
		// The quantity is always 1, and Type tells the server which kind of asset the id refers
		// to.
		message.AddInt(1);
		message.AddString(Type);
		GlobalsNetworking.Instance._Client.Send(message, shouldRelease: true);
	}
	private void BuyRequest()
	{
		var message = Message.Create(MessageSendMode.Reliable, ClientToServerId.BuySkin);

		message.AddInt(assetId);
		message.AddInt(1);
		message.AddString(Type);
		GlobalsNetworking.Instance._Client.Send(message, shouldRelease: true);
	}
	public void onSellPressed()
	{
		if (isSell)
		{
			SellRequest();
		}
		else
		{
			BuyRequest();
		}
	}
}
