/*
 * Drives the game scripts in-process through InProcess: each test calls a helper or handler
 * directly, or emits a button's pressed signal, then runs frames so deferred work lands before it
 * checks the node tree or static game state. All tests share one booted scene tree and static
 * fields such as Game.currentClicks, so each test sets the state it relies on first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Godot;
using Xunit;

public class GameRuleTests
{
	[Fact]
	public void TranslateWeaponUsesTheFirstAndThirdPartAfterThreeUnderscores()
	{
		GlobalsHelper helper = InProcess.Node<GlobalsHelper>("/root/GlobalsHelper");
		// With two underscores the first and second parts are joined; with three, as in
		// DUAL_BERETTAS_COMMON_DEFAULT, the second part is dropped and the first and third are
		// joined.
		Assert.Equal("AK47 | COMMON", helper.TranslateWeapon("AK47_COMMON_DEFAULT"));
		Assert.Equal("DUAL | COMMON", helper.TranslateWeapon("DUAL_BERETTAS_COMMON_DEFAULT"));
		// A name without underscores has too few parts, so the call throws instead of returning a
		// fallback.
		Assert.Throws<IndexOutOfRangeException>(() => helper.TranslateWeapon("KNIFE"));
	}

	[Fact]
	public void RarityColoursIgnoreCaseAndFadeTheSecondColour()
	{
		GlobalsHelper helper = InProcess.Node<GlobalsHelper>("/root/GlobalsHelper");
		Color rare = helper.GetColorByQuality("Rare");
		Assert.Equal(Color.FromString("#4A90E2", Colors.Black), rare);
		// Quality names match regardless of case, so Rare and RARE resolve to the same entry.
		Color faded = helper.GetSecondColorByQuality("RARE");
		// The second colour keeps the first colour's blue channel, but its alpha is fixed at 0x25
		// out of 255, about 0.145.
		Assert.Equal(0x25 / 255f, faded.A);
		Assert.Equal(rare.B, faded.B);
		// An unknown quality gets no default colour; the lookup throws.
		Assert.Throws<KeyNotFoundException>(() => helper.GetColorByQuality("mythic"));
	}

	[Fact]
	public void ClicksAreClampedToTheCrateAndReachingItStartsOver()
	{
		var clicker = InProcess.Node<Button>("/root/Game/CrateClicker");
		// The crate needs 5 clicks, so one press from 2 gives 3.
		Game.CurrentCrateData = new Game.CurrentCase { Case = { ClicksRequired = 5, CaseId = 1 } };
		Game.currentClicks = 2;
		clicker.EmitSignal("pressed");
		Assert.Equal(3, Game.currentClicks);
		// A count already past the requirement (7 of 5) counts as reaching it, so the press resets
		// the count to 0.
		Game.currentClicks = 7;
		clicker.EmitSignal("pressed");
		Assert.Equal(0, Game.currentClicks);
	}

	[Fact]
	public void PayloadThatIsNotGzipIsRefused()
	{
		// Bytes without a gzip header are refused, and the same kind of payload passed to
		// GetCaseDrops must leave the case scene's canvas hidden.
		Assert.Throws<InvalidDataException>(() => GlobalsHelper.DecompressString(new byte[] { 1, 2, 3, 4 }));
		InventoryItem.GetCaseDrops(InProcess.Msg().AddInt(1).AddBool(false).AddBytes(System.Text.Encoding.UTF8.GetBytes("{\"drops\":[]}")));
		InProcess.Frames(2);
		Assert.False(InProcess.Node<CanvasLayer>("/root/CaseScene/CanvasLayer").Visible);
	}

	[Fact]
	public void ReelPutsThePrizeTwentiethTicksEachPassingItemAndHandsOnTheWin()
	{
		// There is one drop and a rolled legendary prize, and the prize's image path differs from
		// the drop's, so the texture of reel item 20 identifies the prize.
		const string loot = "{\"drops\":[{\"name\":\"A_B\",\"rarity\":\"common\",\"local_image_path\":\"res://a.png\",\"weight\":1}]," +
			"\"roll\":{\"skin\":{\"name\":\"P_Q\",\"rarity\":\"legendary\",\"local_image_path\":\"res://Assets/Sprites/UI/nothing.png\"}}}";
		var scene = InProcess.Node<CaseScene>("/root/CaseScene");
		var won = new List<(int, string)>();
		scene.CaseFinished += (id, skin) => won.Add((id, skin["name"].AsString()));
		// The test runs twice: once letting the spin play out for 7 * 60 frames, and once pressing
		// Skip.
		foreach (bool skip in new[] { false, true })
		{
			InventoryItem.GetCaseDrops(InProcess.Msg().AddInt(7).AddBool(false).AddBytes(InProcess.Gzip(loot)));
			InProcess.Frames(3);
			Node[] items = InProcess.Live(scene.Reel);
			Assert.Equal(24, items.Length);
			Assert.Equal("res://Assets/Sprites/UI/nothing.png", items[20].GetNode<TextureRect>("Sprite").Texture.ResourcePath);
			Assert.Equal(Color.FromString("#F1C40F", Colors.Black), ((GradientTexture2D)items[20].GetNode<TextureRect>("Color").Texture).Gradient.Colors[0]);
			float middle = scene.Panel.GlobalPosition.X + scene.Panel.Size.X / 2;
			// Counts which of the first 21 items, prize included, start right of the panel's
			// middle; each of them crosses it while spinning and should leave one tick sound
			// playing.
			int passing = items.Take(21).Count(i => ((Control)i).GlobalPosition.X + ((Control)i).Size.X / 2 > middle);

			scene.OpenCaseButton.EmitSignal("pressed");
			InProcess.Frames(3);
			if (skip) scene.SkipButton.EmitSignal("pressed");
			else InProcess.Frames(7 * 60);
			var prize = (Control)items[20];
			// The prize's centre must end within 0.5 pixels of the panel's centre.
			Assert.Equal(scene.Panel.GlobalPosition.X + scene.Panel.Size.X / 2, prize.GlobalPosition.X + prize.Size.X / 2, 0.5);
			Assert.True(scene.GetSkinButton.Visible);
			Assert.False(scene.SkipButton.Visible);
			// The button shows the prize name with its underscore written as " | ".
			Assert.Equal("P | Q", scene.GetSkinButton.Text);
			if (!skip) Assert.Equal(passing, scene.GetChildren().OfType<AudioStreamPlayer>().Count(p => p.Playing));
			scene.GetSkinButton.EmitSignal("pressed");
			// Taking the skin raises CaseFinished with the case id from the message (7) and the
			// raw skin name.
			Assert.Equal((7, "P_Q"), won.Last());
		}
	}
}
