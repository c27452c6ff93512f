/*
 * A user's balance with a house for one crypto, with a computed total and USD values that scale
 * each amount by the exchange rate Tools.getCryptoExchangeRate returns for crypto. The three
 * serialized balances are written as strings by BigNumbersDecimalConverter, while
 * houseBalanceInternal is left out of JSON.
 */
using System.ComponentModel.DataAnnotations;
using Framework.CMC;
using Newtonsoft.Json;
using Models.JsonConverters;

namespace Models.ViewModels
{
    public class UserHouseBalance
    {
        public string crypto { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(BigNumbersDecimalConverter))]
        public decimal houseBalance { get; set; }

        [JsonIgnore]
        public decimal houseBalanceInternal { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(BigNumbersDecimalConverter))]
        public decimal pendingBetsBalance { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(BigNumbersDecimalConverter))]
        public decimal totalBalance { get { return houseBalance + pendingBetsBalance; }
        }

        public decimal houseBalanceInUSD
        {
            // Each USD getter asks for the rate again; with a rate of 100, houseBalance 2 gives
            // 200.
            get { return houseBalance * Tools.getCryptoExchangeRate(crypto); }
        }

        public decimal pendingBetsBalanceInUSD
        {
            get { return pendingBetsBalance * Tools.getCryptoExchangeRate(crypto); }
        }

        public decimal totalBalanceInUSD
        {
            // Sums the two USD values, so with rate 100 the 2 and 0.5 balances give 250, the same
            // as totalBalance times the rate.
            get { return houseBalanceInUSD + pendingBetsBalanceInUSD; }
        }
    }
}
