/*
 * Checks client startup against a live server: reaching login, reconnecting once after the server
 * goes away, and the content update that checks a pack against Packs.json and installs it into the
 * user folder.
 */
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

public class StartTests
{
	[Fact]
	public void ConnectsAndConnectsAgainOnceWhenTheServerDrops()
	{
		// This is not in a using block because the server is disposed midway, which must bring up
		// the Connection scene.
		var server = Play.Server();
		using var client = Play.Client();
		client.Until("", "Downloader (Downloader)");
		client.Until("", "Login (Login)");
		server.Dispose();
		client.Until("", "Connection (Connection)");
		using var again = Play.Server();
		client.Until("", "Login (Login)");
		// Exactly one log line of the new server may start with the connection message, so the
		// client must reconnect only once.
		Assert.Single(again.Log.Split('\n'), l => l.StartsWith("Verbindung von"));
	}

	[Fact]
	public void ContentUpdateChecksMountsAndRegistersThePack()
	{
		string content = Play.NewFolder();
		File.Copy(Path.Combine(Play.Bin, "content", "base.zip"), Path.Combine(content, "base.zip"));
		string manifest = File.ReadAllText(Path.Combine(Play.Bin, "content", "Packs.json"));
		var broken = JsonNode.Parse(manifest);
		// The first pack's sha256 becomes 64 characters, the length of a hex SHA-256 digest. The
		// test expects this manifest to end in UPDATE_ERROR with no base.pck written.
		broken["packs"][0]["sha256"] = new string('0', 64);
		File.WriteAllText(Path.Combine(content, "Packs.json"), broken.ToJsonString());
		string user = Play.NewFolder();

		using (Play.Server(content: content))
		using (var client = Play.Client(user))
		{
			client.Until("Downloader", "Downloader/RetryButton (Button)");
			Assert.Contains("text=\"UPDATE_ERROR\"", client.Line("Downloader/TitleLabel"));
			Assert.False(File.Exists(Path.Combine(user, "packs", "base.pck")));

			File.WriteAllText(Path.Combine(content, "Packs.json"), manifest);
			client.Do("press Downloader/RetryButton");
			string done = client.Until("Downloader", "Downloader/TitleLabel", "Update finished");
			Assert.Contains("value=100", Play.Line(done, "Downloader/ProgressBar"));
			Assert.Contains("text=\"Ready\"", Play.Line(done, "Downloader/DetailLabel"));
			client.Until("Login", "Login/BTN_Login", "Log in");
			Assert.True(File.Exists(Path.Combine(user, "packs", "base.pck")));
		}

		// With base.zip gone from the content folder, a client that reuses the same user folder
		// must still reach login, where base.pck from the first run remains.
		File.Delete(Path.Combine(content, "base.zip"));
		using (Play.Server(content: content))
		using (var client = Play.Client(user))
			client.Until("Login", "Login/BTN_Login", "Log in");
	}
}
