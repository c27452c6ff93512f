/*
 * Kinds of bet, numbered by declaration order from 0.
 */
namespace Models.Enums
{
    public enum BetType   {
        headtohead,
        multiuser,
        poolbet
    }
}
