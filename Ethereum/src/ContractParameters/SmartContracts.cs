/*
 * Holds the event-topic constants and the contract ABI and bytecode strings for tracker, oracle
 * and house contracts, plus Nethereum classes whose Parameter attributes map Solidity values onto
 * C# properties. Classes marked FunctionOutput receive decoded results of contract calls. The
 * unmarked classes, two of which declare an indexed parameter, follow the shape of event logs
 * rather than call results. Several shapes come in pairs, a Before105 layout and a current one,
 * matching the ABI resources, which are also split by version. The caller has to pair each class
 * with the ABI and contract version it reads. The only shared state is the static strings loaded
 * from the embedded resources.
 */
using Nethereum.ABI.FunctionEncoding.Attributes;
using System.Numerics;
using Nethereum.Contracts;
using Nethereum.Util;
using Nethereum.Hex.HexTypes;

namespace Ethereum.ContractParameters
{
    /// <summary>
    /// Static lookup table with no methods: topic constants are compile-time strings, while the ABI
    /// and bytecode fields are filled from resources when the type is first used.
    /// </summary>
    public static class SmartContracts
    {
        /// <summary>
        /// Each constant is 0x plus 64 hex digits, the width of one 32-byte log topic. Under the
        /// Ethereum log convention the first topic identifies the event kind, so these values must
        /// match the emitted topic exactly.
        /// </summary>
        public const string transferTopic = "0xe1ad1162eeaaa41101454531343fcf2c339a2e59af62648980c06bd7e3f333e2";
        public const string trackerCreatedTopic = "0x592415846ad1aa0c702b2baaa55dfa43ce9a466c6559cb6335204df6c901694a";
        public const string trackerUpdateTrackerNamesTopic = "0xf66184cffaa38312f97d77517228f624cdcc881e19be4a6d14cd1e28796122ae";
        public const string trackerHouseUpdateTopic = "0x1d607903e95ca3702369c542e850191681adad23b006cdc20cc16d6cb43c6afd";
        public const string oracleCreatedTopic = "0x44eb7f8bcb9e0b0dd3b26d0997ab81449a031b2bff50cf56e6c9edd9cbb42448";
        public const string oraclePropertiesUpdatedTopic = "0xa24a18ecf952ca29825ecb7ba46a786a6c00bda4f7161cdaeb01c7fd3aca4cab";
        public const string oracleSubcategoryAddedTopic = "0xb65d308af0d8a1fd4b0675f1745c1cf93375fe54b8fa39077528d64c45fe5eeb";
        public const string oracleSubcategoriesUpdatedTopic = "0x70a3e1d7c70918ec5cd4f3c1b2abadace7b8136e71ab4ee520e5f9eb615c4cc9";
        public const string upcomingEventUpdatedTopic = "0x22bc9ff4cc7f4f3cf258d6d05f501c9d2c5bfb78766a23085636099ef662a4b0";
        /// <summary>
        /// A separate topic from upcomingEventUpdatedTopic, so the two update events are told apart
        /// by their topic and not by their data.
        /// </summary>
        public const string upcomingEventUpdatedNewWithCloseTimeTopic = "0xcbdb04540d8f14087e74276214426a1c57d1d9b3fe36f3095092e99ea1453d94";
        public const string houseCreatedTopic = "0x19f7e8a08ea94dc51541319a8d76d36a8834abfac73c8abf96f31cb3d768ca66";
        public const string housePropertiesUpdatedTopic = "0x320e86f1a131f064553e23750e49d1c875514b81dc87c91e4e8d55ed3579575d";
        /// <summary>
        /// Three distinct topics exist for placed-or-modified bets. A listener meant to see this
        /// event from every listed variant needs all three.
        /// </summary>
        public const string betPlacedOrModifiedTopic = "0x12be19a5d6125e746dfab6e4e9a62b6a60dd309f17fb294af1455d5190f5fb9b";
        public const string betPlacedOrModifiedTopicV1 = "0x93d4f947826dc3e5b0e50160aaa459692ee19f7c0decb9a37d9b27e70dfd7d56";
        public const string betPlacedOrModifiedTopicV2 = "0x7067884a733b94f86d176e3aa932e4b029667a0927468771fa6fbf21b18ebcba";

        /// <summary>
        /// Static initializers run once, reading through ResourceManager.GetString, which returns
        /// null for a missing resource name. The fields are not readonly, so any code can reassign
        /// them.
        /// </summary>
        public static string trackerABI = Properties.Resources.TrackerABI;
        public static string trackerByteCode = Properties.Resources.TrackerByteCode;
        /// <summary>
        /// House ABIs come in three generations: 104, 105 and before 104.
        /// </summary>
        public static string house104ABI = Properties.Resources.House104ABI;
        /// <summary>
        /// The unversioned houseABI name holds the 105 resource, and house104ABI holds the older
        /// one.
        /// </summary>
        public static string houseABI = Properties.Resources.House105ABI;
        public static string HouseBefore104ABI = Properties.Resources.HouseBefore104ABI;
        public static string houseByteCode = Properties.Resources.HouseByteCode;
        /// <summary>
        /// Like houseABI, the unversioned oracleABI holds the 105 resource.
        /// </summary>
        public static string oracleABI = Properties.Resources.Oracle105ABI;
        public static string OracleBefore105ABI = Properties.Resources.OracleBefore105ABI;
        public static string oracleByteCode = Properties.Resources.OracleByteCode;
    }

    /// <summary>
    /// Result of a tracker data call: display names, the managed flag and the tracker version.
    /// </summary>
    [FunctionOutput()]
    public class TrackerDataOutput
    {
        [Parameter("string", "name", 1)]
        public string name { get; set; }
        [Parameter("string", "creatorName", 1)]
        public string creatorName { get; set; }
        [Parameter("bool", "managed", 1)]
        public bool managed { get; set; }
        [Parameter("uint", "trackerVersion", 1)]
        public long trackerVersion { get; set; }
    }
    /// <summary>
    /// Older oracle data layout. It carries the two close-time settings that OracleDataOutput
    /// lacks.
    /// </summary>
    [FunctionOutput()]
    public class OracleDataOutputBefore105
    {
        [Parameter("string", "name", 1)]
        public string name { get; set; }
        [Parameter("string", "creatorName", 1)]
        public string creatorName { get; set; }
        [Parameter("uint", "closeBeforeStartTime", 1)]
        public int closeBeforeStartTime { get; set; }
        [Parameter("uint", "closeEventOutcomeTime", 1)]
        public int closeEventOutcomeTime { get; set; }
        [Parameter("uint", "version", 1)]
        public long version { get; set; }
    }
    /// <summary>
    /// Current oracle data layout, with only name, creator name and version.
    /// </summary>
    [FunctionOutput()]
    public class OracleDataOutput
    {
        [Parameter("string", "name", 1)]
        public string name { get; set; }
        [Parameter("string", "creatorName", 1)]
        public string creatorName { get; set; }
        [Parameter("uint", "version", 1)]
        public long version { get; set; }
    }
    /// <summary>
    /// One oracle subcategory as returned by a call.
    /// </summary>
    [FunctionOutput()]
    public class OracleSubcategoryDataOutput
    {
        [Parameter("uint", "id", 1)]
        public uint id { get; set; }
        /// <summary>
        /// The C# property name differs from the ABI name categoryId given in the attribute.
        /// </summary>
        [Parameter("uint", "categoryId", 1)]
        public uint oracleCategory { get; set; }
        [Parameter("string", "name", 1)]
        public string name { get; set; }
        [Parameter("string", "country", 1)]
        public string country { get; set; }
        [Parameter("bool", "hidden", 1)]
        public bool hidden { get; set; }
    }
    /// <summary>
    /// Wrapper for a call that returns a single unnamed address, held as a hex string.
    /// </summary>
    [FunctionOutput()]
    public class AddressOutput
    {
        [Parameter("address", null, 1)]
        public string value { get; set; }
    }
    /// <summary>
    /// Wrapper for a call that returns a single unnamed uint.
    /// </summary>
    [FunctionOutput()]
    public class UintOutput
    {
        [Parameter("uint", null, 1)]
        public uint value { get; set; }
    }
    /// <summary>
    /// Two unnamed uints, an event id and its close time, with no FunctionOutput attribute, unlike
    /// the call-result wrappers.
    /// </summary>
    public class UpcomingEventUpdatedOutput
    {
        [Parameter("uint", null, 1)]
        public uint id { get; set; }
        [Parameter("uint", null, 1)]
        public uint closeDateTime { get; set; }
    }
    /// <summary>
    /// Older house data layout. It has countryISO, which HouseDataOutput lacks.
    /// </summary>
    [FunctionOutput()]
    public class HouseDataOutputBefore105
    {
        [Parameter("bool", "managed", 1)]
        public bool managed { get; set; }
        [Parameter("string", "name", 1)]
        public string name { get; set; }
        [Parameter("string", "creatorName", 1)]
        public string creatorName { get; set; }
        [Parameter("string", "countryISO", 1)]
        public string countryISO { get; set; }
        [Parameter("address", "oracleAddress", 1)]
        public string oracleAddress { get; set; }
        [Parameter("address", "oldOracleAddress", 1)]
        public string oldOracleAddress { get; set; }
        [Parameter("bool", "newBetsPaused", 1)]
        public bool newBetsPaused { get; set; }
        [Parameter("uint", "housePercentage", 1)]
        public uint housePercentage { get; set; }
        [Parameter("uint", "oraclePercentage", 1)]
        public uint oraclePercentage { get; set; }
        [Parameter("uint", "version", 1)]
        public long version { get; set; }
        [Parameter("string", "shortMessage", 1)]
        public string shortMessage { get; set; } = "";
    }
    /// <summary>
    /// Current house data layout: ownership names, current and previous oracle address, the betting
    /// pause flag, percentage shares and version.
    /// </summary>
    [FunctionOutput()]
    public class HouseDataOutput
    {
        [Parameter("bool", "managed", 1)]
        public bool managed { get; set; }
        [Parameter("string", "name", 1)]
        public string name { get; set; }
        [Parameter("string", "creatorName", 1)]
        public string creatorName { get; set; }
        [Parameter("address", "oracleAddress", 1)]
        public string oracleAddress { get; set; }
        [Parameter("address", "oldOracleAddress", 1)]
        public string oldOracleAddress { get; set; }
        [Parameter("bool", "newBetsPaused", 1)]
        public bool newBetsPaused { get; set; }
        [Parameter("uint", "housePercentage", 1)]
        public uint housePercentage { get; set; }
        [Parameter("uint", "oraclePercentage", 1)]
        public uint oraclePercentage { get; set; }
        [Parameter("uint", "version", 1)]
        public long version { get; set; }
        [Parameter("string", "shortMessage", 1)]
        public string shortMessage { get; set; } = "";
    }
    /// <summary>
    /// Transfer log fields. wallet is marked indexed, so by the ABI log rules it comes from a
    /// topic, as a left-padded 32-byte word like those built by toTopic. amount and inbound come
    /// from the log data.
    /// </summary>
    public class transferOutput
    {
        [Parameter("address", "wallet", 0, true)]
        public string wallet { get; set; }
        [Parameter("uint256", "amount", 1)]
        public BigInteger amount { get; set; }
        [Parameter("bool", "inbound", 1)]
        public bool inbound { get; set; }
    }
    /// <summary>
    /// Oracle property change payload: the new names and close times plus a timestamp.
    /// </summary>
    public class OracleDataChangedOutput
    {
        [Parameter("string", "newName", 1)]
        public string newName { get; set; }
        [Parameter("string", "newCreatorName", 1)]
        public string newCreatorName { get; set; }
        [Parameter("uint", "closeBeforeStartTime", 1)]
        public int closeBeforeStartTime { get; set; }
        [Parameter("uint", "closeEventOutcomeTime", 1)]
        public int closeEventOutcomeTime { get; set; }
        [Parameter("uint", "timestamp", 1)]
        public long timestamp { get; set; }
    }
    /// <summary>
    /// Carries only the id of the changed subcategory.
    /// </summary>
    public class OracleSubcategoriesUpdatedOutput
    {
        [Parameter("uint", "id", 1)]
        public uint id { get; set; }
    }
    /// <summary>
    /// Uses BigInteger because a uint256 can exceed the range of every built-in C# integer type.
    /// </summary>
    [FunctionOutput()]
    public class Uint256Output
    {
        [Parameter("uint256", null, 1)]
        public BigInteger value { get; set; }
    }
    [FunctionOutput()]
    public class BoolOutput
    {
        [Parameter("bool", null, 1)]
        public bool value { get; set; }
    }
    /// <summary>
    /// Single bytes32 result, exposed as a string.
    /// </summary>
    [FunctionOutput()]
    public class Bytes32Output
    {
        [Parameter("bytes32", null, 1)]
        public string value { get; set; }
    }
    /// <summary>
    /// Six uint256 outcome slots for a numeric event outcome, each decoded into a BigInteger.
    /// </summary>
    [FunctionOutput()]
    public class EventOutcomeNumeric
    {
        [Parameter("uint256", "outcome1", 1)]
        public BigInteger outcome1 { get; set; }
        [Parameter("uint256", "outcome1", 1)]
        public BigInteger outcome2 { get; set; }
        [Parameter("uint256", "outcome1", 1)]
        public BigInteger outcome3 { get; set; }
        [Parameter("uint256", "outcome1", 1)]
        public BigInteger outcome4 { get; set; }
        [Parameter("uint256", "outcome1", 1)]
        public BigInteger outcome5 { get; set; }
        [Parameter("uint256", "outcome1", 1)]
        public BigInteger outcome6 { get; set; }
    }
    /// <summary>
    /// Older upcoming-event layout, with id, title, times, category ids, cancellation, announcement
    /// and output count as separate fields. Times are held as long.
    /// </summary>
    [FunctionOutput()]
    public class UpcomingEventOutputBefore105
    {
        [Parameter("uint", "id", 1)]
        public uint id { get; set; }
        [Parameter("string", "title", 1)]
        public string title { get; set; }

        [Parameter("uint", "startDateTime", 1)]
        public long startDateTime { get; set; }
        [Parameter("uint", "endDateTime", 1)]
        public long endDateTime { get; set; }
        [Parameter("uint", "subcategoryId", 1)]
        public uint subcategoryId { get; set; }   //oracle subcategory ID
        [Parameter("uint", "categoryId", 1)]
        public uint categoryId { get; set; }
        [Parameter("uint", "closeDateTime", 1)]
        public long closeDateTime { get; set; }
        [Parameter("uint", "freezeDateTime", 1)]
        public long freezeDateTime { get; set; }
        [Parameter("bool", "isCancelled", 1)]
        public bool isCancelled { get; set; }
        [Parameter("string", "announcement", 1)]
        public string announcement { get; set; }
        [Parameter("uint", "totalAvailableOutputs", 1)]
        public uint totalAvailableOutputs { get; set; }
    }
    /// <summary>
    /// Current upcoming-event layout. The separate id, time and category fields of the Before105
    /// class are absent and a single uint256 dataCombined is present. The announcement is bytes32,
    /// not a string. Nothing in this class unpacks dataCombined.
    /// </summary>
    [FunctionOutput()]
    public class UpcomingEventOutput
    {
        [Parameter("string", "title", 1)]
        public string title { get; set; }
        [Parameter("bool", "isCancelled", 1)]
        public bool isCancelled { get; set; }
        [Parameter("uint256", "dataCombined", 1)]
        public BigInteger dataCombined { get; set; }
        [Parameter("bytes32", "announcement", 1)]
        public string announcement { get; set; }
    }
    /// <summary>
    /// Older description of one event output: whether it is set, its title, result count, output
    /// type, announcement and decimals.
    /// </summary>
    [FunctionOutput()]
    public class UpcomingEventOutputOutputBefore105
    {
        [Parameter("bool", "isSet", 1)]
        public bool isSet { get; set; }
        [Parameter("string", "title", 1)]
        public string title { get; set; }
        [Parameter("uint", "possibleResultsCount", 1)]
        public uint possibleResultsCount { get; set; }
        [Parameter("uint", "eventOutputType", 1)]
        public int eventOutputType { get; set; }
        [Parameter("string", "announcement", 1)]
        public string announcement { get; set; }
        [Parameter("uint", "decimals", 1)]
        public uint decimals { get; set; }
    }
    /// <summary>
    /// Current event-output layout. As with the event itself, separate numeric fields are absent,
    /// dataCombined is present, and title and announcement are bytes32.
    /// </summary>
    [FunctionOutput()]
    public class UpcomingEventOutputOutput
    {
        [Parameter("uint256", "dataCombined", 1)]
        public BigInteger dataCombined { get; set; }
        [Parameter("bool", "isSet", 1)]
        public bool isSet { get; set; }
        [Parameter("bytes32", "title", 1)]
        public string title { get; set; }
        [Parameter("uint", "eventOutputType", 1)]
        public int eventOutputType { get; set; }
        [Parameter("bytes32", "announcement", 1)]
        public string announcement { get; set; }
    }
    /// <summary>
    /// A house's entry in the tracker: vote counts, active flag, previous address and owner.
    /// </summary>
    [FunctionOutput()]
    public class TrackerHouseOutput
    {
        [Parameter("uint", "upVotes", 1)]
        public uint upVotes { get; set; }
        [Parameter("uint", "downVotes", 1)]
        public uint downVotes { get; set; }
        [Parameter("bool", "isActive", 1)]
        public bool isActive { get; set; }
        [Parameter("address", "isActive", 1)]
        public string oldAddress { get; set; }
        [Parameter("address", "owner", 1)]
        public string owner { get; set; }
    }
    /// <summary>
    /// Tracker house change log. houseAddress is indexed, so it comes from a topic. action is an
    /// integer code whose meanings are not defined here.
    /// </summary>
    public class TrackerHouseChangedOutput
    {
        [Parameter("address", "houseAddress", 1, true)]
        public string houseAddress { get; set; }
        [Parameter("uint", "action", 1)]
        public int action { get; set; }
    }
    /// <summary>
    /// Older bet layout, with ids, outcome state, close and freeze times, wager limits, payout
    /// rate, creator and bet type as separate fields.
    /// </summary>
    [FunctionOutput()]
    public class BetDataOutputBefore105
    {
        [Parameter("uint", "id", 1)]
        public uint id { get; set; }
        [Parameter("address", "oracleAddress", 1)]
        public string oracleAddress { get; set; }
        [Parameter("uint", "eventId", 1)]
        public uint eventId { get; set; }
        [Parameter("uint", "outputId", 1)]
        public uint outputId { get; set; }
        [Parameter("uint", "outcome", 1)]
        public uint outcome { get; set; }
        [Parameter("bool", "isOutcomeSet", 1)]
        public bool isOutcomeSet { get; set; }
        [Parameter("uint", "closeDateTime", 1)]
        public uint closeDateTime { get; set; }
        [Parameter("uint", "freezeDateTime", 1)]
        public uint freezeDateTime { get; set; }
        [Parameter("bool", "isCancelled", 1)]
        public bool isCancelled { get; set; }
        [Parameter("uint256", "minimumWager", 1)]
        public BigInteger minimumWager { get; set; }
        [Parameter("uint256", "maximumWager", 1)]
        public BigInteger maximumWager { get; set; }
        [Parameter("uint256", "payoutRate", 1)]
        public BigInteger payoutRate { get; set; }
        [Parameter("address", "createdBy", 1)]
        public string createdBy { get; set; }
        [Parameter("uint", "betType", 1)]
        public int betType { get; set; }
    }
    /// <summary>
    /// Current bet layout. The separate id, event, output, outcome, time and payoutRate fields of
    /// BetDataOutputBefore105 are absent, and dataCombined is present.
    /// </summary>
    [FunctionOutput()]
    public class BetDataOutput
    {
        [Parameter("address", "oracleAddress", 1)]
        public string oracleAddress { get; set; }
        [Parameter("uint256", "dataCombined", 1)]
        public BigInteger dataCombined { get; set; }
        [Parameter("bool", "isOutcomeSet", 1)]
        public bool isOutcomeSet { get; set; }
        [Parameter("bool", "isCancelled", 1)]
        public bool isCancelled { get; set; }
        [Parameter("uint256", "minimumWager", 1)]
        public BigInteger minimumWager { get; set; }
        [Parameter("uint256", "maximumWager", 1)]
        public BigInteger maximumWager { get; set; }
        [Parameter("address", "createdBy", 1)]
        public string createdBy { get; set; }
        [Parameter("uint", "betType", 1)]
        public int betType { get; set; }
    }
    /// <summary>
    /// Bet placed-or-modified payload: bet id, player, event code, amount and forecast.
    /// </summary>
    public class BetPlacedOrModifiedOutput
    {
        [Parameter("uint", "id", 1)]
        public uint id { get; set; }
        /// <summary>
        /// The property is named player, while the ABI name in the attribute is sender.
        /// </summary>
        [Parameter("address", "sender", 1)]
        public string player { get; set; }
        [Parameter("uint", "betEvent", 1)]
        public int betEvent { get; set; }
        [Parameter("uint256", "amount", 1)]
        public BigInteger amount { get; set; }
        [Parameter("uint", "forecast", 1)]
        public uint forecast { get; set; }
    }
}
