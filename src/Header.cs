/*
 * Shows the player's gold, level and XP in a header panel. On ready the panel registers itself as
 * the static target and sends a player-data request. The static Riptide handler passes the
 * server's response to that instance's event, which fills the labels and XP bar.
 */
using Godot;
using Riptide;


public partial class Header : Panel
{
	[Export] private Label GoldAmount;
	[Export] private TextureProgressBar XPBar;
	[Export] private Label LevelText;

	private static Header _staticInstance;

	// Events
	public delegate void PlayerDataResponseReceivedEventHandler(Message message);
	public event PlayerDataResponseReceivedEventHandler PlayerDataReceived;


	public override void _Ready()
	{
		SetCurrentInstance(this);
		
		this.SendPlayerDataRequest();

		this.PlayerDataReceived += onPlayerDataReceived;
	}

	public static void SetCurrentInstance(Header instance)
	{
		_staticInstance = instance;
	}

	private void onPlayerDataReceived(Message message)
	{
		// A leading flag selects the payload: on error only a string follows; otherwise a long and
		// three ints, read in the order the sender wrote them.
		var isError = message.GetBool();

		if (isError)
		{ // PlayerData does not exist, Error message recieved.
			var errMessage = message.GetString();
			
			GD.Print(errMessage);
		}
		else
		{
			long crates = message.GetLong();
			var gold = message.GetInt();
			var xp = message.GetInt();
			var level = message.GetInt();

			GoldAmount.Text = gold.ToString();
			LevelText.Text = $"Lvl {level.ToString()}";

			// The bar spans the current level's 100-XP band: at level 3 it runs from 200 to 300,
			// so 250 XP shows half full.
			XPBar.MinValue = (level - 1) * 100;
			XPBar.MaxValue = level * 100;
			XPBar.Value = xp;
		}
	}

	private void SendPlayerDataRequest()
	{
        Message message = Message.Create(MessageSendMode.Reliable, (ushort)ClientToServerId.GET_PLAYER_DATA);
		
        GlobalsNetworking.Instance._Client.Send(message);
    }

    [MessageHandler((ushort)ServerToClientId.PLAYER_DATA_RESPONSE)]
    public static void GetPlayerData(Message message)
    {
		// IsInstanceValid also rejects a freed node that the static field still points to.
		if(_staticInstance == null || !IsInstanceValid(_staticInstance))
		{ // Might not be on game menu. True error, otherwise.
			GD.PrintErr("HEADER_SCENE ERROR.");

			return;
		}

        _staticInstance.PlayerDataReceived?.Invoke(message);
    }
}
