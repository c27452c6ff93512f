/*
 * Identifies one event per oracle by output id, event id, oracle address and block.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.ViewModels
{
    public class UniqueEventPerOracle
    {
        public ulong OutputId { get; set; }
        public ulong EventId { get; set; }
        public string OracleAddress { get; set; }
        public ulong Block { get; set; }
    }
}
