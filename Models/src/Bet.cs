/*
 * Models a wager on an oracle event output. It has stored columns for limits, times, payout rate
 * and house, plus many unmapped figures that updateCalculatedValues fills in. That method needs
 * transactions, output and output.oracleEvent loaded. It drops failed transactions, then derives
 * totals, player counts and flags for one wallet, and builds forecast rows for pool or
 * head-to-head bets. If the wallet has bet, it also picks one UI state from an ordered chain of
 * conditions. It ends by clearing eventOutputs on the oracle event.
 */
using Framework;
using Framework.CMC;
using Models.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Models
{
    public class Bet
    {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public ulong id { get; set; }
        public uint remoteId { get; set; }
        public string oracleAddress { get; set; }
        [NotMapped]
        [Newtonsoft.Json.JsonIgnore]
        public ulong remoteEventId { get; set; }
        [NotMapped]
        [Newtonsoft.Json.JsonIgnore]
        public ulong playerTotalBets { get; set; }
        public ulong eventId { get; set; }
        public long eventTimeStamp { get; set; }
        [NotMapped]
        public DateTime eventTimeStampDateTime { get { return Framework.Utils.convertFromEpoch(eventTimeStamp); } }
        [NotMapped]
        [Newtonsoft.Json.JsonIgnore]
        public uint outputIdNotMapped { get; set; }

        public long closeTime { get; set; }
        [NotMapped]
        public DateTime closeDateTime { get { return Framework.Utils.convertFromEpoch(closeTime); } }

        /// <summary>
        /// The stored value is replaced in updateCalculatedValues when the house, the output update
        /// timestamp and the house close time are all present.
        /// </summary>
        public long freezeTime { get; set; }
        [NotMapped]
        public DateTime freezeDateTime { get { return Framework.Utils.convertFromEpoch(freezeTime); } }

        public bool isCancelled { get; set; }

        [Newtonsoft.Json.JsonProperty, Newtonsoft.Json.JsonConverter(typeof(JsonConverters.BigNumbersDecimalConverter))]
        public decimal minimumWager { get; set; }
        [Newtonsoft.Json.JsonProperty, Newtonsoft.Json.JsonConverter(typeof(JsonConverters.BigNumbersDecimalConverter))]
        public decimal maximumWager { get; set; }
        public decimal payoutRate { get; set; }
        public string createdBy { get; set; }
        public BetType betType { get; set; }


        /// <summary>
        /// This and the other private-setter fields below are set only by updateCalculatedValues,
        /// and keep their defaults until it runs.
        /// </summary>
        [NotMapped]
        public DateTime openedAt { get; private set; }

        [NotMapped]
        [Newtonsoft.Json.JsonProperty, Newtonsoft.Json.JsonConverter(typeof(JsonConverters.BigNumbersDecimalConverter))]
        public decimal betTotalAmount { get; private set; }

        [NotMapped]
        public int betTotalBets { get; private set; }

        [NotMapped]
        [Newtonsoft.Json.JsonIgnore]
        public decimal betRefutedAmountBlockchainInternal { get; set; }

        public string houseAddress { get; set; }
        public string network { get; set; }
        public bool isDeleted { get; set; }

        //calculated field
        [NotMapped]
        public UIBetState uiBetState { get; private set; }
        [NotMapped]
        public int totalPlayers { get; private set; }
        [NotMapped]
        public int totalRefutes { get; private set; }
        [NotMapped]
        public bool isCreatedByUser { get; private set; }
        [NotMapped]
        public bool isRefutedByUser { get; private set; }
        [NotMapped]
        public bool playerHasBet { get; private set; }
        [NotMapped]
        public bool playerHasSettled { get; private set; }

        /// <summary>
        /// Starts as an empty string, but updateCalculatedValues sets it to null when no placeBet
        /// row exists.
        /// </summary>
        [NotMapped]
        public string CreatedByNickname { get; set; } = "";

        [NotMapped]
        public List<ViewModels.PlayerForecast> forecasts { get; private set; }

        [NotMapped]
        public bool pending { get; private set; }
        [NotMapped]
        public decimal exchangeRate { get; private set; }
        [NotMapped]
        public decimal betTotalAmountInUSD { get; private set; }
        [NotMapped]
        public bool isOpenForBet { get; private set; }



        /// <summary>
        /// Must be loaded with its oracleEvent before updateCalculatedValues runs, because that
        /// method reads it without null checks.
        /// </summary>
        public virtual OracleEventOutput output { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public virtual HouseData house { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public virtual ICollection<BetTransaction> transactions { get; set; }

        [NotMapped]
        public OracleEvent oracleEvent { get; set; }

        public void updateCalculatedValues(string walletAddress, string crypto)
        {
            // Replaces the collection with a filtered list, so every later figure, and any later
            // reader of transactions, ignores failed rows.
            transactions = transactions.Where(u => u.transactionState != TransactionState.failed).ToList();
            // Increases count toward the amount but not toward the bet count below. Example:
            // placeBet 10, callBet 5 and increaseWager 2 give 17. With no such rows,
            // DefaultIfEmpty makes it 0.
            betTotalAmount = transactions.Where(u => u.betEvent == BetEvent.callBet || u.betEvent == BetEvent.placeBet || u.betEvent == BetEvent.increaseWager).Select(i => i.amount).DefaultIfEmpty(0).Sum();
            betTotalBets = transactions.Where(u => u.betEvent == BetEvent.callBet || u.betEvent == BetEvent.placeBet).Count();
            // One address that both placed and increased counts once.
            totalPlayers = transactions.Where(u => u.betEvent == BetEvent.callBet || u.betEvent == BetEvent.placeBet).Select(i => i.address).Distinct().Count();
            pending = transactions.Any(u => u.transactionState == TransactionState.pending);
            isCreatedByUser = transactions.Any(k => k.betEvent == BetEvent.placeBet && k.address == walletAddress);
            playerHasBet = transactions.Any(k => k.address == walletAddress && (k.betEvent == BetEvent.placeBet || k.betEvent == BetEvent.callBet));
            // Must come before the eventCancelled check, which reads oracleEvent.
            oracleEvent = output.oracleEvent;
            playerHasSettled = transactions.Any(k => k.address == walletAddress && (k.betEvent == BetEvent.settleWinnedBet || k.betEvent == BetEvent.settleCancelledBet));

            exchangeRate = Tools.getCryptoExchangeRate(crypto);
            // Example: a total of 17 at a rate of 2 gives 34.
            betTotalAmountInUSD = betTotalAmount * exchangeRate;

            // The event is also treated as cancelled when both timestamps are non-zero but the
            // bet's stored eventTimeStamp differs from the oracle event's timestamp.
            var eventCancelled = oracleEvent.isCancelled || (eventTimeStamp > 0 && output.oracleEvent.timeStamp > 0 && eventTimeStamp != output.oracleEvent.timeStamp);
            // Uses the oracle event's close time, not the bet's closeTime. A head-to-head bet is
            // open only while exactly one placeBet or callBet row exists.
            isOpenForBet = !isCancelled && !eventCancelled && !output.isEventOutcomeSet && output.oracleEvent.closeDateTime > DateTime.UtcNow && (betType != BetType.headtohead || betTotalBets == 1);

            CreatedByNickname = transactions.Where(u => u.betEvent == BetEvent.placeBet).Select(p => p.CreatedByNickname).FirstOrDefault();

            // Groups by the bet reference and takes the refute count of the first group. With no
            // transactions, FirstOrDefault yields 0.
            totalRefutes = transactions.GroupBy(p => p.bet, (key, g) => new { totalRefutes = g.Where(i => i.betEvent == BetEvent.refuteBet).Count() }).Select(s => s.totalRefutes).FirstOrDefault();

            // With no placeBet row this is default(DateTime).
            openedAt = transactions.Where(u => u.betEvent == BetEvent.placeBet).Select(u => u.createdDateTime).FirstOrDefault();

            if (house != null)
            {
                // Example: an update timestamp of 1000 and a house value of 30 give 1000 + 30 × 60
                // = 2800.
                if (output.outputUpdateTimestamp != null) if (house.closeEventOutcomeTime != null) freezeTime = output.outputUpdateTimestamp.Value + (house.closeEventOutcomeTime.Value * 60L);
            }

            //possible results
            forecasts = new List<ViewModels.PlayerForecast>();
            if (betType == BetType.poolbet)
            {
                // Pool bets get one forecast row per possible result, and the result's index is
                // the forecast value matched against transactions.
                for (int i = 0; i < output.possibleResults.Count; i++)
                {
                    // Filtering on one forecast value leaves at most one group, so FirstOrDefault
                    // is null only when nobody wagered on this result.
                    var forecastTotals = transactions.Where(t => (long)t.forecast == i && (t.betEvent == BetEvent.callBet || t.betEvent == BetEvent.placeBet || t.betEvent == BetEvent.increaseWager)).GroupBy(g => g.forecast, (key, l) => new
                    {
                        totalForecastAmount = l.Select(a => a.amount).DefaultIfEmpty(0).Sum(),
                        playerWager = l.Where(a => a.address == walletAddress).Select(a => a.amount).DefaultIfEmpty(0).Sum()
                    }).FirstOrDefault();

                    // Payout is the whole pot over this result's stake. Example: a pot of 100 with
                    // 25 on this result gives 4. A result with no stake gets payout 0 and hasBet
                    // false.
                    forecasts.Add(new ViewModels.PlayerForecast
                    {
                        payout = forecastTotals != null && forecastTotals.totalForecastAmount > 0 ? betTotalAmount / forecastTotals.totalForecastAmount : 0,
                        forecast = (uint)i,
                        forecastOutcome = 0,
                        forecastValues = new List<string> { output.possibleResults[i] },
                        forecastWager = forecastTotals != null ? forecastTotals.totalForecastAmount : 0,
                        playerWager = forecastTotals != null ? forecastTotals.playerWager : 0,
                        hasBet = forecastTotals != null ? forecastTotals.playerWager > 0 : false
                    });
                }
            }

            // A fixed-odds bet whose placeBet row failed (and was dropped above) gets no
            // forecasts.
            if (betType == BetType.headtohead && transactions.Any(t => t.betEvent == BetEvent.placeBet))
            {
                var opening = transactions.Where(t => t.betEvent == BetEvent.placeBet).FirstOrDefault();
                var calling = transactions.Where(t => t.betEvent == BetEvent.callBet).FirstOrDefault();
                // The payout rate is a percentage. Example: 150 gives a multiplier of 1.5.
                var payoutMultiplier = payoutRate / 100;
                // The opener's row. Example: an opening amount of 10 at 1.5 gives a
                // forecastOutcome of 15.
                forecasts.Add(new ViewModels.PlayerForecast
                {
                    payout = payoutMultiplier,
                    forecast = opening.forecast,
                    forecastOutcome = opening.amount * payoutMultiplier,
                    forecastValues = Utils.ToListString(opening.forecast, output.possibleResults),
                    forecastWager = opening.amount,
                    playerWager = opening.address == walletAddress ? opening.amount : 0,
                    hasBet = opening.address == walletAddress ? true : false
                });

                // Head-to-head forecasts are bit masks over possible results, as the outcome test
                // below shows. Three results give 8 combinations and a mask of 7.
                var totalOutcomes = (uint)Math.Pow(2, output.possibleResults.Count);
                // The value from Utils.ToNegativeBinary, converted with Utils.toUint, is cut down
                // by the mask to the low bits that map to possible results.
                var reverseCallingForecast = ((Utils.toUint(Utils.ToNegativeBinary(opening.forecast))) & (totalOutcomes - 1));
                // The caller's row pays out the same pot. Example: with a multiplier of 1.5 and an
                // opening of 10, the caller must stake 10 × 0.5 = 5 to win 15, a payout of 1 +
                // 1/0.5 = 3.
                forecasts.Add(new ViewModels.PlayerForecast
                {
                    payout = (1 + ((1 / (payoutMultiplier - 1)))),
                    forecast = reverseCallingForecast,
                    forecastOutcome = opening.amount * payoutMultiplier,
                    forecastValues = Utils.ToListString(reverseCallingForecast, output.possibleResults),
                    //calling == null if bet has been cancelled closed
                    forecastWager = calling != null ? calling.amount : 0,
                    playerWager = (calling != null && calling.address == walletAddress) ? calling.amount : 0,
                    hasBet = (calling != null && calling.address == walletAddress) ? true : false,
                    h2hRequiredAmount = opening.amount * (payoutMultiplier - 1),
                });
            }

            // uiBetState and isRefutedByUser are set only for a wallet holding a placeBet or
            // callBet row, and otherwise keep their current values.
            if (playerHasBet)
            {
                bool closed = closeDateTime < DateTime.UtcNow;
                // A head-to-head bet counts as closed once anyone has called it.
                if (betType == BetType.headtohead) closed |= transactions.Any(u => u.betEvent == BetEvent.callBet);//visual placeholder
                bool freezePeriodOver = DateTime.UtcNow > freezeDateTime;

                var anyIncreasePending = transactions.Any(u => u.transactionState == TransactionState.pending && u.betEvent == BetEvent.increaseWager);
                var outcome = output.eventOutcome;
                // True only when an outcome is set and no forecast row that matches it carries any
                // stake. A pool row matches on equal index. A head-to-head row matches when its
                // mask has the outcome's bit set; for example, outcome 2 tests bit 4.
                var noOutcomeWinner = outcome != null ? forecasts.Where(u => (betType == BetType.poolbet && u.forecast == outcome.Value || (betType == BetType.headtohead && ((u.forecast & (uint)Math.Pow(2, outcome.Value)) > 0))) && u.forecastWager > 0).Count() == 0 : false;
                // Counts addresses across all remaining rows, including refutes and settlements,
                // not only bets.
                var singleplayer = transactions.Select(u => u.address).Distinct().Count() == 1;
                var betCancellednoWinnerb2b = closed & singleplayer;
                // Because the wallet has bet, betTotalBets is at least 1 here, so this needs at
                // least one refute.
                var allPlayersCancelled = totalRefutes == betTotalBets;
                var betCancelledFromPlayer = transactions.Any(u => u.betEvent == BetEvent.removeBet);
                var betCancelledFromHouse = transactions.Any(u => u.betEvent == BetEvent.cancelledByHouse);

                var disableClaimNoWinner = noOutcomeWinner;

                // Any of these rules out paying out on the outcome.
                var cannotWinOnOutcome = betCancelledFromHouse || disableClaimNoWinner || betCancelledFromPlayer || eventCancelled || allPlayersCancelled || betCancellednoWinnerb2b;
                //all exclusive conditions that will remove the change to find a winner based on outcome
                var chanceToWin = !cannotWinOnOutcome && outcome != null && forecasts.Where(u => (betType == BetType.poolbet && u.forecast == outcome.Value || (betType == BetType.headtohead && ((u.forecast & (uint)Math.Pow(2, outcome.Value)) > 0))) && u.hasBet == true).Count() > 0;

                // The outcome is known and nothing blocks it, but the wallet holds no matching
                // stake.
                var drawOutcomeLost = !cannotWinOnOutcome && outcome != null && !isCancelled && !eventCancelled && !disableClaimNoWinner && !chanceToWin;
                isRefutedByUser = transactions.Any(u => u.betEvent == BetEvent.refuteBet && u.address == walletAddress);

                // The first matching branch wins, so order decides the shown state. Player
                // cancellation comes first, then settled states, then cancelled or refuted states,
                // outcome states, closed states, and finally the open states. For example, a lost
                // outcome after the freeze period shows settledlost before any settled check is
                // tried.
                if (betCancelledFromPlayer && !pending)//any bet cancelled
                    uiBetState = UIBetState.settledcancelbetcancelledfromplayer;
                else if (betCancelledFromPlayer)//any bet cancelled
                    uiBetState = UIBetState.pendingsettledcancelbetcancelledfromplayer;
                else if (drawOutcomeLost && freezePeriodOver)
                    uiBetState = UIBetState.settledlost;
                else if (playerHasSettled && chanceToWin && pending )
                    uiBetState = UIBetState.pendingsettledwon;
                else if (playerHasSettled && chanceToWin)
                    uiBetState = UIBetState.settledwon;
                else if (playerHasSettled && eventCancelled && pending)
                    uiBetState = UIBetState.pendingsettledeventcancelled;
                else if (playerHasSettled && eventCancelled)//settled payout eventcancelled
                    uiBetState = UIBetState.settledeventcancelled;
                else if (playerHasSettled && !outcome.HasValue && !pending)
                    uiBetState = UIBetState.settledbetcancellednooutcome;
                else if (playerHasSettled && !outcome.HasValue)
                    uiBetState = UIBetState.pendingsettledbetcancellednooutcome;
                else if (playerHasSettled && disableClaimNoWinner && !pending)
                    uiBetState = UIBetState.settledcancelbetnowinner;
                else if (playerHasSettled && disableClaimNoWinner)
                    uiBetState = UIBetState.pendingsettledcancelbetnowinner;
                else if (playerHasSettled && allPlayersCancelled && pending)
                    uiBetState = UIBetState.pendingsettledbetcancelledbyallplayers;
                else if (playerHasSettled && allPlayersCancelled)
                    uiBetState = UIBetState.settledbetcancelledbyallplayers;
                else if (playerHasSettled && betCancelledFromHouse && pending)
                    uiBetState = UIBetState.pendingsettledbetcancelledbyhouse;
                else if (playerHasSettled && betCancelledFromHouse)
                    uiBetState = UIBetState.settledbetcancelledbyhouse;
                else if (eventCancelled && freezePeriodOver)
                    uiBetState = UIBetState.payableplayedeventcancelled;
                else if (eventCancelled)
                    uiBetState = UIBetState.playedeventcancelled;
                else if (betCancelledFromHouse && freezePeriodOver)
                    uiBetState = UIBetState.payableplayedcancelledbyhouse;
                else if (betCancelledFromHouse)
                    uiBetState = UIBetState.playedcancelledbyhouse;
                else if (betCancellednoWinnerb2b)
                    uiBetState = UIBetState.payableplayedbetcancellednomatch;
                else if (outcome.HasValue && allPlayersCancelled && freezePeriodOver)
                    uiBetState = UIBetState.payableplayedcancelledbyplayers;
                else if (outcome.HasValue && allPlayersCancelled)
                    uiBetState = UIBetState.playedcancelledbyplayers;
                else if (!freezePeriodOver && outcome.HasValue && totalRefutes > 0 && pending)
                    uiBetState = UIBetState.pendingplayedoutcomerefuted;
                else if (!freezePeriodOver && outcome.HasValue && totalRefutes > 0)
                    uiBetState = UIBetState.playedoutcomerefuted;
                else if (freezePeriodOver && outcome.HasValue && chanceToWin)
                    uiBetState = UIBetState.payableplayedwon;
                else if (outcome.HasValue && chanceToWin)
                    uiBetState = UIBetState.playedwon;
                else if (outcome.HasValue && drawOutcomeLost)
                    uiBetState = UIBetState.playedlost;
                else if (freezePeriodOver && !outcome.HasValue)
                    uiBetState = UIBetState.payableplayedbetcancellednooutcome;
                else if (freezePeriodOver && outcome.HasValue && noOutcomeWinner)
                    uiBetState = UIBetState.payableplayednowinner;
                else if (outcome.HasValue && noOutcomeWinner)
                    uiBetState = UIBetState.playednowinner;
                else if (freezePeriodOver && closed && betCancelledFromHouse)
                    uiBetState = UIBetState.payableclosedcancelledbyhouse;
                else if (closed && betCancelledFromHouse)
                    uiBetState = UIBetState.closedcancelledbyhouse;
                else if (freezePeriodOver && closed && eventCancelled)
                    uiBetState = UIBetState.payableclosedeventcancelled;
                else if (drawOutcomeLost)
                    uiBetState = UIBetState.playedlost;
                else if (closed && eventCancelled)
                    uiBetState = UIBetState.closedeventcancelled;
                else if (pending && closed && !outcome.HasValue && betType != BetType.poolbet)
                    uiBetState = UIBetState.pendingopen;
                else if (closed && !outcome.HasValue)
                    uiBetState = UIBetState.closedawaitingresult;
                else if (cannotWinOnOutcome)
                    uiBetState = UIBetState.closedeventcancelled;
                else if (anyIncreasePending)
                    uiBetState = UIBetState.openpendingraisebet;
                else if (singleplayer && pending)
                    uiBetState = UIBetState.pendingopen;
                else if (singleplayer)
                    uiBetState = UIBetState.opencancelallowed;
                else if (pending)
                    uiBetState = UIBetState.pendingopen;
                else
                    uiBetState = UIBetState.open;
            }

            // oracleEvent is the same object as output.oracleEvent, so this also clears
            // eventOutputs as seen through output.
            oracleEvent.eventOutputs = null;//reduce memory allocation
        }
    }
}
