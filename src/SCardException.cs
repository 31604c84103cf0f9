using System;

namespace PCSC
{
    /// <summary>
    /// Represents errors that occur during PCSC calls from PCSCWrapper library
    /// </summary>
    public class SCardException : System.Exception
    {
        /// <summary>
        /// Initiates a new instance of SCardException
        /// </summary>
        public SCardException()
            : base()
        {
        }

        /// <summary>
        /// Initiates a new instance of SCardException
        /// </summary>
        /// <param name="message">The message of this exception</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="message"/> is null</exception>
        public SCardException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initiates a new instance of SCardException
        /// </summary>
        /// <param name="message">The message of this exception</param>
        /// <param name="innerException">The exception that caused this exceptions</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="message"/> is null</exception>
        public SCardException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
