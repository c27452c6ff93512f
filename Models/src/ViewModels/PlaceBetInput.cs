/*
 * Input for placing a bet on one event output, with a bet type, a forecast, an optional
 * head-to-head forecast array and the wager. It also inherits calcNetFeeOnly. The closing time,
 * wager limits and payout rate carry no Required mark.
 */
using Models.Enums;
using System;
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class PlaceBetInput : ExecuteTransactionInput
    {
        [Required]
        public uint eventOutputId { get; set; }
        [Required]
        public BetType betType { get; set; }
        [Required]
        public uint forcast { get; set; }
        public bool[] headToHeadForcast { get; set; }
        [Required]
        public decimal wager { get; set; }
        public DateTime? closingDateTime { get; set; }

        public decimal minimumWager { get; set; }
        public decimal maximumWager { get; set; }
        public decimal payoutRate { get; set; }
    }
}
