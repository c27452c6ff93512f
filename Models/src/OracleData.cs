/*
 * Entity for an oracle, keyed by its address, with its names, closing time settings and version.
 * Its subcategories, events and houses are lazy-loadable navigation collections marked JsonIgnore,
 * so serializing an oracle leaves its related rows out.
 */
using Framework;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Models
{
    public class OracleData : Base
    {
        [Key]
        public string address { get; set; }
        public string name { get; set; }
        public string creatorName { get; set; }
        public int closeBeforeStartTime { get; set; }
        public int closeEventOutcomeTime { get; set; }
        public long version { get; set; }

        [JsonIgnore]
        public virtual ICollection<OracleSubcategory> subcategories { get; set; }

        [JsonIgnore]
        public virtual ICollection<OracleEvent> events { get; set; }

        [JsonIgnore]
        public virtual ICollection<HouseData> houses { get; set; }
    }
}
