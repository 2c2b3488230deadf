/*
 * Shows one collection entry: its translated name, a progress bar, a claim button and a row of
 * skin icons. UpdateUI draws from CollectionData and Skins, and when Skins is empty it hands off
 * to RequestSkins. RequestSkins either copies skins from the static cache in Collection and reruns
 * UpdateUI, or sends message 20 with the collection id. ClaimReward sends message 21 with the same
 * id. CollectionData must be set before UpdateUI runs or the button is pressed.
 */
using Godot;
using System.Collections.Generic;

public partial class CollectionItem : HBoxContainer
{
    [Export] public HBoxContainer ItemHolder { get; set; }
    [Export] public PackedScene Item { get; set; }
    [Export] public Label CName { get; set; }
    [Export] public TextureProgressBar CProgress { get; set; }
    [Export] public Button ClaimButton { get; set; }
    
    public Collection.CollectionData CollectionData { get; set; }
    public List<Collection.SkinDetail> Skins { get; set; } = new List<Collection.SkinDetail>();
    public Collection ParentControl { get; set; }
    
    // CLIENT-SIDE FLAG
    private bool _isClaiming = false;

    public override void _Ready()
    {
        if (ClaimButton != null)
            ClaimButton.Pressed += ClaimReward;
    }

    public void UpdateUI()
    {
        if (CollectionData == null) return;

        CName.Text = TranslationServer.Translate(CollectionData.Name);
        CProgress.MinValue = 0;
        CProgress.MaxValue = CollectionData.TotalItems;
        // A claimed collection shows a full bar whatever it owns: TotalItems 10, OwnedItems 7 and
        // Claimed gives 10 of 10.
        CProgress.Value = CollectionData.Claimed ? CollectionData.TotalItems : CollectionData.OwnedItems;
        
        bool isReady = CollectionData.Done && !CollectionData.Claimed;

        // The button appears once the collection is done and stays enabled only until it is
        // claimed.
        ClaimButton.Visible = CollectionData.Done;
        ClaimButton.Disabled = !isReady;

        if (CollectionData.TotalItems > 0)
        {
            if (Skins.Count == 0)
            {
                // Returns before any icon is built; the icons appear on a later UpdateUI call once
                // Skins is filled.
                RequestSkins();
                return;
            }

            if (ItemHolder != null)
            {
                // Old icons are cleared first so repeated UpdateUI calls do not stack duplicates.
                foreach (Node child in ItemHolder.GetChildren()) child.QueueFree();
            }

            foreach (var skin in Skins)
            {
                if (Item != null && ItemHolder != null)
                {
                    GD.Print(skin);
                    var itemInstance = Item.Instantiate<TextureRect>();
                    itemInstance.Texture = ResourceLoader.Load<Texture2D>(skin.LocalImagePath);
                    
                    bool isCollected = skin.QtyOwned > 0 || CollectionData.Claimed;
                    // Skins not owned are drawn at a third of full opacity, unless the collection
                    // is claimed.
                    itemInstance.Modulate = isCollected ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0.33f);
                    
                    ItemHolder.AddChild(itemInstance);
                }
            }
        }
    }

    private void ClaimReward()
    {
        // The flag blocks a second send while the button state has not yet caught up.
        if (ClaimButton.Disabled || CollectionData.Claimed || _isClaiming) return;
        
        _isClaiming = true;
        ClaimButton.Visible = false; // Immediate UI feedback
        
        // Message 21 carries only the collection id.
        Riptide.Message message = Riptide.Message.Create(Riptide.MessageSendMode.Reliable, (ushort)21);
        message.AddInt(CollectionData.Id);
        GlobalsNetworking.Instance._Client.Send(message);
        GD.Print($"Sending Claim request for Collection ID: {CollectionData.Id}");
    }

    public void RequestSkins()
    {
        // A cache hit sets Skins and calls UpdateUI again, which then builds the icons; cached
        // details without skins leave nothing to build.
        if (Collection.CachedCollectionDetails.TryGetValue(CollectionData.Id, out var cachedData))
        {
            this.Skins = cachedData.Skins;
            if (Skins.Count > 0)
                UpdateUI();
        }
        else
        {
            Riptide.Message message = Riptide.Message.Create(Riptide.MessageSendMode.Reliable, (ushort)20);
            message.AddInt(CollectionData.Id);
            GlobalsNetworking.Instance._Client.Send(message);
        }
    }
}
