/*
 * Summary of one bet from a player's side: the bet, whether the player created it, their total
 * amount and bet count, refuted and settled flags, and their transactions and forecasts.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace Models.ViewModels
{
    public class PlayerBetStat
    {
        public Bet bet { get; set; }
        public bool createdByPlayer { get; set; }
        public decimal playerBetTotalAmount { get; set; }

        public UInt32 playerBetTotalBets { get; set; }
        public bool playerBetRefuted { get; set; }

        public bool playerBetSettled { get; set; }

        public List<BetTransaction> playerTransactions { get; set; }

        public List<PlayerForecast> playerForecasts { get; set; }
    }
}
