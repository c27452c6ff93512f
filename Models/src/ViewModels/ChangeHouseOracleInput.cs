/*
 * Sets a house's oracle and the oracle's share, limited to 0–1000 in tenths of a percent.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class ChangeHouseOracleInput
    {
        [Required]
        public string houseAddress { get; set; }
        [Required]
        public string oracleAddress { get; set; }

        [Range(0, 1000)]
        public uint oraclePercentage { get; set; }
    }
}
