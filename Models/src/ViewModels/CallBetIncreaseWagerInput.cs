/*
 * Input for raising the wager on bet betId for forecast forcast; it inherits calcNetFeeOnly from
 * ExecuteTransactionInput.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class CallBetIncreaseWagerInput : ExecuteTransactionInput
    {
        [Required]
        public uint betId { get; set; }
        [Required]
        public uint forcast { get; set; }
        [Required]
        public decimal wager { get; set; }
    }
}
