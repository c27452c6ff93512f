/*
 * Names an event by address and eventId for freezing its outcome; newFreezeDateTime is optional
 * and may stay null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class FreezeEventOutcomeInput
    {
        [Required]
        public string address { get; set; }
        [Required]
        public UInt32 eventId { get; set; }
        public DateTime? newFreezeDateTime { get; set; }
    }
}
