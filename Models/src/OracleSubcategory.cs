/*
 * Entity for a subcategory defined on an oracle, with a database-generated id, the remote id it
 * carries, a category, a name, a country and a hidden flag.
 */
using Framework;
using Models.Enums;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models
{
    public class OracleSubcategory : Base
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public UInt64 id { get; set; }
        public UInt32 remoteId { get; set; }
        public OracleCategory oracleCategory { get; set; }
        public string name { get; set; }
        public string country { get; set; }
        public bool hidden { get; set; }
        
        /// <summary>
        /// NotMapped and hidden from JSON, so it carries the oracle address only in memory.
        /// </summary>
        [NotMapped]
        [JsonIgnore]
        public string oracleAddress { get; set; }

        [JsonIgnore]
        public virtual OracleData oracle { get; set; }
    }
}
