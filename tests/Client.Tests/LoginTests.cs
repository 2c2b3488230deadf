/*
 * Runs the server and client hosts to check the login screen: the version reply gating the
 * buttons, sign-up followed by password login, and guest play tied to a device id stored in the
 * user folder.
 */
using System.IO;
using Xunit;

public class LoginTests
{
	[Fact]
	public void VersionCheckUnlocksOrLocksTheButtons()
	{
		using (Play.Server())
		using (var client = Play.Client())
		{
			client.Until("Login", "Login/VersionLabel", "Version: 1.0.0");
			// When the versions match, the label is shown, no button is disabled and there is no
			// error label.
			client.Unlocked();
			Assert.DoesNotContain("disabled", client.Do("tree Login"));
			Assert.Null(client.Line("Login/ErrorLabel"));
		}

		// With the server's version changed, the client shows an error and keeps all three buttons
		// disabled.
		using (Play.Server(Play.Data(d => d["version"] = "0.9.0")))
		using (var client = Play.Client())
		{
			client.Until("Login", "Login/ErrorLabel", "no longer matches");
			foreach (string button in new[] { "BTN_Login", "BTN_Signup", "BTN_Guest" })
				Assert.Contains("disabled", client.Line("Login/" + button));
		}
	}

	[Fact]
	public void SignUpThenLogIn()
	{
		using var server = Play.Server();
		using (var client = Play.Client())
		{
			client.Unlocked();
			// A mail address without a password is refused with a printed message, and the login
			// scene stays.
			client.Do("type Login/Mail spieler@example.org", "press Login/BTN_Signup");
			client.Printed("E-Mail und Passwort angeben.");
			Assert.NotNull(client.Line("Login"));

			client.Do("type Login/Password geheim", "press Login/BTN_Signup");
			client.Until("", "Game (Game)");
		}

		using (var client = Play.Client())
		{
			client.Unlocked();
			// A wrong password is refused, and the right one opens the game.
			client.Do("type Login/Mail spieler@example.org", "type Login/Password falsch", "press Login/BTN_Login");
			client.Printed("Falsches Passwort.");
			Assert.NotNull(client.Line("Login"));

			client.Do("type Login/Password geheim", "press Login/BTN_Login");
			client.Until("", "Game (Game)");
		}
	}

	[Fact]
	public void GuestPlayKeepsItsDeviceAndAccount()
	{
		using var server = Play.Server();
		string user = Play.NewFolder();
		// Both clients get the same user folder, so the second guest run reads the stored device
		// id.
		using (var client = Play.Client(user).Guest())
		{
			client.Until("Game/Header", "Game/Header/GoldAmount", "\"200\"");
			client.Until("Game/Tabs/Shop", "Game/Tabs/Shop/Container/InventoryItem (InventoryItem)");
			client.Do("hover Game/Tabs/Shop/Container/InventoryItem", "press Game/Tabs/Shop/Container/InventoryItem/HoverControl/Sell");
			// One shop purchase takes gold from 200 to 150, and the second run also shows 150, so
			// it is the same account.
			client.Until("Game/Header", "Game/Header/GoldAmount", "\"150\"");
		}
		string id = File.ReadAllText(Path.Combine(user, "device_id.txt"));
		// The stored id must be a lowercase version 4 UUID.
		Assert.Matches("^[0-9a-f]{8}-[0-9a-f]{4}-4[0-9a-f]{3}-[89ab][0-9a-f]{3}-[0-9a-f]{12}$", id);

		using (var client = Play.Client(user).Guest())
			client.Until("Game/Header", "Game/Header/GoldAmount", "\"150\"");
		Assert.Equal(id, File.ReadAllText(Path.Combine(user, "device_id.txt")));
	}
}
