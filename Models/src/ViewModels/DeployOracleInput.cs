/*
 * Holds the name and creator name for a new oracle; both are required.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
	public class DeployOracleInput
	{
        [Required]
        public string oracleName { get; set; }
        [Required]
		public string oracleCreatorName { get; set; }
	}
}
