/*
 * Base for transaction inputs; PlaceBetInput and CallBetIncreaseWagerInput inherit its
 * calcNetFeeOnly flag.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class ExecuteTransactionInput
    {
        [Required]
        public bool calcNetFeeOnly { get; set; }
    }
}
