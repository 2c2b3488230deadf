/*
 * Sets the node names of five exported controls to their translated titles when this node becomes
 * ready.
 */
using Godot;

public partial class TranslationHelper : Node
{
	[Export] private Control Skins;
	[Export] private Control Cases;
	[Export] private Control Shop;
	[Export] private Control Season;
	[Export] private Control Settings;

	public override void _Ready()
	{
		// Each exported control must be assigned in the editor before this runs.
		Skins.Name = Tr("SKINS");
		Cases.Name = Tr("CASES");
		Shop.Name = Tr("SHOP");
		Season.Name = Tr("SEASON");
		Settings.Name = Tr("SETTINGS");
	}
}
