using Garvovex.Offloading;
using Garvovex.Windows.Win32;

namespace Engine.Navigator.IxroRa.Remote
{
	internal class IxroRaRemoteStartupCode : IComClientRemoteCode
	{
		private const bool DebugQvExe = false;

		/// <summary>
		/// Runs in the offloaded process before the application starts, turning off system error
		/// dialogs that would block it in a non-interactive session.
		/// </summary>
		public void Execute(IOffloadServer server)
		{
			//suppressing USER32 / explorer.exe interactions (in mode MTA ask to the COM Server) to let IxroRa operate normally in the background
			NativeMethods.SetErrorMode(NativeMethods.GetErrorMode() | SystemErrorMode.SEM_FAILCRITICALERRORS | SystemErrorMode.SEM_NOOPENFILEERRORBOX | SystemErrorMode.SEM_NOGPFAULTERRORBOX);
		}
	}
}
