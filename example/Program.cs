using System;
using PCSC;

namespace PCSC.Example
{
    /// <summary>
    /// Prints the reader groups and the readers, connects to the first reader, prints its active
    /// protocol and ATR, and sends each APDU given on the command line as hex.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                SCardContext hContext = new SCardContext();
                hContext.Establish(SCardScope.System);

                Console.Out.WriteLine("Groups: " + string.Join(", ", hContext.ListReaderGroups()));
                string[] szReaders = hContext.ListReaders();
                if (szReaders.Length == 0)
                {
                    Console.Out.WriteLine("No reader was found.");
                }
                else
                {
                    Console.Out.WriteLine("Readers: " + string.Join(", ", szReaders));

                    SCardReader reader = new SCardReader(hContext);
                    reader.Connect(szReaders[0], SCardShareMode.Shared, SCardProtocol.T0 | SCardProtocol.T1);
                    Console.Out.WriteLine("Protocol: " + reader.ActiveProtocol);
                    Console.Out.WriteLine("ATR: " + Hex(reader.GetAttrib(SCardAttribute.AtrString)));

                    foreach (string apdu in args)
                    {
                        Console.Out.WriteLine(apdu + " -> " + Hex(reader.Transmit(Convert.FromHexString(apdu))));
                    }

                    reader.Disconnect(SCardReaderDisposition.Leave);
                }

                hContext.Release();
            }
            catch (SCardException e)
            {
                Console.Out.WriteLine(e);
            }
        }

        /// <summary>
        /// Writes bytes as hex pairs separated by spaces.
        /// </summary>
        static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace('-', ' ');
        }
    }
}
