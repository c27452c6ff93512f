/*
 * Fetches matches from the football-data.org v2 API and maps the JSON onto the classes below with
 * Newtonsoft.Json. The match method reads one match from the single-match envelope. The matches
 * method lists the matches of several competitions within a date range and with a given status.
 * Each call builds its address from Constants.footballDataApiUrl when it runs, so a changed
 * setting takes effect on the next call.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace Framework.football_data.org
{
    /// <summary>
    /// Client of the football-data.org v2 API under Constants.footballDataApiUrl. Both calls
    /// return null on a failure.
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// One client serves every instance for the life of the process and keeps HttpClient's
        /// default timeout.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        public async Task<Match> match(uint id)
        {
            try
            {
                // GetStringAsync throws on a non-success status, so an HTTP error lands in the
                // same catch as a network or JSON error.
                return JsonConvert.DeserializeObject<MatchResponse>(await client.GetStringAsync(Constants.footballDataApiUrl + "/v2/matches/" + id)).match;
            }
            catch
            {
                return null;
            }
        }

        public async Task<List<Match>> matches(List<uint> competitions, DateTime dateFrom, DateTime dateTo, string status)
        {
            try
            {
                // Competition ids are joined with commas, so 2021 and 2014 give
                // competitions=2021,2014. Dates go out as yyyy-MM-dd in the invariant culture, so
                // their time of day is dropped.
                var url = Constants.footballDataApiUrl + "/v2/matches?competitions=" + string.Join(",", competitions) + "&dateFrom=" + dateFrom.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "&dateTo=" + dateTo.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "&status=" + status;
                // A response without a matches property deserializes to a null list, which is
                // returned as is.
                return JsonConvert.DeserializeObject<MatchesResponse>(await client.GetStringAsync(url)).matches;
            }
            catch
            {
                return null;
            }
        }
    }

    public class MatchResponse
    {
        public Match match { get; set; }
    }

    public class MatchesResponse
    {
        public List<Match> matches { get; set; }
    }

    public class Match
    {
        public int id { get; set; }
        public string status { get; set; }
        public DateTime utcDate { get; set; }
        public Team homeTeam { get; set; }
        public Team awayTeam { get; set; }
        public Competition competition { get; set; }
        public Score score { get; set; }
    }

    public class Team
    {
        public string name { get; set; }
    }

    public class Competition
    {
        public int id { get; set; }
    }

    public class Score
    {
        /// <summary>HOME_TEAM, AWAY_TEAM, DRAW or null.</summary>
        public string winner { get; set; }
        public ScoreTime fullTime { get; set; }
    }

    public class ScoreTime
    {
        /// <summary>
        /// Null when the JSON gives null for the goals or omits them.
        /// </summary>
        public int? homeTeam { get; set; }
        public int? awayTeam { get; set; }
    }
}
