/*
 * Stores one action on a bet, such as placing, calling, increasing, refuting or settling, with its
 * amount, chosen forecast and transaction state. Bet.updateCalculatedValues reads these rows
 * through the bet's collection to derive totals and states.
 */
using Framework;
using Framework.CMC;
using Models.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models
{
    public class BetTransaction : Base
    {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public ulong id { get; set; }
        public string houseAddress { get; set; }
        [NotMapped]
        public uint betIdNotMapped { get; set; }
        public string txid { get; set; }
        public string address { get; set; }
        public BetEvent betEvent { get; set; }
        [Newtonsoft.Json.JsonProperty, Newtonsoft.Json.JsonConverter(typeof(JsonConverters.BigNumbersDecimalConverter))]
        public decimal amount { get; set; }
        /// <summary>
        /// For pool bets this is an index into the output's possible results. For head-to-head bets
        /// it is a bit mask over them.
        /// </summary>
        public uint forecast { get; set; }
        public string forecastValue { get; set; }
        /// <summary>
        /// Rows in the failed state are dropped before any Bet figures are derived.
        /// </summary>
        public TransactionState transactionState { get; set; }
        [NotMapped]
        [Newtonsoft.Json.JsonIgnore]
        public long? betEventCloseTimeStamp { get; set; }

        [NotMapped]
        public BetType betType { get; set; }

        //calculated field
        [NotMapped]
        [Newtonsoft.Json.JsonIgnore]
        public DateTime? betEventCloseDateTime { get { if (betEventCloseTimeStamp == null) return null; return Framework.Utils.convertFromEpoch(betEventCloseTimeStamp.Value); } }

        /// <summary>
        /// Bet copies this value from the first placeBet row.
        /// </summary>
        public string CreatedByNickname { get; set; } = "";

        [NotMapped]
        public OracleEvent oracleEvent { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public virtual Bet bet { get; set; }
    }
}
