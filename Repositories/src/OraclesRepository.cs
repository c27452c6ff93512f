/*
 * Mirrors oracle records, their subcategories, events and event outputs into a local store, and
 * answers filtered reads over them for the blockchain network set on the injected EthLib. Each
 * method opens its own StorageContext and disposes it before returning. The write methods are
 * upserts: they match stored rows by address, network and remote id, copy selected fields, and
 * save once per call. Subcategory and event reads go through the memory cache per lowercased
 * oracle address and network for 60 minutes, and the write methods never touch that cache.
 * filterEvents also reads a bets list from the cache under "bets_" plus the network, which this
 * class never writes.
 */
using Ethereum;
using Framework;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Models;
using Models.Enums;
using Models.ViewModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Repositories
{
    public class OraclesRepository : IOraclesRepository
    {
        private readonly ILogger<OraclesRepository> _logger;
        /// <summary>
        /// Supplies blockchainNetwork.network, which most queries here use to scope rows to the
        /// current network.
        /// </summary>
        private EthLib _ethLib { get; set; }
        /// <summary>
        /// Holds the per-oracle subcategory and event lists, each with an absolute 60-minute
        /// expiry, and is read for the shared bets list.
        /// </summary>
        private IMemoryCache _cache;

        public OraclesRepository(
            EthLib ethLib,
            ILogger<OraclesRepository> logger,
            IMemoryCache memoryCache)
        {
            _ethLib = ethLib;
            _logger = logger;
            _cache = memoryCache;
        }

        /// <summary>
        /// Returns oracles at version 102 or higher on the current network. The list is
        /// materialized before the context is disposed, and no related collections are included.
        /// </summary>
        public List<OracleData> getOracles()
        {
            using (var db = new StorageContext())
            {
                return db.Oracles.Where(u => u.version >= 102 && u.network == _ethLib.blockchainNetwork.network).ToList();
            }
        }

        /// <summary>
        /// Yields one (oracle address, remote event id) pair per open bet on the current network. A
        /// bet counts when it and its event are not cancelled, it is not deleted, and its output
        /// has no outcome set. Nothing is de-duplicated, so an event with three such bets appears
        /// three times.
        /// </summary>
        public List<Tuple<string, uint>> existingEventIdsForBets(string oracleAddress)
        {
            using (var db = new StorageContext())
            {
                return db.Bets.
                   Include(o => o.output).Include(o => o.output.oracleEvent).Where(u => !u.isDeleted && u.network == _ethLib.blockchainNetwork.network && !u.isCancelled && !u.output.oracleEvent.isCancelled && !u.output.isEventOutcomeSet).
                   Select(n => new Tuple<string, uint>(n.output.oracleEvent.oracleAddress, n.output.oracleEvent.remoteId)).
                   ToList();
            }
        }

        /// <summary>
        /// Upserts oracles and skips entries flagged obsoleteVersion. The match uses the incoming
        /// oracle's own network, not the EthLib network. All additions and edits are written by the
        /// single SaveChanges at the end.
        /// </summary>
        public void updateOracles(List<OracleData> oracles)
        {
            using (var db = new StorageContext())
            {
                foreach (var o in oracles.Where(u => u.obsoleteVersion == false))
                {
                    // This query reads the database, not pending additions, so an address that
                    // appears twice in one list is treated as new both times.
                    var existingOracle = db.Oracles.Where(u => u.address == o.address && u.network == o.network).FirstOrDefault();
                    if (existingOracle == null)
                    {
                        // A new oracle is stored exactly as passed in, with every field it
                        // carries.
                        db.Oracles.Add(o);

                        _logger.LogWarning(5000, "New Oracle found: {Address} Name {Name} Author {Author} closeBefore {closeBeforeStartTime} closeEventOutcome {closeEventOutcome}",
                            o.address, o.name, o.creatorName, o.closeBeforeStartTime, o.closeEventOutcomeTime);
                    }
                    else
                    {
                        // Only these six fields are refreshed. Every other stored column, such as
                        // version or network, keeps its stored value.
                        existingOracle.blockUpdated = o.blockUpdated;
                        existingOracle.closeBeforeStartTime = o.closeBeforeStartTime;
                        existingOracle.closeEventOutcomeTime = o.closeEventOutcomeTime;
                        existingOracle.creatorName = o.creatorName;
                        existingOracle.lastUpdatedTimestamp = o.lastUpdatedTimestamp;
                        existingOracle.name = o.name;

                        _logger.LogWarning(5000, "Oracle: {Address} properties updated. Name {Name} Author {Author} closeBefore {closeBeforeStartTime} closeEventOutcome {closeEventOutcome}",
                            o.address, o.name, o.creatorName, o.closeBeforeStartTime, o.closeEventOutcomeTime);
                    }
                }
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Upserts subcategories keyed by oracle address, current network and remoteId. A new
        /// subcategory is added only when its oracle already exists locally on this network.
        /// Otherwise it is dropped without any log, so updateOracles must have stored a new oracle
        /// before its subcategories arrive here.
        /// </summary>
        public void updateSubcategories(List<OracleSubcategory> oracleSubcategories)
        {
            using (var db = new StorageContext())
            {
                foreach (var o in oracleSubcategories)
                {
                    var existingRecord = db.OracleSubcategories.
                        Where(u => u.oracle.address == o.oracleAddress &&
                            u.network == _ethLib.blockchainNetwork.network &&
                            u.remoteId == o.remoteId).FirstOrDefault();
                    if (existingRecord == null)
                    {

                        var oracle = db.Oracles.Include(s => s.subcategories).Where(
                            u => u.address == o.oracleAddress && u.network == _ethLib.blockchainNetwork.network).
                            FirstOrDefault();
                        if (oracle != null)
                        {
                            // Attaching the tracked oracle entity links the new row to it. The
                            // stored link then comes from this navigation, not from
                            // o.oracleAddress.
                            o.oracle = oracle;

                            db.OracleSubcategories.Add(o);
                            _logger.LogWarning(5000, "Oracle: {Address} subcategory added. Subcategory {Subcategory} {name}",
                                oracle.address, o.remoteId, o.name);
                        }
                    }
                    else
                    {
                        // On update the oracle link and remoteId stay as stored. Only the
                        // descriptive fields and the update markers change.
                        existingRecord.name = o.name;
                        existingRecord.hidden = o.hidden;
                        existingRecord.country = o.country;
                        existingRecord.oracleCategory = o.oracleCategory;
                        existingRecord.blockUpdated = o.blockUpdated;
                        existingRecord.lastUpdatedTimestamp = o.lastUpdatedTimestamp;

                        _logger.LogWarning(5000, "Oracle: {Address} subcategory Updated. Subcategory {Subcategory} {name}",
                            o.oracleAddress, o.remoteId, o.name);
                    }
                }

                db.SaveChanges();
            }
        }

        /// <summary>
        /// Upserts one event and its outputs, then saves. If the oracle is unknown on this network,
        /// the method returns without saving or logging. The incoming subcategoryId is read as a
        /// remote id and is stored as the matching local subcategory id.
        /// </summary>
        public void updateOracleEvent(OracleEvent oracleEvent)
        {
            using (var db = new StorageContext())
            {
                var oracle = db.Oracles.Include(s => s.subcategories).Where(
                    u => u.address == oracleEvent.oracleAddress &&
                    u.network == _ethLib.blockchainNetwork.network).
                    FirstOrDefault();
                if (oracle == null) return;

                // The lookup uses the incoming subcategoryId, which still holds the remote id.
                // The assignments below then overwrite it with the local id, so this must happen first.
                var subcategory = oracle.subcategories.Where(u => u.remoteId == oracleEvent.subcategoryId).FirstOrDefault();

                // An event is identified by oracle address, network and remoteId. Its outputs are
                // loaded so they can be matched below.
                var existingEvent = db.
                    OracleEvents.Include(e => e.eventOutputs).Where(u =>
                    u.oracle.address == oracleEvent.oracleAddress &&
                    u.network == _ethLib.blockchainNetwork.network
                    && u.remoteId == oracleEvent.remoteId).
                    FirstOrDefault();

                if (existingEvent == null)
                {
                    oracleEvent.oracle = oracle;
                    oracleEvent.oracleAddress = oracle.address;
                    oracleEvent.oracleSubcategory = subcategory;
                    // Example: an incoming subcategoryId of 3 finds the local subcategory with
                    // remoteId 3. If that row's id is 17, the stored value is 17. If no
                    // subcategory has remoteId 3, the navigation is null and the id becomes 0.
                    oracleEvent.subcategoryId = oracleEvent.oracleSubcategory != null ? oracleEvent.oracleSubcategory.id : 0;
                    db.OracleEvents.Add(oracleEvent);
                }
                else
                {
                    // An existing event is re-pointed on every update. If the remote subcategory
                    // no longer matches a local one, the event loses its subcategory and its id
                    // becomes 0.
                    existingEvent.oracleSubcategory = subcategory;
                    existingEvent.subcategoryId = existingEvent.oracleSubcategory != null ? existingEvent.oracleSubcategory.id : 0;
                    existingEvent.oracleCategory = oracleEvent.oracleCategory;
                    existingEvent.announcement = oracleEvent.announcement;
                    // Here blockUpdated and lastUpdatedTimestamp take the incoming values as they
                    // are. updateOracleEvents keeps the larger value instead.
                    existingEvent.blockUpdated = oracleEvent.blockUpdated;
                    existingEvent.closeTimestamp = oracleEvent.closeTimestamp;
                    existingEvent.endTimestamp = oracleEvent.endTimestamp;
                    existingEvent.freezeTimestamp = oracleEvent.freezeTimestamp;
                    existingEvent.isCancelled = oracleEvent.isCancelled;
                    existingEvent.timeStamp = oracleEvent.timeStamp;
                    existingEvent.lastUpdatedTimestamp = oracleEvent.lastUpdatedTimestamp;
                    existingEvent.startTimestamp = oracleEvent.startTimestamp;
                    existingEvent.title = oracleEvent.title;

                    // Outputs are matched by remoteId within this event. Unmatched incoming
                    // outputs are appended, and stored outputs absent from the incoming list are
                    // left in place.
                    foreach(var output in oracleEvent.eventOutputs)
                    {
                        var existingOutput = existingEvent.eventOutputs.Where(u => u.remoteId == output.remoteId).FirstOrDefault();
                        if (existingOutput == null)
                        {
                            existingEvent.eventOutputs.Add(output);
                        }
                        else
                        {
                            existingOutput.announcement = output.announcement;
                            existingOutput.isEventOutcomeSet = output.isEventOutcomeSet;
                            existingOutput.title = output.title;
                            existingOutput.decimals = output.decimals;
                            existingOutput.eventOutputType = output.eventOutputType;
                            existingOutput.possibleResults = output.possibleResults;
                            existingOutput.numericOutcome = output.numericOutcome;
                            existingOutput.outputUpdateTimestamp = output.outputUpdateTimestamp;
                            existingOutput.eventOutcome = output.eventOutcome;
                        }
                    }
                }

                // The message uses the incoming event's title and oracle address, and is written
                // for both the added and the updated case.
                _logger.LogWarning(5000, "Event: " + oracleEvent.title + " On Oracle: " + oracleEvent.oracleAddress + " updated/added");
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Batch form of updateOracleEvent. Events whose oracle is unknown on this network are
        /// skipped instead of ending the call, and the whole batch is saved once at the end. As in
        /// updateOracles, lookups read the database rather than pending additions, so a remoteId
        /// repeated within the batch is added as new each time.
        /// </summary>
        public void updateOracleEvents(List<OracleEvent> oracleEvents)
        {
            using (var db = new StorageContext())
            {
                foreach (var oracleEvent in oracleEvents)
                {
                    var oracle = db.Oracles.Include(s => s.subcategories).Where(
                        u => u.address == oracleEvent.oracleAddress &&
                        u.network == _ethLib.blockchainNetwork.network).
                        FirstOrDefault();

                    if (oracle == null) continue;

                    var subcategory = oracle.subcategories.
                        Where(u => u.remoteId == oracleEvent.subcategoryId).
                        FirstOrDefault();

                    var existingEvent = db.
                        OracleEvents.Include(e => e.eventOutputs).Where(u =>
                        u.oracle.address == oracleEvent.oracleAddress &&
                        u.network == _ethLib.blockchainNetwork.network
                        && u.remoteId == oracleEvent.remoteId).
                        FirstOrDefault();

                    if (existingEvent == null)
                    {
                        oracleEvent.oracle = oracle;
                        oracleEvent.oracleAddress = oracle.address;
                        oracleEvent.oracleSubcategory = subcategory;
                        oracleEvent.subcategoryId = oracleEvent.oracleSubcategory != null ? oracleEvent.oracleSubcategory.id : 0;
                        db.OracleEvents.Add(oracleEvent);
                    }
                    else
                    {
                        existingEvent.oracleSubcategory = subcategory;
                        existingEvent.subcategoryId = existingEvent.oracleSubcategory != null ? existingEvent.oracleSubcategory.id : 0;
                        existingEvent.oracleCategory = oracleEvent.oracleCategory;
                        existingEvent.announcement = oracleEvent.announcement;
                        // Both blockUpdated values must be non-null, since Value throws on a null.
                        // Example: a stored value of 1200 and an incoming 1150 leave 1200. Only
                        // this field and lastUpdatedTimestamp keep the larger value; the other
                        // fields take the incoming values.
                        existingEvent.blockUpdated = Math.Max(existingEvent.blockUpdated.Value, oracleEvent.blockUpdated.Value);
                        existingEvent.closeTimestamp = oracleEvent.closeTimestamp;
                        existingEvent.endTimestamp = oracleEvent.endTimestamp;
                        existingEvent.freezeTimestamp = oracleEvent.freezeTimestamp;
                        existingEvent.isCancelled = oracleEvent.isCancelled;
                        existingEvent.timeStamp = oracleEvent.timeStamp;
                        existingEvent.lastUpdatedTimestamp = Math.Max(existingEvent.lastUpdatedTimestamp, oracleEvent.lastUpdatedTimestamp);
                        existingEvent.startTimestamp = oracleEvent.startTimestamp;
                        existingEvent.title = oracleEvent.title;

                        foreach (var output in oracleEvent.eventOutputs)
                        {
                            // Outputs follow the same rule as the single-event path: matched by
                            // remoteId, new ones appended, none removed.
                            var existingOutput = existingEvent.eventOutputs.Where(u => u.remoteId == output.remoteId).FirstOrDefault();
                            if (existingOutput == null)
                            {
                                existingEvent.eventOutputs.Add(output);
                            }
                            else
                            {
                                existingOutput.announcement = output.announcement;
                                existingOutput.isEventOutcomeSet = output.isEventOutcomeSet;
                                existingOutput.title = output.title;
                                existingOutput.decimals = output.decimals;
                                existingOutput.eventOutputType = output.eventOutputType;
                                existingOutput.possibleResults = output.possibleResults;
                                existingOutput.numericOutcome = output.numericOutcome;
                                existingOutput.outputUpdateTimestamp = output.outputUpdateTimestamp;
                                existingOutput.eventOutcome = output.eventOutcome;
                            }
                        }
                    }

                    _logger.LogWarning(5000, "Event: " + oracleEvent.title + " On Oracle: " + oracleEvent.oracleAddress + " updated/added");
                }
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Looks an event up by its local id on any network, with its outputs loaded. It returns
        /// null when no event has that id.
        /// </summary>
        public OracleEvent getEvent(uint eventId)
        {
            using (var db = new StorageContext())
            {
                return db.OracleEvents.Include(o => o.eventOutputs).Where(u => u.id == eventId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns null when the address is unknown, the oracle's version is below 102, or it
        /// belongs to another network.
        /// </summary>
        public OracleData getOracle(string address)
        {
            using (var db = new StorageContext())
            {
                return db.Oracles.Where(u => u.version >= 102 &&
                    u.network == _ethLib.blockchainNetwork.network &&
                    u.address == address).FirstOrDefault();
            }
        }

        /// <summary>
        /// Collects subcategories from three sources: this oracle's events that have not yet
        /// closed, any bet on the oracle, and any bet transaction whose event is on the oracle. All
        /// three are composed into one query and run by ToList. No network condition is applied.
        /// </summary>
        public List<OracleSubcategory> getSubcategoriesFromEventsAndBets(OracleData oracle)
        {
            using (var db = new StorageContext())
            {
                // Events count only while closeTimestamp is at or after the current UTC epoch
                // time.
                var utcNowTimeStamp = Utils.convertToEpoch(DateTime.UtcNow);
                var eventSubcategories = db.OracleEvents.Include(i => i.oracleSubcategory).Where(u => u.closeTimestamp >= utcNowTimeStamp && u.oracleAddress == oracle.address).Select(s => s.oracleSubcategory);
                var betEventSubcategories = db.Bets.Where(u => u.oracleAddress == oracle.address).Select(s => s.output.oracleEvent.oracleSubcategory);
                var betTransactionSubcategories = db.BetTransactions.Where(u => u.bet.output.oracleEvent.oracleAddress == oracle.address).Select(u => u.bet.output.oracleEvent.oracleSubcategory);
                return eventSubcategories.Union(betEventSubcategories).Union(betTransactionSubcategories).Distinct().ToList();
            }
        }

        /// <summary>
        /// Returns the oracle's subcategories, narrowed by category and by country. An empty
        /// category or country list means that filter is not applied. A null oracle yields an empty
        /// list.
        /// </summary>
        public List<OracleSubcategory> getOracleSubCategories(OracleData oracle, List<OracleCategory> categories, List<string> countries)
        {
            if (oracle == null) return new List<OracleSubcategory>();

            // Null entries in the caller's list are replaced in place by a single empty string.
            // Example: [null, "GB", null] becomes ["GB", ""], which then matches subcategories
            // stored with an empty country.
            if (countries.Where(u => u == null).Count() > 0)
            {
                countries.RemoveAll(u => u == null);
                countries.Add("");
            }

            // The cache key joins "Subcategories", the lowercased address, "_" and the network.
            // The query below runs only when that key is missing or has expired.
            var subcategories = (List<OracleSubcategory>)_cache.Get("Subcategories" + oracle.address.ToLower() + "_" + _ethLib.blockchainNetwork.network);
            if (subcategories == null)
            {
                using (var db = new StorageContext())
                {
                    subcategories = db.OracleSubcategories.Where(u => u.oracle.address == oracle.address && u.network == _ethLib.blockchainNetwork.network).ToList();
                }
                _cache.Set("Subcategories" + oracle.address.ToLower() + "_" + _ethLib.blockchainNetwork.network, subcategories, DateTime.Now.AddMinutes(60));
            }

            // Filtering builds a new list, so the cached list itself is never narrowed. Hidden
            // subcategories are not excluded.
            return subcategories.Where(u => (categories.Count == 0 || categories.IndexOf(u.oracleCategory) > -1) &&
                (countries.Count == 0 || countries.IndexOf(u.country) > -1)).ToList();
        }

        /// <summary>
        /// Groups the oracle's subcategories by country code, on any network. AsEnumerable moves
        /// the grouping into memory so Constants.Countries can be searched for each code. A code
        /// not found there gives a Country with null code and name. hidden is true only when every
        /// subcategory in that country is hidden.
        /// </summary>
        public List<Country> getOracleCountries(OracleData oracle)
        {
            if (oracle == null) return new List<Country>();

            using (var db = new StorageContext())
            {
                return db.OracleSubcategories.Where(u => u.oracle.address == oracle.address).AsEnumerable().
                    GroupBy(i => i.country).
                    Select(u => new Country()
                    {
                        code = (from a in Constants.Countries where a.code == u.Key select a.code).FirstOrDefault(),
                        name = (from a in Constants.Countries where a.code == u.Key select a.name).FirstOrDefault(),
                        hidden = u.All(a => a.hidden)

                    }).
                    ToList();
            }
        }

        /// <summary>
        /// Builds one view model per category used by the oracle's subcategories. id is the enum's
        /// integer value, category its name and displayName comes from GetDisplayName. hidden is
        /// true only when all of that category's subcategories are hidden.
        /// </summary>
        public List<OracleCategoryViewModel> getOracleCategories(OracleData oracle)
        {
            if (oracle == null) return new List<OracleCategoryViewModel>();

            using (var db = new StorageContext())
            {
                return db.OracleSubcategories.Where(u => u.oracle.address == oracle.address).
                    GroupBy(u => u.oracleCategory)
                    .Select(p => new OracleCategoryViewModel()
                    {
                        id = (int)p.Key,
                        category = p.Key.ToString(),
                        displayName = p.Key.GetDisplayName(),
                        hidden = p.All(a => a.hidden)
                    })
                    .ToList();
            }
        }

        /// <summary>
        /// Sets hasBet on one output. When bets is null, this runs a database query for the
        /// output's transactions at this house. Otherwise it reads the transactions of the given
        /// bets, whose bet and bet.output must be populated. Only transactions on uncancelled bets
        /// are considered.
        /// </summary>
        private void checkHasBet(List<Models.Bet> bets, OracleEventOutput output, string walletAddress, string houseAddress)
        {
            var existingBetTransactions = new List<BetTransaction>();
            if (bets == null)
            {
                using (var db = new StorageContext())
                {
                    // This runs once per output when no cached bets list exists. With the parallel
                    // loop in filterEvents, each call opens its own context.
                    existingBetTransactions = db.BetTransactions.Where(u => u.bet.output.id == output.id && !u.bet.isCancelled && u.houseAddress == houseAddress).ToList();
                }
            }
            else
            {
                existingBetTransactions = bets.SelectMany(b => (b.transactions)).Where(u => u.bet.output.id == output.id && !u.bet.isCancelled && u.houseAddress == houseAddress).ToList();
            }

            // true requires a placeBet or callBet by walletAddress whose bet
            // timestamp is 0 or equals the event's timestamp. A winnings claim or refund on this
            // output by any address at this house forces false.
            output.hasBet = existingBetTransactions.Any(u => (u.betEvent == BetEvent.placeBet || u.betEvent == BetEvent.callBet) && u.address == walletAddress &&
                                                        (u.bet == null || u.bet.eventTimeStamp == 0 || u.bet.eventTimeStamp == output.oracleEvent.timeStamp)) &&
                            existingBetTransactions.Any(u => u.betEvent == BetEvent.settleWinnedBet || u.betEvent == BetEvent.settleCancelledBet) == false;
        }


        /// <summary>
        /// Filters an oracle's events through several steps. First it normalizes countries and,
        /// when none are given, categories. Then it takes the cached event list and applies the
        /// field and mode filters. It sorts the result, narrows it by start date, can compute
        /// hasBet per output, and finally filters on hasBet. The countries and categories lists
        /// passed in are modified in place.
        /// </summary>
        public List<OracleEvent> filterEvents(List<ulong> eventIds, string matchText, DateTime? fromDate, DateTime? toDate,
            List<ulong> subCategories, List<OracleCategory> categories, List<string> countries, OracleData oracle,
            EventsFilter eventsFilter, bool? hasBet, string walletAddress, string houseAddress, bool calcHasBet)
        {
            if (oracle == null) return new List<OracleEvent>();

            if (countries.Where(u => u == null).Count() > 0)
            {
                countries.RemoveAll(u => u == null);
                countries.Add("");
            }

            // When categories is empty, it is filled with every category that appears among the
            // oracle's subcategories. That turns on category filtering and drops events whose
            // category no subcategory uses. If the oracle has no subcategories, the list stays
            // empty and no category filter applies.
            if (categories.Count == 0)
            {
                categories.AddRange(getOracleCategories(oracle).Select(u => (OracleCategory)u.id).ToList());
            }

            long? fromDateTimeStamp = null;
            long? toDateTimeStamp = null;
            if (fromDate != null)
            {
                fromDateTimeStamp = Utils.convertToEpoch(fromDate.Value);
            }
            if (toDate != null)
            {
                toDateTimeStamp = Utils.convertToEpoch(toDate.Value);
            }

            var utcNowTimeStamp = Utils.convertToEpoch(DateTime.UtcNow);
            // The key has the same shape as the subcategory key, with the prefix "Events". Cached
            // events carry their oracle, outputs and subcategory, which the filters and
            // checkHasBet read.
            var events = (List<OracleEvent>)_cache.Get("Events" + oracle.address.ToLower() + "_" + _ethLib.blockchainNetwork.network);
            if (events == null)
            {
                using (var db = new StorageContext())
                {
                    events = db.OracleEvents.Include(s => s.oracle).Include(o => o.eventOutputs).Include(s => s.oracleSubcategory).Where(u => u.oracle.address == oracle.address && u.network == _ethLib.blockchainNetwork.network).ToList();
                }
                _cache.Set("Events" + oracle.address.ToLower() + "_" + _ethLib.blockchainNetwork.network, events, DateTime.Now.AddMinutes(60));
            }
            // Each filter applies only when its input is non-empty. Title matching is a
            // case-insensitive substring test. Events without a subcategory have a null country,
            // so they are excluded whenever countries is non-empty. Example: with now at 1000 and
            // an event starting at 900 and closing at 1100, both Upcoming and LiveNow would match
            // it. Comparisons are strict, so an event closing exactly at now is not Upcoming.
            events = events.Where(u =>
            (eventIds.Count == 0 || eventIds.IndexOf(u.id) > -1) &&
            (string.IsNullOrEmpty(matchText) || u.title.ToLower().Contains(matchText.ToLower())) &&
            (subCategories.Count == 0 || subCategories.IndexOf(u.subcategoryId) > -1) &&
            (countries.Count == 0 || countries.IndexOf(u.oracleSubcategory?.country) > -1) &&
            (categories.Count == 0 || categories.IndexOf(u.oracleCategory) > -1) &&
            ((eventsFilter == EventsFilter.All) ||
            (eventsFilter == EventsFilter.Upcoming && u.isCancelled == false && u.closeTimestamp > utcNowTimeStamp) ||
            (eventsFilter == EventsFilter.LiveNow && u.isCancelled == false && u.closeTimestamp > utcNowTimeStamp && u.startTimestamp < utcNowTimeStamp) ||
            (eventsFilter == EventsFilter.EndedNotEventOutcomeSet && u.isCancelled == false && u.endTimestamp < utcNowTimeStamp && u.eventOutputs.Any(i => i.isEventOutcomeSet) == false) ||
            (eventsFilter == EventsFilter.EventOutcomeSet && u.isCancelled == false && u.eventOutputs.Any(i => i.isEventOutcomeSet)) ||
            (eventsFilter == EventsFilter.Payable && u.isCancelled == false && u.freezeTimestamp < utcNowTimeStamp && u.eventOutputs.Any(i => i.isEventOutcomeSet)) ||
            (eventsFilter == EventsFilter.StartedNotEnded && u.isCancelled == false && u.startTimestamp < utcNowTimeStamp && u.endTimestamp > utcNowTimeStamp) ||
            (eventsFilter == EventsFilter.Cancelled && u.isCancelled == true))
            ).
            OrderBy(u => u.closeDateTime).ThenBy(u => u.title).ThenBy(u => u.lastUpdatedTimestamp).ToList();

            //Filter from and to date
            if (fromDateTimeStamp != null)
                events = events.Where(u => u.startTimestamp > fromDateTimeStamp.Value).ToList();

            if (toDateTimeStamp != null)
                events = events.Where(u => u.startTimestamp <= toDateTimeStamp.Value).ToList();


            if (calcHasBet)
            {
                // If no bets list is cached under this key, the cast gives null and checkHasBet
                // queries the database for each output.
                var bets = (List<Models.Bet>)_cache.Get("bets_" + _ethLib.blockchainNetwork.network);
                // Runs across every output of the filtered events. hasBet is written onto the
                // output objects, which come from the cached list.
                Parallel.ForEach(events.SelectMany(i => i.eventOutputs), u =>
                {
                    checkHasBet(bets, u, walletAddress, houseAddress);
                });
            }

            if (hasBet != null)
            {
                // Keeps an event when at least one output's hasBet equals the requested value. If
                // calcHasBet was false, this reads whatever values the outputs already hold.
                events = events.Where(u => u.eventOutputs.Any(i => i.hasBet == hasBet.Value)).ToList();
            }

            return (events);
        }
    }
}
