/*
 * Holds process-wide settings as public static fields: database file names, the switches and
 * limits for syncing the event feeds, and the accepted contract code hashes. It also holds the API
 * base addresses and fixed lists of countries, feed competitions and built-in subcategories. No
 * field is readonly, so any code can reassign one, and readers see whatever value was set last.
 * The lists are shared mutable instances, so a change made through one reference is seen by every
 * user of the field.
 */
using Models;
using Models.Enums;
using System;
using System.Collections.Generic;

namespace Framework
{
    /// <summary>
    /// Process-wide settings. Program.Main sets most of them from the command line and config.json.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// GetFolderPath returns an empty string when the platform has no application data folder,
        /// so the user profile folder is used instead.
        /// </summary>
        public static string appDataPath = string.IsNullOrEmpty(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)) ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Empty by default, so the database names get no prefix unless one is set.
        /// </summary>
        public static string dataPrefix = "";
        /// <summary>Bare file names; Program.Main puts the data folder and prefix in front.</summary>
        public static string BrivaroStoragePath = "storage.db";
        public static string BrivaroWalletPath = "wallet.db";
        public static string BrivaroStatePath = "state.db";
        /// <summary>
        /// Empty by default, unlike the three database names above.
        /// </summary>
        public static string BrivaroIpfsSharingTemplatePath = "";
        /// <summary>
        /// Utils.OpenBrowsers returns without opening anything while this is false.
        /// </summary>
        public static bool openBrowsers = true;
        /// <summary>The page Utils.OpenBrowsers opens; Program.Main sets it from --urls.</summary>
        public static string homePageUrl = "http://localhost:5000";
        /// <summary>GWei; null means no limit.</summary>
        public static decimal? syncOracleGasPriceLimit = null;
        /// <summary>
        /// The two feed switches and the initial-sync switch all default to false.
        /// </summary>
        public static bool syncFootballDataOrg = false;
        public static bool syncSofascore = false;
        public static bool syncAllOnInitialSync = false;
        public static decimal gasPriceMultiplier = 1;
        public static int autoClearStuckTransactionAfterMinutes = 30;
        /// <summary>football-data.org v2 takes at most 10 days per query.</summary>
        public static int syncEventsDaysAhead = 7;
        /// <summary>Sha3 of the runtime code of the accepted contracts, as EthLib.smartContractHash computes it.</summary>
        public static List<string> validSmartContractsSha3 = new List<string>() { "6a96a7dc2bb31ec43cdc2d32fa65a10d58de36199764649fbf6a578115797d78", "21b404a6ca3093f8ef507490e349bdbc546467c1403046ea3d456570c05a8b8b", "73ff2f10ff80d9e4229fc55f87e8698e5a6e5f3dd0ced66ae32cecfa24afc80b" };

        /// <summary>
        /// The first three API addresses end without a slash, because the clients append paths that
        /// begin with one, such as "/v2/matches/" + id in the football-data.org client.
        /// </summary>
        public static string cmcApiUrl = "https://pro-api.coinmarketcap.com";
        public static string footballDataApiUrl = "https://api.football-data.org";
        public static string sofascoreApiUrl = "https://api.sofascore.com";
        public static string ipfsApiUrl = "https://ipfs.infura.io:5001/api/v0";
        /// <summary>
        /// Unlike the API addresses above, the gateway address ends with a slash.
        /// </summary>
        public static string ipfsGatewayUrl = "https://cloudflare-ipfs.com/ipfs/";

        /// <summary>
        /// Every non-empty country code used by the feed and built-in subcategory lists below (GB,
        /// ES, DE, IT, FR, US) appears here, and hidden is left false for all six.
        /// </summary>
        public static List<Country> Countries = new List<Country>
        {
            new Country { code = "DE", name = "Germany" },
            new Country { code = "ES", name = "Spain" },
            new Country { code = "FR", name = "France" },
            new Country { code = "GB", name = "United Kingdom" },
            new Country { code = "IT", name = "Italy" },
            new Country { code = "US", name = "United States" },
        };

        /// <summary>football-data.org v2 competition ids.</summary>
        public static List<SofaSubcategoryDetail> footballDataSubcategoryDetails = new List<SofaSubcategoryDetail>
        {
            new SofaSubcategoryDetail { tournament = 2021, name = "Premier League", country = "GB", oracleCategory = (int)OracleCategory.FootballSoccer },
            new SofaSubcategoryDetail { tournament = 2014, name = "La Liga", country = "ES", oracleCategory = (int)OracleCategory.FootballSoccer },
            new SofaSubcategoryDetail { tournament = 2002, name = "Bundesliga", country = "DE", oracleCategory = (int)OracleCategory.FootballSoccer },
            new SofaSubcategoryDetail { tournament = 2019, name = "Serie A", country = "IT", oracleCategory = (int)OracleCategory.FootballSoccer },
            new SofaSubcategoryDetail { tournament = 2015, name = "Ligue 1", country = "FR", oracleCategory = (int)OracleCategory.FootballSoccer },
        };

        /// <summary>Sofascore unique tournament ids, each with its season id.</summary>
        public static List<SofaSubcategoryDetail> sofaSubcategoryDetails = new List<SofaSubcategoryDetail>
        {
            new SofaSubcategoryDetail { tournament = 17, season = 52186, name = "Premier League", country = "GB", oracleCategory = (int)OracleCategory.FootballSoccer },
            new SofaSubcategoryDetail { tournament = 8, season = 52376, name = "LaLiga", country = "ES", oracleCategory = (int)OracleCategory.FootballSoccer },
            new SofaSubcategoryDetail { tournament = 35, season = 52608, name = "Bundesliga", country = "DE", oracleCategory = (int)OracleCategory.FootballSoccer },
            new SofaSubcategoryDetail { tournament = 23, season = 52760, name = "Serie A", country = "IT", oracleCategory = (int)OracleCategory.FootballSoccer },
            new SofaSubcategoryDetail { tournament = 132, season = 54105, name = "NBA", country = "US", oracleCategory = (int)OracleCategory.Basketball },
        };

        /// <summary>Built-in subcategories; their remoteIds clash with no football-data.org or Sofascore id above.</summary>
        public static List<OracleSubcategory> InternalReservedSubcategories = new List<OracleSubcategory>
        {
            new OracleSubcategory { remoteId = 1000001, name = "Cryptocurrencies", country = "", oracleCategory = OracleCategory.Cryptocurrencies },
            new OracleSubcategory { remoteId = 1000002, name = "Stock Markets", country = "US", oracleCategory = OracleCategory.StockMarkets },
            new OracleSubcategory { remoteId = 1000003, name = "Miscellaneous", country = "", oracleCategory = OracleCategory.Miscellaneous },
        };
    }
}
