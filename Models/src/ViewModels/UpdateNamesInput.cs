/*
 * Holds two request classes, one setting a name and creator name for an address, the other setting
 * two integer time values for an address.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class UpdateNamesInput
    {
        [Required]
        public string address { get; set; }

        [Required]
        public string name { get; set; }

        [Required]
        public string creatorName { get; set; }
    }
}

namespace Models.ViewModels
{
    /// <summary>
    /// Only address carries Required; the two integers default to 0 when omitted.
    /// </summary>
    public class UpdateHouseTimeConstantsInput
    {
        [Required]
        public string address { get; set; }
        public int  closeBeforeStartTime { get; set; }
        public int  closeEventOutcomeTime { get; set; }
    }
}
