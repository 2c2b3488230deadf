/*
 * Checks the season tab of a guest client against a live server: the order and look of the free
 * and premium tiers, claiming a tier, and buying the premium pass. Each scenario opens its own
 * server and client in using blocks, so both are disposed before the next one starts. Play.Data
 * edits the server data for variants such as no season or more starting gold.
 */
using System.Linq;
using Xunit;

public class SeasonTests
{
	private const string Season = "Game/Tabs/Season", Free = Season + "/active_season/free_items", Premium = Season + "/active_season/premium_items";

	/// <summary>A tier item's lines from one look at its track: the item, then its Tier, Icon and Button.</summary>
	private static string[] Tier(Play client, string track, int tier) => client.Block(track, $"text=\"{tier}\"", "Tier");

	[Fact]
	public void SeasonShowsBothTracksWithTheirStates()
	{
		using (Play.Server())
		using (var client = Play.Client().Guest())
		{
			string shown = client.Until(Season, "season_name", "Season Zero");
			Assert.DoesNotContain("no_season_label", shown);
			Assert.Contains("buy_premium (Button) text=\"Buy premium pass\"", shown);
			string[] tier1 = Tier(client, Free, 1), tier2 = Tier(client, Free, 2), tier3 = Tier(client, Free, 3);
			string order = client.Do("tree " + Free);
			// Each tier path is searched with a trailing space so that it cannot match as the
			// prefix of a longer path, and the three indexes must rise in tree order.
			Assert.True(order.IndexOf(Play.PathOf(tier1[0]) + " ") < order.IndexOf(Play.PathOf(tier2[0]) + " ") && order.IndexOf(Play.PathOf(tier2[0]) + " ") < order.IndexOf(Play.PathOf(tier3[0]) + " "));
			// Indexes follow Tier's summary (0 item, 2 icon, 3 button). Tier 1 is half-transparent
			// with an enabled button, and tier 3 is black with a disabled one.
			Assert.Contains("modulate=(1, 1, 1, 0.5)", tier1[0]);
			Assert.DoesNotContain("disabled", tier1[3]);
			Assert.Contains("CASE_COMMON_DEFAULT.png", tier1[2]);
			Assert.Contains("nothing.png", tier2[2]);
			Assert.Contains("modulate=(0, 0, 0, 1)", tier3[0]);
			Assert.Contains("disabled", tier3[3]);
			string[] premium1 = Tier(client, Premium, 1);
			Assert.Contains("modulate=(0, 0, 0, 1)", premium1[0]);
			Assert.Contains("gold.png", premium1[2]);
		}
		// With the season set to null, the tab must show only the no-season label, without the
		// premium button or the active_season subtree.
		using (Play.Server(Play.Data(d => d["season"] = null)))
		using (var client = Play.Client().Guest())
		{
			string shown = client.Until(Season, "no_season_label", "No season is running");
			Assert.DoesNotContain("buy_premium", shown);
			Assert.DoesNotContain("active_season", shown);
		}
	}

	[Fact]
	public void ClaimingATierGivesItsRewardOnce()
	{
		using var server = Play.Server();
		using var client = Play.Client().Guest();
		client.Do("press " + Play.PathOf(Tier(client, Free, 1)[3]));
		// Tier is called again inside each check because its array comes from one look and does
		// not follow later changes.
		client.Eventually(() => !Tier(client, Free, 1)[0].Contains("modulate"), "Stufe 1 abgeholt");
		client.Eventually(() => Tier(client, Free, 1)[3].Contains("disabled"), "Stufe 1 gesperrt");
		Assert.Contains("modulate=(0, 0, 0, 1)", Tier(client, Premium, 1)[0]);
		client.Do("press Game/Tabs/Cases/Refresh");
		client.Item("Game/Tabs/Cases", "Standard Case");
	}

	[Fact]
	public void PremiumCostsItsPriceAndUnlocksThePremiumTrack()
	{
		using (Play.Server())
		using (var client = Play.Client().Guest())
		{
			client.Until(Season, "buy_premium");
			client.Do("press " + Season + "/active_season/buy_premium");
			client.Printed("Nicht genug Gold.");
			Assert.DoesNotContain("disabled", client.Line(Season + "/active_season/buy_premium"));
		}
		using (Play.Server(Play.Data(d => d["start_gold"] = 350)))
		using (var client = Play.Client().Guest())
		{
			client.Until(Season, "buy_premium");
			client.Do("press " + Season + "/active_season/buy_premium");
			// 350 starting gold minus the 50 shown afterwards puts the premium price at 300.
			client.Until("Game/Header", "GoldAmount", "\"50\"");
			client.Eventually(() => Tier(client, Premium, 1)[0].Contains("modulate=(1, 1, 1, 0.5)"), "Premium-Stufe 1 frei");
			Assert.Null(client.Line(Season + "/active_season/buy_premium"));
			client.Eventually(() => !Tier(client, Premium, 1)[3].Contains("disabled"), "Premium-Knopf frei");
		}
	}
}
