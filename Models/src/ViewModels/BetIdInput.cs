/*
 * Transaction request that adds a required bet id to ExecuteTransactionInput.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class BetIdInput : ExecuteTransactionInput
    {
        [Required]
        public uint betId { get; set; }
    }
}
