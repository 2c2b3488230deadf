/*
 * Plays a one-shot reveal sound for each item rarity through a single player child created on
 * ready; RevealStinger must run after _Ready has filled the table.
 */
using Godot;
using System;

public partial class GlobalsMusicDirector : Node
{
	public static GlobalsMusicDirector Instance;
	
	public override void _Ready()
	{
		if (Instance == null){ Instance = this;}
		
		STINGER = new Godot.Collections.Dictionary<string, AudioStream>{
			{ "common", ResourceLoader.Load<AudioStream>("res://Assets/SFX/Case_Opening/Epic.mp3")},
			{ "rare", ResourceLoader.Load<AudioStream>("res://Assets/SFX/Case_Opening/Epic.mp3")},
			{ "epic", ResourceLoader.Load<AudioStream>("res://Assets/SFX/Case_Opening/Epic.mp3")},
			{ "legendary", ResourceLoader.Load<AudioStream>("res://Assets/SFX/Case_Opening/Legendary.mp3")},
		};

		PStinger = new AudioStreamPlayer();
		AddChild(PStinger);
	}
	
	private AudioStreamPlayer PStinger;
	
	public Godot.Collections.Dictionary<string, AudioStream> STINGER;

	public void RevealStinger(string rarity){
		string lowRarity = rarity.ToLower();
		// Unknown rarities fall back to the common sound.
		if (!STINGER.ContainsKey(lowRarity))
		{
			lowRarity = "common";
		}
		// Stopping first makes a new reveal cut off any sound still playing and restart from the
		// beginning.
		PStinger.Stop();
		PStinger.Stream = STINGER[lowRarity];
		PStinger.Play(0);

	}
}
