/*
 * Result wrapper that holds a list of oracle events.
 */
using System.Collections.Generic;

namespace Models.ViewModels
{
    public class ScanEventsOutput
    {
        public List<OracleEvent> oracleEvents { get; set; }
    }
}
