/*
 * Exercises connecting, reconnecting, disconnecting, transactions, Transmit, Control and
 * attributes of SCardReader against the configured readers. xunit builds a new instance for each
 * test, so each test gets its own context, established in the constructor and disposed in Dispose.
 * Each reader a test opens is closed by using or by an explicit Dispose. That matters because an
 * exclusive connection left open would make later connects to the same reader throw.
 */
using System;
using Xunit;

namespace PCSC.Tests
{
    /// <summary>
    /// Tests of SCardReader through the winscard.dll stand-in. They share the stand-in's readers,
    /// so they stay in this one class, whose tests xunit runs one after another.
    /// </summary>
    public class SCardReaderTests : IDisposable
    {
        private readonly SCardContext _context = new SCardContext();

        public SCardReaderTests()
        {
            _context.Establish(SCardScope.System);
        }

        public void Dispose()
        {
            _context.Dispose();
        }

        /// <summary>
        /// Creates the reader on the shared context and connects it. A failed Connect therefore
        /// throws before any instance reaches the caller.
        /// </summary>
        private SCardReader Connect(string reader, SCardShareMode shareMode, SCardProtocol protocol)
        {
            SCardReader card = new SCardReader(_context);
            card.Connect(reader, shareMode, protocol);
            return card;
        }

        [Fact]
        public void ConnectSetsActiveProtocolAndConnectAgainDropsThePreviousConnection()
        {
            using (SCardReader card = Connect("Reader B", SCardShareMode.Exclusive, SCardProtocol.T0))
            {
                Assert.Equal(SCardProtocol.T0, card.ActiveProtocol);
                // Connecting again on a connected instance succeeds even in exclusive mode, so the
                // earlier connection is dropped first. Here Tx settles on T1.
                card.Connect("Reader B", SCardShareMode.Exclusive, SCardProtocol.Tx);
                Assert.Equal(SCardProtocol.T1, card.ActiveProtocol);
            }
        }

        [Fact]
        public void ReconnectChangesActiveProtocol()
        {
            using (SCardReader card = Connect("Reader A", SCardShareMode.Shared, SCardProtocol.T0))
            {
                // Reconnect keeps the handle but renegotiates the protocol after resetting the
                // card, moving it from T0 to T1.
                card.Reconnect(SCardShareMode.Shared, SCardProtocol.T1, SCardReaderDisposition.Reset);
                Assert.Equal(SCardProtocol.T1, card.ActiveProtocol);
            }
        }

        [Fact]
        public void DisconnectAndDisposeCloseTheConnection()
        {
            SCardReader first = Connect("Reader B", SCardShareMode.Exclusive, SCardProtocol.T1);
            // While first holds Reader B exclusively, even a shared connect to it throws.
            Assert.Throws<SCardException>(() => Connect("Reader B", SCardShareMode.Shared, SCardProtocol.T1));
            first.Disconnect(SCardReaderDisposition.Leave);
            // Disconnect resets ActiveProtocol to Undefined.
            Assert.Equal(SCardProtocol.Undefined, first.ActiveProtocol);

            SCardReader second = Connect("Reader B", SCardShareMode.Exclusive, SCardProtocol.T1);
            second.Dispose();
            // This exclusive connect only succeeds if Dispose released second's exclusive hold.
            using (Connect("Reader B", SCardShareMode.Exclusive, SCardProtocol.T1))
            {
            }
        }

        [Fact]
        public void TransactionRefusesASecondConnectionUntilItEnds()
        {
            using (SCardReader first = Connect("Reader A", SCardShareMode.Shared, SCardProtocol.T1))
            using (SCardReader second = Connect("Reader A", SCardShareMode.Shared, SCardProtocol.T1))
            {
                first.BeginTransaction();
                // A second connection to the same reader cannot begin a transaction while another
                // one is open.
                Assert.Throws<SCardException>(() => second.BeginTransaction());
                first.EndTransaction(SCardReaderDisposition.Leave);
                second.BeginTransaction();
                second.EndTransaction(SCardReaderDisposition.Leave);
                // Ending a transaction that is not open throws.
                Assert.Throws<SCardException>(() => second.EndTransaction(SCardReaderDisposition.Leave));
            }
        }

        [Fact]
        public void TransmitUpdateBinaryThenReadBinary()
        {
            using (SCardReader card = Connect("Reader C", SCardShareMode.Shared, SCardProtocol.T0))
            {
                // ISO 7816-4 UPDATE BINARY writes the three data bytes at offset 0x0010. The reply
                // is just the status word.
                Assert.Equal(new byte[] { 0x90, 0x00 },
                    card.Transmit(new byte[] { 0x00, 0xD6, 0x00, 0x10, 0x03, 0xAA, 0xBB, 0xCC }));

                byte[] response = new byte[256];
                // READ BINARY reads 3 bytes from the same offset. The 256-byte buffer comes back
                // holding exactly the 3 data bytes plus the 2 status bytes, so the ref overload
                // leaves the array at the received length.
                card.Transmit(new byte[] { 0x00, 0xB0, 0x00, 0x10, 0x03 }, ref response);
                Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC, 0x90, 0x00 }, response);
            }
        }

        [Fact]
        public void TransmitNeedsAConnectionAndANullBufferHolds256Bytes()
        {
            SCardReader card = new SCardReader(_context);
            Assert.Throws<SCardException>(() => card.Transmit(new byte[] { 0x00, 0xB0, 0x00, 0x00, 0x01 }));
            Assert.Throws<SCardException>(() => card.Connect("No Reader", SCardShareMode.Shared, SCardProtocol.T1));
            // A failed Connect leaves the instance unconnected, so Transmit still throws.
            Assert.Throws<SCardException>(() => card.Transmit(new byte[] { 0x00, 0xB0, 0x00, 0x00, 0x01 }));

            card.Connect("Reader C", SCardShareMode.Shared, SCardProtocol.T1);
            byte[] response = null;
            // With a null buffer, Le 0xFE asks for 254 bytes; with the 2 status bytes that is 256,
            // exactly the size given to a null buffer.
            card.Transmit(new byte[] { 0x00, 0xB0, 0x00, 0x00, 0xFE }, ref response);
            Assert.Equal(256, response.Length);
            response = null;
            // Le 0x00 asks for up to 256 bytes. That is 258 with the status word, more than a null
            // buffer holds, and the test expects an exception.
            Assert.Throws<SCardException>(() => card.Transmit(new byte[] { 0x00, 0xB0, 0x00, 0x00, 0x00 }, ref response));
            card.Dispose();
        }

        [Fact]
        public void ControlReturnsTheReadersAnswer()
        {
            // Direct mode opens the reader itself, so no card protocol is negotiated.
            using (SCardReader card = Connect("Reader A", SCardShareMode.Direct, SCardProtocol.Undefined))
            {
                // The test expects the reader's answer to code 0x42 to equal the input bytes.
                Assert.Equal(new byte[] { 1, 2, 3 }, card.Control(0x42, new byte[] { 1, 2, 3 }));
            }
        }

        [Fact]
        public void GetAttribOfAtrString()
        {
            using (SCardReader card = Connect("Reader A", SCardShareMode.Shared, SCardProtocol.T1))
            {
                // GetAttrib returns the attribute's raw bytes.
                Assert.Equal(new byte[] { 0x3B, 0x80, 0x80, 0x01, 0x01 }, card.GetAttrib(SCardAttribute.AtrString));
            }
        }

        [Fact]
        public void SetAttribIsReadBackByGetAttrib()
        {
            using (SCardReader card = Connect("Reader A", SCardShareMode.Shared, SCardProtocol.T1))
            {
                // VendorName has no value until it is set, so reading it first throws.
                Assert.Throws<SCardException>(() => card.GetAttrib(SCardAttribute.VendorName));
                card.SetAttrib(SCardAttribute.VendorName, new byte[] { 0x41, 0x42 });
                Assert.Equal(new byte[] { 0x41, 0x42 }, card.GetAttrib(SCardAttribute.VendorName));
            }
        }
    }
}
