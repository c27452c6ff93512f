/*
 * Wallet row keyed by address. The PK text and LastUpdated are left out of JSON, and crypto is
 * held only in memory, not mapped to the database.
 */
using Framework;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Models.Enums;
using Newtonsoft.Json;

namespace Models
{
    public class WalletData
    {
        [Key]
        public string address { get; set; }
        [JsonIgnore]
        public string PK { get; set; }
        [NotMapped]
        public string crypto { get; set; }

        [JsonIgnore]
        public DateTime LastUpdated { get; set; }
    }
}
