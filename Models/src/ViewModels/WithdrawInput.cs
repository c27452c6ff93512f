/*
 * Transaction request to withdraw an amount to a destination address, optionally through a house.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Models.ViewModels;

namespace Models.ViewModels
{
    public class WithdrawInput : ExecuteTransactionInput
    {
        public string houseAddress { get; set; } = "";

        [Required]
        public string destinationAddress { get; set; }

        /// <summary>
        /// The range check rejects negative amounts but lets zero through.
        /// </summary>
        [Required]
        [Range(0d, double.MaxValue)]
        public decimal amount { get; set; }
    }
}
