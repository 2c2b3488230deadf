using Xunit;

public class SeasonTests
{
	private const string Season = "Game/Tabs/Season", Free = Season + "/active_season/free_items", Premium = Season + "/active_season/premium_items";

	private static string Tier(Play client, string track, int tier) => client.Item(track, $"text=\"{tier}\"", "Tier");

	[Fact]
	public void SeasonShowsBothTracksWithTheirStates()
	{
		using (Play.Server())
		using (var client = Play.Client().Guest())
		{
			string shown = client.Until(Season, "season_name", "Season Zero");
			Assert.DoesNotContain("no_season_label", shown);
			Assert.Contains("buy_premium (Button) text=\"Buy premium pass\"", shown);
			string tier1 = Tier(client, Free, 1), tier2 = Tier(client, Free, 2), tier3 = Tier(client, Free, 3);
			Assert.True(string.CompareOrdinal(tier1, tier2) < 0 && string.CompareOrdinal(tier2, tier3) < 0);
			Assert.Contains("modulate=(1, 1, 1, 0.5)", client.Line(tier1));
			Assert.DoesNotContain("disabled", client.Line(tier1 + "/Button"));
			Assert.Contains("CASE_COMMON_DEFAULT.png", client.Line(tier1 + "/Icon"));
			Assert.Contains("nothing.png", client.Line(tier2 + "/Icon"));
			Assert.Contains("modulate=(0, 0, 0, 1)", client.Line(tier3));
			Assert.Contains("disabled", client.Line(tier3 + "/Button"));
			string premium1 = Tier(client, Premium, 1);
			Assert.Contains("modulate=(0, 0, 0, 1)", client.Line(premium1));
			Assert.Contains("gold.png", client.Line(premium1 + "/Icon"));
		}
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
		client.Do("press " + Tier(client, Free, 1) + "/Button", "wait 1");
		string tier1 = Tier(client, Free, 1);
		Assert.DoesNotContain("modulate", client.Line(tier1));
		Assert.Contains("disabled", client.Line(tier1 + "/Button"));
		Assert.Contains("modulate=(0, 0, 0, 1)", client.Line(Tier(client, Premium, 1)));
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
			client.Do("press " + Season + "/active_season/buy_premium", "wait 0.5");
			Assert.Contains("Nicht genug Gold.", client.Log);
			Assert.DoesNotContain("disabled", client.Line(Season + "/active_season/buy_premium"));
		}
		using (Play.Server(Play.Data(d => d["start_gold"] = 350)))
		using (var client = Play.Client().Guest())
		{
			client.Until(Season, "buy_premium");
			client.Do("press " + Season + "/active_season/buy_premium");
			client.Until("Game/Header", "GoldAmount", "\"50\"");
			client.Until(Premium, "SeasonItem", "modulate=(1, 1, 1, 0.5)");
			Assert.Null(client.Line(Season + "/active_season/buy_premium"));
			Assert.DoesNotContain("disabled", client.Line(Tier(client, Premium, 1) + "/Button"));
		}
	}
}
