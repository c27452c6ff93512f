namespace Models.Enums
{
    /// <summary>
    /// Numbering follows declaration order; new types go at the end to keep the existing numbers
    /// (other included), which are stored.
    /// </summary>
    public enum TransactionType
    {
        deposit,
        withdraw,
        depositToHouse,
        withdrawFromHouse,
        upvote,
        downvote,
        placeBet,
        callBet,
        increaseWager,
        removeBet,
        refuteBet,
        settleBet,
        other
    }
}
