/*
 * Oracle categories, each with a fixed integer value and a Description label that
 * Extensions.GetDisplayName returns for display, such as "E-Sports" for ESports.
 */
using System.ComponentModel;

namespace Models.Enums
{
    public enum OracleCategory
    {
        /// <summary>
        /// Every value is explicit, so reordering members keeps their numbers, but changing a value
        /// makes any number already held elsewhere map to a different member.
        /// </summary>
        [Description("Football (Soccer)")]
        FootballSoccer = 1,
        [Description("Basketball")]
        Basketball = 2,
        [Description("Baseball")]
        Baseball = 3,
        [Description("American Football")]
        AmericanFootball = 4,
        [Description("Boxing")]
        Boxing = 5,
        [Description("Horse Racing")]
        HorseRacing = 6,
        [Description("Cycling")]
        Cycling = 7,
        [Description("Tennis")]
        Tennis = 8,
        [Description("E-Sports")]
        ESports = 9,
        [Description("Golf")]
        Golf = 10,
        [Description("Rugby")]
        Rugby = 11,
        [Description("Motor Racing")]
        MotorRacing = 12,
        [Description("Cricket")]
        Cricket = 13,
        [Description("UFC/MMA")]
        UFCMMA = 14,
        [Description("Handball")]
        Handball = 15,
        [Description("Snooker")]
        Snooker = 16,
        [Description("Darts")]
        Darts = 17,
        [Description("Winter Sports")]
        WinterSports = 18,
        [Description("Ice Hockey")]
        IceHockey = 19,
        [Description("Volleyball")]
        Volleyball = 20,
        /// <summary>
        /// Values jump from 20 to 101 here and later to 201, 301 and 1001, so the range is not
        /// contiguous and casting an arbitrary integer may name no member.
        /// </summary>
        [Description("Cryptocurrencies")]
        Cryptocurrencies = 101,
        [Description("Stock Markets")]
        StockMarkets = 102,
        [Description("TV Series")]
        TVSeries = 201,
        [Description("Cinema")]
        Cinema = 202,
        [Description("Elections")]
        Elections = 301,
        [Description("Miscellaneous")]
        Miscellaneous = 1001,

    }
}
