// SPDX-License-Identifier: MIT
// Stand-in: a plain tracker (registry of houses) written from the back end's calls in
// Ethereum (EthLib, SmartContracts.cs) and its callers; it is not the original contract.
pragma solidity ^0.8.20;

contract Tracker {
    enum TrackerChangedAction { added, updated }

    struct TrackerInfo { string name; string creatorName; bool managed; uint trackerVersion; }
    struct House { uint upVotes; uint downVotes; bool isActive; address oldAddress; address owner; }

    address public owner;
    TrackerInfo public trackerData;
    mapping(address => House) public houses;
    mapping(address => mapping(address => bool)) public playerUpvoted;
    mapping(address => mapping(address => bool)) public playerDownvoted;

    event TrackerCreated();
    event TrackerNamesUpdated();
    event TrackerChanged(address indexed house, TrackerChangedAction action);

    constructor(string memory name, string memory creatorName, bool managed, uint version) {
        owner = msg.sender;
        trackerData = TrackerInfo(name, creatorName, managed, version);
        emit TrackerCreated();
    }

    modifier onlyOwner() { require(msg.sender == owner, "Only owner"); _; }

    modifier onlyHouseOwner(address house) {
        require(houses[house].owner != address(0), "House not on tracker");
        require(msg.sender == owner || msg.sender == houses[house].owner, "Not allowed");
        _;
    }

    function updateTrackerNames(string calldata name, string calldata creatorName) external onlyOwner {
        trackerData.name = name;
        trackerData.creatorName = creatorName;
        emit TrackerNamesUpdated();
    }

    function addHouse(address house) external {
        require(!trackerData.managed || msg.sender == owner, "Managed tracker");
        require(houses[house].owner == address(0), "House already on tracker");
        houses[house] = House(0, 0, true, address(0), msg.sender);
        emit TrackerChanged(house, TrackerChangedAction.added);
    }

    function updateHouse(address house) external onlyHouseOwner(house) {
        houses[house].isActive = true;
        emit TrackerChanged(house, TrackerChangedAction.updated);
    }

    function removeHouse(address house) external onlyHouseOwner(house) {
        houses[house].isActive = false;
        emit TrackerChanged(house, TrackerChangedAction.updated);
    }

    // The new house takes the old one's place: listed with oldAddress set, the old one inactive.
    function linkToNewHouse(address house, address oldAddress) external onlyHouseOwner(oldAddress) {
        require(houses[house].owner == address(0), "House already on tracker");
        houses[house] = House(0, 0, true, oldAddress, houses[oldAddress].owner);
        houses[oldAddress].isActive = false;
        emit TrackerChanged(oldAddress, TrackerChangedAction.updated);
        emit TrackerChanged(house, TrackerChangedAction.added);
    }

    // One vote per wallet and house on this tracker, up or down.
    function upVoteHouse(address house) external {
        vote(house);
        playerUpvoted[msg.sender][house] = true;
        houses[house].upVotes++;
        emit TrackerChanged(house, TrackerChangedAction.updated);
    }

    function downVoteHouse(address house) external {
        vote(house);
        playerDownvoted[msg.sender][house] = true;
        houses[house].downVotes++;
        emit TrackerChanged(house, TrackerChangedAction.updated);
    }

    function vote(address house) private view {
        require(houses[house].isActive, "House not active on tracker");
        require(!playerUpvoted[msg.sender][house] && !playerDownvoted[msg.sender][house], "Already voted");
    }
}
