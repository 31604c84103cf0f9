namespace PCSC
{
    /// <summary>
    /// Protocols of the communication with a card. The values are bit flags, so a caller can
    /// offer several preferred protocols at once.
    /// </summary>
    public enum SCardProtocol : uint
    {
        /// <summary>
        /// No protocol is set.
        /// </summary>
        Undefined = WinSCardAPI.SCARD_PROTOCOL_UNDEFINED,
        /// <summary>
        /// The T=0 protocol.
        /// </summary>
        T0 = WinSCardAPI.SCARD_PROTOCOL_T0,
        /// <summary>
        /// The T=1 protocol.
        /// </summary>
        T1 = WinSCardAPI.SCARD_PROTOCOL_T1,
        /// <summary>
        /// The raw protocol.
        /// </summary>
        Raw = WinSCardAPI.SCARD_PROTOCOL_RAW,
        /// <summary>
        /// T0 or T1, whichever the card and reader agree on.
        /// </summary>
        Tx = WinSCardAPI.SCARD_PROTOCOL_Tx,
        /// <summary>
        /// The default protocol.
        /// </summary>
        Default = WinSCardAPI.SCARD_PROTOCOL_DEFAULT,
        /// <summary>
        /// The optimal protocol.
        /// </summary>
        Optimal = WinSCardAPI.SCARD_PROTOCOL_OPTIMAL
    }
}
