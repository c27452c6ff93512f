/*
 * Names the bet to cancel by its id and the contract address that holds it.
 */
using Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class CancelBetInput
    {
        [Required]
        public string smartContractAddress { get; set; }
        [Required]
        public uint betId { get; set; }
    }
}
