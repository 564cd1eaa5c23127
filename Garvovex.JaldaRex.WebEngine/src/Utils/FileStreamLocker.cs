/*
 * Keeps one ReaderWriterLockSlim per full path. Each lock is created on first use and stored in a
 * dictionary guarded by its own monitor, and no entry is ever removed. Lock finds the lock for the
 * path and waits up to the timeout for read or write access. It then opens the file to match, runs
 * the action and releases the lock in finally. A write creates the folder and creates or empties
 * the file. A read of a missing file passes null to the action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Garvovex.JaldaRex.WebEngine.Utils
{
    /// <summary>
    /// Serialises access to files by path inside this process: readers share a path, a writer has
    /// it alone. The action gets the file opened for the requested access (a read of a missing
    /// file gets null).
    /// </summary>
    public class FileStreamLocker
    {
        private readonly Dictionary<string, ReaderWriterLockSlim> _locks = new Dictionary<string, ReaderWriterLockSlim>(StringComparer.OrdinalIgnoreCase);

        public void Lock(string path, FileAccess access, int timeoutMsec, Action<Stream> action)
        {
            ReaderWriterLockSlim pathLock;
            lock (_locks)
            {
                // Keys are full paths compared without regard to case, so "a.txt" and ".\A.TXT"
                // share one lock.
                var key = Path.GetFullPath(path);
                if (!_locks.TryGetValue(key, out pathLock))
                    _locks[key] = pathLock = new ReaderWriterLockSlim();
            }

            // Any access other than Read, ReadWrite included, takes the exclusive lock.
            var write = access != FileAccess.Read;
            var entered = write ? pathLock.TryEnterWriteLock(timeoutMsec) : pathLock.TryEnterReadLock(timeoutMsec);
            if (!entered)
                throw new TimeoutException($"The file {path} stayed locked for more than {timeoutMsec} ms.");
            try
            {
                if (write)
                {
                    var directory = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(directory))
                        Directory.CreateDirectory(directory);
                    // FileMode.Create empties an existing file before the action writes to it.
                    using (var stream = new FileStream(path, FileMode.Create, access, FileShare.None))
                        action(stream);
                }
                else if (System.IO.File.Exists(path))
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                        action(stream);
                }
                else
                {
                    action(null);
                }
            }
            finally
            {
                if (write) pathLock.ExitWriteLock();
                else pathLock.ExitReadLock();
            }
        }
    }
}
