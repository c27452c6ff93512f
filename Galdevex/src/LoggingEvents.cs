namespace Galdevex
{
    /// <summary>
    /// Event ids of the log entries, one per area. 4000 and 5000 are used as literals elsewhere.
    /// </summary>
    public static class LoggingEvents
    {
        public const int Admin = 1000;
        public const int Oracle = 1001;
        public const int DapBack = 1002;
        public const int House = 1003;
        public const int SyncBlockchain = 1004;
        public const int STATE = 1005;
        public const int ORACLE_FILTER = 1006;
        public const int NETWORK = 1007;
        public const int TRACKERS = 1008;
    }
}
