/*
 * Declares four enums whose members carry no explicit values, so each member's number is its
 * declaration position, starting at 0.
 */
namespace Localization;

/// <summary>
/// Here CASE_COMMON_DEFAULT is 0 and CASE_NICHOLAS_2025 is 14; appending keeps existing numbers,
/// while inserting or reordering shifts every later one.
/// </summary>
public enum Cases_LocalizationKey
{
    CASE_COMMON_DEFAULT,
    CASE_EPIC_PURPLE,
    CASE_COSMICVOID,
    CASE_DRAGON,
    CASE_RETROARCADE,
    CASE_S0_KNIFES,
    CASE_MILKSHAKE_MASSACRE,
    CASE_ADS,
    CAPSULE_BASE,
    CASE_HALLOWEEN,
    CASE_CRIMSONLINE,
    CAPSULE_HALLOWEEN_2025,
    CASE_WINTER_2025,
    CASE_POLAR,
    CASE_NICHOLAS_2025
}
/// <summary>
/// The order differs from Cases_LocalizationKey: COLLECTION_NICHOLAS_2025 is 12 but
/// CASE_NICHOLAS_2025 is 14, so casting between the two by number pairs unrelated names.
/// </summary>
public enum Collections_LocalizationKey
{
    COLLECTION_DEFAULT,
    COLLECTION_PURPLE_FLAMES,
    COLLECTION_DRAGON,
    COLLECTION_COSMICVOID,
    COLLECTION_RETROARCADE,
    COLLECTION_S0_KNIFES,
    COLLECTION_MILKSHAKE_MASSACRE,
    COLLECTION_BASE_STICKERS,
    COLLECTION_HALLOWEEN,
    COLLECTION_CRIMSONLINE,
    COLLECTION_HALLOWEEN_2025_STICKERS,
    COLLECTION_WINTER_2025,
    COLLECTION_NICHOLAS_2025,
    COLLECTION_POLAR,
    COLLECTION_WINTER_2025_STICKER
}

/// <summary>
/// Nine members, numbered 0 to 8.
/// </summary>
public enum Skins_LocalizationKey
{
    AK47_COMMON_DEFAULT,
    M4_COMMON_DEFAULT,
    AK47_EPIC_PURPLE,
    AUG_COMMON_DEFAULT,
    DEAGLE_COMMON_DEFAULT,
    DUAL_BERETTAS_COMMON_DEFAULT,
    FAMAS_COMMON_DEFAULT,
    M4A1S_COMMON_DEFAULT,
    KNIFE_RUSTY_DEFAULT
}

/// <summary>
/// Numbered from 0 (CLICKS) through 36 (RELOAD).
/// </summary>
public enum UI_LocalizationKey
{
    CLICKS,
    CLICK,
    QUESTS,
    SKINS,
    CASES,
    OPEN_CASE,
    LOGIN,
    SIGNUP,
    CASE_EVENT_2025,
    GUEST_LOGIN,
    MAIL,
    PASSWORD,
    OPEN_5_CASES,
    SELL_10_ITEMS,
    EARN_500_XP,
    QUEST_LOGIN,
    SHOP,
    COLLECTIONS,
    SEASON,
    NO_SEASON,
    SEASON_0,
    BUY_PREMIUM,
    CONNECTING,
    DATA_LOADING,
    DOWNLOAD_DATA,
    TRY_AGAIN,
    DOWNLOAD,
    DOWNLOAD_ERROR,
    READY,
    UPDATE_FINISHED,
    UPDATE_ERROR,
    SKIP,
    SEASON_HALLOWEEN,
    SETTINGS,
    SAVE,
    BGM_MUSIC_VOLUME,
    RELOAD
}
