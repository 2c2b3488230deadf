/*
 * Feeds the case, skin and shop lists with chunks and a closing response in-process, then counts
 * the live rows to check that a list is rebuilt only when the closing total matches the items
 * received.
 */
using System;
using Godot;
using Riptide;
using Xunit;

public class ListRuleTests
{
	public static TheoryData<string> Lists => new() { "CASES", "SKINS", "SHOP" };

	/// <summary>
	/// Each item carries an id, a name, an image path and 10 times its index; lists other than the
	/// shop add one more integer per item.
	/// </summary>
	private static Message Chunk(string list, int count)
	{
		Message m = InProcess.Msg().AddInt(count);
		for (int i = 1; i <= count; i++)
		{
			m.AddInt(i).AddString("ITEM_" + i).AddString("res://none.png").AddInt(10 * i);
			if (list != "SHOP") m.AddInt(1);
		}
		return m;
	}

	/// <summary>
	/// Any list name other than CASES or SKINS falls through to the shop handlers.
	/// </summary>
	private static Action<Message> Handler(string list, bool end) => (list, end) switch
	{
		("CASES", false) => Cases.OnGetInventoryChunk,
		("CASES", true) => Cases.OnGetRequestResponse,
		("SKINS", false) => Skins.OnGetInventoryChunk,
		("SKINS", true) => Skins.OnGetRequestResponse,
		(_, false) => Shop.OnGetShopChunk,
		_ => Shop.OnGetRequestResponse,
	};

	private static int Shown(string list, Action<Message> chunk, Action<Message> end, int count, Message final)
	{
		chunk(Chunk(list, count));
		end(final);
		InProcess.Frames(2);
		return InProcess.Live(InProcess.Node<Node>($"/root/Game/Tabs/{list}/Container")).Length;
	}

	[Theory, MemberData(nameof(Lists))]
	public void AListIsShownOnlyWhenTheTotalMatchesAndTheNextLoadStartsClean(string list)
	{
		Action<Message> chunk = Handler(list, false), end = Handler(list, true);
		Assert.Equal(3, Shown(list, chunk, end, 3, InProcess.Msg().AddBool(false).AddInt(3)));
		// Two items against a total of 3 are not shown, and the three rows from before stay.
		Assert.Equal(3, Shown(list, chunk, end, 2, InProcess.Msg().AddBool(false).AddInt(3)));
		Assert.Equal(1, Shown(list, chunk, end, 1, InProcess.Msg().AddBool(false).AddInt(1)));
		// An error reply also keeps the previous row, and its leftover chunk must not leak into
		// the next load, which then shows exactly two rows.
		Assert.Equal(1, Shown(list, chunk, end, 2, InProcess.Msg().AddBool(true).AddString("Serverfehler")));
		Assert.Equal(2, Shown(list, chunk, end, 2, InProcess.Msg().AddBool(false).AddInt(2)));
	}
}
