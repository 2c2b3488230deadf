using Godot;

public partial class Settings : Control
{
    [Export] Button Save;
    [Export] HSlider BGM_Volume;
    private ConfigFile Config = new();
    public override void _Ready()
    {
        LoadSave();
        Save.Pressed += onSave;
    }

    private void onSave()
    {
        Config.SetValue("AUDIO", "BGM", BGM_Volume.Value);
        Config.Save("user://settings.cfg");
        SetData();
    }
    
    private void LoadSave()
    {
        Config.Load("user://settings.cfg");
        // A missing file or key yields the default 1, full linear volume.
        BGM_Volume.Value = (float)Config.GetValue("AUDIO", "BGM", 1f);

        SetData();
    }

    private void SetData()
    {
        // The slider value is applied as linear gain to bus index 1.
        AudioServer.SetBusVolumeLinear(1, (float)BGM_Volume.Value);
    }
}
