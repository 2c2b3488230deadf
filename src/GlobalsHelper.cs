/*
 * Shared helper node reached through the static Instance: on ready it builds the case-opening
 * scene hidden and attaches it to the root, and it offers gzip text decoding, tree helpers, rarity
 * colours from the static table, weapon name translation and a stored device id.
 */
using Godot;
using System;
using System.IO.Compression;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using FileAccess = Godot.FileAccess;

public partial class GlobalsHelper : Node
{
	public static GlobalsHelper Instance;
	public CaseScene CaseOpenerScene;
	
	static GlobalsHelper()
	{
		RarityMainColor = new Godot.Collections.Dictionary<string, string>
		{
		   { "common", "#FFFFFF" }, // white
		   { "rare", "#4A90E2" },   // blue
		   { "epic", "#9B59B6" },   // violet
		   { "legendary", "#F1C40F" } // gold
		};
	}
	
	
	public override void _Ready()
	{
		if (Instance == null){ Instance = this;}
		var preload_scene = GD.Load<PackedScene>("res://Scenes/case_scene.tscn");
		var opener_case = preload_scene.Instantiate();
		CaseOpenerScene = opener_case as CaseScene;
		CaseOpenerScene.SetVisible(false);
		// Deferred so the root is not changed while the tree is still in its ready pass.
		GetTree().Root.CallDeferred("add_child", opener_case);
		
	}

	public static string DecompressString(byte[] data)
	{
		using (var memoryStream = new MemoryStream(data))
		using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
		using (var reader = new StreamReader(gzipStream, Encoding.UTF8))
		{
			return reader.ReadToEnd();
		}
	}
	
	public void AddToTree(Node scene)
	{
		GetTree().Root.CallDeferred("add_child", scene);
	}

	public void ClearChildren(Node node)
	{
		foreach (Node child in node.GetChildren())
		{
			child.QueueFree();
		}
	}
	
	public static readonly Godot.Collections.Dictionary<string, string> RarityMainColor;

	/// <summary>
	/// Lowercased first, so "Rare" also finds "#4A90E2"; other keys are not in the table.
	/// </summary>
	private string _hex_for_rarity(string quality){
		string lowRarity = quality.ToLower();
		return GlobalsHelper.RarityMainColor[lowRarity];
	}

	public Color GetColorByQuality(string quality)
	{
		string color = _hex_for_rarity(quality);
		return Color.FromString(color, Colors.White);
	}

	public Color GetSecondColorByQuality(string quality)
	{
		// Adds an alpha byte: rare gives "#4A90E225", read as RGBA with alpha 0x25, about 15%
		// opacity.
		string secondhex = _hex_for_rarity(quality) + "25";
		return Color.FromString(secondhex, Colors.White);
	}
	
	public string TranslateWeapon(string name)
	{
		string weapon;
		string skin;
		// Needs at least one underscore; "AK_Redline" gives "AK | Redline" after Tr, and with
		// three or more underscores the skin is the third segment.
		if (name.Count("_") > 2)
		{
			weapon = Tr(name.Split("_")[0]);
			Tr(name.Split("_")[1]);
			skin = Tr(name.Split("_")[2]);
		}
		else
		{
			weapon = Tr(name.Split("_")[0]);
			skin = Tr(name.Split("_")[1]);
		}
		
		return weapon + " | " + skin;
	}
	
	public string GetOrCreateDeviceId(){
		string path = "user://device_id.txt";
		FileAccess file = null;
		
		if (FileAccess.FileExists(path))
		{
			file = FileAccess.Open(path, FileAccess.ModeFlags.Read);
			if (file != null)
			{
				string id = file.GetAsText().StripEdges();
				file.Close();
				if (!string.IsNullOrEmpty(id)){
					return id;
				}
			}
		}
		
		// Reached when the file is missing, unreadable or blank; if the write fails, the new id is
		// still returned but not kept.
		string newId = GenerateUUID();
		
		file = FileAccess.Open(path, FileAccess.ModeFlags.Write);
		if (file != null){
			file.StoreString(newId);
			file.Flush();
			file.Close();
		}
		
		return newId;
	}
	
	public string GenerateUUID(){
		Crypto crypto = new Crypto();
		byte[] bytes = crypto.GenerateRandomBytes(16);
		
		// Version nibble 4 and variant bits 10 make a random version-4 UUID, laid out 8-4-4-4-12
		// from the 32 hex digits.
		bytes[6] = (byte)((bytes[6] & 0x0F) | 0x40);
		bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);

		string hex = bytes.HexEncode();

		return $"{hex.Substr(0,8)}-{hex.Substr(8,4)}-{hex.Substr(12,4)}-{hex.Substr(16,4)}-{hex.Substr(20,12)}";
	}
}
