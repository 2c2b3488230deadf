using System.Collections.Generic;
using Godot;
using Riptide;

public partial class Shop : Control
{
    [Export] private GridContainer Container;
    [Export] private PackedScene ShopItem;
    [Export] private Button Refresh;
    private static Shop _staticInstance;
    private static bool _isReceivingShop = false;
    private static int _expectedShopCount = 0;
    private static List<ShopItemData> _receivedShopItems = new List<ShopItemData>();
    /// <summary>
    /// Plain holder for one case as read from a chunk, so the whole list can be checked before any
    /// UI node is built.
    /// </summary>
    private sealed class ShopItemData
    {
        public int assetId { get; set; }
        public string name { get; set; } = "";
        public string imagePath { get; set; } = "";
        public int sellPrice { get; set; }
    }
    public override void _Ready()
    {
        SetCurrentInstance(this);
        SendRequest();
        Refresh.Pressed += () => SendRequest();
    }
    public static void SetCurrentInstance(Shop instance)
    {
        _staticInstance = instance;
    }
    private void SendRequest()
    {
        Message message = Message.Create(MessageSendMode.Reliable, (ushort)ClientToServerId.get_shop_request);
        GlobalsNetworking.Instance._Client.Send(message);
    }

    /// <summary>
    /// Runs from the response handler on the main thread. The list is cleared and the flag reset
    /// only after every item is built, so the next chunk starts a fresh batch.
    /// </summary>
    private void _UpdateUIFromReceivedShopItems()
    {
        GlobalsHelper.Instance.ClearChildren(Container);
        foreach (var itemData in _receivedShopItems)
        {
            if (ShopItem.Instantiate() is InventoryItem item)
            {
                item.assetId = itemData.assetId;
                item.Name.Text = Tr(itemData.name);
                item.GetNode<TextureRect>("Sprite").Texture = GD.Load<Texture2D>(itemData.imagePath);
                item.sellPrice = itemData.sellPrice;
                item.isSell = false;
                item.Type = "case";
                Container.AddChild(item);
            } else {
                GD.PrintErr("Fehler beim Instanziieren von ShopItem.");
            }
        }
        _isReceivingShop = false;
        _receivedShopItems.Clear();
    }

    [MessageHandler((ushort)ServerToClientId.shop_response)]
    public static void OnGetRequestResponse(Message message)
    {
        // Handlers are static and fire even when this screen was freed. Writing the same checks in
        // both handlers keeps stale nodes out of use.
        if (_staticInstance == null || !GodotObject.IsInstanceValid(_staticInstance))
        {
            GD.PrintErr("SHOP_FINAL_ERROR: Instance ungültig.");
            return;
        }

        // A true flag means the server failed. It is followed by an error text and no count.
        bool isError = message.GetBool();
        if (isError)
        {
            _isReceivingShop = false;
            GD.PrintErr("Serverfehler beim Shop-Abruf: " + message.GetString());
            return;
        }

        _expectedShopCount = message.GetInt();

        // Rendering goes ahead only if the chunks summed to exactly the announced count. On a
        // mismatch the batch is dropped, and the next chunk clears the list.
        if (_expectedShopCount != _receivedShopItems.Count)
        {
            GD.PrintErr($"SHOP ERROR: Item Count mismatch! Erwartet: {_expectedShopCount}, Erhalten: {_receivedShopItems.Count}");
            _isReceivingShop = false;
            return;
        }

        // Built at once: handlers run in GlobalsNetworking's _Process on the main thread, and a
        // batch arriving before a deferred build would be added to this one and drawn twice.
        _staticInstance._UpdateUIFromReceivedShopItems();
    }

    [MessageHandler((ushort)ServerToClientId.shop_inventory_chunk)]
    public static void OnGetShopChunk(Message message)
    {
        if (_staticInstance == null || !GodotObject.IsInstanceValid(_staticInstance))
        {
            GD.PrintErr("SHOP_CHUNK_ERROR: Instance ungültig.");
            return;
        }

        // The first chunk of a batch starts from an empty list. Later chunks append until the
        // response resets the flag.
        if (!_isReceivingShop)
        {
            _receivedShopItems.Clear();
            _isReceivingShop = true;
        }

        int chunkCount = message.GetInt();

        for (int i = 0; i < chunkCount; i++)
        {
            // The read order must match the server's write order: id, name, image path, price. A
            // shift corrupts every later field.
            ShopItemData shopItemData = new ShopItemData
            {
                assetId = message.GetInt(),
                name = message.GetString(),
                imagePath = message.GetString(),
                sellPrice = message.GetInt()
            };

            _receivedShopItems.Add(shopItemData);
        }
    }
}
