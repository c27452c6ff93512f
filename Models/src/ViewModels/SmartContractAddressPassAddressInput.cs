/*
 * Request body pairing a required smart contract address with a required address.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.ViewModels
{
    public class SmartContractAddressPassAddressInput
    {
        [Required]
        public string smartContractAddress { get; set; }
        [Required]
        public string address { get; set; }
    }
}
