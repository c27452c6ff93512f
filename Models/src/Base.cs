/*
 * Adds creation and last-update times, kept as long values, to the block and network fields
 * inherited from Blockbase. The DateTime views are converted with Framework.Utils.convertFromEpoch
 * on each read and are not stored.
 */
using Framework;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models
{
    public class Base : Blockbase
    {
        public Base()
        {

        }
        public long createdTimestamp { get; set; }
        public long lastUpdatedTimestamp { get; set; }

        [NotMapped]
        public DateTime createdDateTime { get { return Framework.Utils.convertFromEpoch(createdTimestamp); } }

        [NotMapped]
        public DateTime lastUpdatedDateTime { get { return Framework.Utils.convertFromEpoch(lastUpdatedTimestamp); } }

        public ulong? blockUpdated { get; set; }

        //calculated field
        [NotMapped]
        [Newtonsoft.Json.JsonIgnore]
        public bool obsoleteVersion { get; set; }
    }
}
