namespace PCSC
{
    /// <summary>
    /// Scope of the resource manager context, passed to <see cref="PCSC.SCardContext.Establish"/>.
    /// </summary>
    public enum SCardScope : uint
    {
        /// <summary>
        /// Database operations are performed within the domain of the user.
        /// </summary>
        User = WinSCardAPI.SCARD_SCOPE_USER,
        /// <summary>
        /// Database operations are performed within the domain of the calling process.
        /// </summary>
        Terminal = WinSCardAPI.SCARD_SCOPE_TERMINAL,
        /// <summary>
        /// Database operations are performed within the domain of the system.
        /// </summary>
        System = WinSCardAPI.SCARD_SCOPE_SYSTEM
    }
}
