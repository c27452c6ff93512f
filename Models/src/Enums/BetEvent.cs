/*
 * Event codes for bet actions, each with an explicit integer value.
 */
namespace Models.Enums
{
    public enum BetEvent
    {
        placeBet = 0,
        callBet =  1,
        removeBet =  2,
        refuteBet =  3,
        settleWinnedBet =  4,
        settleCancelledBet =  5,
        increaseWager =  6,
        cancelledByHouse = 7
    }
}
