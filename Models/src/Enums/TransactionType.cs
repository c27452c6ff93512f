namespace Models.Enums
{
    /// <summary>
    /// Numbering follows declaration order; new types should go before other or at the end to keep
    /// existing numbers.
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
