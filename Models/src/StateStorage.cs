/*
 * Key-value entity in which the string key is the primary key and both the key and the value are
 * required.
 */
using Framework;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models
{
    public class StateStorage
    {
        [Key]
        [Required]
        public String key { get; set; }

        [Required]
        public String value { get; set; }
    }
}
