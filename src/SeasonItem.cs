/*
 * A Godot TextureRect carrying exported Tier, Icon and Button nodes plus tier and track values.
 */
using Godot;

public partial class SeasonItem : TextureRect
{
    [Export] public Label Tier;
    [Export] public TextureRect Icon;
    [Export] public TextureButton Button;
    public int ItemTier { get; set; } = 0;
    public string ItemTrack { get; set; } = "";
}
