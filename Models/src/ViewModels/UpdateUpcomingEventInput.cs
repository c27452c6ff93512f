/*
 * Request to edit an upcoming event by address and event id, with optional title, times,
 * subcategory and category.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class UpdateUpcomingEventInput
    {
        [Required]
        public string address { get; set; }

        [Required]
        public uint  eventId { get; set; }

        public string title { get; set; }

        public DateTime? startDateTime { get; set; }

        public DateTime? endDateTime { get; set; }
 

        /// <summary>
        /// Starts at 0 rather than null, so an omitted subcategory reads as 0 and only an explicit
        /// null leaves it unset.
        /// </summary>
        public uint? subcategoryId { get; set; } = 0;

        public Models.Enums.OracleCategory? categoryId { get; set; }
    }
}
