/*
 * Actions on a house in a tracker. Numbering starts at 1, so the default value 0 names no action.
 */
namespace Models.ViewModels
{
    public enum UpdateHouseOnTrackerAction
    {
        addHouse = 1,
        updateHouse = 2,
        removeHouse = 3,
        upVoteHouse = 4,
        downVoteHouse = 5,
        linkToNewHouse = 6
    }
}
