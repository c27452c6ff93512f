// SPDX-License-Identifier: MIT
// Stand-in: a plain oracle (version 105: subcategories, events, outputs and outcomes) written
// from the back end's calls in Ethereum (EthLib, SmartContracts.cs) and its callers; it is
// not the original contract.
pragma solidity ^0.8.20;

contract Oracle {
    struct OracleInfo { string name; string creatorName; uint version; }
    struct Subcategory { uint id; uint categoryId; string name; string country; bool hidden; }
    struct Event {
        string title; bool isCancelled; bytes32 announcement;
        uint startDateTime; uint endDateTime; uint subcategoryId; uint categoryId;
        uint outputCount; uint timestamp; uint freezeDateTime;
    }
    struct Output {
        bytes32 title; uint eventOutputType; bytes32[] possibleResults; uint decimals;
        bool isSet; uint outcome; uint updateTime; bytes32 announcement;
    }

    address public owner;
    OracleInfo public oracleData;
    mapping(uint => Subcategory) public subcategories;
    uint lastSubcategoryId;
    mapping(uint => Event) upcomingEvents;
    mapping(uint => mapping(uint => Output)) outputs;
    uint lastEventId;

    event OracleCreated();
    event OraclePropertiesUpdated();
    event OracleSubcategoryAdded(uint256 id);
    event OracleSubcategoryUpdated(uint256 id);
    event UpcomingEventUpdated(uint256 id, uint256 closeDateTime);

    constructor(string memory name, string memory creatorName, uint version) {
        owner = msg.sender;
        oracleData = OracleInfo(name, creatorName, version);
        emit OracleCreated();
    }

    modifier onlyOwner() { require(msg.sender == owner, "Only owner"); _; }

    function getOracleVersion() external view returns (uint) { return oracleData.version; }

    function updateOracleNames(string calldata name, string calldata creatorName) external onlyOwner {
        oracleData.name = name;
        oracleData.creatorName = creatorName;
        emit OraclePropertiesUpdated();
    }

    // id 0 takes the next free id.
    function setSubcategory(uint id, uint categoryId, string calldata name, string calldata country, bool hidden) external onlyOwner {
        if (id == 0) id = ++lastSubcategoryId; else if (id > lastSubcategoryId) lastSubcategoryId = id;
        bool added = subcategories[id].id == 0;
        subcategories[id] = Subcategory(id, categoryId, name, country, hidden);
        if (added) emit OracleSubcategoryAdded(id); else emit OracleSubcategoryUpdated(id);
    }

    function hideSubcategory(uint id) external onlyOwner {
        require(subcategories[id].id != 0, "No subcategory");
        subcategories[id].hidden = true;
        emit OracleSubcategoryUpdated(id);
    }

    // id 0 takes the next free id; an existing id is replaced (its timestamp changes, which
    // cancels the bets placed on it).
    function addUpcomingEvent(uint id, string memory title, uint startDateTime, uint endDateTime, uint subcategoryId, uint categoryId,
        bytes32 outputCaption, uint eventOutputType, bytes32[] memory possibleResults, uint decimals, bool isCancelled) external onlyOwner {
        if (id == 0) id = ++lastEventId; else if (id > lastEventId) lastEventId = id;
        Event storage e = upcomingEvents[id];
        e.title = title;
        e.isCancelled = isCancelled;
        e.startDateTime = startDateTime;
        e.endDateTime = endDateTime;
        e.subcategoryId = subcategoryId;
        e.categoryId = categoryId;
        e.timestamp = block.timestamp;
        if (e.outputCount == 0) e.outputCount = 1;
        setOutput(id, 0, outputCaption, eventOutputType, possibleResults, decimals);
        emit UpcomingEventUpdated(id, startDateTime);
    }

    function addUpcomingEventOutput(uint eventId, bytes32 outputCaption, uint eventOutputType, bytes32[] calldata possibleResults, uint decimals) external onlyOwner {
        Event storage e = existing(eventId);
        setOutput(eventId, e.outputCount++, outputCaption, eventOutputType, possibleResults, decimals);
        emit UpcomingEventUpdated(eventId, e.startDateTime);
    }

    function updateUpcomingEvent(uint eventId, string calldata title, uint startDateTime, uint endDateTime, uint subcategoryId, uint categoryId) external onlyOwner {
        Event storage e = existing(eventId);
        if (e.startDateTime != startDateTime || e.endDateTime != endDateTime) e.timestamp = block.timestamp;
        e.title = title;
        e.startDateTime = startDateTime;
        e.endDateTime = endDateTime;
        e.subcategoryId = subcategoryId;
        e.categoryId = categoryId;
        emit UpcomingEventUpdated(eventId, startDateTime);
    }

    function cancelUpcomingEvent(uint eventId) external onlyOwner {
        Event storage e = existing(eventId);
        e.isCancelled = true;
        emit UpcomingEventUpdated(eventId, e.startDateTime);
    }

    // From the freeze time on, the event's outcomes can no longer be set or changed.
    function freezeEventOutcome(uint eventId, uint newFreezeDateTime) external onlyOwner {
        Event storage e = existing(eventId);
        e.freezeDateTime = newFreezeDateTime;
        emit UpcomingEventUpdated(eventId, e.startDateTime);
    }

    function setEventOutcome(uint eventId, uint outputId, bytes32 announcement, bool setEventAnnouncement, uint outcome) external onlyOwner {
        Event storage e = existing(eventId);
        require(!e.isCancelled, "Event cancelled");
        require(e.freezeDateTime == 0 || block.timestamp < e.freezeDateTime, "Outcome frozen");
        require(outputId < e.outputCount, "No output");
        Output storage o = outputs[eventId][outputId];
        require(o.eventOutputType != 0 || outcome < o.possibleResults.length, "Outcome out of range");
        o.isSet = true;
        o.outcome = outcome;
        o.updateTime = block.timestamp;
        o.announcement = announcement;
        if (setEventAnnouncement) e.announcement = announcement;
        emit UpcomingEventUpdated(eventId, e.startDateTime);
    }

    // dataCombined, 32 bits each from bit 0: start, end, subcategoryId, categoryId, outputCount, timestamp.
    function events(uint id) external view returns (string memory title, bool isCancelled, uint256 dataCombined, bytes32 announcement) {
        Event storage e = upcomingEvents[id];
        dataCombined = e.startDateTime | e.endDateTime << 32 | e.subcategoryId << 64 | e.categoryId << 96 | e.outputCount << 128 | e.timestamp << 160;
        return (e.title, e.isCancelled, dataCombined, e.announcement);
    }

    // dataCombined, 32 bits each from bit 0: possible results count, update time (the outcome's
    // time once set, the event's end before), decimals.
    function eventOutputs(uint eventId, uint outputId) external view returns (uint256 dataCombined, bool isSet, bytes32 title, uint eventOutputType, bytes32 announcement) {
        Output storage o = outputs[eventId][outputId];
        uint time = o.isSet ? o.updateTime : upcomingEvents[eventId].endDateTime;
        dataCombined = o.possibleResults.length | time << 32 | o.decimals << 64;
        return (dataCombined, o.isSet, o.title, o.eventOutputType, o.announcement);
    }

    function eventOutputPossibleResults(uint eventId, uint outputId, uint index) external view returns (bytes32) {
        return outputs[eventId][outputId].possibleResults[index];
    }

    function eventOutcome(uint eventId, uint outputId) external view returns (uint) {
        return outputs[eventId][outputId].outcome;
    }

    function eventNumericOutcomes(uint eventId, uint outputId) external view returns (uint256, uint256, uint256, uint256, uint256, uint256) {
        return (outputs[eventId][outputId].outcome, 0, 0, 0, 0, 0);
    }

    function existing(uint eventId) private view returns (Event storage e) {
        e = upcomingEvents[eventId];
        require(e.timestamp != 0, "No event");
    }

    function setOutput(uint eventId, uint outputId, bytes32 title, uint eventOutputType, bytes32[] memory possibleResults, uint decimals) private {
        Output storage o = outputs[eventId][outputId];
        o.title = title;
        o.eventOutputType = eventOutputType;
        o.possibleResults = possibleResults;
        o.decimals = decimals;
        o.isSet = false;
        o.outcome = 0;
        o.updateTime = 0;
        o.announcement = 0;
    }
}
