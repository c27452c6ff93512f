/*
 * Row of user settings with a nickname and a time zone. Its database-generated id is left out of
 * JSON, so only those two values are serialized.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using Models.Enums;
using Framework;

namespace Models
{
    public class Settings
    {
		[JsonIgnore]
		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public UInt64 id { get; set; }

		public string nickname { get; set; }
        public string timeZone { get; set; }
    }
}
