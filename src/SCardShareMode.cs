namespace PCSC
{
    /// <summary>
    /// Sharing mode of the reader a connection is established to.
    /// </summary>
    public enum SCardShareMode : uint
    {
        /// <summary>
        /// Other applications cannot open the card.
        /// </summary>
        Exclusive = WinSCardAPI.SCARD_SHARE_EXCLUSIVE,
        /// <summary>
        /// Other applications can open the same card.
        /// </summary>
        Shared = WinSCardAPI.SCARD_SHARE_SHARED,
        /// <summary>
        /// Opens the reader itself, even with no card present.
        /// </summary>
        Direct = WinSCardAPI.SCARD_SHARE_DIRECT
    }
}
