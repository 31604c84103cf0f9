namespace PCSC
{
    /// <summary>
    /// Action taken on the card on disconnect or at the end of a transaction, or as the
    /// initialization step on reconnect.
    /// </summary>
    public enum SCardReaderDisposition : uint
    {
        /// <summary>
        /// Leaves the card as it is.
        /// </summary>
        Leave = WinSCardAPI.SCARD_LEAVE_CARD,
        /// <summary>
        /// Resets the card.
        /// </summary>
        Reset = WinSCardAPI.SCARD_RESET_CARD,
        /// <summary>
        /// Powers the card down.
        /// </summary>
        Unpower = WinSCardAPI.SCARD_UNPOWER_CARD,
        /// <summary>
        /// Ejects the card.
        /// </summary>
        Eject = WinSCardAPI.SCARD_EJECT_CARD
    }
}
