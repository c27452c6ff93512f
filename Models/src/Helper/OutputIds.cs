/*
 * Holds an oracle address, a remote event id and an output id together.
 */
namespace Models.Helper
{
    public class OutputIds
    {
        public ulong remoteEventId { get; set; }
        public uint outputIdNotMapped { get; set; }
        public string oracleAddress { get; set; }
    }
}
