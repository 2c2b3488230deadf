/// <summary>
/// Message ids shared with the game server. The literal ids written in the scripts (1 to 4, 13 to
/// 16, 20, 21 and the replies 1 to 3, 9 to 14, 22, 23) are left out, so no value here collides
/// with them.
/// </summary>
public enum ClientToServerId : ushort
{
	getRequest = 5,
	GET_PLAYER_DATA = 6,
	getCrateClicker = 7,
	openCase = 8,
	getCaseInv = 9,
	inventory_request = 10,
	get_shop_request = 11,
	SellSkin = 12,
	BuySkin = 17,
	CollectionGet = 19,
	LoadDailyQuests = 22,
	ClaimDailyQuestReward = 23,
}

public enum ServerToClientId : ushort
{
	getRequest = 4,
	PLAYER_DATA_RESPONSE = 5,
	getCrateClicker = 6,
	getCaseInv = 7,
	caseInvDataChunk = 8,
	inventory_response = 15,
	skins_inventory_chunk = 16,
	shop_response = 17,
	shop_inventory_chunk = 18,
	CollectionGet = 19,
	CollectionDetailsResponse = 20,
	CollectionClaimResponse = 21,
}
