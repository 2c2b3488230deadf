// The game server stand-in's rules and state: the content from data.json, the accounts in memory.
// Every reply is computed from that state, in the read order the client expects.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Riptide;

/// <summary>
/// Load fills the public properties from snake_case JSON, while accounts and the crate issue
/// counter live only in memory. Handle reads a request's fields according to its id, changes the
/// session's account, and returns replies in order. Most lists go out in chunks of ChunkSize,
/// followed by an end message that carries the total count. Daily quest counts and claims reset
/// when the UTC date changes, through Daily, which every event count passes through. After any
/// request that changes gold, XP or the case total, a player-data reply is appended last.
/// </summary>
public class World
{
	private const string NotLoggedIn = "Nicht eingeloggt.";
	private static readonly JsonSerializerOptions DataFormat = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

	public string Version { get; set; }
	public string Bgm { get; set; } = "";
	public string Overlay { get; set; } = "";
	public int StartGold { get; set; }
	public int XpPerOpen { get; set; }
	public int ChunkSize { get; set; } = 4;
	public List<CaseDef> Cases { get; set; } = new();
	public List<SkinDef> Skins { get; set; } = new();
	public List<int> Shop { get; set; } = new();
	public SeasonDef Season { get; set; }
	public List<CollectionDef> Collections { get; set; } = new();
	public List<QuestDef> Quests { get; set; } = new();

	private readonly List<Account> _accounts = new();
	private long _nextIssue = 1;

	public class CaseDef { public int Id { get; set; } public string Name { get; set; } public string Image { get; set; } public int Price { get; set; } public int SellPrice { get; set; } public int Clicks { get; set; } public List<Drop> Drops { get; set; } = new(); }
	public class Drop { public int Skin { get; set; } public int Weight { get; set; } }
	public class SkinDef { public int Id { get; set; } public string Name { get; set; } public string Rarity { get; set; } public string Image { get; set; } public int SellPrice { get; set; } }
	public class Reward { public string Type { get; set; } public int Id { get; set; } public int Qty { get; set; } }
	public class TierDef { public int Tier { get; set; } public Reward Free { get; set; } public Reward Premium { get; set; } }
	public class SeasonDef { public int Id { get; set; } public string Name { get; set; } public string SeasonName { get; set; } public DateTime StartsAt { get; set; } public DateTime EndsAt { get; set; } public int PremiumPrice { get; set; } public List<TierDef> Tiers { get; set; } = new(); }
	public class CollectionDef { public int Id { get; set; } public string Code { get; set; } public string Name { get; set; } public string Description { get; set; } public int RewardCaseId { get; set; } public int RewardQty { get; set; } public bool AutoClaim { get; set; } public List<int> Skins { get; set; } = new(); }
	public class QuestDef { public int Id { get; set; } public string Title { get; set; } public string Description { get; set; } public string EventKey { get; set; } public int TargetCount { get; set; } public int RewardCaseId { get; set; } public int RewardQty { get; set; } public bool IsPool { get; set; } }

	public class Session { public Account Account; }

	public class Account
	{
		public string Mail = "", Password = "", DeviceId = "";
		public int Gold, Xp;
		public bool Premium;
		public readonly Dictionary<int, int> Cases = new(), Skins = new();
		public readonly List<(long Id, int CaseId)> Crates = new();
		public readonly HashSet<string> SeasonClaims = new();
		public readonly HashSet<int> CollectionClaims = new(), QuestClaims = new();
		public readonly Dictionary<string, int> Events = new();
		public DateTime QuestDay;
		public int Level => Xp / 100 + 1;
	}

	public static World Load(string path) => JsonSerializer.Deserialize<World>(File.ReadAllText(path), DataFormat);

	private static byte[] Gzip(string text)
	{
		using var buffer = new MemoryStream();
		using (var gzip = new GZipStream(buffer, CompressionLevel.Optimal))
			gzip.Write(Encoding.UTF8.GetBytes(text));
		return buffer.ToArray();
	}

	private static string Json(object value) => JsonSerializer.Serialize(value);

	private static void Add(Dictionary<int, int> owned, int id, int qty)
	{
		owned[id] = owned.GetValueOrDefault(id) + qty;
		if (owned[id] <= 0) owned.Remove(id);
	}

	/// <summary>Counts a daily quest event; the counts start again each day.</summary>
	private static Dictionary<string, int> Daily(Account account)
	{
		if (account.QuestDay != DateTime.UtcNow.Date)
		{
			account.QuestDay = DateTime.UtcNow.Date;
			account.Events.Clear();
			account.QuestClaims.Clear();
		}
		return account.Events;
	}

	private static void Count(Account account, string eventKey, int n = 1) => Daily(account)[eventKey] = Daily(account).GetValueOrDefault(eventKey) + n;

	private bool SeasonActive => Season != null && DateTime.UtcNow >= Season.StartsAt && DateTime.UtcNow < Season.EndsAt.AddDays(1);

	public List<Message> Handle(Session session, Message request)
	{
		var replies = new List<Message>();
		Message Reply(ushort id) { Message r = Message.Create(MessageSendMode.Reliable, id); replies.Add(r); return r; }
		void List<T>(IEnumerable<T> items, ServerToClientId chunkId, ServerToClientId endId, Action<Message, T> write)
		{
			T[] all = items.ToArray();
			foreach (T[] chunk in all.Chunk(ChunkSize))
			{
				Message r = Reply((ushort)chunkId).AddInt(chunk.Length);
				foreach (T item in chunk) write(r, item);
			}
			Reply((ushort)endId).AddBool(false).AddInt(all.Length);
		}
		Account acc = session.Account;
		var before = (acc?.Gold, acc?.Xp, acc?.Cases.Values.Sum());

		switch (request.Id)
		{
			case 1:
				Reply(1).AddString(Version);
				break;
			case 2:
			{
				string mail = request.GetString(), password = request.GetString();
				Account found = _accounts.Find(a => a.Mail != "" && a.Mail == mail);
				string error = found == null ? "Unbekannte E-Mail." : found.Password != password ? "Falsches Passwort." : null;
				Answer(Reply(2), error);
				if (error == null) Count(session.Account = found, "login");
				break;
			}
			case 3:
			{
				string mail = request.GetString(), password = request.GetString(), device = request.GetString();
				string error = mail == "" || password == "" ? "E-Mail und Passwort angeben." : _accounts.Any(a => a.Mail == mail) ? "E-Mail ist schon vergeben." : null;
				Answer(Reply(3), error);
				if (error == null) Count(session.Account = Create(mail, password, device), "login");
				break;
			}
			case 4:
			{
				string device = request.GetString();
				string error = device == "" ? "Keine Geräte-ID." : null;
				Answer(Reply(2), error);
				if (error == null) Count(session.Account = _accounts.Find(a => a.Mail == "" && a.DeviceId == device) ?? Create("", "", device), "login");
				break;
			}
			case (ushort)ClientToServerId.getRequest:
				Reply((ushort)ServerToClientId.getRequest).AddString(Bgm).AddString(Overlay);
				break;
			case (ushort)ClientToServerId.GET_PLAYER_DATA:
			{
				Message r = Reply((ushort)ServerToClientId.PLAYER_DATA_RESPONSE);
				if (acc == null) Answer(r, NotLoggedIn);
				else PlayerData(r, acc);
				break;
			}
			case (ushort)ClientToServerId.getCrateClicker:
			{
				Message r = Reply((ushort)ServerToClientId.getCrateClicker);
				CaseDef[] clickable = Cases.Where(c => c.Clicks > 0).ToArray();
				if (acc == null || clickable.Length == 0)
				{
					r.AddBool(true).AddString(acc == null ? NotLoggedIn : "Keine Kiste verfügbar.");
					break;
				}
				CaseDef crate = clickable[Random.Shared.Next(clickable.Length)];
				long issue = _nextIssue++;
				acc.Crates.Add((issue, crate.Id));
				r.AddBool(false).AddString(Json(new
				{
					@case = new { CaseId = crate.Id, crate.Name, ClickRequired = crate.Clicks, LocalImagePath = crate.Image },
					issue = new { id = issue, nonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant(), status = "issued" },
				}));
				break;
			}
			case (ushort)ClientToServerId.openCase:
			{
				int caseId = request.GetInt();
				bool error = true;
				string text = acc == null ? NotLoggedIn : Open(acc, caseId, out error);
				Reply(9).AddInt(caseId).AddBool(error).AddBytes(Gzip(text));
				break;
			}
			case (ushort)ClientToServerId.getCaseInv:
				if (acc == null) Answer(Reply((ushort)ServerToClientId.getCaseInv), NotLoggedIn);
				else List(acc.Cases.Select(o => (Cases.Find(c => c.Id == o.Key), o.Value)), ServerToClientId.caseInvDataChunk, ServerToClientId.getCaseInv,
					(r, o) => r.AddInt(o.Item1.Id).AddString(o.Item1.Name).AddString(o.Item1.Image).AddInt(o.Item1.SellPrice).AddInt(o.Value));
				break;
			case (ushort)ClientToServerId.inventory_request:
				if (acc == null) Answer(Reply((ushort)ServerToClientId.inventory_response), NotLoggedIn);
				else List(acc.Skins.Select(o => (Skins.Find(s => s.Id == o.Key), o.Value)), ServerToClientId.skins_inventory_chunk, ServerToClientId.inventory_response,
					(r, o) => r.AddInt(o.Item1.Id).AddString(o.Item1.Name).AddString(o.Item1.Image).AddInt(o.Item1.SellPrice).AddInt(o.Value));
				break;
			case (ushort)ClientToServerId.get_shop_request:
				List(Shop.Select(id => Cases.Find(c => c.Id == id)), ServerToClientId.shop_inventory_chunk, ServerToClientId.shop_response,
					(r, c) => r.AddInt(c.Id).AddString(c.Name).AddString(c.Image).AddInt(c.Price));
				break;
			case (ushort)ClientToServerId.SellSkin:
			{
				int id = request.GetInt(), qty = request.GetInt();
				bool isCase = request.GetString() == "case";
				Dictionary<int, int> owned = isCase ? acc?.Cases : acc?.Skins;
				int? price = isCase ? Cases.Find(c => c.Id == id)?.SellPrice : Skins.Find(s => s.Id == id)?.SellPrice;
				if (owned == null || price == null || qty <= 0 || owned.GetValueOrDefault(id) < qty)
				{
					Console.WriteLine($"Verkauf abgelehnt: {id} x{qty}");
					break;
				}
				Add(owned, id, -qty);
				acc.Gold += price.Value * qty;
				Count(acc, "sell_item", qty);
				break;
			}
			case (ushort)ClientToServerId.BuySkin:
			{
				int id = request.GetInt(), qty = request.GetInt();
				request.GetString();
				CaseDef bought = Shop.Contains(id) ? Cases.Find(c => c.Id == id) : null;
				if (acc == null || bought == null || qty <= 0 || bought.Price * qty > acc.Gold)
				{
					Console.WriteLine($"Kauf abgelehnt: {id} x{qty}");
					break;
				}
				acc.Gold -= bought.Price * qty;
				Add(acc.Cases, id, qty);
				Count(acc, "buy_case", qty);
				break;
			}
			case 13:
				SeasonInfo(Reply(10), acc);
				break;
			case 14:
				if (acc == null || !SeasonActive)
				{
					Reply(11).AddBool(true);
					break;
				}
				List(Season.Tiers, (ServerToClientId)12, (ServerToClientId)11, (r, t) =>
				{
					r.AddInt(t.Tier).AddBool(acc.SeasonClaims.Contains(t.Tier + ":free")).AddBool(acc.SeasonClaims.Contains(t.Tier + ":premium"))
						.AddBool(t.Tier <= acc.Level).AddBool(t.Tier <= acc.Level && acc.Premium).AddBool(true);
					WriteReward(r, t.Free);
					WriteReward(r, t.Premium);
				});
				break;
			case 15:
				Answer(Reply(13), ClaimTier(acc, request.GetInt(), request.GetString()));
				break;
			case 16:
			{
				string error = acc == null ? NotLoggedIn : !SeasonActive ? "Keine aktive Saison." : acc.Premium ? "Premium-Pass schon gekauft."
					: acc.Gold < Season.PremiumPrice ? "Nicht genug Gold." : null;
				if (error == null)
				{
					acc.Gold -= Season.PremiumPrice;
					acc.Premium = true;
				}
				Answer(Reply(14), error);
				break;
			}
			case (ushort)ClientToServerId.CollectionGet:
			{
				var all = Collections.Select(c => CollectionData(acc, c)).ToArray();
				var chunks = all.Chunk(2).DefaultIfEmpty(Array.Empty<object>()).ToArray();
				for (int i = 0; i < chunks.Length; i++)
					Reply((ushort)ServerToClientId.CollectionGet).AddInt(chunks.Length).AddInt(i).AddInt(all.Length).AddBytes(Gzip(Json(chunks[i])));
				break;
			}
			case 20:
			{
				int id = request.GetInt();
				CollectionDef c = Collections.Find(x => x.Id == id);
				string text = c == null ? $"Sammlung {id} gibt es nicht." : Json(new
				{
					collection_id = id,
					skins = c.Skins.Select(s => Skins.Find(x => x.Id == s)).Select(s => new
					{
						skin_id = s.Id, name = s.Name, local_image_path = s.Image, sell_price = s.SellPrice, rarity = s.Rarity,
						qty_owned = acc?.Skins.GetValueOrDefault(s.Id) ?? 0,
					}),
				});
				Reply((ushort)ServerToClientId.CollectionDetailsResponse).AddInt(id).AddBool(c == null).AddBytes(Gzip(text));
				break;
			}
			case 21:
			{
				int id = request.GetInt();
				CollectionDef c = Collections.Find(x => x.Id == id);
				string error = acc == null ? NotLoggedIn : c == null ? $"Sammlung {id} gibt es nicht." : acc.CollectionClaims.Contains(id) ? "Schon abgeholt."
					: !c.Skins.All(s => acc.Skins.GetValueOrDefault(s) > 0) ? "Sammlung nicht vollständig." : null;
				if (error == null)
				{
					acc.CollectionClaims.Add(id);
					Add(acc.Cases, c.RewardCaseId, c.RewardQty);
				}
				Reply((ushort)ServerToClientId.CollectionClaimResponse).AddBool(error != null).AddString(error ?? Json(new { reward_case_id = c.RewardCaseId, reward_qty = c.RewardQty }));
				break;
			}
			case (ushort)ClientToServerId.LoadDailyQuests:
				if (acc == null) Reply(22).AddBool(true).AddString(NotLoggedIn);
				else Reply(22).AddBool(false).AddString(Json(new
				{
					daily_quests = Quests.Select(q =>
					{
						int progress = Daily(acc).GetValueOrDefault(q.EventKey);
						return new
						{
							id = q.Id, title = q.Title, description = q.Description, event_key = q.EventKey, target_count = q.TargetCount,
							reward_case_id = q.RewardCaseId, reward_qty = q.RewardQty, is_pool = q.IsPool,
							progress = Math.Min(progress, q.TargetCount), claimed = acc.QuestClaims.Contains(q.Id), done = progress >= q.TargetCount,
						};
					}),
				}));
				break;
			case (ushort)ClientToServerId.ClaimDailyQuestReward:
			{
				int id = request.GetInt();
				QuestDef q = Quests.Find(x => x.Id == id);
				string error = acc == null ? NotLoggedIn : q == null ? $"Quest {id} gibt es nicht." : acc.QuestClaims.Contains(id) ? "Schon abgeholt."
					: Daily(acc).GetValueOrDefault(q.EventKey) < q.TargetCount ? "Quest nicht erfüllt." : null;
				if (error == null)
				{
					acc.QuestClaims.Add(id);
					Add(acc.Cases, q.RewardCaseId, q.RewardQty);
				}
				Reply(23).AddBool(error != null).AddString(error ?? Json(new { reward_case_id = q.RewardCaseId, reward_qty = q.RewardQty }));
				break;
			}
			default:
				Console.WriteLine($"Unbekannte Nachricht {request.Id}");
				break;
		}
		// The header asks for the player's data only once, so changes to it are pushed.
		if (acc != null && (acc.Gold, acc.Xp, acc.Cases.Values.Sum()) != before)
			PlayerData(Reply((ushort)ServerToClientId.PLAYER_DATA_RESPONSE), acc);
		return replies;
	}

	private static void PlayerData(Message r, Account acc) => r.AddBool(false).AddLong(acc.Cases.Values.Sum()).AddInt(acc.Gold).AddInt(acc.Xp).AddInt(acc.Level);

	/// <summary>The common reply shape: an error flag, then the text only on error.</summary>
	private static void Answer(Message reply, string error)
	{
		reply.AddBool(error != null);
		if (error != null) reply.AddString(error);
	}

	private Account Create(string mail, string password, string device)
	{
		var account = new Account { Mail = mail, Password = password, DeviceId = device, Gold = StartGold };
		_accounts.Add(account);
		return account;
	}

	/// <summary>Opens an owned case, else an issued clicker crate of that case: rolls a skin by drop weight.</summary>
	private string Open(Account acc, int caseId, out bool error)
	{
		CaseDef def = Cases.Find(c => c.Id == caseId);
		int crate = acc.Crates.FindIndex(c => c.CaseId == caseId);
		error = true;
		if (def == null || def.Drops.Count == 0) return $"Kiste {caseId} gibt es nicht.";
		if (acc.Cases.GetValueOrDefault(caseId) > 0) Add(acc.Cases, caseId, -1);
		else if (crate >= 0) acc.Crates.RemoveAt(crate);
		else return $"Keine Kiste {caseId} vorhanden.";

		int roll = Random.Shared.Next(def.Drops.Sum(d => d.Weight));
		Drop won = def.Drops.First(d => (roll -= d.Weight) < 0);
		SkinDef skin = Skins.Find(s => s.Id == won.Skin);
		Add(acc.Skins, skin.Id, 1);
		acc.Xp += XpPerOpen;
		Count(acc, "open_case");
		Count(acc, "earn_xp", XpPerOpen);
		error = false;
		return Json(new
		{
			drops = def.Drops.Select(d => (d, s: Skins.Find(s => s.Id == d.Skin))).Select(x => new { name = x.s.Name, rarity = x.s.Rarity, local_image_path = x.s.Image, weight = x.d.Weight }),
			roll = new { skin = new { name = skin.Name, rarity = skin.Rarity, local_image_path = skin.Image } },
		});
	}

	private void SeasonInfo(Message r, Account acc)
	{
		r.AddBool(acc == null || !SeasonActive);
		if (acc == null || !SeasonActive) return;
		int day = (DateTime.UtcNow.Date - Season.StartsAt.Date).Days + 1;
		r.AddInt(Season.Id).AddString(Season.Name).AddString(Season.SeasonName).AddString(Season.StartsAt.ToString("yyyy-MM-dd")).AddString(Season.EndsAt.ToString("yyyy-MM-dd"))
			.AddInt((Season.EndsAt.Date - Season.StartsAt.Date).Days + 1).AddInt(day).AddInt(Math.Min(acc.Level, Season.Tiers.Max(t => t.Tier))).AddBool(acc.Premium)
			.AddInt(acc.Xp).AddInt(acc.Level * 100).AddInt(1).AddInt(day).AddString(DateTime.UtcNow.ToString("yyyy-MM-dd"));
	}

	private void WriteReward(Message r, Reward reward)
	{
		r.AddBool(reward != null);
		if (reward == null) return;
		(string name, string icon) = reward.Type switch
		{
			"case" => (Cases.Find(c => c.Id == reward.Id)?.Name, Cases.Find(c => c.Id == reward.Id)?.Image),
			"skin" => (Skins.Find(s => s.Id == reward.Id)?.Name, Skins.Find(s => s.Id == reward.Id)?.Image),
			_ => ("GOLD", "res://Assets/Sprites/UI/gold.png"),
		};
		r.AddString(reward.Type).AddInt(reward.Id).AddInt(reward.Qty).AddString(name ?? "").AddString(icon ?? "");
	}

	private string ClaimTier(Account acc, int tier, string track)
	{
		TierDef t = SeasonActive ? Season.Tiers.Find(x => x.Tier == tier) : null;
		if (acc == null) return NotLoggedIn;
		if (t == null || (track != "free" && track != "premium")) return "Diese Stufe gibt es nicht.";
		if (acc.SeasonClaims.Contains(tier + ":" + track)) return "Schon abgeholt.";
		if (tier > acc.Level) return "Stufe noch nicht erreicht.";
		if (track == "premium" && !acc.Premium) return "Premium-Pass fehlt.";
		acc.SeasonClaims.Add(tier + ":" + track);
		Reward reward = track == "free" ? t.Free : t.Premium;
		if (reward?.Type == "case") Add(acc.Cases, reward.Id, reward.Qty);
		else if (reward?.Type == "skin") Add(acc.Skins, reward.Id, reward.Qty);
		else if (reward != null) acc.Gold += reward.Qty;
		return null;
	}

	private object CollectionData(Account acc, CollectionDef c)
	{
		int owned = c.Skins.Count(s => acc != null && acc.Skins.GetValueOrDefault(s) > 0);
		return new
		{
			id = c.Id, code = c.Code, name = c.Name, description = c.Description, reward_case_id = c.RewardCaseId, reward_qty = c.RewardQty,
			auto_claim = c.AutoClaim, total_items = c.Skins.Count, owned_items = owned, done = c.Skins.Count > 0 && owned == c.Skins.Count,
			claimed = acc != null && acc.CollectionClaims.Contains(c.Id), completed_at = (DateTime?)null,
		};
	}
}
