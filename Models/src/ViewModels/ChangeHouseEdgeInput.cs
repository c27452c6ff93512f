using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    /// <summary>
    /// Request to change a house's fee share.
    /// </summary>
    public class ChangeHouseEdgeInput
    {
        [Required]
        public string houseAddress { get; set; }

        /// <summary>
        /// Tenths of a per cent, so 0 to 1000 spans 0% to 100%.
        /// </summary>
        [Range(0, 1000)]
        public uint housePercentage { get; set; } //as a percentage, so multiply all by 10
    }
}
