using System;
using System.Runtime.InteropServices;

namespace PCSC
{
    /// <summary>
    /// Provides Platform Invocation methods (PInvoke) for WinSCard.DLL
    /// </summary>
    // http://msdn.microsoft.com/en-us/library/aa374731(VS.85).aspx
    internal sealed class WinSCardAPI
    {
        /// <summary>
        /// The context of the PC/SC
        /// </summary>
        /// <remarks>The database operations are performed within the domain of the 
        /// user.</remarks>
        public const uint SCARD_SCOPE_USER = 0;
        /// <summary>
        /// The context of the PC/SC
        /// </summary>
        /// <remarks>The database operations are performed within the domain of the 
        /// calling process.</remarks>
        public const uint SCARD_SCOPE_TERMINAL = 1;
        /// <summary>
        /// The context of the PC/SC
        /// </summary>
        /// <remarks>The database operations are performed within the domain of the 
        /// system.</remarks>
        public const uint SCARD_SCOPE_SYSTEM = 2;

        /// <summary>
        /// Share mode passed as dwShareMode to SCardConnect and SCardReconnect. Shared lets other
        /// applications open the same card, exclusive refuses them, and direct opens the reader
        /// itself even with no card present.
        /// </summary>
        public const uint SCARD_SHARE_EXCLUSIVE = 1;
        public const uint SCARD_SHARE_SHARED = 2;
        public const uint SCARD_SHARE_DIRECT = 3;

        /// <summary>
        /// Disposition values, used both for the card on disconnect or end of a transaction and as
        /// the initialization step on reconnect. The numbers 0 to 3 are fixed by the native API and
        /// must not be renumbered.
        /// </summary>
        public const uint SCARD_LEAVE_CARD = 0;
        public const uint SCARD_RESET_CARD = 1;
        public const uint SCARD_UNPOWER_CARD = 2;
        public const uint SCARD_EJECT_CARD = 3;

        /// <summary>
        /// Protocol values are bit flags, so a caller can offer several at once in
        /// dwPreferredProtocols. The service reports exactly one as the active protocol.
        /// </summary>
        public const uint SCARD_PROTOCOL_UNDEFINED = 0;
        public const uint SCARD_PROTOCOL_T0 = 1;
        public const uint SCARD_PROTOCOL_T1 = 2;
        /// <summary>
        /// Raw sits in bit 16, well clear of the T0 and T1 bits, so it never collides with them
        /// when values are combined.
        /// </summary>
        public const uint SCARD_PROTOCOL_RAW = 0x00010000;
        /// <summary>
        /// T0 or T1, whichever the card and reader agree on: 1 | 2 = 3.
        /// </summary>
        public const uint SCARD_PROTOCOL_Tx = SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1;
        /// <summary>
        /// Both values below carry no protocol bit of their own. Optimal is 0, the same number as
        /// Undefined, so the two cannot be told apart once cast.
        /// </summary>
        public const uint SCARD_PROTOCOL_DEFAULT = 0x80000000;
        public const uint SCARD_PROTOCOL_OPTIMAL = 0x00000000;

        /// <summary>
        /// Plain Win32 success code, numerically equal to SCARD_S_SUCCESS.
        /// </summary>
        public const int ERROR_SUCCESS = 0;

        public const int SCARD_S_SUCCESS = 0;
        /// <summary>
        /// These are ordinary Win32 codes, not in the 0x8010 smart-card range. IsValid relies on
        /// SCardIsValidContext reporting a bad handle as 6.
        /// </summary>
        public const int ERROR_INVALID_HANDLE = 6;
        public const int ERROR_BROKEN_PIPE = 109;

        /// <summary>
        /// Smart-card codes have the top bit set, so they exceed int.MaxValue. unchecked
        /// reinterprets the bits as a negative int so they compare directly with the int the
        /// imports return. For example, 0x80100002 becomes -2146435070.
        /// </summary>
        public const int SCARD_E_BAD_SEEK = unchecked((int)0x80100029);
        public const int SCARD_E_CANCELLED = unchecked((int)0x80100002);
        public const int SCARD_E_CANT_DISPOSE = unchecked((int)0x8010000E);
        public const int SCARD_E_CARD_UNSUPPORTED = unchecked((int)0x8010001C);
        public const int SCARD_E_CERTIFICATE_UNAVAILABLE = unchecked((int)0x8010002D);
        public const int SCARD_E_COMM_DATA_LOST = unchecked((int)0x8010002F);
        public const int SCARD_E_DIR_NOT_FOUND = unchecked((int)0x80100023);
        public const int SCARD_E_DUPLICATE_READER = unchecked((int)0x8010001B);
        public const int SCARD_E_FILE_NOT_FOUND = unchecked((int)0x80100024);
        public const int SCARD_E_ICC_CREATEORDER = unchecked((int)0x80100021);
        public const int SCARD_E_ICC_INSTALLATION = unchecked((int)0x80100020);
        public const int SCARD_E_INSUFFICIENT_BUFFER = unchecked((int)0x80100008);
        public const int SCARD_E_INVALID_ATR = unchecked((int)0x80100015);
        public const int SCARD_E_INVALID_CHV = unchecked((int)0x8010002A);
        public const int SCARD_E_INVALID_HANDLE = unchecked((int)0x80100003);
        public const int SCARD_E_INVALID_PARAMETER = unchecked((int)0x80100004);
        public const int SCARD_E_INVALID_TARGET = unchecked((int)0x80100005);
        public const int SCARD_E_INVALID_VALUE = unchecked((int)0x80100011);
        public const int SCARD_E_NO_ACCESS = unchecked((int)0x80100027);
        public const int SCARD_E_NO_DIR = unchecked((int)0x80100025);
        public const int SCARD_E_NO_FILE = unchecked((int)0x80100026);
        public const int SCARD_E_NO_KEY_CONTAINER = unchecked((int)0x80100030);
        public const int SCARD_E_NO_MEMORY = unchecked((int)0x80100006);
        public const int SCARD_E_NO_PIN_CACHE = unchecked((int)0x80100033);
        public const int SCARD_E_NO_READERS_AVAILABLE = unchecked((int)0x8010002E);
        public const int SCARD_E_NO_SERVICE = unchecked((int)0x8010001D);
        public const int SCARD_E_NO_SMARTCARD = unchecked((int)0x8010000C);
        public const int SCARD_E_NO_SUCH_CERTIFICATE = unchecked((int)0x8010002C);
        public const int SCARD_E_NOT_READY = unchecked((int)0x80100010);
        public const int SCARD_E_NOT_TRANSACTED = unchecked((int)0x80100016);
        public const int SCARD_E_PCI_TOO_SMALL = unchecked((int)0x80100019);
        public const int SCARD_E_PIN_CACHE_EXPIRED = unchecked((int)0x80100032);
        public const int SCARD_E_PROTO_MISMATCH = unchecked((int)0x8010000F);
        public const int SCARD_E_READ_ONLY_CARD = unchecked((int)0x80100034);
        public const int SCARD_E_READER_UNAVAILABLE = unchecked((int)0x80100017);
        public const int SCARD_E_READER_UNSUPPORTED = unchecked((int)0x8010001A);
        public const int SCARD_E_SERVER_TOO_BUSY = unchecked((int)0x80100031);
        public const int SCARD_E_SERVICE_STOPPED = unchecked((int)0x8010001E);
        public const int SCARD_E_SHARING_VIOLATION = unchecked((int)0x8010000B);
        public const int SCARD_E_SYSTEM_CANCELLED = unchecked((int)0x80100012);
        public const int SCARD_E_TIMEOUT = unchecked((int)0x8010000A);
        public const int SCARD_E_UNEXPECTED = unchecked((int)0x8010001F);
        public const int SCARD_E_UNKNOWN_CARD = unchecked((int)0x8010000D);
        public const int SCARD_E_UNKNOWN_READER = unchecked((int)0x80100009);
        public const int SCARD_E_UNKNOWN_RES_MNG = unchecked((int)0x8010002B);
        public const int SCARD_E_UNSUPPORTED_FEATURE = unchecked((int)0x80100022);
        public const int SCARD_E_WRITE_TOO_MANY = unchecked((int)0x80100028);
        /// <summary>
        /// By the naming convention of the native header, F_ codes are internal faults, P_ a
        /// shutdown, W_ warnings about the card, and E_ ordinary errors. All share the 0x8010
        /// prefix.
        /// </summary>
        public const int SCARD_F_COMM_ERROR = unchecked((int)0x80100013);
        public const int SCARD_F_INTERNAL_ERROR = unchecked((int)0x80100001);
        public const int SCARD_F_UNKNOWN_ERROR = unchecked((int)0x80100014);
        public const int SCARD_F_WAITED_TOO_LONG = unchecked((int)0x80100007);
        public const int SCARD_P_SHUTDOWN = unchecked((int)0x80100018);
        /// <summary>
        /// The warning codes occupy 0x80100065 to 0x80100072, apart from the error range below
        /// 0x80100035.
        /// </summary>
        public const int SCARD_W_CANCELLED_BY_USER = unchecked((int)0x8010006E);
        public const int SCARD_W_CACHE_ITEM_NOT_FOUND = unchecked((int)0x80100070);
        public const int SCARD_W_CACHE_ITEM_STALE = unchecked((int)0x80100071);
        public const int SCARD_W_CACHE_ITEM_TOO_BIG = unchecked((int)0x80100072);
        public const int SCARD_W_CARD_NOT_AUTHENTICATED = unchecked((int)0x8010006F);
        public const int SCARD_W_CHV_BLOCKED = unchecked((int)0x8010006C);
        public const int SCARD_W_EOF = unchecked((int)0x8010006D);
        public const int SCARD_W_REMOVED_CARD = unchecked((int)0x80100069);
        public const int SCARD_W_RESET_CARD = unchecked((int)0x80100068);
        public const int SCARD_W_SECURITY_VIOLATION = unchecked((int)0x8010006A);
        public const int SCARD_W_UNPOWERED_CARD = unchecked((int)0x80100067);
        public const int SCARD_W_UNRESPONSIVE_CARD = unchecked((int)0x80100066);
        public const int SCARD_W_UNSUPPORTED_CARD = unchecked((int)0x80100065);
        public const int SCARD_W_WRONG_CHV = unchecked((int)0x8010006B);

        /// <summary>
        /// Attribute classes. Each class fills the upper 16 bits of an attribute id, and the tag
        /// within the class fills the lower 16.
        /// </summary>
        public const uint SCARD_CLASS_VENDOR_INFO = 1;
        public const uint SCARD_CLASS_COMMUNICATIONS = 2;
        public const uint SCARD_CLASS_PROTOCOL = 3;
        public const uint SCARD_CLASS_POWER_MGMT = 4;
        public const uint SCARD_CLASS_SECURITY = 5;
        public const uint SCARD_CLASS_MECHANICAL = 6;
        public const uint SCARD_CLASS_VENDOR_DEFINED = 7;
        public const uint SCARD_CLASS_IFD_PROTOCOL = 8;
        public const uint SCARD_CLASS_ICC_STATE = 9;
        /// <summary>
        /// 0x7ffe and 0x7fff still fit once shifted, as 0x7FFE0000 and 0x7FFF0000, because the
        /// values are uint and stay below bit 31.
        /// </summary>
        public const uint SCARD_CLASS_PERF = 0x7ffe;
        public const uint SCARD_CLASS_SYSTEM = 0x7fff;

        /// <summary>
        /// (1 &lt;&lt; 16) | 0x0100 = 0x00010100, that is 65792, the id sent to SCardGetAttrib for
        /// the vendor name.
        /// </summary>
        public const uint SCARD_ATTR_VENDOR_NAME =
            (SCARD_CLASS_VENDOR_INFO << 16) | 0x0100;
        public const uint SCARD_ATTR_VENDOR_IFD_TYPE =
            (SCARD_CLASS_VENDOR_INFO << 16) | 0x0101;
        public const uint SCARD_ATTR_VENDOR_IFD_VERSION =
            (SCARD_CLASS_VENDOR_INFO << 16) | 0x0102;
        public const uint SCARD_ATTR_VENDOR_IFD_SERIAL_NO =
            (SCARD_CLASS_VENDOR_INFO << 16) | 0x0103;
        /// <summary>
        /// Class 2 shifted gives 0x00020000, so the channel id is 0x00020110.
        /// </summary>
        public const uint SCARD_ATTR_CHANNEL_ID =
            (SCARD_CLASS_COMMUNICATIONS << 16) | 0x0110;

        /// <summary>
        /// Protocol-class ids run from 0x00030120 upward. They describe what the reader supports,
        /// not what is negotiated now.
        /// </summary>
        public const uint SCARD_ATTR_PROTOCOL_TYPES =
            (SCARD_CLASS_PROTOCOL << 16) | 0x0120;
        public const uint SCARD_ATTR_DEFAULT_CLK =
            (SCARD_CLASS_PROTOCOL << 16) | 0x0121;
        public const uint SCARD_ATTR_MAX_CLK =
            (SCARD_CLASS_PROTOCOL << 16) | 0x0122;
        public const uint SCARD_ATTR_DEFAULT_DATA_RATE =
            (SCARD_CLASS_PROTOCOL << 16) | 0x0123;
        public const uint SCARD_ATTR_MAX_DATA_RATE =
            (SCARD_CLASS_PROTOCOL << 16) | 0x0124;
        public const uint SCARD_ATTR_MAX_IFSD =
            (SCARD_CLASS_PROTOCOL << 16) | 0x0125;

        /// <summary>
        /// 4 &lt;&lt; 16 | 0x0131 = 0x00040131.
        /// </summary>
        public const uint SCARD_ATTR_POWER_MGMT_SUPPORT =
            (SCARD_CLASS_POWER_MGMT << 16) | 0x0131;

        /// <summary>
        /// Security-class ids start at 0x00050140.
        /// </summary>
        public const uint SCARD_ATTR_USER_TO_CARD_AUTH_DEVICE =
            (SCARD_CLASS_SECURITY << 16) | 0x0140;
        public const uint SCARD_ATTR_USER_AUTH_INPUT_DEVICE =
            (SCARD_CLASS_SECURITY << 16) | 0x0142;

        public const uint SCARD_ATTR_CHARACTERISTICS =
            (SCARD_CLASS_MECHANICAL << 16) | 0x0150;

        /// <summary>
        /// The IFD protocol class (8 &lt;&lt; 16 = 0x00080000) holds the values for the session
        /// currently open, so reading them needs a connected card handle.
        /// </summary>
        public const uint SCARD_ATTR_CURRENT_PROTOCOL_TYPE =
            (SCARD_CLASS_IFD_PROTOCOL << 16) | 0x0201;
        public const uint SCARD_ATTR_CURRENT_CLK =
            (SCARD_CLASS_IFD_PROTOCOL << 16) | 0x0202;
        public const uint SCARD_ATTR_CURRENT_F =
            (SCARD_CLASS_IFD_PROTOCOL << 16) | 0x0203;
        public const uint SCARD_ATTR_CURRENT_D =
            (SCARD_CLASS_IFD_PROTOCOL << 16) | 0x0204;
        public const uint SCARD_ATTR_CURRENT_N =
            (SCARD_CLASS_IFD_PROTOCOL << 16) | 0x0205;
        public const uint SCARD_ATTR_CURRENT_W =
            (SCARD_CLASS_IFD_PROTOCOL << 16) | 0x0206;
        public const uint SCARD_ATTR_CURRENT_IFSC =
            (SCARD_CLASS_IFD_PROTOCOL << 16) | 0x0207;
        public const uint SCARD_ATTR_CURRENT_IFSD =
            (SCARD_CLASS_IFD_PROTOCOL << 16) | 0x0208;
        public const uint SCARD_ATTR_CURRENT_BWT =
            (SCARD_CLASS_IFD_PROTOCOL << 16) | 0x0209;
        public const uint SCARD_ATTR_CURRENT_CWT =
            (SCARD_CLASS_IFD_PROTOCOL << 16) | 0x020a;
        public const uint SCARD_ATTR_CURRENT_EBC_ENCODING =
            (SCARD_CLASS_IFD_PROTOCOL << 16) | 0x020b;
        public const uint SCARD_ATTR_EXTENDED_BWT =
            (SCARD_CLASS_IFD_PROTOCOL << 16) | 0x020c;

        /// <summary>
        /// ICC state ids start at 0x00090300 and describe the card now in the reader.
        /// </summary>
        public const uint SCARD_ATTR_ICC_PRESENCE =
            (SCARD_CLASS_ICC_STATE << 16) | 0x0300;
        public const uint SCARD_ATTR_ICC_INTERFACE_STATUS =
            (SCARD_CLASS_ICC_STATE << 16) | 0x0301;
        public const uint SCARD_ATTR_CURRENT_IO_STATE =
            (SCARD_CLASS_ICC_STATE << 16) | 0x0302;
        /// <summary>
        /// Reads back the card's answer-to-reset bytes. It is 0x00090303.
        /// </summary>
        public const uint SCARD_ATTR_ATR_STRING =
            (SCARD_CLASS_ICC_STATE << 16) | 0x0303;
        public const uint SCARD_ATTR_ICC_TYPE_PER_ATR =
            (SCARD_CLASS_ICC_STATE << 16) | 0x0304;

        /// <summary>
        /// Vendor-defined ids: 7 &lt;&lt; 16 | 0xA000 = 0x0007A000. What each one does depends on
        /// the reader driver.
        /// </summary>
        public const uint SCARD_ATTR_ESC_RESET =
           (SCARD_CLASS_VENDOR_DEFINED << 16) | 0xA000;
        public const uint SCARD_ATTR_ESC_CANCEL =
            (SCARD_CLASS_VENDOR_DEFINED << 16) | 0xA003;
        public const uint SCARD_ATTR_ESC_AUTHREQUEST =
            (SCARD_CLASS_VENDOR_DEFINED << 16) | 0xA005;
        public const uint SCARD_ATTR_MAXINPUT =
            (SCARD_CLASS_VENDOR_DEFINED << 16) | 0xA007;

        /// <summary>
        /// System class ids are 0x7FFF0001 to 0x7FFF0007.
        /// </summary>
        public const uint SCARD_ATTR_DEVICE_UNIT =
            (SCARD_CLASS_SYSTEM << 16) | 0x0001;
        public const uint SCARD_ATTR_DEVICE_IN_USE =
            (SCARD_CLASS_SYSTEM << 16) | 0x0002;
        /// <summary>
        /// The _A and _W pairs return the same name, as ANSI bytes and as UTF-16 respectively. The
        /// caller must decode the bytes to match the one requested.
        /// </summary>
        public const uint SCARD_ATTR_DEVICE_FRIENDLY_NAME_A =
            (SCARD_CLASS_SYSTEM << 16) | 0x0003;
        public const uint SCARD_ATTR_DEVICE_SYSTEM_NAME_A =
            (SCARD_CLASS_SYSTEM << 16) | 0x0004;
        public const uint SCARD_ATTR_DEVICE_FRIENDLY_NAME_W =
            (SCARD_CLASS_SYSTEM << 16) | 0x0005;
        public const uint SCARD_ATTR_DEVICE_SYSTEM_NAME_W =
            (SCARD_CLASS_SYSTEM << 16) | 0x0006;
        public const uint SCARD_ATTR_SUPRESS_T1_IFS_REQUEST =
            (SCARD_CLASS_SYSTEM << 16) | 0x0007;

        /// <summary>
        /// Performance counters in class 0x7ffe, for example 0x7FFE0001 for the number of
        /// transmissions.
        /// </summary>
        public const uint SCARD_PERF_NUM_TRANSMISSIONS =
            (SCARD_CLASS_PERF << 16) | 0x0001;
        public const uint SCARD_PERF_BYTES_TRANSMITTED =
            (SCARD_CLASS_PERF << 16) | 0x0002;
        public const uint SCARD_PERF_TRANSMISSION_TIME =
            (SCARD_CLASS_PERF << 16) | 0x0003;

        /// <summary>
        /// Estabilishes a resource manager context.
        /// </summary>
        /// <param name="dwScope">Scope of the resource manager context.</param>
        /// <param name="pvReserved1">Reserved for future use.</param>
        /// <param name="pvReserved2">Reserved for future use.</param>
        /// <param name="phContext">Out parameter, Handle to the newly updated resource manager context.</param>
        /// <returns>Returns SCARD_S_SUCCESS on sucessfull termination of the transaction.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardEstablishContext(
            [In] uint dwScope,
            [In] IntPtr pvReserved1,
            [In] IntPtr pvReserved2,
            [In, Out] ref IntPtr phContext
            );

        /// <summary>
        /// Releases a resource manager context.
        /// </summary>
        /// <param name="hContext">Handle that was returned from SCardEstablishContext.</param>
        /// <returns>SCARD_S_SUCCESS on sucessfull termination of the transaction.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardReleaseContext(
            [In] IntPtr hContext
            );

        /// <summary>
        /// Determines whether a resource manager context is still valid.
        /// </summary>
        /// <param name="hContext">Context to be verified.</param>
        /// <returns>SCARD_S_SUCCESS on successful termination of the transaction.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardIsValidContext(
            [In] IntPtr hContext
            );

        /// <summary>
        /// Returns a list of currently available readers on the system.
        /// </summary>
        /// <param name="hContext">Handle that was returned from SCardEstablishContext.</param>
        /// <param name="mszGroups">Names of the groups to list.</param>
        /// <param name="pmszReaders">A list of Card reader names.</param>
        /// <param name="pcchReaders">Length (in characters) of the list of readers.</param>
        /// <returns>SCARD_S_SUCCES on sucessfull termination of transaction. 
        /// SCARD_E_NO_READERS_AVAILABLE if no reader is available.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardListReaders(
            [In] IntPtr hContext,
            [In] byte[] mszGroups,
            [Out] byte[] pmszReaders,
            [In, Out] ref int pcchReaders
            );

        /// <summary>
        /// This function provides the list of reader groups to the calling application.
        /// </summary>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardListReaderGroups(
            [In] IntPtr hContext,
            [Out] byte[] mszGroups,
            [In, Out] ref int pcchGroups
            );

        /// <summary>
        /// Establishes a connection between the calling application and a smart card contained by a specific reader. 
        /// </summary>
        /// <param name="hContext">Handle that was returned from SCardEstablishContext.</param>
        /// <param name="szReader">Name of the reader that contains the target card.</param>
        /// <param name="dwShareMode">Mode of access that should be used to access the card.</param>
        /// <param name="dwPreferredProtocols">Protocols that are acceptable to the caller.</param>
        /// <param name="phCard">Out parameter, Reference value, which is returned from the SCARD_CONNECT.</param>
        /// <param name="pdwActiveProtocol">Out parameter, Flag that indicates the established active protocol.</param>
        /// <returns>SCARD_S_SUCCESS on sucessfull termination of transaction.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardConnect(
            [In] IntPtr hContext,
            [In] byte[] szReader,
            [In] uint dwShareMode,
            [In] uint dwPreferredProtocols,
            out IntPtr phCard,
            out uint pdwActiveProtocol
            );

        /// <summary>
        /// Re-establishes an existing connection between the calling application and a smart card.
        /// </summary>
        /// <param name="hCard">Context that was returned from a prior call to SCARD_CONNECT</param>
        /// <param name="dwShareMode">Mode of access that should be used to access the card.</param>
        /// <param name="dwPreferredProtocols">Protocols that are acceptable to the caller.</param>
        /// <param name="dwInitialization">Initialization steps to be taken on the reader.</param>
        /// <param name="pdwActiveProtocol">Out parameter, Flag that indicates the ready protocol.</param>
        /// <returns>SCARD_S_SUCCESS on successfull termination of transaction.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardReconnect(
            [In] IntPtr hCard,
            [In] uint dwShareMode,
            [In] uint dwPreferredProtocols,
            [In] uint dwInitialization,
            out uint pdwActiveProtocol
            );

        /// <summary>
        /// Terminates a connection between the calling application and a smart card.
        /// </summary>
        /// <param name="hCard">Context that was returned from a prior call to SCARD_CONNECT</param>
        /// <param name="dwDisposition">Action to be taken on the reader.</param>
        /// <returns>SCARD_S_SUCCESS on successfull termination of transaction.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardDisconnect(
            [In] IntPtr hCard,
            [In] uint dwDisposition
            );

        /// <summary>
        /// Establishes temporary exclusive access for a single application.
        /// </summary>
        /// <param name="hCard">Context that was returned from a prior call to SCARD_CONNECT</param>
        /// <returns>SCARD_S_SUCCESS on successfull termination of transaction.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardBeginTransaction(
            [In] IntPtr hCard
            );

        /// <summary>
        /// Completes exclusive access to the card that is controlled by SCARD_BEGINTRANSACTION.
        /// </summary>
        /// <param name="hCard">Context that was returned from a prior call to SCARD_CONNECT</param>
        /// <param name="dwDisposition">Action to be taken on the reader.</param>
        /// <returns>SCARD_S_SUCCESS on successful termination of transaction</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardEndTransaction(
            [In] IntPtr hCard,
            [In] uint dwDisposition
            );

        /// <summary>
        /// Sends a service request to the smart card and expects to receive data back from the card.
        /// </summary>
        /// <param name="hCard">Context that was returned from a prior call to SCARD_CONNECT</param>
        /// <param name="pioSendPci">Protocol control information structure.</param>
        /// <param name="pbSendBuffer">Array that contains the service request to be sent to the card.</param>
        /// <param name="cbSendLength">Length (in bytes) of the SendPciBuffer.</param>
        /// <param name="pioRecvPci">Protocol control information for the data being received.</param>
        /// <param name="pbRecvBuffer">Array that contains the buffer for data received from the card.</param>
        /// <param name="pcbRecvLength">Length (in bytes) of the RecvBuffer.</param>
        /// <returns>SCARD_S_SUCCESS on successfull termination of transaction</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardTransmit(
            [In] IntPtr hCard,
            [In] IntPtr pioSendPci,
            [In] byte[] pbSendBuffer,
            [In] uint cbSendLength,
            [In, Out] IntPtr pioRecvPci,
            [Out] byte[] pbRecvBuffer,
            [In, Out] ref uint pcbRecvLength
            );

        /// <summary>
        /// Gives you direct control of the reader.
        /// </summary>
        /// <param name="hCard">Context that was returned from a prior call to SCARD_CONNECT</param>
        /// <param name="dwControlCode">Control code for the operation.</param>
        /// <param name="lpInBuffer">Input buffer to be sent to the reader.</param>
        /// <param name="nInBufferSize">Length (in bytes) of the input buffer.</param>
        /// <param name="lpOutBuffer">Output buffer for data returned from the reader.</param>
        /// <param name="nOutBufferSize">Length (in bytes) of the output buffer.</param>
        /// <param name="lpBytesReturned">Out parameter, Number of bytes returned from the function.</param>
        /// <returns>SCARD_S_SUCCESS on successfull termination of transaction.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardControl(
            [In] IntPtr hCard,
            [In] uint dwControlCode,
            [In] byte[] lpInBuffer,
            [In] uint nInBufferSize,
            [Out] byte[] lpOutBuffer,
            [In] uint nOutBufferSize,
            out uint lpBytesReturned
            );

        /// <summary>
        /// Provides the current status of the reader and the associated smart card.
        /// </summary>
        /// <param name="hCard">Context that was returned from a prior call to SCARD_CONNECT</param>
        /// <param name="szReaderName">Array that contains the name of the reader.</param>
        /// <param name="pcchReaderLen">Length (in characters) of the szReaderName.</param>
        /// <param name="pdwState">Out parameter, Current state of the reader.</param>
        /// <param name="pdwProtocol">Out parameter, The protocol of the reader.</param>
        /// <param name="pbAtr">ATR string of the inserted card.</param>
        /// <param name="pcbAtrLen">Out parameter, Length (in bytes) of the ATR string.</param>
        /// <returns>SCARD_S_SUCCESS on successfull termination of transaction.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardStatus(
            [In] IntPtr hCard,
            [Out] byte[] szReaderName,
            [In, Out] ref uint pcchReaderLen,
            out uint pdwState,
            out uint pdwProtocol,
            [Out] byte[] pbAtr,
            [In, Out] ref uint pcbAtrLen
            );

        /// <summary>
        /// Blocks execution until the current availability of the cards in a specific set of readers changes.
        /// </summary>
        /// <param name="hContext">Handle that was returned from SCardEstablishContext</param>
        /// <param name="dwTimeout">Maximum amount of time (in milliseconds) to wait for an action.</param>
        /// <param name="rgReaderStates">Out parameter, Array of SCARD_READERSTATE structures.</param>
        /// <param name="cReaders">Number of elements in the rgReaderStates array.</param>
        /// <returns>SCARD_S_SUCCESS on successful termination of transaction.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardGetStatusChange(
            [In] IntPtr hContext,
            [In] uint dwTimeout,
            [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] SCARD_READERSTATE[] rgReaderStates,
            [In] Int32 cReaders
            );

        /// <summary>
        /// Cancels all pending blocking requests on the SCardGetStatusChange function.
        /// </summary>
        /// <param name="hContext">Handle that was returned from SCardEstablishContext.</param>
        /// <returns>SCARD_S_SUCCESS on successful termination of transaction.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardCancel(
            [In] IntPtr hContext
            );

        /// <summary>
        /// Retrieves the specified attribute.
        /// </summary>
        /// <param name="hCard">Context  returned from a prior call to SCARD_CONNECT.</param>
        /// <param name="dwAttrId">Attribute to retrieve.</param>
        /// <param name="pbAttr">An array that holds the attribute.</param>
        /// <param name="pcbAttrLen">Out parameter, Length (in bytes) of the pbAttr array.</param>
        /// <returns>SCARD_S_SUCCESS on successful termination of transaction.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardGetAttrib(
            [In] IntPtr hCard,
            [In] uint dwAttrId,
            [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] pbAttr,
            [In, Out] ref uint pcbAttrLen
            );

        /// <summary>
        /// Sets an attribute value.
        /// </summary>
        /// <param name="hCard">Context  returned from a prior call to SCARD_CONNECT.</param>
        /// <param name="dwAttrId">Attribute to set.</param>
        /// <param name="pbAttr">Attribute to set.</param>
        /// <param name="cbAttrLen">Length (in bytes) of the pbAttr array.</param>
        /// <returns>SCARD_S_SUCCESS on successful termination of transaction.</returns>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardSetAttrib(
            [In] IntPtr hCard,
            [In] uint dwAttrId,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] pbAttr,
            [In] uint cbAttrLen
            );

        /// <summary>
        /// Frees a block that the service allocated on the caller's behalf. It must be called with
        /// the same context the block was allocated under.
        /// </summary>
        [DllImport("winscard.dll", CharSet = CharSet.Auto)]
        public static extern int SCardFreeMemory(
            [In] IntPtr hContext,
            [In] IntPtr pvMem
            );

        /// <summary>
        /// Structure used in SCardGetStatusChange.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SCARD_READERSTATE
        {
            /// <summary>
            /// Name of the reader being monitored.
            /// </summary>
            public IntPtr szReader;
            /// <summary>
            /// Private data for the calling application.
            /// </summary>
            public IntPtr pvUserData;
            /// <summary>
            /// Current state of the reader, as seen by the application.
            /// </summary>
            public int dwCurrentState;
            /// <summary>
            /// Current state of the reader, as known by the smart card resource manager.
            /// </summary>
            public int dwEventState;
            /// <summary>
            /// Number of bytes in the returned ATR.
            /// </summary>
            public int cbAtr;
            /// <summary>
            /// ATR of the inserted card
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32 + 4, ArraySubType = UnmanagedType.U1)]
            public byte[] rgbAtr;
        }

        /// <summary>
        /// Cached addresses of the protocol control structures exported by winscard.dll. Zero means
        /// the symbol has not been looked up yet.
        /// </summary>
        private static IntPtr _pciT0 = IntPtr.Zero;
        private static IntPtr _pciT1 = IntPtr.Zero;
        private static IntPtr _pciRaw = IntPtr.Zero;
        /// <summary>
        /// Module handle used only for the symbol lookups below. Zero means winscard.dll has not
        /// been loaded through LoadLibrary yet.
        /// </summary>
        private static IntPtr _winscardDllHandle = IntPtr.Zero;

        /// <summary>
        /// The PCI protocol.
        /// </summary>
        public static IntPtr SCARD_PCI_T0
        {
            // Resolved on first use and reused afterwards, so the lookup cost and any failure
            // happen only at the first transmit over T0.
            get
            {
                if (_pciT0 == IntPtr.Zero)
                {
                    // This is an exported data object, not a function, so DllImport cannot bind
                    // it. GetProcAddress returns its address, which is what SCardTransmit expects
                    // as the send PCI.
                    _pciT0 = GetSymFromLib("g_rgSCardT0Pci");
                }
                return _pciT0;
            }
        }

        /// <summary>
        /// The PCI protocol.
        /// </summary>
        public static IntPtr SCARD_PCI_T1
        {
            // Same lazy lookup as T0, done only when a T1 session first transmits.
            get
            {
                if (_pciT1 == IntPtr.Zero)
                {
                    // Exported data symbol for the T1 protocol control structure.
                    _pciT1 = GetSymFromLib("g_rgSCardT1Pci");
                }
                return _pciT1;
            }
        }

        /// <summary>
        /// The PCI protocol.
        /// </summary>
        public static IntPtr SCARD_PCI_RAW
        {
            // Same lazy lookup, for sessions whose active protocol is raw.
            get
            {
                if (_pciRaw == IntPtr.Zero)
                {
                    // Exported data symbol for the raw protocol control structure.
                    _pciRaw = GetSymFromLib("g_rgSCardRawPci");
                }
                return _pciRaw;
            }
        }

        /// <summary>
        /// Used only to obtain a module handle for GetProcAddress.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// GetProcAddress exists only in an ANSI form that takes a char* name. Hence Ansi with
        /// ExactSpelling, so the marshaller neither widens the string nor looks for an A or W
        /// suffix.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        /// <summary>
        /// Returns the address of an exported symbol of winscard.dll. It throws a plain Exception,
        /// not SCardException, when the module or the symbol cannot be found.
        /// </summary>
        private static IntPtr GetSymFromLib(string symName)
        {
            #region Validate handles

            // The module is loaded once and the handle kept in a static field for every later
            // lookup.
            if (_winscardDllHandle == IntPtr.Zero)
            {
                _winscardDllHandle = LoadLibrary("winscard.dll");
                if (_winscardDllHandle.Equals(IntPtr.Zero))
                {
                    // This surfaces through the SCARD_PCI_* getters, so a catch for SCardException
                    // around Transmit does not see it.
                    throw new Exception("LoadLibrary() failed");
                }
            }
            // The name must match the export exactly. A misspelt symbol yields zero and the
            // exception below.
            IntPtr symbol = GetProcAddress(_winscardDllHandle, symName);
            if (symbol.Equals(IntPtr.Zero))
            {
                throw new Exception("GetProcAddress() failed");
            }

            #endregion

            // Never zero here, because both failure paths throw.
            return symbol;
        }
    }
} // of namespace
