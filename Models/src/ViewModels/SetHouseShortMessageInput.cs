/*
 * Request to set a house's short message; only the house address is required.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class SetHouseShortMessageInput
    {
        [Required]
        public string houseAddress { get; set; }

        public string shortMessage { get; set; }
    }
}
