// SPDX-License-Identifier: MIT
// Stand-in: a plain betting house (version 105: pool and head-to-head bets on an oracle's event
// outputs, paid with the call's value, settled into the players' house balances) written from
// the back end's calls in Ethereum (EthLib, SmartContracts.cs) and its callers; it is not the
// original contract.
pragma solidity ^0.8.20;

interface IOracle {
    function owner() external view returns (address);
    function events(uint id) external view returns (string memory title, bool isCancelled, uint256 dataCombined, bytes32 announcement);
    function eventOutputs(uint eventId, uint outputId) external view returns (uint256 dataCombined, bool isSet, bytes32 title, uint eventOutputType, bytes32 announcement);
    function eventOutcome(uint eventId, uint outputId) external view returns (uint);
}

contract House {
    // Numbers as in the back end's Models enums BetType and BetEvent.
    enum BetType { headtohead, multiuser, poolbet }
    enum BetEvent { placeBet, callBet, removeBet, refuteBet, settleWinnedBet, settleCancelledBet, increaseWager, cancelledByHouse }

    struct HouseInfo {
        bool managed; string name; string creatorName; address oracleAddress; address oldOracleAddress;
        bool newBetsPaused; uint housePercentage; uint oraclePercentage; uint version; string shortMessage;
    }
    struct Bet {
        address oracleAddress; uint eventId; uint outputId; uint closeTime; uint freezeTime; uint payoutRate;
        uint eventTimestamp; bool isOutcomeSet; bool isCancelled; uint minimumWager; uint maximumWager;
        address createdBy; BetType betType; uint forecast; uint possibleResults;
        uint totalAmount; uint totalBets; uint players; uint refutes;
    }

    uint constant MASK32 = 0xffffffff;

    address public owner;
    HouseInfo public houseData;          // percentages in tenths of a per cent (65.3% = 653)
    uint public closeBeforeStartTime;    // minutes
    uint public closeEventOutcomeTime;   // minutes
    address public _newHouseAddress;
    uint public lastBettingActivity;     // block number
    uint public lastBetId;
    mapping(uint => Bet) betData;
    mapping(address => uint) public balance;
    mapping(address => uint) public totalPlayerBets;
    mapping(address => mapping(uint => bool)) public playerBetRefuted;
    mapping(address => mapping(uint => bool)) public playerBetSettled;
    mapping(address => mapping(uint => uint)) public playerBetTotalAmount;
    mapping(address => mapping(uint => uint)) public playerBetTotalBets;
    mapping(address => mapping(uint => mapping(uint => uint))) public playerBetForecastWager;
    mapping(uint => mapping(uint => uint)) forecastTotal;

    event HouseCreated();
    event HousePropertiesUpdated();
    event transfer(address indexed wallet, uint256 amount, bool inbound);
    event BetPlacedOrModified(uint256 id, address sender, BetEvent betEvent, uint256 amount, uint256 forecast, string createdBy, uint256 closeDateTime);

    constructor(bool managed, string memory houseName, string memory houseCreatorName, address oracleAddress, uint housePercentage,
        uint oraclePercentage, uint closeBeforeStart, uint closeEventOutcome, uint version) {
        owner = msg.sender;
        houseData = HouseInfo(managed, houseName, houseCreatorName, oracleAddress, address(0), false, housePercentage, oraclePercentage, version, "");
        closeBeforeStartTime = closeBeforeStart;
        closeEventOutcomeTime = closeEventOutcome;
        emit HouseCreated();
    }

    modifier onlyOwner() { require(msg.sender == owner, "Only owner"); _; }
    modifier updatesHouse() { _; emit HousePropertiesUpdated(); }

    function getHouseVersion() external view returns (uint) { return houseData.version; }

    // dataCombined from bit 0: eventId (32), outputId (32), unused (32), closeTime (32),
    // freezeTime (32), payoutRate (24), eventTimestamp (32).
    function bets(uint betId) external view returns (address oracleAddress, uint256 dataCombined, bool isOutcomeSet, bool isCancelled,
        uint256 minimumWager, uint256 maximumWager, address createdBy, uint betType) {
        Bet storage b = betData[betId];
        dataCombined = b.eventId | b.outputId << 32 | b.closeTime << 96 | b.freezeTime << 128 | b.payoutRate << 160 | b.eventTimestamp << 184;
        return (b.oracleAddress, dataCombined, b.isOutcomeSet, b.isCancelled, b.minimumWager, b.maximumWager, b.createdBy, uint(b.betType));
    }

    // ---- bets ----

    function placePoolBet(uint eventId, uint outputId, uint forecast, uint closingDateTime, uint minimumWager, uint maximumWager, string calldata createdBy) external payable {
        (uint betId, Bet storage b) = newBet(eventId, outputId, closingDateTime, BetType.poolbet);
        require(forecast < b.possibleResults, "Forecast out of range");
        require(msg.value >= minimumWager && (maximumWager == 0 || msg.value <= maximumWager), "Wager out of range");
        b.minimumWager = minimumWager;
        b.maximumWager = maximumWager;
        addWager(betId, b, forecast, BetEvent.placeBet, createdBy);
    }

    // payoutRate is the multiplier times 100 (250 = 2.5x); forecast is a bit mask of the results backed.
    function placeH2HBet(uint eventId, uint outputId, uint forecast, uint closingDateTime, uint payoutRate, string calldata createdBy) external payable {
        (uint betId, Bet storage b) = newBet(eventId, outputId, closingDateTime, BetType.headtohead);
        require(forecast > 0 && forecast < (1 << b.possibleResults) - 1, "Forecast out of range");
        require(payoutRate > 100, "Payout rate too low");
        b.payoutRate = payoutRate;
        b.forecast = forecast;
        addWager(betId, b, forecast, BetEvent.placeBet, createdBy);
    }

    function callBet(uint betId, uint forecast, string calldata createdBy) external payable {
        Bet storage b = openBet(betId);
        require(msg.sender != b.createdBy, "Cannot call own bet");
        if (b.betType == BetType.poolbet) {
            require(forecast < b.possibleResults, "Forecast out of range");
            require(playerBetForecastWager[msg.sender][betId][forecast] == 0, "Use increaseWager");
            require(msg.value >= b.minimumWager && (b.maximumWager == 0 || msg.value <= b.maximumWager), "Wager out of range");
        } else {
            require(b.totalBets == 1, "Already called");
            require(forecast == ~b.forecast & ((1 << b.possibleResults) - 1), "Forecast must be the opposite");
            require(msg.value == b.totalAmount * (b.payoutRate - 100) / 100, "Wager must match the payout rate");
        }
        addWager(betId, b, forecast, BetEvent.callBet, createdBy);
    }

    function increaseWager(uint betId, uint forecast, string calldata createdBy) external payable {
        Bet storage b = openBet(betId);
        require(b.betType == BetType.poolbet, "Pool bets only");
        uint wager = playerBetForecastWager[msg.sender][betId][forecast];
        require(wager > 0, "Use callBet");
        require(b.maximumWager == 0 || wager + msg.value <= b.maximumWager, "Wager out of range");
        addWager(betId, b, forecast, BetEvent.increaseWager, createdBy);
    }

    // The creator takes the bet back while nobody else has joined it.
    function removeBet(uint betId, string calldata createdBy) external {
        Bet storage b = betData[betId];
        require(b.createdBy == msg.sender, "Not the creator");
        require(!b.isCancelled, "Already cancelled");
        require(b.totalBets == playerBetTotalBets[msg.sender][betId], "Bet has been called");
        b.isCancelled = true;
        uint amount = payOut(betId, playerBetTotalAmount[msg.sender][betId]);
        emit BetPlacedOrModified(betId, msg.sender, BetEvent.removeBet, amount, 0, createdBy, b.closeTime);
    }

    // A player disputes the outcome before the payments unfreeze; when every bet is refuted,
    // all are refunded.
    function refuteBet(uint betId, string calldata createdBy) external {
        Bet storage b = betData[betId];
        require(playerBetTotalAmount[msg.sender][betId] > 0, "No wager");
        require(!playerBetSettled[msg.sender][betId] && !playerBetRefuted[msg.sender][betId], "Already refuted or settled");
        (uint outputData, bool isSet,,,) = IOracle(b.oracleAddress).eventOutputs(b.eventId, b.outputId);
        require(isSet, "No outcome");
        require(block.timestamp < (outputData >> 32 & MASK32) + closeEventOutcomeTime * 60, "Freeze passed");
        playerBetRefuted[msg.sender][betId] = true;
        b.refutes++;
        lastBettingActivity = block.number;
        emit BetPlacedOrModified(betId, msg.sender, BetEvent.refuteBet, 0, 0, createdBy, b.closeTime);
    }

    // Pays the caller's share into the house balance: winners share the pot (less the house's
    // and the oracle's edge) by their wager on the outcome; a cancelled or unmatched bet, an
    // outcome nobody backed, a fully refuted outcome or no outcome by the freeze time refunds.
    function settleBet(uint betId, string calldata createdBy) external {
        Bet storage b = betData[betId];
        uint stake = playerBetTotalAmount[msg.sender][betId];
        require(stake > 0, "No wager");
        require(!playerBetSettled[msg.sender][betId], "Already settled");
        (bool refund, uint payout) = winnings(betId, b);
        uint amount = payOut(betId, refund ? stake : payout);
        emit BetPlacedOrModified(betId, msg.sender, refund ? BetEvent.settleCancelledBet : BetEvent.settleWinnedBet, amount, 0, createdBy, b.closeTime);
    }

    function cancelBet(uint betId) external onlyOwner {
        Bet storage b = betData[betId];
        require(b.createdBy != address(0) && !b.isCancelled, "No open bet");
        b.isCancelled = true;
        emit BetPlacedOrModified(betId, msg.sender, BetEvent.cancelledByHouse, 0, 0, "", b.closeTime);
    }

    // ---- house balance ----

    function withdraw(uint256 amount) external {
        withdrawToAddress(msg.sender, amount);
    }

    function withdrawToAddress(address destination, uint256 amount) public {
        require(balance[msg.sender] >= amount, "Insufficient house balance");
        balance[msg.sender] -= amount;
        emit transfer(msg.sender, amount, false);
        (bool sent,) = payable(destination).call{value: amount}("");
        require(sent, "Transfer failed");
    }

    // ---- owner ----

    function setTimeConstants(uint closeBeforeStart, uint closeEventOutcome) external onlyOwner updatesHouse {
        closeBeforeStartTime = closeBeforeStart;
        closeEventOutcomeTime = closeEventOutcome;
    }

    function updateHouseProperties(string calldata houseName, string calldata houseCreatorName) external onlyOwner updatesHouse {
        houseData.name = houseName;
        houseData.creatorName = houseCreatorName;
    }

    function changeHouseOracle(address oracleAddress, uint oraclePercentage) external onlyOwner updatesHouse {
        houseData.oldOracleAddress = houseData.oracleAddress;
        houseData.oracleAddress = oracleAddress;
        houseData.oraclePercentage = oraclePercentage;
    }

    function changeHouseEdge(uint housePercentage) external onlyOwner updatesHouse {
        houseData.housePercentage = housePercentage;
    }

    function updateShortMessage(string calldata shortMessage) external onlyOwner updatesHouse {
        houseData.shortMessage = shortMessage;
    }

    function stopNewBets(string calldata shortMessage) external onlyOwner updatesHouse {
        houseData.newBetsPaused = true;
        houseData.shortMessage = shortMessage;
    }

    function startNewBets(string calldata shortMessage) external onlyOwner updatesHouse {
        houseData.newBetsPaused = false;
        houseData.shortMessage = shortMessage;
    }

    function linkToNewHouse(address newHouseAddress) external onlyOwner updatesHouse {
        _newHouseAddress = newHouseAddress;
    }

    function unLinkNewHouse() external onlyOwner updatesHouse {
        _newHouseAddress = address(0);
    }

    // ---- internals ----

    // Opens a bet on an open output of the house's oracle: the bet closes before the event
    // starts (closeBeforeStartTime) or earlier at closingDateTime.
    function newBet(uint eventId, uint outputId, uint closingDateTime, BetType betType) private returns (uint betId, Bet storage b) {
        require(!houseData.newBetsPaused, "New bets are paused");
        IOracle oracle = IOracle(houseData.oracleAddress);
        (, bool eventCancelled, uint eventData,) = oracle.events(eventId);
        require(eventData != 0 && !eventCancelled, "Event cancelled or unknown");
        require(outputId < (eventData >> 128 & MASK32), "Unknown output");
        (uint outputData, bool isSet,, uint eventOutputType,) = oracle.eventOutputs(eventId, outputId);
        require(!isSet && eventOutputType == 0, "Output not open for bets");
        uint closeTime = (eventData & MASK32) - closeBeforeStartTime * 60;
        if (closingDateTime != 0 && closingDateTime < closeTime) closeTime = closingDateTime;
        betId = ++lastBetId;
        b = betData[betId];
        b.oracleAddress = houseData.oracleAddress;
        b.eventId = eventId;
        b.outputId = outputId;
        b.closeTime = closeTime;
        b.freezeTime = (eventData >> 32 & MASK32) + closeEventOutcomeTime * 60;
        b.eventTimestamp = eventData >> 160 & MASK32;
        b.createdBy = msg.sender;
        b.betType = betType;
        b.possibleResults = outputData & MASK32;
    }

    function openBet(uint betId) private view returns (Bet storage b) {
        b = betData[betId];
        require(b.createdBy != address(0) && !b.isCancelled, "No open bet");
        require(block.timestamp < b.closeTime, "Bet is closed");
        (, bool eventCancelled,,) = IOracle(b.oracleAddress).events(b.eventId);
        (, bool isSet,,,) = IOracle(b.oracleAddress).eventOutputs(b.eventId, b.outputId);
        require(!eventCancelled && !isSet, "Event cancelled or outcome set");
    }

    function addWager(uint betId, Bet storage b, uint forecast, BetEvent betEvent, string calldata createdBy) private {
        require(msg.value > 0, "No wager");
        require(block.timestamp < b.closeTime, "Bet is closed");
        if (playerBetTotalAmount[msg.sender][betId] == 0) b.players++;
        if (betEvent != BetEvent.increaseWager) {
            playerBetTotalBets[msg.sender][betId]++;
            totalPlayerBets[msg.sender]++;
            b.totalBets++;
        }
        playerBetTotalAmount[msg.sender][betId] += msg.value;
        playerBetForecastWager[msg.sender][betId][forecast] += msg.value;
        forecastTotal[betId][forecast] += msg.value;
        b.totalAmount += msg.value;
        lastBettingActivity = block.number;
        emit transfer(msg.sender, msg.value, true);
        emit BetPlacedOrModified(betId, msg.sender, betEvent, msg.value, forecast, createdBy, b.closeTime);
    }

    function winnings(uint betId, Bet storage b) private returns (bool refund, uint payout) {
        IOracle oracle = IOracle(b.oracleAddress);
        (, bool eventCancelled, uint eventData,) = oracle.events(b.eventId);
        if (b.isCancelled || eventCancelled || (eventData >> 160 & MASK32) != b.eventTimestamp || b.players < 2 || b.refutes == b.totalBets)
            return (true, 0);
        (uint outputData, bool isSet,,,) = oracle.eventOutputs(b.eventId, b.outputId);
        require(block.timestamp >= (outputData >> 32 & MASK32) + closeEventOutcomeTime * 60, "Payments are frozen");
        if (!isSet) return (true, 0);
        uint outcome = oracle.eventOutcome(b.eventId, b.outputId);
        b.isOutcomeSet = true;
        if (b.betType == BetType.poolbet) {
            uint winners = forecastTotal[betId][outcome];
            if (winners == 0) return (true, 0);
            payout = b.totalAmount * playerBetForecastWager[msg.sender][betId][outcome] / winners;
        } else if ((msg.sender == b.createdBy ? b.forecast : ~b.forecast & ((1 << b.possibleResults) - 1)) >> outcome & 1 == 1)
            payout = b.totalAmount;
        uint houseFee = payout * houseData.housePercentage / 1000;
        uint oracleFee = payout * houseData.oraclePercentage / 1000;
        balance[owner] += houseFee;
        balance[oracle.owner()] += oracleFee;
        return (false, payout - houseFee - oracleFee);
    }

    function payOut(uint betId, uint amount) private returns (uint) {
        playerBetSettled[msg.sender][betId] = true;
        balance[msg.sender] += amount;
        lastBettingActivity = block.number;
        return amount;
    }
}
