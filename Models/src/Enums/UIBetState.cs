namespace Models.Enums
{
    /// <summary>
    /// Numbers follow declaration order, so inserting a state shifts every state after it.
    /// </summary>
    public enum UIBetState
    {
        //cancellable
        opencancelallowed,
        /// <summary>
        /// Most states come in pairs, a pending or payable form followed by its final form.
        /// </summary>
        openpendingraisebet,

        // nocancelnoaction
        pendingopen,
        open,
        nonpoolbetclosed,

        //Closed - awaiting for oracles to set outcome.
        closedawaitingresult,

        // Closed and event cancelled (bet was created originally as first side bets)
        payableclosedeventcancelled,
        closedeventcancelled,

        //Closed and cancelled by House - i.e. bet not settled due to missing requirements and bet was allowed to be created.
        payableclosedcancelledbyhouse,
        closedcancelledbyhouse,

        // Winned
        pendingsettledwon,
        settledwon,


        // Cancellation status payments : SettledCancelBetCancelledFromPlayer || SettledEventCancelled || SettledBetCancelledByAllPlayers || SettledBetCancelledByHouse || SettledBetCancelledNoOutcome

        //SettledCancelBetCancelledFromPlayer
        pendingsettledcancelbetcancelledfromplayer,
        settledcancelbetcancelledfromplayer,

        //SettledEventCancelled
        pendingsettledeventcancelled,
        settledeventcancelled,

        //SettledBetCancelledByAllPlayers
        pendingsettledbetcancelledbyallplayers,
        settledbetcancelledbyallplayers,

        //SettledBetCancelledByHouse
        pendingsettledbetcancelledbyhouse,
        settledbetcancelledbyhouse,

        //SettledBetCancelledNoOutcome
        pendingsettledbetcancellednooutcome,
        settledbetcancellednooutcome,

        //SettledBetCancelledNoWinner
        pendingsettledcancelbetnowinner,
        settledcancelbetnowinner,

        //Lost
        settledlost,

        // Played and Payable inCancellationStatus
        pendingplayedoutcomerefuted,
        playedoutcomerefuted,

        payableplayedcancelledbyplayers,
        playedcancelledbyplayers,

        payableplayedeventcancelled,
        playedeventcancelled,

        payableplayedbetcancellednooutcome,
        /// <summary>
        /// Unlike its neighbours, this has no payable twin.
        /// </summary>
        playedlost,

        /// <summary>
        /// Standalone payable state with no final counterpart.
        /// </summary>
        payableplayedbetcancellednomatch,

        payableplayedcancelledbyhouse,
        playedcancelledbyhouse,

        payableplayedwon,
        playedwon,

        // PayableSettleBetCancelledNoWinner
        payableplayednowinner,
        playednowinner
    }
}
