using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;

namespace PCSC
{
    /// <summary>
    /// Represents the PC/SC resource manager context.
    /// </summary>
    /// <remarks>Use this class to establish the context used to access the PC/SC API.</remarks>
    public sealed class SCardContext : IDisposable
    {
        /// <summary>
        /// Zero means no context is established. Release and Dispose return the field to zero.
        /// </summary>
        private IntPtr _hContext = IntPtr.Zero;

        /// <summary>
        /// Initiates a new resource manager context.
        /// </summary>
        public SCardContext()
        {
        }

        /// <summary>
        /// Releases the resource manager context.
        /// </summary>
        ~SCardContext()
        {
            // The finalizer goes through Dispose, so a context that was never released explicitly
            // is still released when collected.
            Dispose();
        }

        /// <summary>
        /// Releases the resource manager context.
        /// </summary>
        public void Dispose()
        {
            // Any failure from Release is swallowed, so Dispose, and the finalizer through it,
            // never throws.
            try
            {
                if (_hContext != IntPtr.Zero)
                {
                    this.Release();
                }
                // Reached only when Release succeeded or no context was held. If Release throws,
                // the handle stays set.
                _hContext = IntPtr.Zero;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the handle to the resource manager context.
        /// </summary>
        public IntPtr Handle
        {
            get { return _hContext; }
        }

        /// <summary>
        /// Establishes the resource manager context.
        /// </summary>
        /// <param name="scope">Scope of the resource manager context.</param>
        public void Establish(SCardScope scope)
        {
            uint dwScope = (uint)scope;

            // The native call writes the new handle straight into the field through the ref
            // parameter.
            int retval = WinSCardAPI.SCardEstablishContext(
                dwScope, IntPtr.Zero, IntPtr.Zero, ref _hContext);

            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                // Only the system message text is kept. The numeric code is not stored on the
                // exception, so callers cannot branch on it.
                throw new SCardException(new Win32Exception(retval).Message);
            }
        }

        /// <summary>
        /// Releases an established resource manager context.
        /// </summary>
        public void Release()
        {
            int retval = WinSCardAPI.SCardReleaseContext(_hContext);

            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }

            // Cleared only after a successful release, so a failed release leaves the handle for a
            // later retry.
            _hContext = IntPtr.Zero;
        }

        /// <summary>
        /// Determines whether a resource manager context is still valid.
        /// </summary>
        /// <returns>True if the handle to the resource manager context is valid.</returns>
        /// <example>
        /// <code>
        /// using System;
        /// using System.Collections.Generic;
        /// using System.Text;
        /// using PCSC;
        /// 
        /// class Program
        /// {
        ///     static void Main()
        ///     {
        ///         // Define handles
        ///         SCardContext hContext;
        ///         bool isValid = false;
        /// 
        ///         // Establish context
        ///         hContext = new SCardContext();
        ///         hContext.Establish(SCardScope.System);
        /// 
        ///         // Check if context is valid
        ///         isValid = hContext.IsValid();
        /// 
        ///         // Release context
        ///         hContext.Release();
        ///     }
        /// }
        /// </code>
        /// </example>
        public bool IsValid()
        {
            // Validity check only. It neither establishes nor releases anything.
            int retval = WinSCardAPI.SCardIsValidContext(_hContext);

            switch (retval)
            {
                case WinSCardAPI.SCARD_S_SUCCESS: return true;
                // Only the Win32 invalid-handle code (6) maps to false. Every other failure code
                // throws.
                case WinSCardAPI.ERROR_INVALID_HANDLE: return false;
                default: throw new SCardException(new Win32Exception(retval).Message);
            }
        }

        /// <summary>
        /// Cancels all pending blocking requests on the SCardGetStatusChange function.
        /// </summary>
        public void Cancel()
        {
            int retval = WinSCardAPI.SCardCancel(_hContext);

            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }
        }

        /// <summary>
        /// Provides the list of readers curretly available on the system.
        /// </summary>
        /// <returns>Returns the names of the readers in each group</returns>
        /// <param name="groups">Names of the groups to list.</param>
        /// <example>
        /// <code>
        /// using System;
        /// using System.Collections.Generic;
        /// using System.Text;
        /// using PCSC;
        /// 
        /// class Program
        /// {
        ///     static void Main()
        ///     {
        ///         // Define handles
        ///         SCardContext hContext;
        ///         
        ///         try
        ///         {
        ///             // Establish context
        ///             hContext = new SCardContext();
        ///             hContext.Establish(SCardScope.User);
        /// 
        ///             // List readers
        ///             string[] szReaders=hContext.ListReaders(new string[] {"Group1",null});
        /// 
        ///             // Release context
        ///             hContext.Release();
        ///         }
        ///         catch (SCardException e)
        ///         {
        ///             Console.Out.WriteLine(e);
        ///         }
        ///     }
        /// }
        /// </code>
        /// </example>
        public string[] ListReaders(string[] groups=null)
        {
            // A null block asks the service for readers of every group.
            byte[] groupsBytes = null;

            // build the group block
            if (groups != null)
            {
                List<byte> b = new List<byte>();
                foreach (string group in groups)
                {
                    // Null, empty and whitespace-only group names are skipped, not sent.
                    if (group != null && group.Trim().Length>0)
                    {
                        byte[] gbytes = Encoding.Unicode.GetBytes(group);
                        b.AddRange(gbytes);
                        // Each name is closed by a UTF-16 zero character, two zero bytes.
                        b.Add(0);
                        b.Add(0);
                    }
                }
                b.Add(0);
                b.Add(0);
                // If every name was skipped, the block is a single zero character (two zero
                // bytes) rather than null.
                groupsBytes = b.ToArray();
            }

            // define the output
            int readersLength = 0;
            // The first call passes no buffer and only learns the required length, counted in
            // characters.
            int retval = WinSCardAPI.SCardListReaders(
                _hContext,
                groupsBytes,
                null,
                ref readersLength);

            // No readers is not an error here. It yields an empty array.
            if (retval == (int)SCardError.NoReadersAvailable)
            {
                return new string[0];
            }

            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }

            // The length is in characters, and CharSet.Auto binds the UTF-16 entry point, so each
            // character takes 2 bytes. For example, 20 characters need 40 bytes.
            byte[] readersBytes = new byte[readersLength*2];
            retval = WinSCardAPI.SCardListReaders(
                _hContext,
                groupsBytes,
                readersBytes,
                ref readersLength);

            // Checked again because readers can be removed between the two calls.
            if (retval == (int)SCardError.NoReadersAvailable)
            {
                return new string[0];
            }

            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }

            // The result is a multi-string: names separated by one zero character and closed by an
            // extra one. For example, "A\0B\0\0" splits into "A", "B", "" and "", and the loop
            // keeps only "A" and "B".
            string readersBuffer = Encoding.Unicode.GetString(readersBytes);
            string[] readersList = readersBuffer.Split((char)0);

            List<string> list = new List<string>();
            foreach (string reader in readersList)
            {
                // Drops the empty pieces left by the terminators, and any whitespace-only name.
                if (reader != null && reader.Trim().Length > 0)
                {
                    list.Add(reader);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// This function provides the list of reader groups to the calling application.
        /// </summary>
        /// <returns>Returns the list of groups</returns>
        /// <example>
        /// <code>
        /// using System;
        /// using System.Collections.Generic;
        /// using System.Text;
        /// using PCSC;
        /// 
        /// class Program
        /// {
        ///     static void Main()
        ///     {
        ///         string[] readerGroups;
        ///         SCardContext hContext = new SCardContext();
        ///         hContext.Establish(SCardScope.System);
        ///         
        ///         // Gets the list of reader groups.
        ///         readerGroups = hContext.ListReaderGroups();
        /// 
        ///         hContext.Release();
        ///     }
        /// }
        /// </code>
        /// </example>
        public string[] ListReaderGroups()
        {
            // Same two-call pattern as ListReaders: first learn the length in characters, then
            // fetch.
            int groupsLength = 0;
            int retval = WinSCardAPI.SCardListReaderGroups(
                _hContext,
                null,
                ref groupsLength);

            // Unlike ListReaders, there is no special case here. Any failure throws.
            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }

            // The length counts UTF-16 characters, so the buffer is twice that in bytes.
            byte[] groupsBytes = new byte[groupsLength*2];
            retval = WinSCardAPI.SCardListReaderGroups(
                _hContext,
                groupsBytes,
                ref groupsLength);

            if (retval != WinSCardAPI.SCARD_S_SUCCESS)
            {
                throw new SCardException(new Win32Exception(retval).Message);
            }

            string groupsBuffer = Encoding.Unicode.GetString(groupsBytes);
            // Same multi-string layout as the reader list. The empty pieces from the terminators
            // are dropped below.
            string[] groupsList = groupsBuffer.Split((char)0);

            List<string> list = new List<string>();
            foreach (string group in groupsList)
            {
                if (group != null && group.Trim().Length > 0)
                {
                    list.Add(group);
                }
            }

            return list.ToArray();
        }
    }
}
