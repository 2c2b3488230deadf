/*
 * Requests the player's skin inventory from the server and rebuilds a grid of item nodes from the
 * replies. Chunk messages append item records to a static list. A final response then carries
 * either an error or an expected total, and the grid is cleared and refilled only when that total
 * equals the records gathered. The static instance set in _Ready routes the static message
 * handlers to the live node, and both handlers log and drop a message when that node is missing or
 * freed.
 */
using System.Collections.Generic;
using Godot;
using Riptide;

public partial class Skins : Control
{
    [Export] private GridContainer Container;
    [Export] private PackedScene InventoryItem;
    [Export] private Button Refresh;
    private static Skins _staticInstance;
    private static bool _isReceivingSkins = false;
    private static int _expectedSkinCount = 0;
    /// <summary>
    /// Static so the static handlers can fill it. The first chunk of a batch clears it, and later
    /// chunks append until a response resets the flag.
    /// </summary>
    private static List<InventoryItemData> _receivedSkins = new List<InventoryItemData>();

    private sealed class InventoryItemData
    {
        public int assetId { get; set; }
        public string name { get; set; } = "";
        public string imagePath { get; set; } = "";
        public int sellPrice { get; set; }
        public int qty { get; set; }
    }

    public override void _Ready()
    {
        // Set before the request goes out so replies arriving afterwards reach this node.
        SetCurrentInstance(this);
        SendRequest();
        Refresh.Pressed += () => SendRequest();
    }

    private void SendRequest()
    {
        Message message = Message.Create(MessageSendMode.Reliable, (ushort)ClientToServerId.inventory_request);
        GlobalsNetworking.Instance._Client.Send(message);
    }

    public static void SetCurrentInstance(Skins instance)
    {
        _staticInstance = instance;
    }

    private void _UpdateUIFromReceivedSkins()
    {
        GlobalsHelper.Instance.ClearChildren(Container);
        foreach (var itemData in _receivedSkins)
        {
            if (InventoryItem.Instantiate() is InventoryItem item)
            {
                item.assetId = itemData.assetId;
                item.Name.Text = GlobalsHelper.Instance.TranslateWeapon(itemData.name);
                item.GetNode<TextureRect>("Sprite").Texture = GD.Load<Texture2D>(itemData.imagePath);
                item.sellPrice = itemData.sellPrice;
                item.qty = itemData.qty;
                item.Type = "skin";
                item.isSell = true;
                Container.AddChild(item);
            } else {
                GD.PrintErr("Fehler beim Instanziieren von InventoryItem.");
            }
        }
        // Reset after the UI is built so a new request begins a clean batch.
        _isReceivingSkins = false;
        _receivedSkins.Clear();
    }

    [MessageHandler((ushort)ServerToClientId.inventory_response)]
    public static void OnGetRequestResponse(Message message)
    {
        if (_staticInstance == null || !GodotObject.IsInstanceValid(_staticInstance))
        {
            GD.PrintErr("INVENTORY_FINAL_SCENE ERROR: Instance ungültig.");
            return;
        }

        // The order on the wire is an error flag, then either an error string or the expected
        // total.
        bool isError = message.GetBool();
        if (isError)
        {
            _isReceivingSkins = false;
            GD.PrintErr("Serverfehler beim Inventar-Abruf: " + message.GetString());
            return;
        }

        _expectedSkinCount = message.GetInt();

        // Example: chunks of 3 and 2 records give 5. A total of 5 builds the grid, while 6 logs a
        // mismatch and resets the flag, leaving the records to be cleared by the next chunk.
        if (_expectedSkinCount != _receivedSkins.Count)
        {
            GD.PrintErr($"INVENTORY ERROR: Skin Count mismatch! Erwartet: {_expectedSkinCount}, Erhalten: {_receivedSkins.Count}");
            _isReceivingSkins = false;
            return;
        }

        // Built at once: handlers run in GlobalsNetworking's _Process on the main thread, and a
        // batch arriving before a deferred build would be added to this one and drawn twice.
        _staticInstance._UpdateUIFromReceivedSkins();
    }

    [MessageHandler((ushort)ServerToClientId.skins_inventory_chunk)]
    public static void OnGetInventoryChunk(Message message)
    {
        if (_staticInstance == null || !GodotObject.IsInstanceValid(_staticInstance))
        {
            GD.PrintErr("INVENTORY_CHUNK_SCENE ERROR: Instance ungültig.");
            return;
        }

        // The flag marks a batch in progress, so only the first chunk after a reset discards
        // leftover records.
        if (!_isReceivingSkins)
        {
            _receivedSkins.Clear();
            _isReceivingSkins = true;
        }

        // Each record is read in a fixed order (id, name, image path, sell price, quantity), which
        // must match the order the server writes them.
        int chunkCount = message.GetInt();

        for (int i = 0; i < chunkCount; i++)
        {
            InventoryItemData skinData = new InventoryItemData
            {
                assetId = message.GetInt(),
                name = message.GetString(),
                imagePath = message.GetString(),
                sellPrice = message.GetInt(),
                qty = message.GetInt()
            };

            _receivedSkins.Add(skinData);
        }
    }
}
