/*
 * Input for adding an event at an address, with a first output described by outputCaption,
 * eventOutputType, decimals and possible results. Required attributes mark the address, the
 * category, the caption and the output type. The other fields may stay at their defaults.
 */
using Models.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class AddUpcomingEventInput
    {
        /// <summary>
        /// Nullable, so the input may leave it out.
        /// </summary>
        public UInt32? id { get; set; }

        [Required]
        public string address { get; set; }
        public string title { get; set; }
        public DateTime startDateTime { get; set; }
        public DateTime endDateTime { get; set; }
        public UInt32 subcategoryId { get; set; }
        [Required]
        public OracleCategory categoryId { get; set; }
        public uint decimals { get; set; }
        [Required]
        public string outputCaption { get; set; }
        [Required]
        public EventOutputType eventOutputType { get; set; }
        public List<string> _possibleResults { get; set; }
        public bool isCancelled { get; set; }
    }
}
