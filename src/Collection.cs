/*
 * Runs the client-side collection panel. Showing the panel clears earlier results and asks the
 * server for the collection list. Static Riptide handlers then decompress JSON chunks and gather
 * them on the one registered instance. Once the expected chunk count arrives, they rebuild the
 * item list on the main thread through CallDeferred. Detail responses are cached per collection id
 * and pushed into the matching item, while claim responses run the show handler again to refetch.
 * The handlers reach the node through the static instance set in _Ready, so _Ready must run before
 * server messages arrive.
 */
using Godot;
using Riptide;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

public partial class Collection : Control
{
    [Export] private TextureButton CollectionShow;
    [Export] private CanvasLayer CollectionControl;
    [Export] private VBoxContainer CollectionHolder;
    [Export] private TextureButton CloseButton;

    /// <summary>
    /// Expected chunk count, taken from the first chunk of a load; zero means no chunk has arrived
    /// since the last reset.
    /// </summary>
    private int _totalChunks;
    private int _receivedChunks;

    /// <summary>
    /// Holds collections from every chunk of the current load until the list is built, then is
    /// emptied.
    /// </summary>
    private readonly List<CollectionData> _allReceivedCollections = [];
    /// <summary>
    /// Static, so cached details outlive the panel being hidden; keyed by collection id, and a
    /// newer response replaces the older one.
    /// </summary>
    public static readonly Dictionary<int, CollectionDetailsResponse> CachedCollectionDetails = [];

    /// <summary>
    /// Gives the static message handlers a path to the live node; the last node to run _Ready wins.
    /// </summary>
    private static Collection _staticInstance;

    public override void _Ready()
    {
        CollectionShow.Pressed += () => CollectionControl.Visible = true;
        CloseButton.Pressed += () => CollectionControl.Visible = false;
        // VisibilityChanged fires on both show and hide, and the handler acts only on show.
        CollectionControl.VisibilityChanged += onVisibilityChanged;
        _staticInstance = this;
    }

    private void onVisibilityChanged()
    {
        if (CollectionControl.Visible)
        {
            // Counters are reset before sending so that counts from an earlier load cannot make
            // this load finish early.
            _totalChunks = 0;
            _receivedChunks = 0;
            _allReceivedCollections.Clear();
            GlobalsHelper.Instance.ClearChildren(CollectionHolder);

            Message message = Message.Create(MessageSendMode.Reliable, (ushort)ClientToServerId.CollectionGet);
            GlobalsNetworking.Instance._Client.Send(message);
        }
    }

    [MessageHandler((ushort)ServerToClientId.CollectionGet)]
    public static void GetCollectionData(Message message)
    {
        if (_staticInstance == null) return;

        int chunkCount = message.GetInt();
        // These two ints are read and dropped so the read position reaches the byte payload.
        _ = message.GetInt();
        _ = message.GetInt();
        byte[] received = message.GetBytes();

        string json;
        try { json = GlobalsHelper.DecompressString(received); }
        catch (Exception ex) { GD.PrintErr($"Failed to decompress loot JSON: {ex}"); return; }

        // Only the first chunk sets the total; for example, with 3 chunks the list is rebuilt when
        // the third one is counted.
        if (_staticInstance._totalChunks == 0) _staticInstance._totalChunks = chunkCount;

        try
        {
            var chunkData = JsonSerializer.Deserialize<List<CollectionData>>(json);
            if (chunkData != null)
                _staticInstance._allReceivedCollections.AddRange(chunkData);

            // A chunk that fails to deserialize throws before this line and is never counted, so
            // that load never reaches the total; a chunk that yields null still counts.
            _staticInstance._receivedChunks++;

            if (_staticInstance._receivedChunks >= _staticInstance._totalChunks)
                _staticInstance.CallDeferred(nameof(UpdateCollectionUI));
        }
        catch (Exception ex) { GD.PrintErr("COLLECTION CHUNK JSON ERROR: " + ex.Message); }
    }

    [MessageHandler((ushort)ServerToClientId.CollectionDetailsResponse)]
    public static void OnCollectionDetailsResponse(Message message)
    {
        int collectionId = message.GetInt();
        bool hasError = message.GetBool();
        byte[] received = message.GetBytes();

        string json;
        try { json = GlobalsHelper.DecompressString(received); }
        catch (Exception ex) { GD.PrintErr($"Failed to decompress loot JSON: {ex}"); return; }

        if (hasError)
        {
            GD.PrintErr($"COLLECTION {collectionId} DETAILS ERROR: {json}");
            return;
        }

        try
        {
            var response = JsonSerializer.Deserialize<CollectionDetailsResponse>(json);
            if (response != null)
            {
                // Caches the details before the deferred refresh, so UpdateSingleCollectionItem
                // can read them.
                CachedCollectionDetails[collectionId] = response;
                // If no shown item has this id, the refresh does nothing, but the cache entry
                // remains.
                _staticInstance.CallDeferred(nameof(UpdateSingleCollectionItem), collectionId);
                GD.Print($"Cached details for Collection ID {collectionId}. Total skins: {response.Skins.Count}");
            }
        }
        catch (Exception ex)
        {
            GD.PrintErr($"COLLECTION DETAILS JSON ERROR for ID {collectionId}: {ex.Message}");
        }
    }

    [MessageHandler((ushort)ServerToClientId.CollectionClaimResponse)]
    public static void OnCollectionClaimResponse(Message message)
    {
        bool hasError = message.GetBool();
        string msg = message.GetString();

        // Running the show handler again refetches the whole list when the panel is visible; when
        // it is hidden, nothing happens.
        if (_staticInstance != null)
            _staticInstance.CallDeferred(nameof(onVisibilityChanged));

        if (hasError)
            GD.PrintErr("CLAIM ERROR: " + msg);
        else
            GD.Print("Collection successfully claimed! Reward data: " + msg);
    }

    private void UpdateCollectionUI()
    {
        GlobalsHelper.Instance.ClearChildren(CollectionHolder);

        foreach (var data in _allReceivedCollections)
        {
            // CacheMode.Reuse returns the already loaded scene, so loading once per item does not
            // reread it.
            var scene = ResourceLoader.Load<PackedScene>("res://Assets/Prefabs/collection_item.tscn", null, ResourceLoader.CacheMode.Reuse);
            if (scene != null)
            {
                var child = scene.Instantiate<CollectionItem>();
                // Data and parent are set before the node enters the tree, and UpdateUI runs after
                // AddChild.
                child.CollectionData = data;
                child.ParentControl = this;
                CollectionHolder.AddChild(child);
                child.UpdateUI();
            }
        }
        // Emptying the buffer leaves the next load starting from nothing.
        _allReceivedCollections.Clear();
    }

    public void UpdateSingleCollectionItem(int collectionId)
    {
        CollectionItem item = FindCollectionItemById(collectionId);
        if (item != null)
        {
            // Skins are set only when details are cached, but the item is redrawn either way.
            if (CachedCollectionDetails.TryGetValue(collectionId, out var details))
                item.Skins = details.Skins;

            item.UpdateUI();
        }
    }

    /// <summary>
    /// Scans children in order and returns the first item whose data id matches, or null if there
    /// is none; children without data are skipped.
    /// </summary>
    public CollectionItem FindCollectionItemById(int id)
    {
        if (CollectionHolder == null) return null;
        foreach (Node child in CollectionHolder.GetChildren())
        {
            if (child is CollectionItem item && item.CollectionData != null && item.CollectionData.Id == id)
                return item;
        }
        return null;
    }

    /// <summary>
    /// JSON shapes whose snake_case keys are mapped to properties through JsonPropertyName.
    /// </summary>
    public class SkinDetail
    {
        [JsonPropertyName("skin_id")] public int SkinId { get; set; }
        [JsonPropertyName("name")] public string Name { get; set; } = "";
        [JsonPropertyName("local_image_path")] public string LocalImagePath { get; set; } = "";
        [JsonPropertyName("sell_price")] public decimal SellPrice { get; set; }
        [JsonPropertyName("rarity")] public string Rarity { get; set; } = "";
        [JsonPropertyName("qty_owned")] public int QtyOwned { get; set; }
    }

    public class CollectionDetailsResponse
    {
        [JsonPropertyName("collection_id")] public int CollectionId { get; set; }
        [JsonPropertyName("skins")] public List<SkinDetail> Skins { get; set; } = [];
    }

    public class ClaimInfo
    {
        [JsonPropertyName("claimed")] public bool Claimed { get; set; }
        /// <summary>
        /// Null when the JSON value is null or the key is missing.
        /// </summary>
        [JsonPropertyName("completed_at")] public DateTime? CompletedAt { get; set; }
    }


    public class CollectionData
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("code")] public string Code { get; set; } = "";
        [JsonPropertyName("name")] public string Name { get; set; } = "";
        [JsonPropertyName("description")] public string Description { get; set; } = "";
        [JsonPropertyName("reward_case_id")] public int RewardCaseId { get; set; }
        [JsonPropertyName("reward_qty")] public int RewardQty { get; set; }
        [JsonPropertyName("auto_claim")] public bool AutoClaim { get; set; }
        [JsonPropertyName("total_items")] public int TotalItems { get; set; }
        [JsonPropertyName("owned_items")] public int OwnedItems { get; set; }
        [JsonPropertyName("done")] public bool Done { get; set; }
        [JsonPropertyName("claimed")] public bool Claimed { get; set; }
        [JsonPropertyName("completed_at")] public DateTime? CompletedAt { get; set; }
    }

    public class CollectionChunk
    {
        [JsonPropertyName("collections")] public List<CollectionData> Collections { get; set; } = [];
    }
}
