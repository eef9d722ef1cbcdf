// The unit of a gift the server holds for a player ("unit" of getgiftsforplayer, upper-cased).
public enum PlayerGiftType
{
    COINS
}
