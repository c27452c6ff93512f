/*
 * Request to change a house entry in a tracker; oldAddress is optional and the action chooses what
 * happens.
 */
using System.ComponentModel.DataAnnotations;
using Models.ViewModels;

namespace Models.ViewModels
{
    public class UpdateHouseOnTrackerInput
    {
        [Required]
        public string address { get; set; }

        [Required]
        public string houseAddress { get; set; }

        public string oldAddress { get; set; }

        [Required]
        public UpdateHouseOnTrackerAction updateHouseOnTrackerAction { get; set; }
    }
}
