namespace System.Threading
{
    /// <summary>
    /// Provides a set of useful and safe extensions for <see cref="ReaderWriterLockSlim"/> class.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        /// <summary>
        /// Read synchronization method with result execution.
        /// </summary>
        /// <typeparam name="T">
        /// Result type.
        /// </typeparam>
        /// <param name="this">
        /// The reader writer lock slim instance.
        /// </param>
        /// <param name="code">
        /// Result function with execution code.
        /// </param>
        /// <returns>
        /// Result object.
        /// </returns>
        public static T Read<T>(this ReaderWriterLockSlim @this, Func<T> code)
        {
            // A null instance throws NullReferenceException rather than ArgumentNullException,
            // matching what an instance method call on null would do.
            if (@this == null)
            {
                throw new NullReferenceException();
            }

            // The re-entrancy shortcut below relies on the lock refusing recursion, so other
            // policies are rejected up front.
            if (@this.RecursionPolicy != LockRecursionPolicy.NoRecursion)
            {
                throw new NotSupportedException(nameof(@this.RecursionPolicy) + " not supported");
            }

            if (code == null)
            {
                throw new ArgumentNullException(nameof(code));
            }

            // A thread already holding the read or write lock runs the code directly; entering the
            // read lock again would throw under NoRecursion.
            if (@this.IsReadLockHeld || @this.IsWriteLockHeld)
            {
                return code();
            }

            @this.EnterReadLock();
            try
            {
                return code();
            }
            finally
            {
                @this.ExitReadLock();
            }
        }

        /// <summary>
        /// Read synchronization method.
        /// </summary>
        /// <param name="this">
        /// The reader writer lock slim instance.
        /// </param>
        /// <param name="code">
        /// Action with execution code.
        /// </param>
        public static void Read(this ReaderWriterLockSlim @this, Action code)
        {
            if (@this == null)
            {
                throw new NullReferenceException();
            }

            if (@this.RecursionPolicy != LockRecursionPolicy.NoRecursion)
            {
                throw new NotSupportedException(nameof(@this.RecursionPolicy) + " not supported");
            }

            if (code == null)
            {
                throw new ArgumentNullException(nameof(code));
            }

            // Delegates to the generic overload so the re-entrancy and release logic lives in one
            // place.
            @this.Read(() =>
            {
                code();
                return (object)null;
            });
        }

        /// <summary>
        /// Write synchronization method with result execution.
        /// </summary>
        /// <typeparam name="T">
        /// Result type.
        /// </typeparam>
        /// <param name="this">
        /// The reader writer lock slim instance.
        /// </param>
        /// <param name="code">
        /// Result function with execution code.
        /// </param>
        /// <returns>
        /// Result object.
        /// </returns>
        public static T Write<T>(this ReaderWriterLockSlim @this, Func<T> code)
        {
            if (@this == null)
            {
                throw new NullReferenceException();
            }

            if (@this.RecursionPolicy != LockRecursionPolicy.NoRecursion)
            {
                throw new NotSupportedException(nameof(@this.RecursionPolicy) + " not supported");
            }

            if (code == null)
            {
                throw new ArgumentNullException(nameof(code));
            }

            // Only a held write lock allows direct execution; a thread holding just a read lock
            // still calls EnterWriteLock, which throws under NoRecursion.
            if (@this.IsWriteLockHeld)
            {
                return code();
            }

            @this.EnterWriteLock();
            try
            {
                return code();
            }
            finally
            {
                @this.ExitWriteLock();
            }
        }

        /// <summary>
        /// Write synchronization method.
        /// </summary>
        /// <param name="this">
        /// The reader writer lock slim instance.
        /// </param>
        /// <param name="code">
        /// Action with execution code.
        /// </param>
        public static void Write(this ReaderWriterLockSlim @this, Action code)
        {
            if (@this == null)
            {
                throw new NullReferenceException();
            }

            if (@this.RecursionPolicy != LockRecursionPolicy.NoRecursion)
            {
                throw new NotSupportedException(nameof(@this.RecursionPolicy) + " not supported");
            }

            if (code == null)
            {
                throw new ArgumentNullException(nameof(code));
            }

            @this.Write(() =>
            {
                code();
                return (object)null;
            });
        }

        /// <summary>
        /// Upgradable synchronization method with result execution.
        /// </summary>
        /// <typeparam name="T">
        /// Result type.
        /// </typeparam>
        /// <param name="this">
        /// The reader writer lock slim instance.
        /// </param>
        /// <param name="code">
        /// Result function with execution code.
        /// </param>
        /// <returns>
        /// Result object.
        /// </returns>
        public static T Upgradable<T>(this ReaderWriterLockSlim @this, UpgradableCode<T> code)
        {
            // Holds the callback passed to the code so it can release the upgradeable lock early.
            ExitUpgradableLock exitLockFunc = null;

            if (@this == null)
            {
                throw new NullReferenceException();
            }

            if (@this.RecursionPolicy != LockRecursionPolicy.NoRecursion)
            {
                throw new NotSupportedException(nameof(@this.RecursionPolicy) + " not supported");
            }

            if (code == null)
            {
                throw new ArgumentNullException(nameof(code));
            }

            // Under an existing write lock the code gets a no-op release callback, since no
            // upgradeable lock was taken here.
            if (@this.IsWriteLockHeld)
            {
                return code(() => { });
            }

            @this.EnterUpgradeableReadLock();
            try
            {
                var func = code;
                if (exitLockFunc == null)
                {
                    // The release callback is allowed only after the code has taken the write or
                    // read lock itself; otherwise it throws SynchronizationLockException. Calling
                    // it while holding a read lock lets readers proceed without waiting on the
                    // upgradeable holder.
                    exitLockFunc = () =>
                    {
                        if (!@this.IsWriteLockHeld && !@this.IsReadLockHeld)
                        {
                            throw new SynchronizationLockException("Lock has not been upgraded");
                        }
                        @this.ExitUpgradeableReadLock();
                    };
                }
                return func(exitLockFunc);
            }
            finally
            {
                // Releases the upgradeable lock only if the code has not already released it
                // through the callback, so it is never exited twice.
                if (@this.IsUpgradeableReadLockHeld)
                {
                    @this.ExitUpgradeableReadLock();
                }
            }
        }

        /// <summary>
        /// Upgradable synchronization method.
        /// </summary>
        /// <param name="this">
        /// The reader writer lock slim instance.
        /// </param>
        /// <param name="code">
        /// Action with execution code.
        /// </param>
        public static void Upgradable(this ReaderWriterLockSlim @this, UpgradableCode code)
        {
            if (@this == null)
            {
                throw new NullReferenceException();
            }

            if (@this.RecursionPolicy != LockRecursionPolicy.NoRecursion)
            {
                throw new NotSupportedException(nameof(@this.RecursionPolicy) + " not supported");
            }

            if (code == null)
            {
                throw new ArgumentNullException(nameof(code));
            }

            @this.Upgradable(exitUpgradableLock =>
            {
                code(exitUpgradableLock);
                return (object)null;
            });
        }

        /// <summary>
        /// Checks the condition under an upgradeable lock, runs the write code under the write lock
        /// when needed, then downgrades to a read lock to produce the result.
        /// </summary>
        public static T ConditionWriteRead<T>(this ReaderWriterLockSlim @this, Func<bool> writeCondition, Action writeCode, Func<T> readCode) 
        {
            if (@this == null)
            {
                throw new NullReferenceException();
            }

            if (writeCondition == null)
            {
                throw new ArgumentNullException(nameof(writeCondition));
            }

            if (writeCode == null)
            {
                throw new ArgumentNullException(nameof(writeCode));
            }

            if (readCode == null)
            {
                throw new ArgumentNullException(nameof(readCode));
            }

            // Under an existing write lock everything runs inline, because no other lock can be
            // entered.
            if (@this.IsWriteLockHeld)
            {
                if (writeCondition())
                {
                    writeCode();
                }
                return readCode();
            }

            // True while this method still owns the upgradeable lock and must release it on
            // failure.
            var exitUpgreadableCodeCalled = true;

            @this.EnterUpgradeableReadLock();

            try
            {
                if (writeCondition())
                {
                    @this.Write(writeCode);
                }

                return @this.Read(() =>
                {
                    // The read lock is already held here, so dropping the upgradeable lock
                    // downgrades without a gap in which a writer could get in.
                    @this.ExitUpgradeableReadLock();
                    // From here the upgradeable lock is released, so the catch block must not exit
                    // it again.
                    exitUpgreadableCodeCalled = false;
                    return readCode();
                });
            }
            catch
            {
                // If the failure came after the downgrade, the upgradeable lock is already gone
                // and exiting it would throw.
                if (exitUpgreadableCodeCalled)
                {
                    @this.ExitUpgradeableReadLock();
                }
                throw;
            }
        }
    }
}
