/*
 * Entity that links one tracker to one house, with its own database-generated id, an active flag,
 * vote counts, an owner and an older house address. The trackerAddress and houseAddress strings
 * sit beside the house and tracker navigations. Those navigations are hidden from JSON, and so is
 * the in-memory hasAlreadyVoted flag.
 */
using Framework;
using Models.Enums;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models
{
    public class TrackerHouse : Base
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public UInt64 id { get; set; }

        public bool isActive { get; set; }

        public UInt32 upVotes { get; set; }
        public UInt32 downVotes { get; set; }
        public string trackerAddress { get; set; }
        public string houseAddress { get; set; }

        public string oldHouseAddress { get; set; }

        public string owner { get; set; }

        [NotMapped]
        [JsonIgnore]
        public bool hasAlreadyVoted { get; set; }

        [JsonIgnore]
        public virtual HouseData house { get; set; }

        [JsonIgnore]
        public virtual TrackerData tracker { get; set; }
        
    }
}
