/*
 * Syncs tracker and tracker-house records into a StorageContext opened per call, scoped to the
 * current blockchain network taken from EthLib. updateTrackers inserts unknown trackers or copies
 * name, ownership, kill and update fields onto existing ones, skips obsolete-version entries and
 * saves once at the end. updateTrackerHouses attaches each incoming pair to its stored tracker and
 * house rows and upserts the pair. It then recomputes the house's vote totals and tracker count
 * from the active pairs and removes the cached selected house for the network. getTrackers and
 * getTracker read only trackers that are not killed and whose version is at least 102.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Ethereum;
using Models;
using SQLite;
using System.Runtime.Caching;

namespace Repositories
{
    public class TrackersRepository : ITrackersRepository
    {
        private readonly ILogger<TrackersRepository> _logger;

        private EthLib _ethLib { get; set; }

        public TrackersRepository(EthLib ethLib, ILogger<TrackersRepository> logger)
        {
            _ethLib = ethLib;
            _logger = logger;
        }

        public void updateTrackerHouses(List<TrackerHouse> trackerHouses)
        {
            using (var _db = new StorageContext())
            {
                foreach (var trackerHouse in trackerHouses)
                {
                    // Resolves the tracker and house entities from stored rows on this network. A
                    // pair whose tracker or house is not stored is skipped, and nothing is saved
                    // for it.
                    trackerHouse.tracker = _db.Trackers.Where(u => u.address == trackerHouse.trackerAddress
                                                                      && u.network == _ethLib.blockchainNetwork.network)
                        .FirstOrDefault();

                    trackerHouse.house = _db.Houses.Where(u => u.address == trackerHouse.houseAddress
                                                            && u.network == _ethLib.blockchainNetwork.network)
                        .FirstOrDefault();

                    if (trackerHouse.tracker == null || trackerHouse.house == null) continue;

                    var savedTrackerHouse = _db.TrackerHouses
                        .Where(u => u.trackerAddress == trackerHouse.trackerAddress
                            && u.houseAddress == trackerHouse.houseAddress
                            && u.network == _ethLib.blockchainNetwork.network)
                        .FirstOrDefault();

                    // A new pair is added with the resolved entities attached and saved at once,
                    // then read back, so the field copy below always works on a row the context
                    // tracks.
                    if (savedTrackerHouse == null)
                    {
                        _db.TrackerHouses.Add(trackerHouse);
                        // The recount further down replaces this value with the number of active
                        // pairs for the house.
                        trackerHouse.house.trackersNumber = trackerHouse.house.trackersNumber + 1;
                        _db.SaveChanges();
                        savedTrackerHouse = _db.TrackerHouses
                            .Where(u => u.trackerAddress == trackerHouse.trackerAddress
                                        && u.houseAddress == trackerHouse.houseAddress
                                        && u.network == _ethLib.blockchainNetwork.network)
                            .FirstOrDefault();
                    }

                    // Incoming vote counts and the active flag replace the stored values; they are
                    // not added to them.
                    savedTrackerHouse.downVotes = trackerHouse.downVotes;
                    savedTrackerHouse.upVotes = trackerHouse.upVotes;
                    savedTrackerHouse.isActive = trackerHouse.isActive;
                    savedTrackerHouse.lastUpdatedTimestamp = trackerHouse.lastUpdatedTimestamp;
                    savedTrackerHouse.blockUpdated = trackerHouse.blockUpdated;
                    _db.SaveChanges();

                    // Totals are summed over every active pair of this house on this network, so
                    // an inactive pair stops counting. For example, active pairs with 3 and 2 up
                    // votes plus an inactive pair with 5 give upVotes 5.
                    trackerHouse.house.upVotes = (uint)_db.TrackerHouses.Where(u => u.houseAddress == trackerHouse.houseAddress
                            && u.network == _ethLib.blockchainNetwork.network
                            && u.isActive)
                        .Sum(u => u.upVotes);

                    trackerHouse.house.downVotes = (uint)_db.TrackerHouses.Where(u => u.houseAddress == trackerHouse.houseAddress
                            && u.network == _ethLib.blockchainNetwork.network
                            && u.isActive)
                        .Sum(u => u.downVotes);

                    trackerHouse.house.trackersNumber = (uint)_db.TrackerHouses.Where(u => u.houseAddress == trackerHouse.houseAddress
                            && u.network == _ethLib.blockchainNetwork.network
                            && u.isActive)
                        .Count();
                    _db.SaveChanges();

                    // Removes the cached selected house for this network after each pair, since
                    // that house's totals may have just changed.
                    MemoryCache.Default.Remove("SelectedHouse_" + _ethLib.blockchainNetwork.network);

                    _logger.LogWarning(5000,
                        "House: " + trackerHouse.houseAddress + " On Tracker: " + trackerHouse.trackerAddress + " updated/added");
                }
            }
        }

        public void updateTrackers(List<TrackerData> trackers)
        {
            using (var _db = new StorageContext())
            {
                // Trackers flagged obsoleteVersion are neither inserted nor updated.
                foreach (var tracker in trackers.Where(u=> u.obsoleteVersion == false))
                {
                    var savedTracker = _db.Trackers
                        .Where(u => u.address == tracker.address
                            && u.network == _ethLib.blockchainNetwork.network)
                        .FirstOrDefault();

                    if (savedTracker == null)
                    {
                        _db.Trackers.Add(tracker);
                        _logger.LogWarning(5000,
                            "New Tracker found: {Address} Name {Name} Author {Author}", tracker.address, tracker.name, tracker.creatorName);
                    }
                    else
                    {
                        // Fields not copied here, such as version, keep their stored values on an
                        // existing tracker.
                        savedTracker.creatorName = tracker.creatorName;
                        savedTracker.managed = tracker.managed;
                        savedTracker.name = tracker.name;
                        savedTracker.killed = tracker.killed;
                        savedTracker.blockUpdated = tracker.blockUpdated;
                        savedTracker.lastUpdatedTimestamp = tracker.lastUpdatedTimestamp;
                        
                        _logger.LogWarning(5000,
                            "Tracker: {Address} names updated. Name {Name} Author {Author}", tracker.address, tracker.name, tracker.creatorName);
                    }
                }

                // A single SaveChanges commits every insert and update in the batch, so a failure
                // saves none of them.
                _db.SaveChanges();
            }
        }

        public List<TrackerData> getTrackers()
        {
            using (var _db = new StorageContext())
            {
                return _db.Trackers
                        .Where(u => u.killed == false && u.network == _ethLib.blockchainNetwork.network && u.version >= 102).ToList();
            }
        }
        
        public TrackerData getTracker(string address)
        {
            using (var _db = new StorageContext())
            {
                return _db.Trackers
                    .Where(u =>u.killed == false && u.address == address && u.network == _ethLib.blockchainNetwork.network && u.version >= 102).FirstOrDefault();
            }
        }
    }
}
