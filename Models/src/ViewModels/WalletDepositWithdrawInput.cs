/*
 * Transaction request for a deposit or withdrawal amount, with an optional house address.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class WalletDepositWithdrawInput : ExecuteTransactionInput
    {
        /// <summary>
        /// Starts non-null, so code reading it need not check for null when the field is omitted.
        /// </summary>
        public string houseAddress { get; set; } = "";

        [Required]
        public decimal amount { get; set; }
    }
}
