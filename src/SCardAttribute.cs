namespace PCSC
{
    /// <summary>
    /// Attributes of a reader, read with <see cref="PCSC.SCardReader.GetAttrib"/> and set with
    /// <see cref="PCSC.SCardReader.SetAttrib"/>.
    /// </summary>
    public enum SCardAttribute : uint
    {
        /// <summary>
        /// Vendor name.
        /// </summary>
        VendorName = WinSCardAPI.SCARD_ATTR_VENDOR_NAME,
        /// <summary>
        /// Vendor-supplied interface device type.
        /// </summary>
        VendorIfdType = WinSCardAPI.SCARD_ATTR_VENDOR_IFD_TYPE,
        /// <summary>
        /// Vendor-supplied interface device version.
        /// </summary>
        VendorIfdVersion = WinSCardAPI.SCARD_ATTR_VENDOR_IFD_VERSION,
        /// <summary>
        /// Vendor-supplied interface device serial number.
        /// </summary>
        VendorIfdSerialNo = WinSCardAPI.SCARD_ATTR_VENDOR_IFD_SERIAL_NO,
        /// <summary>
        /// Channel id of the reader.
        /// </summary>
        ChannelId = WinSCardAPI.SCARD_ATTR_CHANNEL_ID,
        /// <summary>
        /// Protocols the reader supports.
        /// </summary>
        ProtocolTypes = WinSCardAPI.SCARD_ATTR_PROTOCOL_TYPES,
        /// <summary>
        /// Default clock rate, in kHz.
        /// </summary>
        DefaultClk = WinSCardAPI.SCARD_ATTR_DEFAULT_CLK,
        /// <summary>
        /// Maximum clock rate, in kHz.
        /// </summary>
        MaxClk = WinSCardAPI.SCARD_ATTR_MAX_CLK,
        /// <summary>
        /// Default data rate, in bps.
        /// </summary>
        DefaultDataRate = WinSCardAPI.SCARD_ATTR_DEFAULT_DATA_RATE,
        /// <summary>
        /// Maximum data rate, in bps.
        /// </summary>
        MaxDataRate = WinSCardAPI.SCARD_ATTR_MAX_DATA_RATE,
        /// <summary>
        /// Maximum size of an information field.
        /// </summary>
        MaxIfsd = WinSCardAPI.SCARD_ATTR_MAX_IFSD,
        /// <summary>
        /// Whether the reader supports power management.
        /// </summary>
        PowerMgmtSupport = WinSCardAPI.SCARD_ATTR_POWER_MGMT_SUPPORT,
        /// <summary>
        /// User to card authentication device.
        /// </summary>
        UserToCardAuthDevice = WinSCardAPI.SCARD_ATTR_USER_TO_CARD_AUTH_DEVICE,
        /// <summary>
        /// User authentication input device.
        /// </summary>
        UserAuthInputDevice = WinSCardAPI.SCARD_ATTR_USER_AUTH_INPUT_DEVICE,
        /// <summary>
        /// Mechanical characteristics of the reader.
        /// </summary>
        Characteristics = WinSCardAPI.SCARD_ATTR_CHARACTERISTICS,
        /// <summary>
        /// Protocol in use on the current connection.
        /// </summary>
        CurrentProtocolType = WinSCardAPI.SCARD_ATTR_CURRENT_PROTOCOL_TYPE,
        /// <summary>
        /// Current clock rate, in kHz.
        /// </summary>
        CurrentClk = WinSCardAPI.SCARD_ATTR_CURRENT_CLK,
        /// <summary>
        /// Clock conversion factor.
        /// </summary>
        CurrentF = WinSCardAPI.SCARD_ATTR_CURRENT_F,
        /// <summary>
        /// Bit rate conversion factor.
        /// </summary>
        CurrentD = WinSCardAPI.SCARD_ATTR_CURRENT_D,
        /// <summary>
        /// Current guard time.
        /// </summary>
        CurrentN = WinSCardAPI.SCARD_ATTR_CURRENT_N,
        /// <summary>
        /// Current work waiting time.
        /// </summary>
        CurrentW = WinSCardAPI.SCARD_ATTR_CURRENT_W,
        /// <summary>
        /// Current information field size of the card.
        /// </summary>
        CurrentIfsc = WinSCardAPI.SCARD_ATTR_CURRENT_IFSC,
        /// <summary>
        /// Current information field size of the reader.
        /// </summary>
        CurrentIfsd = WinSCardAPI.SCARD_ATTR_CURRENT_IFSD,
        /// <summary>
        /// Current block waiting time.
        /// </summary>
        CurrentBwt = WinSCardAPI.SCARD_ATTR_CURRENT_BWT,
        /// <summary>
        /// Current character waiting time.
        /// </summary>
        CurrentCwt = WinSCardAPI.SCARD_ATTR_CURRENT_CWT,
        /// <summary>
        /// Current error block control encoding.
        /// </summary>
        CurrentEbcEncoding = WinSCardAPI.SCARD_ATTR_CURRENT_EBC_ENCODING,
        /// <summary>
        /// Extended block waiting time.
        /// </summary>
        ExtendedBwt = WinSCardAPI.SCARD_ATTR_EXTENDED_BWT,
        /// <summary>
        /// Whether a card is present.
        /// </summary>
        IccPresence = WinSCardAPI.SCARD_ATTR_ICC_PRESENCE,
        /// <summary>
        /// Whether the card contacts are active.
        /// </summary>
        IccInterfaceStatus = WinSCardAPI.SCARD_ATTR_ICC_INTERFACE_STATUS,
        /// <summary>
        /// Current state of the card input and output.
        /// </summary>
        CurrentIoState = WinSCardAPI.SCARD_ATTR_CURRENT_IO_STATE,
        /// <summary>
        /// Answer to reset of the card.
        /// </summary>
        AtrString = WinSCardAPI.SCARD_ATTR_ATR_STRING,
        /// <summary>
        /// Card type according to its answer to reset.
        /// </summary>
        IccTypePerAtr = WinSCardAPI.SCARD_ATTR_ICC_TYPE_PER_ATR,
        /// <summary>
        /// Vendor-defined reset.
        /// </summary>
        EscReset = WinSCardAPI.SCARD_ATTR_ESC_RESET,
        /// <summary>
        /// Vendor-defined cancel.
        /// </summary>
        EscCancel = WinSCardAPI.SCARD_ATTR_ESC_CANCEL,
        /// <summary>
        /// Vendor-defined authentication request.
        /// </summary>
        EscAuthrequest = WinSCardAPI.SCARD_ATTR_ESC_AUTHREQUEST,
        /// <summary>
        /// Vendor-defined maximum input.
        /// </summary>
        Maxinput = WinSCardAPI.SCARD_ATTR_MAXINPUT,
        /// <summary>
        /// Instance of this vendor's reader attached to the computer.
        /// </summary>
        DeviceUnit = WinSCardAPI.SCARD_ATTR_DEVICE_UNIT,
        /// <summary>
        /// Whether the reader is in use.
        /// </summary>
        DeviceInUse = WinSCardAPI.SCARD_ATTR_DEVICE_IN_USE,
        /// <summary>
        /// Display name of the reader, as ANSI bytes.
        /// </summary>
        DeviceFriendlyNameA = WinSCardAPI.SCARD_ATTR_DEVICE_FRIENDLY_NAME_A,
        /// <summary>
        /// System name of the reader, as ANSI bytes.
        /// </summary>
        DeviceSystemNameA = WinSCardAPI.SCARD_ATTR_DEVICE_SYSTEM_NAME_A,
        /// <summary>
        /// Display name of the reader, as UTF-16.
        /// </summary>
        DeviceFriendlyNameW = WinSCardAPI.SCARD_ATTR_DEVICE_FRIENDLY_NAME_W,
        /// <summary>
        /// System name of the reader, as UTF-16.
        /// </summary>
        DeviceSystemNameW = WinSCardAPI.SCARD_ATTR_DEVICE_SYSTEM_NAME_W,
        /// <summary>
        /// Whether the T=1 IFS request is suppressed.
        /// </summary>
        SupressT1IfsRequest = WinSCardAPI.SCARD_ATTR_SUPRESS_T1_IFS_REQUEST,
        /// <summary>
        /// Number of transmissions.
        /// </summary>
        PerfNumTransmissions = WinSCardAPI.SCARD_PERF_NUM_TRANSMISSIONS,
        /// <summary>
        /// Number of bytes transmitted.
        /// </summary>
        PerfBytesTransmitted = WinSCardAPI.SCARD_PERF_BYTES_TRANSMITTED,
        /// <summary>
        /// Time spent transmitting.
        /// </summary>
        PerfTransmissionTime = WinSCardAPI.SCARD_PERF_TRANSMISSION_TIME
    }
}
