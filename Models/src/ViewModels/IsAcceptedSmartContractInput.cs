/*
 * Carries the single required contract address to check.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class IsAcceptedSmartContractInput
    {
        [Required]
        public string smartContractAddress { get; set; }
    }
}
