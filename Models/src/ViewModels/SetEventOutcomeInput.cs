/*
 * Names an event output by address, eventId and outputId, and carries the outcome value, an
 * announcement text and a flag for whether to set that announcement.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class SetEventOutcomeInput
    {
        [Required]
        public string address { get; set; }
        [Required]
        public uint eventId { get; set; }
        [Required]
        public uint outputId { get; set; }
        public string announcement { get; set; }
        public bool setEventAnnouncement { get; set; }
        public uint eventOutcome { get; set; }
    }
}
