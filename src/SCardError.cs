namespace PCSC
{
    /// <summary>
    /// Result codes of the PC/SC calls.
    /// </summary>
    public enum SCardError : int
    {
        /// <summary>
        /// No reader is available.
        /// </summary>
        NoReadersAvailable = WinSCardAPI.SCARD_E_NO_READERS_AVAILABLE
    }
}
