/*
 * Attaches the debugger of a running Visual Studio instance to a process by ID. InnerAttachTo
 * reads the VisualStudio.DTE.* class names from HKEY_CLASSES_ROOT, newest version first. For each
 * one, TryAttachToVisualStudio asks that instance's Debugger.LocalProcesses for the matching
 * process and calls Attach on it. Every COM call goes through ExecAndAvoidComExceptions, which
 * retries while the server reports it is busy. If no instance attaches, Debugger.Launch can be
 * used instead.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Garvovex.Diagnostics
{
	public static class DebuggerEx
	{
		/// <summary>
		/// Loops with no limit, sleeping 100 ms between tries, as long as the call fails with one
		/// of the two busy HRESULTs; any other COM error is rethrown to the caller.
		/// </summary>
		private static T ExecAndAvoidComExceptions<T>(Func<T> code)
		{
			while (true)
			{
				try
				{
					return code();
				}
				catch (COMException comException)
				{
					uint hResult = (uint)comException.HResult;

					// Check for "Call was rejected by callee" (0x80010001) and "RPC_E_SERVERCALL_RETRYLATER" (0x8001010A) exceptions.
					// We treat them as if the RPC call did not reach our end and retry.
					if (hResult == 0x80010001 || hResult == 0x8001010A)
					{
						Thread.Sleep(100);
						continue;
					}
					else
						throw;
				}
			}
		}

		/// <summary>
		/// Wraps the action in a function that returns null, so the same retry loop serves calls
		/// that have no result.
		/// </summary>
		private static void ExecAndAvoidComExceptions(Action code)
		{
			ExecAndAvoidComExceptions(() =>
			{
				code();
				return null as object;
			});
		}

		/// <summary>
		/// Returns true only after Attach succeeds; any exception along the way is caught, passed
		/// out through exception, and gives false. The nested finally blocks release each COM
		/// object in reverse order of acquisition.
		/// </summary>
		private static bool TryAttachToVisualStudio(int processId, string vsVersion, out Exception exception)
		{
			// Example, VisualStudio.DTE.15.0

			exception = null;

			try
			{
				dynamic debugger = ExecAndAvoidComExceptions(() => Marshal.GetActiveObject(vsVersion));

				if (debugger == null)              
					return false;

				try
				{
					dynamic dbg = ExecAndAvoidComExceptions(() => debugger.Debugger);

					if (dbg == null)
						return false;

					try
					{
						dynamic lclProcesses = ExecAndAvoidComExceptions(() => dbg.LocalProcesses);

						if (lclProcesses == null)
							return false;

						try
						{
							return ExecAndAvoidComExceptions(() =>
							{
								IEnumerable processes;

								// Avoid "System.InvalidCastException: Unable to cast object of type 'System.__ComObject' to type 'System.Collections.IEnumerable'" on attempt to attach to job       
								while (true)
								{
									try
									{
										processes = lclProcesses;

										break;
									}
									catch (InvalidCastException)
									{
										continue;
									}
								}

								foreach (dynamic proc in processes)
								{
									if (proc == null)
										continue;

									try
									{
										if (ExecAndAvoidComExceptions(() => proc.ProcessID != processId))
											continue;

										ExecAndAvoidComExceptions(() => proc.Attach());

										return true;
									}
									finally
									{
										// Runs for every enumerated process, including the one
										// that was attached to.
										Marshal.FinalReleaseComObject(proc);
									}
								}

								return false;
							});
						}
						finally
						{
							Marshal.FinalReleaseComObject(lclProcesses);
						}
					}
					finally
					{
						Marshal.FinalReleaseComObject(dbg);
					}
				}
				finally
				{
					Marshal.FinalReleaseComObject(debugger);
				}
			}
			catch (Exception ex)
			{
				exception = ex;

				return false;
			}
		}

		private static void InnerAttachTo(int processId, bool fallbackOnDebuggerLaunch, bool breakOnAttach)
		{
			var vsVersions =
				Registry.ClassesRoot.GetSubKeyNames()
				.Where(kn => kn.StartsWith("VisualStudio.DTE.", StringComparison.OrdinalIgnoreCase))
				.OrderByDescending(kn => new Version(kn.Substring("VisualStudio.DTE.".Length)));

			Exception exception;

			// Any stops at the first instance that attaches, so older versions are not tried after
			// a success.
			if (vsVersions.Any(vsVersion => TryAttachToVisualStudio(processId, vsVersion, out exception)))
			{
				if (breakOnAttach)
					Debugger.Break();

				return;
			}

			if (fallbackOnDebuggerLaunch)
				Debugger.Launch();
		}

		/// <summary>
		/// Calls to this method are compiled only into callers that define DEBUG.
		/// </summary>
		[Conditional("DEBUG")]
		public static void AttachToCurrent(bool fallbackOnDebuggerLaunch = false, bool breakOnAttach = false)
		{
			if (IsAttached)
				return;

			int processId;

			using (var proc = Process.GetCurrentProcess())
				processId = proc.Id;

			InnerAttachTo(processId, fallbackOnDebuggerLaunch, breakOnAttach);
		}

		[Conditional("DEBUG")]
		public static void AttachTo(int processId, bool fallbackOnDebuggerLaunch = false, bool breakOnAttach = false)
		{
			InnerAttachTo(processId, fallbackOnDebuggerLaunch, breakOnAttach);
		}

		public static bool IsAttached
		{
			get
			{
				return Debugger.IsAttached;
			}
		}
	}
}
