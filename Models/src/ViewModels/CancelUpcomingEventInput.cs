/*
 * Names the event to cancel by its eventId and address, both marked Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class CancelUpcomingEventInput
    {
        [Required]
        public string address { get; set; }
        [Required]
        public uint eventId { get; set; }
    }
}
