/*
 * Fetches the player's case inventory from the server and fills a grid with sell-enabled
 * InventoryItem nodes. The server answers a getCaseInv request with caseInvDataChunk messages,
 * then a final getCaseInv message. The static handlers add each chunk's entries to a shared static
 * list and reach the live scene through _staticInstance. When the final count matches the list,
 * the grid rebuild is deferred with CallDeferred. The rebuild then resets the shared state.
 */
using Godot;
using Riptide;
using System;
using System.Collections.Generic;

public partial class Cases : Control
{
	[Export]
	private GridContainer Container;

	[Export]
	private PackedScene InventoryItem;

	[Export]
	private Button Refresh;

	/// <summary>
	/// Holds one case entry read from a chunk.
	/// </summary>
	private sealed class InventoryCaseData
	{
		public int Case_Id { get; set; }
		public string Name { get; set; } = "";
		public string Local_Image_Path { get; set; } = "";
		public int Sell_Price { get; set; }
		public int QTY { get; set; }
	}

	private static Cases _staticInstance;
	/// <summary>
	/// This stays true while one response's chunks are collected. The first chunk that finds it
	/// false clears whatever an earlier failed response left in the list.
	/// </summary>
	private static bool _isReceivingCases = false;
	private static int _expectedCaseCount = 0;
	private static List<InventoryCaseData> _receivedCases = new List<InventoryCaseData>();

	// --- GODOT LIFECYCLE ---
	public override void _Ready()
	{
		SetCurrentInstance(this);
		SendRequest();
		Refresh.Pressed += () => { SendRequest(); };
	}

	// --- NETWORKING ---
	private void SendRequest()
	{
		Message message = Message.Create(MessageSendMode.Reliable, (ushort)ClientToServerId.getCaseInv);
		GlobalsNetworking.Instance._Client.Send(message, true);
	}

	public static void SetCurrentInstance(Cases instance)
	{
		_staticInstance = instance;
	}

	[MessageHandler((ushort)ServerToClientId.getCaseInv)]
	public static void OnGetRequestResponse(Message message)
	{
		if (_staticInstance == null || !GodotObject.IsInstanceValid(_staticInstance))
		{
			GD.PrintErr("INVENTORY_FINAL_SCENE ERROR: Instance ungültig.");
			return;
		}

		bool isError = message.GetBool();
		if (isError)
		{
			_isReceivingCases = false;
			GD.PrintErr("Serverfehler beim Case-Inventar-Abruf: " + message.GetString());
			return;
		}

		// Every chunk must be handled before this message, because the count is compared with the
		// entries already collected. For example, if 3 are expected and 2 were received, the
		// mismatch is logged and the update is dropped. The next response's first chunk then
		// clears that partial list. With zero cases and no chunks, the list is still empty from
		// the last rebuild, so the grid is simply emptied.
		_expectedCaseCount = message.GetInt();
		
		if (_expectedCaseCount != _receivedCases.Count)
		{
			GD.PrintErr($"INVENTORY ERROR: Case Count mismatch! Erwartet: {_expectedCaseCount}, Erhalten: {_receivedCases.Count}");
			_isReceivingCases = false;
			return;
		}

		_staticInstance.CallDeferred(nameof(_UpdateUIFromReceivedCases));
	}

	[MessageHandler((ushort)ServerToClientId.caseInvDataChunk)]
	public static void OnGetInventoryChunk(Message message)
	{
		if (_staticInstance == null || !GodotObject.IsInstanceValid(_staticInstance))
		{
			GD.PrintErr("INVENTORY_CHUNK_SCENE ERROR: Instance ungültig.");
			return;
		}

		if (!_isReceivingCases)
		{
			_receivedCases.Clear();
			_isReceivingCases = true;
		}

		int numCasesInChunk = message.GetInt();

		for (int i = 0; i < numCasesInChunk; i++)
		{
			// These reads must follow the server's write order: id, name, image path, sell price,
			// quantity.
			InventoryCaseData caseData = new InventoryCaseData
			{
				Case_Id = message.GetInt(),
				Name = message.GetString(),
				Local_Image_Path = message.GetString(),
				Sell_Price = message.GetInt(),
				QTY = message.GetInt()
			};
			_receivedCases.Add(caseData);
		}
	}

	// --- UI UPDATE ---
	private void _UpdateUIFromReceivedCases()
	{
		GlobalsHelper.Instance.ClearChildren(Container);

		foreach (var caseData in _receivedCases)
		{
			var instance = this.InventoryItem.Instantiate() as InventoryItem;
			if (instance == null) {
				GD.PrintErr("Fehler beim Instanziieren von InventoryItem.");
				continue;
			}

			instance.assetId = caseData.Case_Id;
			instance.Name.Text = Tr(caseData.Name);
			instance.GetNode<TextureRect>("Sprite").Texture = GD.Load<Texture2D>(caseData.Local_Image_Path);
			instance.sellPrice = caseData.Sell_Price;
			instance.qty = caseData.QTY;
			instance.Type = "case";
			
			instance.isSell = true;
			instance.Disabled = false;

			Container.AddChild(instance);
		}

		// Resetting here lets the next request start with an empty list and a new chunk sequence.
		_isReceivingCases = false;
		_receivedCases.Clear();
	}
}
