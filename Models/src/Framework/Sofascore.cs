using Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Framework.Sofascore
{
    /// <summary>
    /// Client of the Sofascore API under Constants.sofascoreApiUrl. Both calls return null on a
    /// failure.
    /// </summary>
    public class Tools
    {
        private static readonly HttpClient client = new HttpClient();

        public async Task<ToSyncEvent> match(uint id)
        {
            try
            {
                return JsonConvert.DeserializeObject<SofaEventResponse>(await client.GetStringAsync(Constants.sofascoreApiUrl + "/api/v1/event/" + id)).@event;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Not started events of each competition's season that start within daysAhead days, read
        /// page by page from the season's next events (a page past the last one answers 404).
        /// </summary>
        public async Task<List<ToSyncEvent>> matches(List<SofaSubcategoryDetail> competitions, int daysAhead)
        {
            try
            {
                var until = DateTimeOffset.UtcNow.AddDays(daysAhead).ToUnixTimeSeconds();
                var result = new List<ToSyncEvent>();
                foreach (var competition in competitions)
                {
                    for (var page = 0; ; page++)
                    {
                        var response = await client.GetAsync(Constants.sofascoreApiUrl + "/api/v1/unique-tournament/" + competition.tournament + "/season/" + competition.season + "/events/next/" + page);
                        if (response.StatusCode == HttpStatusCode.NotFound) break;
                        response.EnsureSuccessStatusCode();
                        var events = JsonConvert.DeserializeObject<SofaEventsResponse>(await response.Content.ReadAsStringAsync());
                        foreach (var e in events.events.Where(u => u.startTimestamp <= until))
                        {
                            e.uniqueTournamentId = competition.tournament;
                            result.Add(e);
                        }
                        if (!events.hasNextPage || events.events.Any(u => u.startTimestamp > until)) break;
                    }
                }
                return result;
            }
            catch
            {
                return null;
            }
        }
    }

    public class SofaEventResponse
    {
        public ToSyncEvent @event { get; set; }
    }

    public class SofaEventsResponse
    {
        public List<ToSyncEvent> events { get; set; }
        public bool hasNextPage { get; set; }
    }

    /// <summary>
    /// A Sofascore event. uniqueTournamentId is not read from the event: matches() sets it to the
    /// competition it was listed under.
    /// </summary>
    public class ToSyncEvent
    {
        public int id { get; set; }
        public string slug { get; set; }
        public SofaStatus status { get; set; }
        public SofaTeam homeTeam { get; set; }
        public SofaTeam awayTeam { get; set; }
        public SofaEventScore homeScore { get; set; }
        public SofaEventScore awayScore { get; set; }
        public long startTimestamp { get; set; }
        public int uniqueTournamentId { get; set; }
    }

    public class SofaStatus
    {
        /// <summary>0 = not started.</summary>
        public int code { get; set; }
        /// <summary>notstarted, inprogress, finished, canceled, postponed...</summary>
        public string type { get; set; }
    }

    public class SofaTeam
    {
        public string name { get; set; }
    }

    public class SofaEventScore
    {
        public long current { get; set; }
        public long normaltime { get; set; }
    }
}
