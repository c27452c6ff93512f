using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    /// <summary>
    /// Request to deploy a new house against an existing oracle.
    /// </summary>
    public class DeployHouseInput
    {
		public bool managed { get; set; }

        [Required]
		public string houseName { get; set; }
        [Required]
		public string houseCreatorName { get; set; }
        [Required]
		public string oracleAddress { get; set; }
        /// <summary>
        /// Both fees are in tenths of a per cent, 0 to 1000 each; e.g. 653 and 20 total 67.3%.
        /// </summary>
        [Range(0, 1000)]
		public uint housePercentage { get; set; } //as a percentage, so multiply all by 10
        [Range(0, 1000)]
		public uint oraclePercentage { get; set; } //as a percentage, so multiply all by 10

        /// <summary>
        /// Unsigned here, though HouseData stores them as nullable int.
        /// </summary>
        public uint closeBeforeStartTime { get; set; }
        public uint closeEventOutcomeTime { get; set; }
    }
}
