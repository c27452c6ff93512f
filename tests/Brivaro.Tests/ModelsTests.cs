/*
 * Checks that Bet.updateCalculatedValues builds the caller's head-to-head forecast from a single
 * placeBet by another address, and that a failed opening leaves no forecasts at all.
 */
using System.Collections.Generic;
using System.Linq;
using Models;
using Models.Enums;
using Xunit;

namespace Brivaro.Tests
{
    /// <summary>
    /// The Utils rules as the models that use them compute them.
    /// </summary>
    public class ModelsTests
    {
        [Fact]
        public void HeadToHeadCallerForecastIsTheComplementMask()
        {
            var bet = new Bet
            {
                betType = BetType.headtohead,
                payoutRate = 250,
                output = new OracleEventOutput { possibleResults = new List<string> { "Home", "Draw", "Away" }, oracleEvent = new OracleEvent() },
                transactions = new List<BetTransaction> { new BetTransaction { betEvent = BetEvent.placeBet, address = "0xa", amount = 2, forecast = 0b001 } }
            };

            // The caller "0xb" is a different address from the opener "0xa", so the call computes
            // forecasts for both the opening side and the caller side.
            bet.updateCalculatedValues("0xb", null);

            Assert.Equal(new[] { "Home" }, bet.forecasts[0].forecastValues);
            // With three possible results, the opener's mask 0b001 (bit 0, "Home") leaves 0b110
            // for the caller. Bits 1 and 2 of that mask map to "Draw" and "Away".
            Assert.Equal(0b110u, bet.forecasts[1].forecast);
            Assert.Equal(new[] { "Draw", "Away" }, bet.forecasts[1].forecastValues);
            Assert.Equal(3m, bet.forecasts[1].h2hRequiredAmount);

            // an opening whose transaction failed leaves no forecasts to show
            bet.transactions = new List<BetTransaction> { new BetTransaction { betEvent = BetEvent.placeBet, address = "0xa", amount = 2, forecast = 0b001, transactionState = TransactionState.failed } };
            // The same bet is reused, so this call must drop the forecasts built by the first call
            // rather than keep them.
            bet.updateCalculatedValues("0xb", null);
            Assert.Empty(bet.forecasts);
        }
    }
}
