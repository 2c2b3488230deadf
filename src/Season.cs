/*
 * Drives a season-pass screen over a Riptide client. It asks the server for the current season,
 * then for its tier list, and fills free and premium reward columns from the answers. Static
 * message handlers route each server reply to the instance last registered in _Ready. The season
 * reply feeds onRequestReceived, which sends the tier request. Tier rows arrive in chunks, are
 * collected in a static list, and are drawn only once a final message confirms their count. Claims
 * and premium purchases are separate messages, and their replies start a delayed refresh that
 * waits for any tier transfer in progress.
 */
using Godot;
using System;
using System.Collections.Generic;
using Riptide;
using System.Text.Json;
using System.Threading.Tasks;
using System.Linq;

public partial class Season : Control
{
    /// <summary>
    /// One tier row as read from a chunk message, holding the claim flags for both tracks and the
    /// reward of each.
    /// </summary>
    private struct ReceivedTierData
    {
        public int Tier;
        public bool FreeClaimed;
        public bool PremiumClaimed;
        public bool FreeClaimable;
        public bool PremiumClaimable;
        public bool RequiresPremium;
        public RewardData FreeReward;
        public RewardData PremiumReward;
    }
    [Export] private Button Refresh;
    [Export] private Label no_season_label;
    [Export] private Control active_season;
    [ExportCategory("Active Season")]
    [Export] private Label season_name;

    [Export] private PackedScene season_item;
    [Export] private VBoxContainer free_items;
    [Export] private VBoxContainer premium_items;
    [Export] private Button buy_premium;
    /// <summary>
    /// Fallback icon for tiers whose reward has no item or no icon path.
    /// </summary>
    private Texture2D nothing = ResourceLoader.Load<Texture2D>("res://Assets/Sprites/UI/nothing.png");
    /// <summary>
    /// Static because the static message handlers fill it; it gathers chunked tier rows until the
    /// final tier message draws and clears them.
    /// </summary>
    private static List<ReceivedTierData> _receivedTiers = new List<ReceivedTierData>();
    /// <summary>
    /// Set by the first chunk of a transfer so that chunk can clear rows left over from before; the
    /// final tier message resets it, error or not.
    /// </summary>
    private static bool _isReceivingTiers = false;
    /// <summary>
    /// Keeps SafeSendRequest from starting overlapping refreshes; only the final tier message
    /// clears it.
    /// </summary>
    private static bool _isRefreshing = false;
    private bool _hasPremium = false;

    /// <summary>
    /// Target of every static message handler; whichever instance ran _Ready last receives the
    /// replies.
    /// </summary>
    private static Season _staticInstance;

    public override void _Ready()
    {
        // Registered before the null checks. If the early return below is taken, RequestReceived
        // has no subscriber, and season replies are dropped by the null-conditional invoke.
        SetCurrentInstance(this);

        if (no_season_label == null || active_season == null)
        {
            return;
        }

        // Both panels stay hidden until the season reply decides which one to show.
        no_season_label.Visible = false;
        active_season.Visible = false;
        if(buy_premium != null)
        {
            buy_premium.Pressed += OnPremiumBuyButtonPressed;
        }
        // The season reply leads on to the tier request, so this one request loads the whole
        // screen; Refresh repeats the same chain.
        SendRequest();
        RequestReceived += onRequestReceived;
        
        Refresh.Pressed += () =>
        {
            SendRequest();
        };
    }

    private async void OnPremiumBuyButtonPressed()
    {
        // Stays disabled until the purchase reply arrives. Only a failed purchase re-enables it; a
        // successful one hides it through the refreshed season data.
        if(buy_premium != null) buy_premium.Disabled = true;
        await SendPremiumBuyRequestAsync();
    }

    private async Task SendPremiumBuyRequestAsync()
    {
        Message message = Message.Create(MessageSendMode.Reliable, 16);
        GlobalsNetworking.Instance._Client.Send(message);
        await Task.Delay(100);
    }


    public delegate void RequestResponseReceivedEventHandler(Message message);
    public delegate void RequestResponseTiersReceivedEventHandler(Message message);

    public event RequestResponseReceivedEventHandler RequestReceived;
    public event RequestResponseTiersReceivedEventHandler RequestTiersReceived;

    /// <summary>
    /// Reads the season reply in exactly the order its fields were written. A leading true means
    /// there is no active season; then nothing more is read and no tier request is sent.
    /// </summary>
    private void onRequestReceived(Message message)
    {
        if(message.GetBool())
        {
            if (no_season_label != null) no_season_label.Visible = true;
            if (buy_premium != null) buy_premium.Visible = false;
            return;
        }
        if (active_season != null)
        {
            active_season.Visible = true;
        }
        if (no_season_label != null)
        {
            no_season_label.Visible = false;
        }

        // Unused fields must still be read to move the message cursor forward to the premium flag
        // and the day list.
        message.GetInt();  // season_id
        message.GetString(); // name
        string seasonName = message.GetString(); // season name
        message.GetString(); // starts_at
        message.GetString(); // ends_at
        message.GetInt(); // duration_days
        message.GetInt(); // current day
        message.GetInt(); // current tier
        _hasPremium = message.GetBool(); // has season pass
        message.GetInt();
        message.GetInt();

        // Day list: a count followed by that many int and string pairs, all skipped.
        var days = message.GetInt();
        for (int i = 0; i < days; i++)
        {
            message.GetInt();
            message.GetString();
        }

        // Tr treats the season name as a translation key and returns the raw text when no
        // translation matches.
        if (season_name != null) season_name.Text = Tr(seasonName);
        
        if (buy_premium != null)
        {
            // Pass owners can neither see nor press the buy button.
            buy_premium.Disabled = _hasPremium;   
            buy_premium.Visible = !_hasPremium;
        }
        // Tiers are requested only after a season reply with an active season.
        SendTierRequest();
    }

    public static void SetCurrentInstance(Season instance)
    {
        _staticInstance = instance;
    }

    private void SendRequest()
    {
        Message message = Message.Create(MessageSendMode.Reliable, 13);
        GlobalsNetworking.Instance._Client.Send(message);
    }

    private void SendTierRequest()
    {
        Message message = Message.Create(MessageSendMode.Reliable, 14);
        GlobalsNetworking.Instance._Client.Send(message);
    }

    /// <summary>
    /// Forwards message 10 to the RequestReceived subscribers of the registered instance.
    /// </summary>
    [MessageHandler(10)]
    public static void OnGetRequestResponse(Message message)
    {
        if (_staticInstance == null || !IsInstanceValid(_staticInstance))
        {
            GD.PrintErr("HEADER_SCENE ERROR.");
            return;
        }

        _staticInstance.RequestReceived?.Invoke(message);
    }

    /// <summary>
    /// Final message of a tier transfer. For example, three chunks of 10 rows followed by a count
    /// of 30 get drawn. A count of 31 only logs a mismatch, and the rows stay in the list until the
    /// first chunk of the next transfer clears them.
    /// </summary>
    [MessageHandler(11)]
    public static void OnGetRequestTiersResponse(Message message)
    {
        if (_staticInstance == null || !IsInstanceValid(_staticInstance))
        {
            GD.PrintErr("SEASON SCENE ERROR.");
            return;
        }

        // Both flags are reset on error and on success, so a new transfer and a new refresh can
        // start.
        if(message.GetBool()) // is_error
        {
            GD.PrintErr("Tier Data Finalization Error received.");
            _isReceivingTiers = false;
            _isRefreshing = false;
            return;
        }
        int tiers = message.GetInt();
        if(_receivedTiers.Count == tiers)
        {
            _staticInstance.onRequestTiersReceived(tiers);
        }
        else
        {
            GD.PrintErr($"Tier count mismatch. Expected {tiers}, got {_receivedTiers.Count}.");
        }

        _isReceivingTiers = false;

        _isRefreshing = false;
    }

    /// <summary>
    /// Each chunk appends rows; only the first chunk of a transfer, detected by _isReceivingTiers
    /// being false, clears the list.
    /// </summary>
    [MessageHandler(12)]
    public static void OnGetRequestTierChunkResponse(Message message)
    {
        if (_staticInstance == null || !IsInstanceValid(_staticInstance))
        {
            GD.PrintErr("SEASON SCENE ERROR.");
            return;
        }

        if (!_isReceivingTiers)
        {
            _receivedTiers.Clear();
            _isReceivingTiers = true;
        }

        _staticInstance.ReadTierChunk(message);
    }

    [MessageHandler(13)]
    public static void OnClaimResponse(Message message)
    {
        if (_staticInstance == null || !IsInstanceValid(_staticInstance))
        {
            GD.PrintErr("CLAIM RESPONSE ERROR.");
            return;
        }

        // Whatever the result, the screen reloads so the claim state shown matches the server.
        if (message.GetBool()) // is_error
        {
            string err = message.GetString();
            GD.PrintErr("CLAIM FEHLGESCHLAGEN: " + err);
        }
        else
        {
            GD.Print("Claim erfolgreich. UI wird aktualisiert...");
        }

        _staticInstance.SafeSendRequest();
    }

    [MessageHandler(14)]
    public static void OnPremiumBuyResponse(Message message)
    {
        if (_staticInstance == null || !IsInstanceValid(_staticInstance))
        {
            return;
        }

        // A failed purchase re-enables the button for another try; success reloads the season
        // data, which hides the button once the pass is owned.
        if (message.GetBool())
        {
            string err = message.GetString();
            GD.PrintErr("PREMIUM KAUF FEHLGESCHLAGEN: " + err);
            if (_staticInstance.buy_premium != null) _staticInstance.buy_premium.Disabled = false;
        }
        else
        {
            GD.Print("Premium-Kauf erfolgreich. UI wird aktualisiert...");
            _staticInstance.SafeSendRequest();
        }
    }

    /// <summary>
    /// Reads a row count, then for each row an int tier, five bools in field order and two rewards;
    /// this order must match the sender exactly.
    /// </summary>
    private void ReadTierChunk(Message message)
    {
        int count = message.GetInt();

        for (int i = 0; i < count; i++)
        {
            ReceivedTierData data = new ReceivedTierData();
            data.Tier = message.GetInt();
            data.FreeClaimed = message.GetBool();
            data.PremiumClaimed = message.GetBool();
            data.FreeClaimable = message.GetBool();
            data.PremiumClaimable = message.GetBool();
            data.RequiresPremium = message.GetBool();
            data.FreeReward = ReadReward(message);
            data.PremiumReward = ReadReward(message);
            _receivedTiers.Add(data);
        }
    }

    /// <summary>
    /// Rebuilds both columns from scratch sorted by tier, so the order in which chunks arrive does
    /// not matter.
    /// </summary>
    private void onRequestTiersReceived(int totalTiers)
    {
        if (free_items == null || premium_items == null || season_item == null)
        {
            return;
        }

        // Old items are removed first, so each refresh replaces the columns instead of appending
        // to them.
        GlobalsHelper.Instance.ClearChildren(free_items);
        GlobalsHelper.Instance.ClearChildren(premium_items);

        foreach (var tierData in _receivedTiers.OrderBy(t => t.Tier))
        {
            CreateTierItem(free_items, season_item, nothing,
                tierData.Tier, "free",
                tierData.FreeReward, tierData.FreeClaimed, tierData.FreeClaimable);

            CreateTierItem(premium_items, season_item, nothing,
                tierData.Tier, "premium",
                tierData.PremiumReward, tierData.PremiumClaimed, tierData.PremiumClaimable);
        }

        // Rows are dropped once drawn, so a later finalization without new chunks would report a
        // count mismatch.
        _receivedTiers.Clear();
    }

    private struct RewardData
    {
        public bool HasItem;
        public string Type;
        public int Id;
        public int Qty;
        public string Name;
        public string IconPath;
    }

    /// <summary>
    /// An item reward carries type, id, quantity, name and icon path after the HasItem flag; an
    /// empty reward is only the flag.
    /// </summary>
    private RewardData ReadReward(Message message)
    {
        RewardData reward = new RewardData();
        reward.HasItem = message.GetBool();
        if (reward.HasItem)
        {
            reward.Type = message.GetString();
            reward.Id = message.GetInt();
            reward.Qty = message.GetInt();
            reward.Name = message.GetString();
            reward.IconPath = message.GetString();
        }
        else
        {
            // An empty path makes CreateTierItem use the default texture.
            reward.IconPath = "";
        }
        return reward;
    }

    /// <summary>
    /// Builds one reward cell for a tier on the given track and sets its button and tint from the
    /// claim flags.
    /// </summary>
    private void CreateTierItem(VBoxContainer container, PackedScene itemScene, Texture2D defaultTexture, int tier, string track, RewardData reward, bool isClaimed, bool isClaimable)
    {
        // Scenes whose root is not a SeasonItem are skipped without notice.
        var tierItem = itemScene.Instantiate() as SeasonItem;
        if (tierItem == null) return;

        tierItem.ItemTier = tier;
        tierItem.ItemTrack = track;
        if (tierItem.Tier != null) tierItem.Tier.Text = tier.ToString();

        if (tierItem.Icon != null)
        {
            if (reward.HasItem && !string.IsNullOrEmpty(reward.IconPath))
            {
                tierItem.Icon.Texture = ResourceLoader.Load<Texture2D>(reward.IconPath);
            }
            else
            {
                tierItem.Icon.Texture = defaultTexture;
            }
        }

        // The button is set only when Icon also exists. Claimable and unclaimed gives an enabled
        // button at half alpha. Claimed gives a disabled button at full colour. Not claimable with
        // an item and unclaimed is blacked out. Not claimable with no item keeps the scene's tint.
        if (tierItem.Icon != null && tierItem.Button != null)
        {
            tierItem.Button.Disabled = true;
            if (isClaimable)
            {
                if (isClaimed)
                {
                    tierItem.Button.Disabled = true;
                    tierItem.Modulate = new Color(1, 1, 1, 1f);
                }
                else
                {
                    tierItem.Button.Disabled = false;
                    tierItem.Modulate = new Color(1, 1, 1, 0.5f);
                }
            }
            else
            {
                if(reward.HasItem)
                {
                    tierItem.Button.Disabled = true;
                    tierItem.Modulate = new Color(0, 0, 0, 1f);
                }
                if (isClaimed)
                {
                    tierItem.Button.Disabled = true;
                    tierItem.Modulate = new Color(1, 1, 1, 1f);
                }
            }
            // Only enabled buttons get a claim handler, so locked or already claimed cells cannot
            // send a claim.
            if (!tierItem.Button.Disabled)
            {
                tierItem.Button.Pressed += async () => 
                {
                    // The claim is followed by a direct reload here, and OnClaimResponse starts
                    // another through SafeSendRequest.
                    await SendClaimRequestAsync(tierItem.ItemTier, tierItem.ItemTrack);
                    SendRequest();
                };
            }
        }
        container.AddChild(tierItem);
    }

    private async Task SendClaimRequestAsync(int tier, string track)
    {
        // The payload is the tier number and the track string, "free" or "premium".
        Message message = Message.Create(MessageSendMode.Reliable, 15);
        message.AddInt(tier);
        message.AddString(track);
        GlobalsNetworking.Instance._Client.Send(message);
        await Task.Delay(100);
    }

    /// <summary>
    /// Merges refreshes: while one is pending, later calls return at once. It waits 50 ms, then
    /// polls every 50 ms while a tier transfer runs, giving up after 1000 ms (20 polls), and sends
    /// the season request either way.
    /// </summary>
    private async void SafeSendRequest()
    {
        if (_isRefreshing) return;
        _isRefreshing = true;
        await Task.Delay(50);

        int timeout = 1000;
        while (_isReceivingTiers && timeout > 0)
        {
            await Task.Delay(50);
            timeout -= 50;
        }

        if (timeout <= 0 && _isReceivingTiers)
        {
            GD.PrintErr("SafeSendRequest: Timeout beim Warten auf _isReceivingTiers.");
        }

        SendRequest();
    }
}
