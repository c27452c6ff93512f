/*
 * Administers betting contracts on the blockchain network held by the injected EthLib. Most public
 * methods first refuse a wallet whose balance is exactly zero. They then either deploy a tracker,
 * oracle or house contract through EthLib, or send a named method call to an existing contract,
 * and return the transaction result as a string. Oracle calls that touch a stored event look it up
 * first in a local StorageContext, filtered by that network. The sync methods pull fixtures and
 * results from football-data.org and Sofascore and compare them with stored subcategories, events
 * and open bets. They send the differences one transaction at a time through setOracleSubcategory,
 * addUpcomingEvent, setEventOutcome and cancelUpcomingEvent.
 */
using Ethereum;
using Framework;
using Framework.football_data.org;
using Framework.Sofascore;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Models;
using Models.Enums;
using Models.ViewModels;
using Nethereum.RPC.Eth.DTOs;
using Nethereum.Util;
using Nethereum.Web3;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Repositories
{
    /// <summary>
    /// Holds no state beyond the injected EthLib and logger. Each method that reads the database
    /// opens and disposes its own StorageContext, so no two calls share a context.
    /// </summary>
    public class AdminRepository : IAdminRepository
    {
        /// <summary>
        /// Supplies every contract call and the current blockchainNetwork. Each database query here
        /// filters by its network value, so an instance only sees rows of that network.
        /// </summary>
        EthLib _ethLib { get; set; }
        private readonly ILogger<AdminRepository> _logger;

        public AdminRepository(EthLib ethLib, ILogger<AdminRepository> logger)
        {
            _ethLib = ethLib;
            _logger = logger;
        }

        /// <summary>
        /// Forwards unchanged to EthLib. It takes no wallet, so unlike the sending methods it has
        /// no balance check.
        /// </summary>
        public string smartContractHash(string address)
        {
            return _ethLib.smartContractHash(address);
        }

        public bool isAcceptedSmartContract(string address)
        {
            return _ethLib.isAcceptedSmartContract(address);
        }

        /// <summary>
        /// Only a balance of exactly zero is refused; any non-zero balance passes. Result blocks
        /// the calling thread until the deployment task completes, and a faulted task rethrows here
        /// as an AggregateException.
        /// </summary>
        public string deployTracker(DeployTrackerInput deployTrackerInput, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.deployTracker(wallet, deployTrackerInput).Result;
        }

        /// <summary>
        /// Same zero-balance gate and blocking wait as deployTracker, for an oracle contract.
        /// </summary>
        public string deployOracle(DeployOracleInput deployOracleInput, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.deployOracle(wallet, deployOracleInput).Result;
        }

        /// <summary>
        /// Same zero-balance gate and blocking wait as deployTracker, for a house contract.
        /// </summary>
        public string deployHouse(DeployHouseInput deployHouseInput, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.deployHouse(wallet, deployHouseInput).Result;
        }

        /// <summary>
        /// Calls updateTrackerNames on the tracker at updateNames.address, passing the new name and
        /// the creator name in that order.
        /// </summary>
        public string updateTrackerNames(UpdateNamesInput updateNames, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeTrackerMethod(wallet, updateNames.address, "updateTrackerNames", updateNames.name, updateNames.creatorName).Result;
        }

        /// <summary>
        /// Calls updateOracleNames on the oracle at updateNames.address, passing the name and the
        /// creator name in that order.
        /// </summary>
        public string updateOracleNames(UpdateNamesInput updateNames, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeOracleMethod(wallet, updateNames.address, "updateOracleNames", updateNames.name, updateNames.creatorName).Result;
        }

        /// <summary>
        /// The contract method takes the whole event, so any field left empty in the input is
        /// filled from the stored event before sending. This changes the caller's input object.
        /// </summary>
        public string updateUpcomingEvent(UpdateUpcomingEventInput updateUpcomingEventInput, Wallet wallet)
        {
            using (var db = new StorageContext())
            {
                if (wallet.balance == 0)
                {
                    throw new Exception("Insufficient balance, please make a deposit to your wallet");
                }
                // Includes oracleSubcategory because its remoteId is read below. The event is
                // matched by remote id, oracle address and network, and the first match is taken.
                OracleEvent oracleEvent = db.OracleEvents.Include(i => i.oracleSubcategory).Where(u => u.remoteId == updateUpcomingEventInput.eventId && u.oracle.address == updateUpcomingEventInput.address && u.network == _ethLib.blockchainNetwork.network).FirstOrDefault();
                if (oracleEvent == null)
                {
                    throw new Exception("Event not found");
                }
                if (updateUpcomingEventInput.categoryId == null)
                {
                    updateUpcomingEventInput.categoryId = oracleEvent.oracleCategory;
                }

                // A subcategory id of 0 counts as missing, just like null. For example, an input
                // with subcategoryId 0 and a stored subcategory remoteId of 12 sends 12.
                if (updateUpcomingEventInput.subcategoryId == null || updateUpcomingEventInput.subcategoryId == 0)
                {
                    updateUpcomingEventInput.subcategoryId = oracleEvent.oracleSubcategory.remoteId;
                }
                if (string.IsNullOrEmpty(updateUpcomingEventInput.title))
                {
                    updateUpcomingEventInput.title = oracleEvent.title;
                }
                if (updateUpcomingEventInput.startDateTime == null)
                {
                    updateUpcomingEventInput.startDateTime = oracleEvent.startDateTime;
                }
                if (updateUpcomingEventInput.endDateTime == null)
                {
                    updateUpcomingEventInput.endDateTime = oracleEvent.endDateTime;
                }
                // Both dates were filled above, so Value cannot be null here; they go to the
                // contract as epoch values via convertToEpoch. The category is sent as an int.
                return _ethLib.executeOracleMethod(
              wallet,
              updateUpcomingEventInput.address,
              "updateUpcomingEvent",
                updateUpcomingEventInput.eventId,
                updateUpcomingEventInput.title,
              Framework.Utils.convertToEpoch(updateUpcomingEventInput.startDateTime.Value),
              Framework.Utils.convertToEpoch(updateUpcomingEventInput.endDateTime.Value),
               updateUpcomingEventInput.subcategoryId,
               (int)updateUpcomingEventInput.categoryId.Value).Result;
            }
        }

        /// <summary>
        /// Settles football-data.org matches that have finished or been cancelled, for events that
        /// still carry open bets.
        /// </summary>
        public async Task syncEventResultsFromfootball_datadotorg(OracleData oracle, Wallet wallet)
        {
            using (var db = new StorageContext())
            {
                var tools = new Framework.football_data.org.Tools();
                var now = Framework.Utils.convertToEpoch(DateTime.UtcNow);
                var tournaments = Framework.Constants.footballDataSubcategoryDetails.Select(i => i.tournament).ToList();
                // The query starts from Bets, not events. Only events with at least one bet that
                // is not deleted, not cancelled and whose output has no outcome yet are checked.
                // The event must have ended (endTimestamp <= now) but not yet reached its
                // freezeTimestamp. Its subcategory must also be one of the football-data.org
                // tournaments. Distinct collapses several bets on one event into a single check.
                foreach (var oracleEvent in db.Bets.Include(o => o.output).Include(o => o.output.oracleEvent).Include(o => o.output.oracleEvent.oracleSubcategory).Where(u => u.isDeleted == false && u.network == _ethLib.blockchainNetwork.network && u.output.oracleEvent.oracle == oracle && u.output.oracleEvent.freezeTimestamp >= now && u.output.oracleEvent.endTimestamp <= now && u.isCancelled == false && u.output.isEventOutcomeSet == false && tournaments.Contains((int)u.output.oracleEvent.oracleSubcategory.remoteId)).Select(i => i.output.oracleEvent).Distinct().ToList())
                {
                    // The event's remoteId is passed as the match id to look up, and match.id is
                    // used as the event id in the calls below.
                    var match = await tools.match(oracleEvent.remoteId);


                    // A cancelled match cancels the oracle event. Any status other than CANCELED
                    // or FINISHED leaves the event for a later run.
                    if (match != null && match.status == "CANCELED")
                    {
                        cancelUpcomingEvent(new CancelUpcomingEventInput { address = oracle.address, eventId = (uint)match.id }, wallet);
                        // Waits two seconds after each transaction before moving to the next
                        // event.
                        await Task.Delay(TimeSpan.FromSeconds(2));
                    }
                    else if (match != null && match.status == "FINISHED")
                    {
                        // The indexes follow the possible results created in
                        // syncEventsFromfootball_datadotorg (home, Draw, away). The default 1
                        // means a draw, HOME_TEAM gives 0 and AWAY_TEAM gives 2.
                        uint winner = 1;
                        if (match.score.winner == "HOME_TEAM")
                        {
                            winner = 0;
                        }
                        else if (match.score.winner == "AWAY_TEAM")
                        {
                            winner = 2;
                        }
                        // Always targets output 0 and publishes the full-time score as the
                        // announcement; for example, full-time scores of 2 and 1 give the text 2 -
                        // 1.
                        setEventOutcome(new SetEventOutcomeInput { address = oracle.address, announcement = $"{match.score.fullTime.homeTeam} - {match.score.fullTime.awayTeam}", eventId = (uint)match.id, outputId = 0, eventOutcome = winner, setEventAnnouncement = true }, wallet, oracle);
                        await Task.Delay(TimeSpan.FromSeconds(2));
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same event selection as the football-data.org version, but for Sofascore
        /// tournaments. Only a finished status sets an outcome; cancelled matches are not acted on
        /// here.
        /// </summary>
        public async Task syncEventResultsFromsofascore(OracleData oracle, Wallet wallet)
        {
            using (var db = new StorageContext())
            {
                var tools = new Framework.Sofascore.Tools();
                var now = Framework.Utils.convertToEpoch(DateTime.UtcNow);
                var tournaments = Framework.Constants.sofaSubcategoryDetails.Select(i => i.tournament).ToList();

                // The filter is the same as in syncEventResultsFromfootball_datadotorg, with the
                // two time conditions written in the other order.
                foreach (var oracleEvent in db.Bets.Include(o => o.output).Include(o => o.output.oracleEvent).Include(o => o.output.oracleEvent.oracleSubcategory).Where(u => u.isDeleted == false && u.network == _ethLib.blockchainNetwork.network && u.output.oracleEvent.oracle == oracle && u.output.oracleEvent.endTimestamp <= now && u.output.oracleEvent.freezeTimestamp >= now && u.isCancelled == false && u.output.isEventOutcomeSet == false && tournaments.Contains((int)u.output.oracleEvent.oracleSubcategory.remoteId)).Select(i => i.output.oracleEvent).Distinct().ToList())
                {
                    // An error while fetching one match is logged with the event title, and the
                    // loop goes on with the next event.
                    try
                    {
                        var match = await tools.match(oracleEvent.remoteId);
                        if (match != null)
                        {
                            if (match.status.type == "finished")
                            {
                                // A separate catch, so a failed outcome transaction is logged with
                                // the match slug instead of aborting the fetch handling.
                                try
                                {
                                    long homeTeamValue = 0;
                                    long awayTeamValue = 0;
                                    uint winner = 1;
                                    // Non-soccer events were created with two results (home,
                                    // away), so the current score maps a home win to 0 and an away
                                    // win to 1. A tie gives 2, which setEventOutcome rejects
                                    // against a two-item list; the inner catch then logs it.
                                    if (oracleEvent.oracleCategory != OracleCategory.FootballSoccer)
                                    {
                                        homeTeamValue = match.homeScore.current;
                                        awayTeamValue = match.awayScore.current;
                                        if (homeTeamValue > awayTeamValue)
                                        {
                                            winner = 0;
                                        }
                                        else if (homeTeamValue < awayTeamValue)
                                        {
                                            winner = 1;
                                        }
                                        else
                                        {
                                            winner = 2;
                                        }
                                    }
                                    else
                                    {
                                        // Soccer uses the normaltime scores and the three-result
                                        // list (home, Draw, away). A home win gives 0 and an away
                                        // win gives 2; otherwise the default 1 stays. For example,
                                        // normaltime 1 and 1 settle as Draw whatever the current
                                        // score says.
                                        homeTeamValue = match.homeScore.normaltime;
                                        awayTeamValue = match.awayScore.normaltime;
                                        if (homeTeamValue > awayTeamValue)
                                        {
                                            winner = 0;
                                        }
                                        else if (homeTeamValue < awayTeamValue)
                                        {
                                            winner = 2;
                                        }
                                    }
                                    setEventOutcome(new SetEventOutcomeInput { address = oracle.address, announcement = $"{homeTeamValue} - {awayTeamValue}", eventId = (uint)match.id, outputId = 0, eventOutcome = winner, setEventAnnouncement = true }, wallet, oracle);
                                }
                                catch (Exception ex)
                                {
                                    _logger.LogError(4000, "Error setting up Event result {Title}. Exception {Exception}", match.slug, ex.ToString());
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(4000, "Error getting Sofa Results for Event {Title}. Exception {Exception}", oracleEvent.title, ex.ToString());
                    }

                    // Pauses one second after every event, whether it was settled, skipped or
                    // failed.
                    await Task.Delay(1000);
                }
            }
        }

        /// <summary>
        /// Registers on the oracle each football-data.org competition not yet stored for this
        /// oracle and network. A stored row counts only if its hidden flag equals the configured
        /// one, so changing hidden in the constants sends setSubcategory again.
        /// </summary>
        public void syncSubcategoriesFromfootball_datadotorg(OracleData oracle, Wallet wallet)
        {
            using (var db = new StorageContext())
            {
                // No delay is placed between these transactions, unlike in the event syncs.
                foreach (var competition in Framework.Constants.footballDataSubcategoryDetails)
                {
                    if (db.OracleSubcategories.Where(u => u.network == _ethLib.blockchainNetwork.network && u.oracle == oracle && u.remoteId == competition.tournament && u.hidden == competition.hidden).FirstOrDefault() == null)
                    {
                        // The country code is matched without regard to case and replaced by the
                        // list's own spelling, which then passes setOracleSubcategory's
                        // exact-match check. A code absent from Countries makes FirstOrDefault
                        // return null, and reading code then throws, which ends the loop.
                        setOracleSubcategory(new SetOracleSubcategoryInput { address = oracle.address, country = string.IsNullOrEmpty(competition.country) ? "" : Framework.Constants.Countries.Where(u => u.code.ToLower() == competition.country.ToLower()).FirstOrDefault().code, hidden = competition.hidden, id = (uint)competition.tournament, oracleCategory = (OracleCategory)competition.oracleCategory, subcategoryName = competition.name }, wallet, oracle);
                    }
                }
            }
        }

        /// <summary>
        /// Works the same way as the football-data.org version, but driven by
        /// sofaSubcategoryDetails.
        /// </summary>
        public void syncSubcategoriesFromsofascore(OracleData oracle, Wallet wallet)
        {
            using (var db = new StorageContext())
            {
                foreach (var competition in Framework.Constants.sofaSubcategoryDetails)
                {
                    if (db.OracleSubcategories.Where(u => u.network == _ethLib.blockchainNetwork.network && u.oracle == oracle && u.remoteId == competition.tournament && u.hidden == competition.hidden).FirstOrDefault() == null)
                    {
                        setOracleSubcategory(new SetOracleSubcategoryInput { address = oracle.address, country = string.IsNullOrEmpty(competition.country) ? "" : Framework.Constants.Countries.Where(u => u.code.ToLower() == competition.country.ToLower()).FirstOrDefault().code, hidden = competition.hidden, id = (uint)competition.tournament, oracleCategory = (OracleCategory)competition.oracleCategory, subcategoryName = competition.name }, wallet, oracle);
                    }
                }
            }
        }

        /// <summary>
        /// Same check-and-register loop for the internal reserved subcategories. These already
        /// carry a remoteId and an OracleCategory, so no casts are needed.
        /// </summary>
        public void syncInternalSubcategories(OracleData oracle, Wallet wallet)
        {
            using (var db = new StorageContext())
            {
                foreach (var subcategory in Framework.Constants.InternalReservedSubcategories)
                {
                    if (db.OracleSubcategories.Where(u => u.network == _ethLib.blockchainNetwork.network && u.oracle == oracle && u.remoteId == subcategory.remoteId && u.hidden == subcategory.hidden).FirstOrDefault() == null)
                    {
                        setOracleSubcategory(new SetOracleSubcategoryInput { address = oracle.address, country = string.IsNullOrEmpty(subcategory.country) ? "" : Framework.Constants.Countries.Where(u => u.code.ToLower() == subcategory.country.ToLower()).FirstOrDefault().code, hidden = subcategory.hidden, id = subcategory.remoteId, oracleCategory = subcategory.oracleCategory, subcategoryName = subcategory.name }, wallet, oracle);
                    }
                }
            }
        }

        /// <summary>
        /// Adds to the oracle the scheduled football-data.org matches that are not yet stored as
        /// events.
        /// </summary>
        public async Task syncEventsFromfootball_datadotorg(OracleData oracle, Wallet wallet)
        {
            using (var db = new StorageContext())
            {
                var tools = new Framework.football_data.org.Tools();
                // Only competitions not marked hidden are queried.
                var competitions = Framework.Constants.footballDataSubcategoryDetails.Where(u => u.hidden == false).Select(u => (uint)u.tournament).ToList();
                // The window starts six hours from now and ends syncEventsDaysAhead days later,
                // also shifted by six hours. For example, at 12:00 with 7 days it covers 18:00
                // today to 18:00 seven days on.
                var matches = await tools.matches(competitions, DateTime.UtcNow.AddHours(6), DateTime.UtcNow.AddDays(Framework.Constants.syncEventsDaysAhead).AddHours(6), "SCHEDULED");
                if (matches != null)
                {
                    // The source is asked for SCHEDULED matches, and the status is checked again
                    // on each result.
                    foreach (var match in matches.Where(u => u.status == "SCHEDULED"))
                    {
                        // A match counts as stored only when its id, title and start timestamp all
                        // match. So a moved kickoff or a renamed team looks new, and
                        // addUpcomingEvent is sent again for the same id.
                        if (db.OracleEvents.FirstOrDefault(u => u.network == _ethLib.blockchainNetwork.network && u.oracle == oracle && u.remoteId == match.id && u.title == $"{match.homeTeam.name} - {match.awayTeam.name}" && u.startTimestamp == Framework.Utils.convertToEpoch(match.utcDate)) == null)
                        {
                            // Matches starting less than one hour from now are not added.
                            if (match.utcDate > DateTime.UtcNow.AddHours(1))
                            {
                                // Creates a three-result event (home, Draw, away) that ends 150
                                // minutes after kickoff. The competition id becomes the
                                // subcategory and the match id the event id; the result sync later
                                // relies on that id.
                                addUpcomingEvent(new AddUpcomingEventInput { address = oracle.address, categoryId = OracleCategory.FootballSoccer, decimals = 0, endDateTime = match.utcDate.AddMinutes(150), eventOutputType = EventOutputType.stringarray, id = (uint)match.id, outputCaption = "Winner", startDateTime = match.utcDate, subcategoryId = (uint)match.competition.id, title = $"{match.homeTeam.name} - {match.awayTeam.name}", _possibleResults = new List<string> { match.homeTeam.name, "Draw", match.awayTeam.name } }, wallet, oracle);
                                await Task.Delay(TimeSpan.FromSeconds(2));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sofascore counterpart of the fixture sync; it also chooses the category, the result list
        /// and the event length per tournament.
        /// </summary>
        public async Task syncEventsFromsofascore(OracleData oracle, Wallet wallet)
        {
            using (var db = new StorageContext())
            {
                var tools = new Framework.Sofascore.Tools();
                var competitions = Framework.Constants.sofaSubcategoryDetails.Where(u => u.hidden == false).ToList();
                // This Tools.matches takes the competition entries and a day count rather than a
                // date range.
                var matches = await tools.matches(competitions, Framework.Constants.syncEventsDaysAhead);
                if (matches != null)
                {
                    // Only matches whose status code is 0 are considered.
                    foreach (ToSyncEvent match in matches.Where(u => u.status.code == 0))
                    {
                        // Same duplicate test as the football-data.org sync, but comparing the
                        // epoch start timestamp directly.
                        if (db.OracleEvents.FirstOrDefault(u => u.network == _ethLib.blockchainNetwork.network && u.oracle == oracle && u.remoteId == match.id && u.title == $"{match.homeTeam.name} - {match.awayTeam.name}" && u.startTimestamp == match.startTimestamp) == null)
                        {
                            if (Framework.Utils.convertFromEpoch(match.startTimestamp) > DateTime.UtcNow.AddHours(1))
                            {
                                // The category comes from the configured tournament entry with
                                // this uniqueTournamentId. It decides both the possible results
                                // and the event length.
                                OracleCategory oracleCategory = (OracleCategory)Framework.Constants.sofaSubcategoryDetails.Where(u => u.tournament == match.uniqueTournamentId).Select(i => i.oracleCategory).FirstOrDefault();
                                List<string> possibleResults = new List<string>();
                                // Non-soccer events get two results (home, away) and soccer gets
                                // three (home, Draw, away). syncEventResultsFromsofascore relies
                                // on this order when it picks the outcome index.
                                if (oracleCategory != OracleCategory.FootballSoccer)
                                {
                                    possibleResults.Add(match.homeTeam.name);
                                    possibleResults.Add(match.awayTeam.name);
                                }
                                else
                                {
                                    possibleResults.Add(match.homeTeam.name);
                                    possibleResults.Add("Draw");
                                    possibleResults.Add(match.awayTeam.name);
                                }
                                // American football events last 200 minutes from start; all others
                                // last 150.
                                addUpcomingEvent(new AddUpcomingEventInput { address = oracle.address, categoryId = oracleCategory, decimals = 0, endDateTime = Framework.Utils.convertFromEpoch(match.startTimestamp).AddMinutes(oracleCategory == OracleCategory.AmericanFootball ? 200 : 150), eventOutputType = EventOutputType.stringarray, id = (uint)match.id, outputCaption = "Winner", startDateTime = Framework.Utils.convertFromEpoch(match.startTimestamp), subcategoryId = (uint)match.uniqueTournamentId, title = $"{match.homeTeam.name} - {match.awayTeam.name}", _possibleResults = possibleResults }, wallet, oracle);
                                await Task.Delay(TimeSpan.FromSeconds(2));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the outcome through the overload that takes an argument array and the oracle
        /// version, and returns its txId. Both result syncs call it with outputId 0.
        /// </summary>
        public string setEventOutcome(SetEventOutcomeInput setEventOutcomeInput, Wallet wallet, OracleData oracleData)
        {
            using (var db = new StorageContext())
            {
                if (wallet.balance == 0)
                {
                    throw new Exception("Insufficient balance, please make a deposit to your wallet");
                }
                // Finds the output by event remote id, output remote id and oracle address,
                // matching the network on the oracle rather than on the event.
                OracleEventOutput oracleEventOutput = db.OracleEventsOutputs.Where(u => u.oracleEvent.remoteId == setEventOutcomeInput.eventId && u.remoteId == setEventOutcomeInput.outputId && u.oracleEvent.oracle.address == setEventOutcomeInput.address && u.oracleEvent.oracle.network == _ethLib.blockchainNetwork.network).FirstOrDefault();
                if (oracleEventOutput == null)
                {
                    throw new Exception("Event not found");
                }
                // Only fixed-list outputs can receive an outcome, and it must index one of the
                // possible results (0 to 2 for three results). A missing announcement is sent as "".
                if (oracleEventOutput.eventOutputType != EventOutputType.stringarray || oracleEventOutput.possibleResults.Count() <= setEventOutcomeInput.eventOutcome)
                {
                    throw new Exception("Invalid arguments");
                }
                // Arguments go in this order: eventId, outputId, announcement, announcement flag,
                // outcome index.
                return _ethLib.executeOracleMethod(wallet, "setEventOutcome", setEventOutcomeInput.address, new object[] { setEventOutcomeInput.eventId, setEventOutcomeInput.outputId, setEventOutcomeInput.announcement ?? "", setEventOutcomeInput.setEventAnnouncement, setEventOutcomeInput.eventOutcome }, false, oracleData.version).txId;
            }
        }

        /// <summary>
        /// Requires the event to exist locally for this oracle and network, then sends
        /// cancelUpcomingEvent with only its id and blocks on the result.
        /// </summary>
        public string cancelUpcomingEvent(CancelUpcomingEventInput cancelUpcomingEventInput, Wallet wallet)
        {
            using (var db = new StorageContext())
            {
                if (wallet.balance == 0)
                {
                    throw new Exception("Insufficient balance, please make a deposit to your wallet");
                }
                OracleEvent oracleEvent = db.OracleEvents.Where(u => u.remoteId == cancelUpcomingEventInput.eventId && u.oracle.address == cancelUpcomingEventInput.address && u.network == _ethLib.blockchainNetwork.network).FirstOrDefault();
                if (oracleEvent == null)
                {
                    throw new Exception("Event not found");
                }
                return _ethLib.executeOracleMethod(
                              wallet,
                              cancelUpcomingEventInput.address,
                              "cancelUpcomingEvent",
                                cancelUpcomingEventInput.eventId).Result;
            }

        }

        public string freezeEventOutcome(FreezeEventOutcomeInput freezeEventOutcomeInput, Wallet wallet)
        {
            using (var db = new StorageContext())
            {
                if (wallet.balance == 0)
                {
                    throw new Exception("Insufficient balance, please make a deposit to your wallet");
                }
                OracleEvent oracleEvent = db.OracleEvents.Where(u => u.remoteId == freezeEventOutcomeInput.eventId && u.oracle.address == freezeEventOutcomeInput.address && u.network == _ethLib.blockchainNetwork.network).FirstOrDefault();
                if (oracleEvent == null)
                {
                    throw new Exception("Event not found");
                }
                // With no time given, the freeze time is set to now, so the event freezes at once.
                // The input object keeps that value.
                if (freezeEventOutcomeInput.newFreezeDateTime == null)
                {
                    freezeEventOutcomeInput.newFreezeDateTime = DateTime.UtcNow;
                }
                return _ethLib.executeOracleMethod(
                               wallet,
                               freezeEventOutcomeInput.address,
                               "freezeEventOutcome",
                                 freezeEventOutcomeInput.eventId,
                                Framework.Utils.convertToEpoch(freezeEventOutcomeInput.newFreezeDateTime.Value)
                               ).Result;
            }
        }

        /// <summary>
        /// Sends both house time constants, closeBeforeStartTime then closeEventOutcomeTime, in one
        /// setTimeConstants call.
        /// </summary>
        public string setHouseTimeConstants(UpdateHouseTimeConstantsInput updateHouseTimeConstantsInput, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeHouseMethod(
                          wallet,
                          updateHouseTimeConstantsInput.address,
                          "setTimeConstants",
                          updateHouseTimeConstantsInput.closeBeforeStartTime,
                          updateHouseTimeConstantsInput.closeEventOutcomeTime).Result;
        }

        public string addUpcomingEvent(AddUpcomingEventInput addUpcomingEventInput, Wallet wallet, OracleData oracleData)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            // Oracle contracts from version 105 take an eleventh argument, isCancelled. Older
            // versions receive only the first ten arguments, in the same order.
            if (oracleData.version >= 105)
            {
                // A missing id is sent as 0 and missing possible results as an empty array. Start
                // and end go as epoch values, and the category and output type as uint.
                return _ethLib.executeOracleMethod(
                          wallet,
                          "addUpcomingEvent",
                          addUpcomingEventInput.address,
                          new object[] {
                              addUpcomingEventInput.id.HasValue ? addUpcomingEventInput.id : 0,
                              addUpcomingEventInput.title,
                              Framework.Utils.convertToEpoch( addUpcomingEventInput.startDateTime),
                              Framework.Utils.convertToEpoch( addUpcomingEventInput.endDateTime),
                              addUpcomingEventInput.subcategoryId,
                              (uint)addUpcomingEventInput.categoryId,
                              addUpcomingEventInput.outputCaption,
                              (uint)addUpcomingEventInput.eventOutputType,
                              addUpcomingEventInput._possibleResults != null ? addUpcomingEventInput._possibleResults.ToArray() : new string[] { },
                              addUpcomingEventInput.decimals,
                              addUpcomingEventInput.isCancelled
                          },
                          false,
                          oracleData.version).txId;
            }
            else
            {
                return _ethLib.executeOracleMethod(
                         wallet,
                         "addUpcomingEvent",
                         addUpcomingEventInput.address,
                         new object[] {
                             addUpcomingEventInput.id.HasValue ? addUpcomingEventInput.id : 0,
                             addUpcomingEventInput.title,
                             Framework.Utils.convertToEpoch( addUpcomingEventInput.startDateTime),
                             Framework.Utils.convertToEpoch( addUpcomingEventInput.endDateTime),
                              addUpcomingEventInput.subcategoryId,
                              (uint)addUpcomingEventInput.categoryId,
                              addUpcomingEventInput.outputCaption,
                              (uint)addUpcomingEventInput.eventOutputType,
                              addUpcomingEventInput._possibleResults != null ? addUpcomingEventInput._possibleResults.ToArray() : new string[] { },
                              addUpcomingEventInput.decimals
                         },
                         false,
                         oracleData.version).txId;
            }
        }

        /// <summary>
        /// Adds another output to an existing event. Unlike addUpcomingEvent, it uses the
        /// positional overload and waits on the task result.
        /// </summary>
        public string addUpcomingEventOutput(AddUpcomingEventOutputInput addUpcomingEventOutputInput, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeOracleMethod(
                            wallet,
                            addUpcomingEventOutputInput.address,
                            "addUpcomingEventOutput",
                              addUpcomingEventOutputInput.eventId,
                              addUpcomingEventOutputInput.outputCaption,
                              (uint)addUpcomingEventOutputInput.eventOutputType,
                              addUpcomingEventOutputInput._possibleResults != null ? addUpcomingEventOutputInput._possibleResults.ToArray() : new string[] { },
                              addUpcomingEventOutputInput.decimals
                             ).Result;
        }

        /// <summary>
        /// Rejects a non-empty country that is not exactly one of the codes in Countries, since the
        /// comparison is case-sensitive. An empty or null country is sent as an empty string.
        /// </summary>
        public string setOracleSubcategory(SetOracleSubcategoryInput setOracleSubcategoryInput, Wallet wallet, OracleData oracleData)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            if (!string.IsNullOrEmpty(setOracleSubcategoryInput.country))
            {
                if (Framework.Constants.Countries.Where(u => u.code == setOracleSubcategoryInput.country).Count() == 0)
                {
                    throw new Exception("Unknown Country");
                }
            }

            // A missing id is sent as 0 and the category as its uint value, followed by the name,
            // country and hidden flag.
            return _ethLib.executeOracleMethod(
                           wallet,
                           "setSubcategory",
                           setOracleSubcategoryInput.address,
                             new object[] { setOracleSubcategoryInput.id.HasValue ? setOracleSubcategoryInput.id : 0, (uint)setOracleSubcategoryInput.oracleCategory, setOracleSubcategoryInput.subcategoryName, string.IsNullOrEmpty(setOracleSubcategoryInput.country) ? "" : setOracleSubcategoryInput.country, setOracleSubcategoryInput.hidden }
                             , false, oracleData.version).txId;
        }

        /// <summary>
        /// Hides a subcategory by id only, through the positional overload.
        /// </summary>
        public string hideSubcategory(HideOracleSubcategoryInput hideOracleSubcategoryInput, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeOracleMethod(
                           wallet,
                           hideOracleSubcategoryInput.address,
                           "hideSubcategory",
                            hideOracleSubcategoryInput.subcategoryId).Result;
        }

        /// <summary>
        /// The action enum's name is used as the tracker method name, so renaming a member changes
        /// which contract method is called. Only linkToNewHouse also passes the old house address.
        /// </summary>
        public string addEditTrackerHouse(UpdateHouseOnTrackerInput updateHouseOnTrackerInput, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            if (updateHouseOnTrackerInput.updateHouseOnTrackerAction == UpdateHouseOnTrackerAction.linkToNewHouse)
            {
                return _ethLib.executeTrackerMethod(
                              wallet,
                              updateHouseOnTrackerInput.address,
                              updateHouseOnTrackerInput.updateHouseOnTrackerAction.ToString(),
                              updateHouseOnTrackerInput.houseAddress,
                              updateHouseOnTrackerInput.oldAddress).Result;
            }
            else
            {
                return _ethLib.executeTrackerMethod(
                             wallet,
                             updateHouseOnTrackerInput.address,
                             updateHouseOnTrackerInput.updateHouseOnTrackerAction.ToString(),
                             updateHouseOnTrackerInput.houseAddress).Result;
            }
        }

        /// <summary>
        /// Sends the house name and creator name to updateHouseProperties on the given house.
        /// </summary>
        public string updateHouseProperties(UpdateHousePropertiesInput updateHousePropertiesInput, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeHouseMethod(
                        wallet,
                        updateHousePropertiesInput.houseAddress,
                        "updateHouseProperties",
                        updateHousePropertiesInput.houseName,
                        updateHousePropertiesInput.houseCreatorName).Result;
        }

        /// <summary>
        /// Points the house at a new oracle and sets the oracle percentage in a single call.
        /// </summary>
        public string changeHouseOracle(ChangeHouseOracleInput changeHouseOracleInput, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeHouseMethod(
                        wallet,
                        changeHouseOracleInput.houseAddress,
                        "changeHouseOracle",
                        changeHouseOracleInput.oracleAddress,
                        changeHouseOracleInput.oraclePercentage).Result;
        }

        /// <summary>
        /// Sets the house percentage through changeHouseEdge on the given house.
        /// </summary>
        public string changeHouseEdge(ChangeHouseEdgeInput changeHouseEdgeInput, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeHouseMethod(
                          wallet,
                          changeHouseEdgeInput.houseAddress,
                          "changeHouseEdge",
                          changeHouseEdgeInput.housePercentage).Result;
        }

        /// <summary>
        /// A blank or whitespace-only message becomes an empty string before the balance check. So
        /// the input object is changed even when the call is then refused.
        /// </summary>
        public string updateShortMessage(SetHouseShortMessageInput setHouseShortMessageInput, Wallet wallet)
        {
            if (string.IsNullOrWhiteSpace(setHouseShortMessageInput.shortMessage))
            {
                setHouseShortMessageInput.shortMessage = "";
            }
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeHouseMethod(
                             wallet,
                             setHouseShortMessageInput.houseAddress,
                               "updateShortMessage",
                              setHouseShortMessageInput.shortMessage).Result;
        }

        /// <summary>
        /// Sends stopNewBets with the optional short message, normalised the same way as in
        /// updateShortMessage.
        /// </summary>
        public string stopNewBets(SetHouseShortMessageInput setHouseShortMessageInput, Wallet wallet)
        {
            if (string.IsNullOrWhiteSpace(setHouseShortMessageInput.shortMessage))
            {
                setHouseShortMessageInput.shortMessage = "";
            }
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeHouseMethod(
                              wallet,
                              setHouseShortMessageInput.houseAddress,
                                "stopNewBets",
                               setHouseShortMessageInput.shortMessage).Result;
        }

        /// <summary>
        /// Sends startNewBets with the optional short message, normalised the same way as in
        /// updateShortMessage.
        /// </summary>
        public string startNewBets(SetHouseShortMessageInput setHouseShortMessageInput, Wallet wallet)
        {
            if (string.IsNullOrWhiteSpace(setHouseShortMessageInput.shortMessage))
            {
                setHouseShortMessageInput.shortMessage = "";
            }
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeHouseMethod(
                             wallet,
                             setHouseShortMessageInput.houseAddress,
                               "startNewBets",
                              setHouseShortMessageInput.shortMessage).Result;
        }

        /// <summary>
        /// Cancels the bet by betId on the contract at smartContractAddress.
        /// </summary>
        public string cancelBet(CancelBetInput cancelBetInput, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeHouseMethod(
                          wallet,
                          cancelBetInput.smartContractAddress,
                          "cancelBet",
                          cancelBetInput.betId).Result;
        }

        /// <summary>
        /// Calls linkToNewHouse on the house contract and passes the new address.
        /// addEditTrackerHouse sends the same name to a tracker instead.
        /// </summary>
        public string linkToNewHouse(SmartContractAddressPassAddressInput smartContractAddressPassAddressInput, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeHouseMethod(
                            wallet,
                            smartContractAddressPassAddressInput.smartContractAddress,
                            "linkToNewHouse",
                            smartContractAddressPassAddressInput.address).Result;
        }

        /// <summary>
        /// Sends unLinkNewHouse with no arguments beyond the target contract address.
        /// </summary>
        public string unLinkNewHouse(AddressInput addressInput, Wallet wallet)
        {
            if (wallet.balance == 0)
            {
                throw new Exception("Insufficient balance, please make a deposit to your wallet");
            }
            return _ethLib.executeHouseMethod(
                            wallet,
                            addressInput.address,
                            "unLinkNewHouse").Result;
        }
    }
}
