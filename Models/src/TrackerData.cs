/*
 * Entity for a tracker, keyed by its address, with names, a version, and managed and killed flags.
 * Its houses list holds the TrackerHouse links, and each link points back through
 * TrackerHouse.tracker.
 */
using Framework;
using Models.Enums;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models
{
    public class TrackerData : Base
    {
        [Key]
        public string address { get; set; }
        public string name { get; set; }
        public string creatorName { get; set; }
        public long version { get; set; }
        public bool managed { get; set; }

        public bool killed { get; set; }

        public virtual List<TrackerHouse> houses { get; set; }

    }
}
