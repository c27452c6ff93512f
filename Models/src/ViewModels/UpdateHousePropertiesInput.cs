/*
 * Request to rename a house and its creator; all three fields carry Required.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class UpdateHousePropertiesInput
    {
        [Required]
        public string houseAddress { get; set; }

        [Required]
        public string houseName { get; set; }

        [Required]
        public string houseCreatorName { get; set; }
    }
}
