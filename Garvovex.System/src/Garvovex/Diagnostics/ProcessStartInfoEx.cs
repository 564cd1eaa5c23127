/*
 * Wraps a ProcessStartInfo and forwards most of its settings straight to it, while adding three
 * settings it lacks: a desktop name, a create-suspended flag and a WindowsIdentity to run as. The
 * wrapped instance is exposed internally through ProcessStartInfo so other code can hand it on,
 * and IsEnvironmentVariablesSet records whether the environment dictionary was ever reached.
 * Assigning AsUser rebuilds that dictionary from the new identity's environment block, which
 * GetEnvironmentBlock reads, and carries over any entries the caller had added or changed. The
 * desktop and suspended settings live only in this wrapper's fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Linq;
using Garvovex.Linq;

using Garvovex.Windows.Win32;

namespace Garvovex.Diagnostics
{
    /// <summary>
    ///  Allows you to add additional info for the Process.Start method
    /// </summary>
    public sealed class ProcessStartInfoEx
    {
        /// <summary>
        /// Holds every forwarded setting; each constructor creates it once and nothing here
        /// replaces it.
        /// </summary>
        private ProcessStartInfo processStartInfo;

        /// <summary>
        /// These three values are not written into processStartInfo anywhere in this class.
        /// </summary>
        private string desktop = null;
        private bool createSuspended = false;
        private WindowsIdentity asUser;

        public ProcessStartInfoEx()
        {
            processStartInfo = new ProcessStartInfo();
            IsEnvironmentVariablesSet = false;
        }

        public ProcessStartInfoEx(string fileName)
        {
            processStartInfo = new ProcessStartInfo(fileName);
            IsEnvironmentVariablesSet = false;
        }

        public ProcessStartInfoEx(string fileName, string arguments)
        {
            processStartInfo = new ProcessStartInfo(fileName, arguments);
            IsEnvironmentVariablesSet = false;
        }

        public string Arguments
        {
            get { return processStartInfo.Arguments; }
            set { processStartInfo.Arguments = value; }
        }

        public bool CreateNoWindow
        {
            get { return processStartInfo.CreateNoWindow; }
            set { processStartInfo.CreateNoWindow = value; }
        }

        public string Domain
        {
            get { return processStartInfo.Domain; }
            set { processStartInfo.Domain = value; }
        }

        /// <summary>
        /// Becomes true the first time EnvironmentVariables is read, including the read inside the
        /// AsUser setter, and is never reset to false.
        /// </summary>
        internal bool IsEnvironmentVariablesSet { get; private set; }

        /// <summary>
        /// Builds the environment of the given identity's token as a name-to-value dictionary. The
        /// native block is freed in the finally even when parsing throws, and a Win32Exception
        /// carries the last error when the block cannot be made.
        /// </summary>
        private static IDictionary<string, string> GetEnvironmentBlock(WindowsIdentity identity)
        {
            IntPtr envBlockPtr;
            if (!NativeMethods.CreateEnvironmentBlock(out envBlockPtr, identity.Token, false))
            {
                throw new Win32Exception();
            }
            try
            {
                // The block is a run of NUL-terminated UTF-16 strings ended by an extra NUL, so
                // the scan walks 2-byte units until two zeros sit side by side, leaving i at the
                // byte offset of the second zero.
                Int16 entry = Marshal.ReadInt16(envBlockPtr);
                Int16 nextEntry = Marshal.ReadInt16(envBlockPtr, 2);
                int i = 2;
                while (entry != 0 || nextEntry != 0)
                {
                    entry = nextEntry;
                    i += 2;
                    nextEntry = Marshal.ReadInt16(envBlockPtr, i);
                }

                // Example: for the block A=1 NUL NUL the scan stops with i at 8, so len is 9 and
                // len/2 gives 4 chars, A=1 plus its terminator; the final NUL is not copied.
                int len = i + 1;
                char[] environmentBlock = new char[len/2];

                Marshal.Copy(envBlockPtr, environmentBlock, 0, environmentBlock.Length);

                // Each NUL-separated piece becomes one entry, split at its first '=' so a value
                // may itself hold '='; a piece with no '=' becomes a key with an empty value.
                // ToDictionary throws ArgumentException if two pieces yield the same key.
                var environmentVariables =
                    environmentBlock
                        .Split('\0')
                        .Select(s => new string(s.ToArray()))
                        .Select(e =>
                        {
                            int idx = e.IndexOf('=');
                            return idx >= 0 ?
                                new { key = e.Substring(0, idx), value = e.Substring(idx + 1) } :
                                new { key = e, value = "" };
                        })
                        .ToDictionary(e => e.key, e => e.value);

                return environmentVariables;
            }
            finally
            {
                NativeMethods.DestroyEnvironmentBlock(envBlockPtr);
            }
        }

        /// <summary>
        /// Returns the live dictionary of the wrapped ProcessStartInfo, so edits through it land
        /// there directly; any read, even one that changes nothing, marks the variables as set.
        /// </summary>
        public StringDictionary EnvironmentVariables
        {
            get
            {
                IsEnvironmentVariablesSet = true;
                return processStartInfo.EnvironmentVariables;
            }
        }

        public bool ErrorDialog
        {
            get { return processStartInfo.ErrorDialog; }
            set { processStartInfo.ErrorDialog = value; }
        }

        public IntPtr ErrorDialogParentHandle
        {
            get { return processStartInfo.ErrorDialogParentHandle; }
            set { processStartInfo.ErrorDialogParentHandle = value; }
        }

        public string FileName
        {
            get { return processStartInfo.FileName; }
            set { processStartInfo.FileName = value; }
        }

        public bool LoadUserProfile
        {
            get { return processStartInfo.LoadUserProfile; }
            set { processStartInfo.LoadUserProfile = value; }
        }

        public SecureString Password
        {
            get { return processStartInfo.Password; }
            set { processStartInfo.Password = value; }
        }

        public bool RedirectStandardError
        {
            get { return processStartInfo.RedirectStandardError; }
            set { processStartInfo.RedirectStandardError = value; }
        }

        public bool RedirectStandardInput
        {
            get { return processStartInfo.RedirectStandardInput; }
            set { processStartInfo.RedirectStandardInput = value; }
        }

        public bool RedirectStandardOutput
        {
            get { return processStartInfo.RedirectStandardOutput; }
            set { processStartInfo.RedirectStandardOutput = value; }
        }

        public Encoding StandardErrorEncoding
        {
            get { return processStartInfo.StandardErrorEncoding; }
            set { processStartInfo.StandardErrorEncoding = value; }
        }

        public Encoding StandardOutputEncoding
        {
            get { return processStartInfo.StandardOutputEncoding; }
            set { processStartInfo.StandardOutputEncoding = value; }
        }

        public string UserName
        {
            get { return processStartInfo.UserName; }
            set { processStartInfo.UserName = value; }
        }

        public bool UseShellExecute
        {
            get { return processStartInfo.UseShellExecute; }
            set { processStartInfo.UseShellExecute = value; }
        }

        public string Verb
        {
            get { return processStartInfo.Verb; }
            set { processStartInfo.Verb = value; }
        }

        public string[] Verbs
        {
            get { return processStartInfo.Verbs; }
        }

        public ProcessWindowStyle WindowStyle
        {
            get { return processStartInfo.WindowStyle; }
            set { processStartInfo.WindowStyle = value; }
        }

        public string WorkingDirectory
        {
            get { return processStartInfo.WorkingDirectory; }
            set { processStartInfo.WorkingDirectory = value; }
        }

        /// <summary>
        /// Gives internal callers the wrapped instance itself, so the forwarded settings and
        /// environment edits made through this wrapper are already on it.
        /// </summary>
        internal ProcessStartInfo ProcessStartInfo
        {
            get { return processStartInfo; }
        }

        public string Desktop
        {
            get { return desktop; }
            set { desktop = value; }
        }

        public bool CreateSupended
        {
            get { return createSuspended; }
            set { createSuspended = value; }
        }

        /// <summary>
        /// A new identity swaps the environment over to that identity's block while keeping the
        /// caller's own edits; null stands for the current process environment, read from a fresh
        /// ProcessStartInfo.
        /// </summary>
        public WindowsIdentity AsUser
        {
            get { return asUser; }
            set
            {
                // Reassigning the value already held skips the rebuild and leaves the variables
                // untouched.
                if (asUser == value)
                {
                    return;
                }

                var oldUser = asUser;
                asUser = value;

                // The baseline is what the old identity would have started with, so anything in
                // the current variables that differs from it counts as a caller edit.
                var defaultVariables = oldUser != null ? GetEnvironmentBlock(oldUser) : new ProcessStartInfo().EnvironmentVariables.ToDictionary();
                var currentVariables = this.EnvironmentVariables;
                // The Where filter is lazy and runs only in the last loop, but its source
                // dictionary is built here, before Clear empties currentVariables, and it compares
                // against the baseline captured above.
                var addOrChangedVariables =
                    currentVariables.ToDictionary()
                        .Where(e => !defaultVariables.ContainsKey(e.Key) || !Equals(defaultVariables[e.Key], e.Value));

                var newVariables = asUser != null ? GetEnvironmentBlock(asUser) : new ProcessStartInfo().EnvironmentVariables.ToDictionary();
                // Example: baseline PATH=a, caller set PATH=b and added X=1, new block PATH=c and
                // TEMP=t; after both loops the result is PATH=b, X=1 and TEMP=t. A variable the
                // caller removed is not tracked, so it comes back if the new block has it.
                currentVariables.Clear();
                foreach (var entry in newVariables)
                {
                    currentVariables[entry.Key] = entry.Value;
                }

                foreach (var entry in addOrChangedVariables)
                {
                    currentVariables[entry.Key] = entry.Value;
                }
            }
        }
    }
}
