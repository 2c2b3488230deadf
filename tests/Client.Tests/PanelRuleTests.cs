/*
 * Checks the season tracks, the premium purchase and the collection panels in-process: handlers
 * get hand-built messages, and frames are run so that deferred changes apply. One test swaps in a
 * Riptide client connected to a local listener, so it can read which message the game sends.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Godot;
using Xunit;

public class PanelRuleTests
{
	/// <summary>
	/// Each tier in these messages is an int followed by seven booleans.
	/// </summary>
	private static Riptide.Message Tiers(params int[] tiers)
	{
		Riptide.Message m = InProcess.Msg().AddInt(tiers.Length);
		foreach (int tier in tiers)
			m.AddInt(tier).AddBool(false).AddBool(false).AddBool(true).AddBool(false).AddBool(true).AddBool(false).AddBool(false);
		return m;
	}

	[Fact]
	public void TierTotalThatDoesNotMatchLeavesTheTracks()
	{
		var free = InProcess.Node<Node>("/root/Game/Tabs/SEASON/active_season/free_items");
		Season.OnGetRequestTierChunkResponse(Tiers(1, 2));
		Season.OnGetRequestTiersResponse(InProcess.Msg().AddBool(false).AddInt(2));
		InProcess.Frames(1);
		Node[] shown = InProcess.Live(free);
		// Two tiers against a total of 2 fill the free track.
		Assert.Equal(2, shown.Length);

		Season.OnGetRequestTierChunkResponse(Tiers(3));
		Season.OnGetRequestTiersResponse(InProcess.Msg().AddBool(false).AddInt(3));
		InProcess.Frames(1);
		// One tier against a total of 3 does not match, so the same two nodes remain.
		Assert.Equal(shown, InProcess.Live(free));
	}

	[Fact]
	public void TierBatchErrorLetsTheNextPremiumBuyRefreshTheSeason()
	{
		// Running a frame first boots the shared tree, whose startup sets its own client; swapping
		// before that would be overwritten.
		InProcess.Frames(1);
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		// The previous client is kept and put back in finally, so later tests get the unconnected
		// client again.
		Riptide.Client before = GlobalsNetworking.Instance._Client, client = new("TEST");
		client.Connect("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
		using NetworkStream server = listener.AcceptTcpClient().GetStream();
		server.ReadTimeout = 1000;
		GlobalsNetworking.Instance._Client = client;
		ushort Sent()
		{
			// Polls up to 200 times, running a frame and sleeping 10 ms each time so the client
			// gets to send, then reads one frame and returns its id.
			for (int i = 0; i < 200 && !server.DataAvailable; i++) { InProcess.Frames(1); Thread.Sleep(10); }
			return Riptide.Message.ReadFrame(server).Id;
		}
		try
		{
			Season.OnPremiumBuyResponse(InProcess.Msg().AddBool(false));
			Assert.Equal(13, Sent());
			// After a tier batch error, the next failed premium buy must still send the same
			// message id.
			Season.OnGetRequestTiersResponse(InProcess.Msg().AddBool(true));
			Season.OnPremiumBuyResponse(InProcess.Msg().AddBool(false));
			Assert.Equal(13, Sent());
		}
		finally
		{
			GlobalsNetworking.Instance._Client = before;
			listener.Stop();
		}
	}

	[Fact]
	public void CollectionChunkThatIsNotGzipAndDetailsErrorsChangeNothing()
	{
		var holder = InProcess.Node<Node>("/root/Game/Collection/CollectionControl/CollectionHolder");
		const string list = "[{\"id\":41,\"name\":\"C\",\"total_items\":1,\"owned_items\":0}]";
		// A collection list that is not gzipped is ignored, and the holder stays empty.
		Collection.GetCollectionData(InProcess.Msg().AddInt(1).AddInt(0).AddInt(1).AddBytes(System.Text.Encoding.UTF8.GetBytes(list)));
		InProcess.Frames(1);
		Assert.Empty(InProcess.Live(holder));

		Collection.GetCollectionData(InProcess.Msg().AddInt(1).AddInt(0).AddInt(1).AddBytes(InProcess.Gzip(list)));
		InProcess.Frames(1);
		var item = (CollectionItem)InProcess.Live(holder).Single();

		// A details error for id 41 adds nothing to the cache and shows no icons.
		Collection.OnCollectionDetailsResponse(InProcess.Msg().AddInt(41).AddBool(true).AddBytes(InProcess.Gzip("Sammlung 41 gibt es nicht.")));
		InProcess.Frames(1);
		Assert.False(Collection.CachedCollectionDetails.ContainsKey(41));
		Assert.Empty(InProcess.Live(item.ItemHolder));

		// An empty skin list shows no icons, while a list with one skin shows exactly one.
		Collection.OnCollectionDetailsResponse(InProcess.Msg().AddInt(41).AddBool(false).AddBytes(InProcess.Gzip("{\"collection_id\":41,\"skins\":[]}")));
		InProcess.Frames(1);
		Assert.Empty(InProcess.Live(item.ItemHolder));

		Collection.OnCollectionDetailsResponse(InProcess.Msg().AddInt(41).AddBool(false).AddBytes(InProcess.Gzip("{\"collection_id\":41,\"skins\":[{\"skin_id\":1,\"qty_owned\":0}]}")));
		InProcess.Frames(1);
		Assert.Single(InProcess.Live(item.ItemHolder));
	}
}
