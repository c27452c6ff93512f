/*
 * Entity for one output of an oracle event, keyed by a database-generated id with the remote id
 * stored beside it. The possible results and numeric outcomes are NotMapped lists. Their
 * JSON-ignored ...Json string properties serialize them to JSON text for storage and parse them
 * back on load.
 */
using Framework;
using Models.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models
{
    public class OracleEventOutput
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public UInt64 id { get; set; }
        public UInt32 remoteId { get; set; }

        public string title { get; set; }

        public EventOutputType eventOutputType { get; set; }
        public Int64? outputUpdateTimestamp { get; set; }

        [NotMapped]
        public DateTime? outputUpdateDateTime { get { return outputUpdateTimestamp == null ? (DateTime?)null : Utils.convertFromEpoch((Int64)outputUpdateTimestamp); } }

        public bool isEventOutcomeSet { get; set; }

        public string announcement { get; set; }

        [NotMapped]
        public List<String> possibleResults { get; set; }

        /// <summary>
        /// A null list maps to empty text, and empty text maps to an empty list, so a null list
        /// comes back empty after a save and load. An empty list round-trips as "[]".
        /// </summary>
        [JsonIgnore]
        public string possibleResultsJson { get { return possibleResults == null ? "" : JsonConvert.SerializeObject(possibleResults); } 
            set { if (!string.IsNullOrEmpty(value)) possibleResults = JsonConvert.DeserializeObject<List<String>>(value); else possibleResults = new List<string>(); } }

        public uint decimals { get; set; }

        [NotMapped]
        public bool hasBet { get; set; }

        [NotMapped]
        public List<decimal> numericOutcome { get; set; }
        /// <summary>
        /// Follows the same null and empty rules as possibleResultsJson, but the list elements are
        /// decimals.
        /// </summary>
        [JsonIgnore]
        public string numericOutcomeJson { get { return numericOutcome == null ? "" : JsonConvert.SerializeObject(numericOutcome); }
            set { if (!string.IsNullOrEmpty(value)) numericOutcome = JsonConvert.DeserializeObject<List<decimal>>(value); else numericOutcome = new List<decimal>(); } }

        public UInt32? eventOutcome { get; set; }

        [JsonIgnore]
        public virtual OracleEvent oracleEvent { get; set; }
    }
}
