/*
 * Declares oracle data access: reading oracles with their categories, subcategories, countries and
 * events, filtering events, and update methods that take a list or a single event.
 */
using System;
using System.Collections.Generic;
using Models;
using Models.Enums;
using Models.ViewModels;

namespace Repositories
{
    public interface IOraclesRepository
    {
        List<OracleData> getOracles();
        List<OracleSubcategory> getOracleSubCategories(OracleData oracle, List<OracleCategory> categories, List<string> countries);
        /// <summary>
        /// Only eventIds is required; every other filter is optional, eventsFilter defaults to
        /// default(EventsFilter), and calcHasBet defaults to false.
        /// </summary>
        List<OracleEvent> filterEvents(List<ulong> eventIds, string matchText = null,
            DateTime? fromDate = null, DateTime? toDate = null, List<ulong> subCategories = null, List<OracleCategory> categories = null,
            List<string> countries = null, OracleData oracle = null, EventsFilter eventsFilter = default(EventsFilter), bool? hasBet = null, string walletAddress = null, string houseAddress = null, bool calcHasBet = false);
        List<OracleCategoryViewModel> getOracleCategories(OracleData oracle);
        List<Country> getOracleCountries(OracleData oracle);
        OracleData getOracle(string address);
        /// <summary>
        /// getEvent takes a uint id, while filterEvents takes ulong ids, so callers may need to
        /// convert between the two.
        /// </summary>
        OracleEvent getEvent(uint eventId);
        List<Tuple<string, uint>> existingEventIdsForBets(string oracleAddress);
        void updateSubcategories(List<OracleSubcategory> oracleSubcategories);
        void updateOracles(List<OracleData> oracles);
        void updateOracleEvents(List<OracleEvent> oracleEvents);
        void updateOracleEvent(OracleEvent oracleEvent);

    }
}
