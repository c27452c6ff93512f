/*
 * Entity for one event published by an oracle, with a database-generated id kept apart from the
 * remoteId it carries. Its start, stamp, end, close and freeze times are stored as epoch integers.
 * Each has a NotMapped DateTime view that is computed through Utils.convertFromEpoch on every
 * read. The links to its oracle and subcategory are hidden from JSON, while its outputs are
 * serialized with it.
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
    public class OracleEvent : Base
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public UInt64 id { get; set; }

        public UInt32 remoteId { get; set; }

        public string title { get; set; }

        public string announcement { get; set; }

        public Int64 startTimestamp { get; set; }
        [NotMapped]
        public DateTime startDateTime { get { return Utils.convertFromEpoch(startTimestamp); } }

        public Int64 timeStamp { get; set; }
        [NotMapped]
        public DateTime timeStampDateTime { get { return Utils.convertFromEpoch(timeStamp); } }

        public Int64 endTimestamp { get; set; }
        [NotMapped]
        public DateTime endDateTime { get { return Utils.convertFromEpoch(endTimestamp); } }

        public Int64 closeTimestamp { get; set; }
        public Int64 freezeTimestamp { get; set; }

        [NotMapped]
        public DateTime closeDateTime { get { return Utils.convertFromEpoch(closeTimestamp); } }

        [NotMapped]
        public DateTime freezeDateTime { get { return Utils.convertFromEpoch(freezeTimestamp); } }

        public OracleCategory oracleCategory { get; set; }

        public bool isCancelled { get; set; }

        public string oracleAddress { get; set; }

        /// <summary>
        /// A UInt64 that matches the type of OracleSubcategory.id, not the UInt32 remoteId.
        /// </summary>
        public UInt64 subcategoryId { get; set; }

        [JsonIgnore]
        public virtual OracleSubcategory oracleSubcategory { get; set; }

        [JsonIgnore]
        public virtual OracleData oracle { get; set; }

        public virtual ICollection<OracleEventOutput> eventOutputs { get; set; }
    }
}
