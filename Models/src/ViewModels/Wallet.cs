/*
 * A wallet's address and crypto with its own and house balances, USD conversions through
 * Tools.getCryptoExchangeRate, and a warning threshold. Both balances are written to JSON as
 * strings by BigNumbersDecimalConverter, and PK is excluded from JSON output.
 */
using System.Numerics;
using Models.ViewModels;
using Framework.CMC;
using Models.JsonConverters;
using Newtonsoft.Json;

namespace Models.ViewModels
{
    public class Wallet
    {
        public string address { get; set; }
        public string crypto { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(BigNumbersDecimalConverter))]
        public decimal balance { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(BigNumbersDecimalConverter))]
        public decimal houseBalance { get; set; }

        [JsonIgnore]
        public string PK { get; set; }

        /// <summary>
        /// Computed from balance times the current rate on each read; balance 3 at rate 50 gives
        /// 150.
        /// </summary>
        public decimal balanceInUSD { get { return balance * Tools.getCryptoExchangeRate(crypto); } 
        }

        public decimal houseBalanceInUSD
        {
            get { return houseBalance * Tools.getCryptoExchangeRate(crypto); }
        }

        public decimal exchangeRate
        {
            // Exposes the same rate the USD properties use, so a client can see the multiplier.
            get { return Tools.getCryptoExchangeRate(crypto); }
        }

        // the balance that the user selects when wants to get notified for low balance (you are running out of money)
        public decimal minWalletBalanceWarningAmount { get; set; }
    }
}
