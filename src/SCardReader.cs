using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace PCSC
{
    /// <summary>
    /// Represents a connection to a smart card in a reader.
    /// </summary>
    public sealed class SCardReader : IDisposable
    {
        /// <summary>
        /// The context must remain established while this reader connects, because its handle is
        /// read at connect time.
        /// </summary>
        private SCardContext _context;
        private SCardProtocol _activeProtocol;
        /// <summary>
        /// Zero means no card connection is held.
        /// </summary>
        private IntPtr _hCard = IntPtr.Zero;

        /// <summary>
        /// Initiates a new instance of the SCardReader class.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">If <paramref name="context"/> is null.</exception>
        /// <param name="context">The resource manager context.</param>
        /// <remarks>The specified context must have been established with <see cref="PCSC.SCardContext.Establish"/>.</remarks>
        public SCardReader(SCardContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            _context = context;
        }

        /// <summary>
        /// Releases the connection with the smart card if it exists.
        /// </summary>
        ~SCardReader()
        {
            // The finalizer disconnects through Dispose, leaving the card as it is.
            this.Dispose();
        }

        /// <summary>
        /// Releases the connection with the smart card if it exists.
        /// </summary>
        public void Dispose()
        {
            // Failures from Disconnect are swallowed, so Dispose never throws.
            try
            {
                if (_hCard != IntPtr.Zero)
                {
                    this.Disconnect(SCardReaderDisposition.Leave);
                }
                _hCard = IntPtr.Zero;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the current active protocol.
        /// </summary>
        public SCardProtocol ActiveProtocol
        {
            get { return _activeProtocol;  }
        }

        /// <summary>
        /// Establishes a connection between the calling application and a smart card contained by a specific reader. 
        /// </summary>
        /// <param name="reader">Name of the reader that contains the target card.</param>
        /// <param name="shareMode">Sharing mode of the reader the connection is established to.</param>
        /// <param name="preferredProtocol">Preferred protocol for the communication.</param>
        /// <exception cref="PCSC.SCardException">If the method fails.</exception>
        public void Connect(string reader, SCardShareMode shareMode, SCardProtocol preferredProtocol)
        {
            // Connecting again drops the previous card connection first, leaving the card as it
            // is. A failure there is ignored so the new connect still proceeds.
            if (_hCard!=IntPtr.Zero)
            {
                try
                {
                    this.Disconnect(SCardReaderDisposition.Leave);
                }
                catch (Exception)
                {
                }
            }

            // Cleared even when the disconnect above failed, so the old handle is not reused.
            _hCard = IntPtr.Zero;
            // Reset before the call, so a failed connect leaves no protocol and Transmit refuses
            // to send.
            _activeProtocol = SCardProtocol.Undefined;


            // note: as string is immutable, we need to do the conversion
            // to unicode ourselves and avoid dual allocating the string
            // once by the marshaller and once by the native call.
            int byteCount = Encoding.Unicode.GetByteCount(reader);
            // The two extra bytes stay zero and form the UTF-16 terminator the native call needs.
            // For example, "ACR" takes 6 bytes plus 2, giving 8. A null reader name throws
            // ArgumentNullException in GetByteCount.
            byte[] readerBytes = new byte[byteCount + 2];
            Encoding.Unicode.GetBytes(
                reader, 0, reader.Length, readerBytes, 0);

            // cast parameters
            uint dwShareMode = (uint)shareMode;
            // The preferred protocols may be several flags. The service chooses one and reports it
            // in dwActiveProtocol.
            uint dwPreferredProtocols = (uint)preferredProtocol;
            uint dwActiveProtocol = (uint)SCardProtocol.Undefined;

            // call the API
            int retval = WinSCardAPI.SCardConnect(
                _context.Handle,
                readerBytes,
                dwShareMode,
                dwPreferredProtocols,
                out _hCard,
                out dwActiveProtocol);

            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                // On failure _activeProtocol stays Undefined, so Transmit refuses to send on this
                // reader.
                throw new SCardException(new Win32Exception(retval).Message);
            }

            // cast outputs
            switch (dwActiveProtocol)
            {
                // Only T0, T1 and raw are recognised. Any other reported value leaves Undefined
                // from above, and Transmit then throws.
                case WinSCardAPI.SCARD_PROTOCOL_T0:
                    _activeProtocol = SCardProtocol.T0;
                    break;
                case WinSCardAPI.SCARD_PROTOCOL_T1:
                    _activeProtocol = SCardProtocol.T1;
                    break;
                case WinSCardAPI.SCARD_PROTOCOL_RAW:
                    _activeProtocol = SCardProtocol.Raw;
                    break;
            }
        }

        /// <summary>
        /// Re-establishes an existing connection between the calling application and a smart card.
        /// </summary>
        /// <param name="shareMode">Sharing mode of the reader the connection is re-established to.</param>
        /// <param name="preferredProtocol">Preferred protocol for the communication.</param>
        /// <param name="initialization">Type of initialization that should be performed on the card.</param>
        /// <exception cref="PCSC.SCardException">If the method fails.</exception>
        public void Reconnect(SCardShareMode shareMode, SCardProtocol preferredProtocol, SCardReaderDisposition initialization)
        {
            // Reconnect takes the same leave, reset, unpower or eject values as a disposition,
            // applied to the card before it is reopened.
            uint dwInitialization = (uint)initialization;
            uint dwShareMode = (uint)shareMode;
            uint dwPreferredProtocols = (uint)preferredProtocol;
            uint dwActiveProtocol = (uint)SCardProtocol.Undefined;

            // Works on the existing card handle. The context is not needed here.
            int retval = WinSCardAPI.SCardReconnect(_hCard,dwShareMode,dwPreferredProtocols,
                dwInitialization,out dwActiveProtocol);

            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }

            // cast outputs
            switch (dwActiveProtocol)
            {
                // The protocol may change on reconnect, so the cached value is refreshed from what
                // the service reports.
                case WinSCardAPI.SCARD_PROTOCOL_T0:
                    _activeProtocol = SCardProtocol.T0;
                    break;
                case WinSCardAPI.SCARD_PROTOCOL_T1:
                    _activeProtocol = SCardProtocol.T1;
                    break;
                case WinSCardAPI.SCARD_PROTOCOL_RAW:
                    _activeProtocol = SCardProtocol.Raw;
                    break;
            }
        }

        /// <summary>
        /// Terminates a connection between the calling application and a smart card.
        /// </summary>
        /// <param name="disposition">Disposition of the card.</param>
        /// <exception cref="PCSC.SCardException">If the method fails.</exception>
        public void Disconnect(SCardReaderDisposition disposition)
        {
            uint dwDisposition = (uint)disposition;
            // The disposition decides whether the card is left, reset, unpowered or ejected.
            int retval = WinSCardAPI.SCardDisconnect(_hCard, dwDisposition);
            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }
            // Cleared only after a successful disconnect, so a failure leaves the handle for
            // Dispose to retry.
            _hCard = IntPtr.Zero;
            _activeProtocol = SCardProtocol.Undefined;
        }

        /// <summary>
        /// Establishes temporary exclusive access for a single application.
        /// </summary>
        /// <exception cref="PCSC.SCardException">If the method fails.</exception>
        public void BeginTransaction()
        {
            // Blocks other applications from the card until EndTransaction is called on this
            // connection.
            int retval = WinSCardAPI.SCardBeginTransaction(_hCard);
            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }
        }

        /// <summary>
        /// Completes exclusive access to the card that is controlled by <see cref="PCSC.SCardReader.BeginTransaction()"/>.
        /// </summary>
        /// <param name="disposition">Disposition of the card.</param>
        /// <exception cref="PCSC.SCardException">If the method fails.</exception>
        public void EndTransaction(SCardReaderDisposition disposition)
        {
            uint dwDisposition = (uint)disposition;
            // The disposition is applied to the card when the exclusive access ends.
            int retval = WinSCardAPI.SCardEndTransaction(_hCard, dwDisposition);
            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }
        }

        /// <summary>
        /// Sends a service request to the smart card and expects to receive data back from the card.
        /// </summary>
        /// <param name="request">Data to be sent to the card.</param>
        /// <param name="response">In parameter, buffer used to hold response from the car. If null, a 256-bytes array is instanciated.</param>
		/// <exception cref="PCSC.SCardException">If the method fails.</exception>
        public void Transmit(byte[] request,ref byte[] response)
        {
            // The receive PCI stays zero, so no protocol information is asked for with the reply.
            IntPtr pioSendPci=IntPtr.Zero;
            IntPtr pioRecvPci = IntPtr.Zero;

            // The send PCI must match the protocol negotiated at connect time. This is why Connect
            // and Reconnect record it.
            switch (_activeProtocol)
            {
                case SCardProtocol.T0: pioSendPci = WinSCardAPI.SCARD_PCI_T0; break;
                case SCardProtocol.T1: pioSendPci = WinSCardAPI.SCARD_PCI_T1; break;
                case SCardProtocol.Raw: pioSendPci = WinSCardAPI.SCARD_PCI_RAW; break;
                // Reached when no connect succeeded, or when the service reported a protocol other
                // than T0, T1 or raw.
                case SCardProtocol.Undefined: throw new SCardException("Active protocol not set");
                default: throw new SCardException("Active protocol not supported");
            }

            if (response == null)
            {
                // A null response buffer gets 256 bytes. Longer replies then fail, because the
                // buffer is too small.
                response = new byte[256];
            }

            // A null request is sent as zero bytes.
            uint cbSendLength = (uint)((request != null) ? request.Length : 0);
            // On input this is the capacity of the buffer. On return it holds the number of bytes
            // the card actually sent.
            uint pcbRecvLength = (uint)(response.Length);

            int retval = WinSCardAPI.SCardTransmit(
                _hCard,
                pioSendPci,
                request,
                cbSendLength,
                pioRecvPci,
                response,
                ref pcbRecvLength);

            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }

            // Trimmed to the bytes actually received. When the size changes, Array.Resize
            // allocates a new array, so the caller's reference is replaced. For example, an
            // 8192-byte buffer holding a 2-byte status word ends up 2 bytes long.
            Array.Resize(ref response, (int)pcbRecvLength);
        }

        /// <summary>
        /// Sends a service request to the smart card and expects to receive data back from the card.
        /// The method allocates the byte array to hold the responses.
        /// </summary>
        /// <param name="request">Data to be sent to the card.</param>
		/// <exception cref="PCSC.SCardException">If the method fails.</exception>
        public byte[] Transmit(byte[] request)
        {
            // Capacity of 8192 bytes. The reply returned is trimmed to its real length.
            byte[] response = new byte[8192];
            this.Transmit(request, ref response);
            return response;
        }

        /// <summary>
        /// Gives you direct control of the reader.
        /// </summary>
        /// <param name="controlCode">Control code for the operation.</param>
        /// <param name="input">Input data to be sent to the reader.</param>
		/// <exception cref="PCSC.SCardException">If the method fails.</exception>
        public byte[] Control(uint controlCode, byte[] input)
        {
            // The reader's reply may be at most 8192 bytes.
            byte[] output = new byte[8192];

            // Null input is sent as zero bytes.
            uint cbInBufferSize = (uint)((input != null) ? input.Length : 0);
            uint cbOutBufferSize = (uint)output.Length;
            uint pcbBytesReturned = 0;

            int retval = WinSCardAPI.SCardControl(
                _hCard,
                controlCode,
                input,
                cbInBufferSize,
                output,
                cbOutBufferSize,
                out pcbBytesReturned);

            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }

            // Trimmed to the byte count the reader reported.
            Array.Resize(ref output, (int)pcbBytesReturned);

            return output;
        }

        /// <summary>
        /// Retrieves the specified attribute.
        /// </summary>
        /// <param name="attribute">Attribute to retrieve.</param>
		/// <exception cref="PCSC.SCardException">If the method fails.</exception>
        public byte[] GetAttrib(SCardAttribute attribute)
        {
            uint attrId = (uint)attribute;
            // Attribute values larger than 4096 bytes do not fit in this buffer, so the call fails
            // for them.
            byte[] attr = new byte[4096];
            // On input this is the capacity. On return it is the real length of the attribute.
            uint pcbAttrLen = (uint)attr.Length;

            int retval = WinSCardAPI.SCardGetAttrib(
                _hCard,
                attrId,
                attr,
                ref pcbAttrLen
                );

            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }

            // Trimmed to the attribute's real length. For example, a 4-byte value yields a 4-byte
            // array.
            Array.Resize(ref attr, (int)pcbAttrLen);

            return attr;
        }

        /// <summary>
        /// Sets an attribute value.
        /// </summary>
        /// <param name="attribute">Attribute to set.</param>
        /// <param name="value">Attribute value.</param>
		/// <exception cref="PCSC.SCardException">If the method fails.</exception>
        public void SetAttrib(SCardAttribute attribute, byte[] value)
        {
            uint attrId = (uint)attribute;
            // A null value is sent with length zero.
            uint cbAttrLen = 0;
            if (value != null)
            {
                cbAttrLen = (uint)value.Length;
            }

            int retval = WinSCardAPI.SCardSetAttrib(
                _hCard,
                attrId,
                value,
                cbAttrLen
                );

            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }
        }
    }
}
