/*
 * Builds and spins a case-opening reel. SetupWithLoot stores the drops dictionary and the rolled
 * skin, then a deferred FillCase lays out 20 random drops, the prize and 3 more random drops. The
 * open button plays the tick sound silently for one frame, then StartCaseOpen tweens the reel so
 * the prize ends centered. While the reel moves, _PhysicsProcess plays a pooled tick for each item
 * crossing the panel center. When the tween finishes or the spin is skipped, OnReelFinished
 * reveals the claim button, which hides the scene and emits CaseFinished with the id and the skin
 * dictionary.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class CaseScene : Node2D
{
    private Godot.Collections.Dictionary _skinResult = new Godot.Collections.Dictionary();

    private int _id;

    private Godot.Collections.Dictionary _drops = new Godot.Collections.Dictionary();

    private Control _prizeItem;

    /// <summary>
    /// Items that have already ticked during this spin. FillCase clears it so the new reel's items
    /// can tick again.
    /// </summary>
    private List<Node> _seenItems = new List<Node>();

    /// <summary>
    /// Players sharing TickPlayer's stream, so up to TickVoices ticks can sound at once.
    /// </summary>
    private List<AudioStreamPlayer> _tickPool = new List<AudioStreamPlayer>();

    private const int TickVoices = 32;
    private Tween _tween;
    /// <summary>
    /// Reel X at the previous physics frame, used to find how far the spin moved.
    /// </summary>
    private float _lastReelX;

    [Signal]
    public delegate void CaseFinishedEventHandler(int @case, Godot.Collections.Dictionary entry);

    [ExportGroup("References")]
    [Export(PropertyHint.None, "")]
    public HBoxContainer Reel { get; set; }

    [Export(PropertyHint.None, "")]
    public PackedScene CaseItem { get; set; }

    [Export(PropertyHint.None, "")]
    public Panel Panel { get; set; }

    [Export(PropertyHint.None, "")]
    public float TextureWidth { get; set; }

    [Export(PropertyHint.None, "")]
    public AudioStreamPlayer TickPlayer { get; set; }

    [Export(PropertyHint.None, "")]
    public Button OpenCaseButton { get; set; }

    [Export(PropertyHint.None, "")]
    public Button GetSkinButton { get; set; }

    [Export(PropertyHint.None, "")]
    public Button SkipButton { get; set; }

    public override void _Ready()
    {
        OpenCaseButton.Pressed += OnOpenCaseClick;
        GetSkinButton.Pressed += OnGetSkinClick;
        SkipButton.Pressed += Skip;
        // Each pooled player copies the stream from TickPlayer, so TickPlayer must have its stream
        // set before the scene is ready.
        for (int i = 0; i < TickVoices; i++)
        {
            AudioStreamPlayer player = new AudioStreamPlayer();
            player.Stream = TickPlayer.Stream;
            AddChild(player);
            _tickPool.Add(player);
        }
    }

    public void SetVisible(bool visible)
    {
        GetNode<CanvasLayer>("CanvasLayer").Visible = visible;
    }

    /// <summary>
    /// Turns the asset's "storage" array of {key, value} dictionaries into one key-to-string map.
    /// Entries that are not dictionaries, or whose key is missing or empty, are skipped, a missing
    /// value becomes "", and a later duplicate key overwrites an earlier one. A missing or
    /// non-array "storage" gives an empty map.
    /// </summary>
    private Godot.Collections.Dictionary StorageMap(Godot.Collections.Dictionary asset)
    {
        Godot.Collections.Dictionary result = new Godot.Collections.Dictionary();
        Variant storageVar;
        if (asset.TryGetValue("storage", out storageVar) && storageVar.VariantType == Variant.Type.Array)
        {
            foreach (Variant item in (Godot.Collections.Array)storageVar)
            {
                if (item.VariantType == Variant.Type.Dictionary)
                {
                    Godot.Collections.Dictionary itemDict = (Godot.Collections.Dictionary)item;
                    string key = itemDict.ContainsKey("key") ? itemDict["key"].AsString() : "";
                    string value = itemDict.ContainsKey("value") ? itemDict["value"].AsString() : "";
                    if (!string.IsNullOrEmpty(key))
                    {
                        result[key] = value;
                    }
                }
            }
        }
        return result;
    }

    private int ParseDropWeight(Godot.Collections.Dictionary dr)
    {
        // The keys are tried in this order. A key whose value is an int, or a string that parses
        // as one, decides the weight. Any other value falls through to the next key, so
        // {"weight":"abc","chance":5} gives 5. With no usable key the weight is 1.
        foreach (string tk in new[] { "weight", "drop_weight", "probability", "chance" })
        {
            if (dr.ContainsKey(tk))
            {
                Variant v = dr[tk];
                if (v.VariantType == Variant.Type.String)
                {
                    if (int.TryParse(v.AsString(), out int num))
                        return num;
                }
                else if (v.VariantType == Variant.Type.Int)
                {
                    return (int)v;
                }
            }
        }
        return 1;
    }

    public void SetupWithLoot(int id, Godot.Collections.Dictionary dropsData)
    {
        _id = id;
        // If "roll" or its "skin" is missing or is not a dictionary, the cast throws and the error
        // is logged. The reel is then not filled, though _drops has already been replaced.
        try
        {
            _drops = dropsData;
            Godot.Collections.Dictionary rollData = (Godot.Collections.Dictionary)dropsData["roll"];
            _skinResult = (Godot.Collections.Dictionary)rollData["skin"];
        }
        catch (Exception err)
        {
            GD.PrintErr("Fehler beim Verarbeiten der Drops-Daten: " + err.Message);
            return;
        }
        // Filling runs deferred, at idle time, rather than inside the caller's frame.
        CallDeferred(MethodName._DeferredFillCase);
    }

    private void _DeferredFillCase()
    {
        FillCase();
    }

    private void OnOpenCaseClick()
    {
        OpenCaseButton.Visible = false;
        OpenCaseButton.Disabled = true;
        SkipButton.Visible = true;
        // The spin starts only after the one-frame warm-up in PrewarmTick.
        PrewarmTick();
    }

    private void OnGetSkinClick()
    {
        SetVisible(false);
        EmitSignal(SignalName.CaseFinished, _id, _skinResult);
    }

    private void Skip()
    {
        // Stopping the tween here also makes _PhysicsProcess treat the jump below as no movement,
        // so items skipped over do not tick.
        if (_tween != null)
        {
            _tween.Kill();
            _tween = null;
        }
        if (_prizeItem == null)
            return;
        // This is the same target as in StartCaseOpen, reached directly without the overshoot.
        // OnReelFinished is then called from here.
        float dropCenter = _prizeItem.GlobalPosition.X - Reel.GlobalPosition.X + _prizeItem.Size.X / 2.0f;
        float targetX = Panel.Size.X / 2.0f - dropCenter;
        Reel.Position = new Vector2(targetX, Reel.Position.Y);
        OnReelFinished();
    }

    public override void _PhysicsProcess(double delta)
    {
        var panelCenterX = Panel.GlobalPosition.X + Panel.Size.X / 2.0f;
        // How far the spin moved the reel since the last physics frame; Skip's jump and the reset
        // for a new case are no spin and count as no movement.
        float step = _tween != null && _tween.IsRunning() ? Reel.Position.X - _lastReelX : 0.0f;
        _lastReelX = Reel.Position.X;

        foreach (Node child in Reel.GetChildren())
        {
            if (child is Control c)
            {
                float center = c.GlobalPosition.X + c.Size.X / 2.0f;
                float before = center - step;
                // An item ticks once when its center comes within 5 pixels of the panel center, or
                // passed it since the last frame, as it does at the fast middle of the spin.
                // _seenItems stops repeats while it lingers there, so at the slow end of the spin
                // a passing item still ticks only once.
                if (Math.Min(center, before) - 5.0f <= panelCenterX && panelCenterX <= Math.Max(center, before) + 5.0f)
                {
                    if (!_seenItems.Contains(c))
                    {
                        _seenItems.Add(c);
                        PlayTick();
                    }
                }
            }
        }
    }

    private async void PrewarmTick()
    {
        TickPlayer.VolumeDb = -60;
        // The tick plays at -60 dB for one frame before the spin. Afterwards the volume is set to
        // 0 dB whatever it was before.
        TickPlayer.Play(0);
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        TickPlayer.Stop();
        TickPlayer.VolumeDb = 0;
        StartCaseOpen();
    }

    private void PlayTick()
    {
        // The first idle player is used. If all are busy, the first player is restarted, cutting
        // off its tick.
        foreach (AudioStreamPlayer p in _tickPool)
        {
            if (!p.Playing)
            {
                p.Play(0);
                return;
            }
        }
        if (_tickPool.Count > 0)
        {
            _tickPool[0].Stop();
            _tickPool[0].Play(0);
        }
    }

    /// <summary>
    /// Missing "Sprite" or "Color" nodes are left untouched. Items are appended to the reel, so the
    /// order of calls is their order on screen.
    /// </summary>
    private Control AddCaseItem(Texture2D tex, string rarity)
    {
        var instance = (Control)CaseItem.Instantiate();
        TextureRect sprite = instance.HasNode("Sprite") ? instance.GetNode<TextureRect>("Sprite") : null;
        TextureRect color = instance.HasNode("Color") ? instance.GetNode<TextureRect>("Color") : null;
        if (sprite != null)
        {
            sprite.Texture = tex;
        }
        if (color != null)
        {
            color.Texture = MakeVerticalGradient(GlobalsHelper.Instance.GetColorByQuality(rarity), GlobalsHelper.Instance.GetSecondColorByQuality(rarity));
        }
        Reel.AddChild(instance);
        return instance;
    }

    private async void FillCase()
    {
        GlobalsHelper.Instance.ClearChildren(Reel);
        _seenItems.Clear();
        GetSkinButton.Visible = false;
        OpenCaseButton.Visible = true;
        OpenCaseButton.Disabled = false;
        // A missing or non-array "drops", or an empty array, leaves the reel empty with the open
        // button showing, and _prizeItem keeps its previous value.
        if (!_drops.ContainsKey("drops") || _drops["drops"].VariantType != Variant.Type.Array)
        {
            GD.Print("ERROR1");
            return;
        }
        Godot.Collections.Array dropsArr = (Godot.Collections.Array)_drops["drops"];
        if (dropsArr.Count == 0)
        {
            GD.Print("ERROR2");
            return;
        }
        var rng = new Random();
        for (int i = 0; i < 20; i++)
        {
            int idx = rng.Next(0, dropsArr.Count);
            var d = (Godot.Collections.Dictionary)dropsArr[idx];
            AddCaseItem(ResourceLoader.Load<Texture2D>(d["local_image_path"].AsString()), d["rarity"].AsString());
        }
        if (_drops.ContainsKey("roll"))
        {
            if (_drops["roll"].VariantType == Variant.Type.Dictionary)
            {
                var roll = (Godot.Collections.Dictionary)_drops["roll"];
                if (roll.ContainsKey("skin"))
                {
                    if (roll["skin"].VariantType == Variant.Type.Dictionary)
                    {
                        _skinResult = (Godot.Collections.Dictionary)roll["skin"];
                    }
                }
            }
        }
        // The prize is the 21st reel child (index 20). The three items added after it fill the
        // space to its right when it stops at the center.
        _prizeItem = AddCaseItem(ResourceLoader.Load<Texture2D>(_skinResult["local_image_path"].AsString()), _skinResult["rarity"].AsString());
        GetSkinButton.Text = GlobalsHelper.Instance.TranslateWeapon(_skinResult["name"].AsString());
        for (int i = 0; i < 3; i++)
        {
            int idx = rng.Next(0, dropsArr.Count);
            var d = (Godot.Collections.Dictionary)dropsArr[idx];
            AddCaseItem(ResourceLoader.Load<Texture2D>(d["local_image_path"].AsString()), d["rarity"].AsString());
        }
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        // The reel is moved back to the start one frame after refilling.
        Reel.Position = Vector2.Zero;
    }

    private async void StartCaseOpen()
    {
        // Positions and sizes are read one frame later, after the reel container has arranged the
        // new items.
        await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame);
        if (_prizeItem == null)
        {
            GD.PrintErr("Private drop item is null, cannot start case open.");
            return;
        }
        // dropCenter is the prize center measured from the reel's left edge. For example, with a
        // panel width of 800 and the prize at x 2000 with width 100, dropCenter is 2050 and
        // targetX is -1650.
        float dropCenter = _prizeItem.GlobalPosition.X - Reel.GlobalPosition.X + _prizeItem.Size.X / 2.0f;
        float targetX = Panel.Size.X / 2.0f - dropCenter;
        _tween = GetTree().CreateTween();
        // The reel first runs 100 pixels past the target (to -1750 in the example) over 6 seconds,
        // then springs back to the target over 0.6 seconds.
        _tween.TweenProperty(Reel, "position:x", targetX - 100.0f, 6)
            .SetTrans(Tween.TransitionType.Quint)
            .SetEase(Tween.EaseType.InOut);
        _tween.TweenProperty(Reel, "position:x", targetX, 0.6)
            .SetTrans(Tween.TransitionType.Elastic)
            .SetEase(Tween.EaseType.Out);
        _tween.Finished += OnReelFinished;
    }

    private void OnReelFinished()
    {
        SkipButton.Visible = false;
        // The reveal stinger uses the rolled skin's rarity.
        GlobalsMusicDirector.Instance.RevealStinger(_skinResult["rarity"].AsString());
        GetSkinButton.Visible = true;
    }

    private GradientTexture2D MakeVerticalGradient(Color colFrom, Color colTo)
    {
        GradientTexture2D tex = new GradientTexture2D();
        Gradient grad = new Gradient();
        // Points 0 and 1 are recolored and pinned to offsets 0 and 1.
        grad.SetColor(0, colFrom);
        grad.SetOffset(0, 0.0f);
        grad.SetColor(1, colTo);
        grad.SetOffset(1, 1.0f);
        tex.Gradient = grad;
        tex.Fill = GradientTexture2D.FillEnum.Linear;
        // Filling from (0,1) to (0,0) puts colFrom at the bottom and colTo at the top of the
        // 64x256 texture.
        tex.FillFrom = new Vector2(0, 1);
        tex.FillTo = new Vector2(0, 0);
        tex.Width = 64;
        tex.Height = 256;
        return tex;
    }
}
