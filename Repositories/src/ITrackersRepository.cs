/*
 * Declares reading trackers, either all of them or one by address, and bulk updates of trackers
 * and their TrackerHouse entries.
 */
using System.Collections.Generic;
using Models;

namespace Repositories
{
    public interface ITrackersRepository
    {
        List<TrackerData> getTrackers();
        TrackerData getTracker(string address);
        void updateTrackers(List<TrackerData> trackers);
        void updateTrackerHouses(List<TrackerHouse> trackerHouses);
    }
}
