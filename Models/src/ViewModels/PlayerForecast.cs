/*
 * One forecast in a bet as seen by a player, with its values, wagers, outcome, payout, whether the
 * player has bet and a head-to-head required amount. The forecastWager, forecastOutcome,
 * playerWager and h2hRequiredAmount decimals go through BigNumbersDecimalConverter in JSON. The
 * payout uses the default decimal handling.
 */
using Models.JsonConverters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Models.ViewModels
{
    public class PlayerForecast
    {
        public UInt32 forecast { get; set; }

        public List<string> forecastValues { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(BigNumbersDecimalConverter))]
        public decimal forecastWager { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(BigNumbersDecimalConverter))]
        public decimal forecastOutcome { get; set; }
        public decimal payout { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(BigNumbersDecimalConverter))]
        public decimal playerWager { get; set; }

        public bool hasBet { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(BigNumbersDecimalConverter))]
        public decimal h2hRequiredAmount { get; set; }
    }
}
