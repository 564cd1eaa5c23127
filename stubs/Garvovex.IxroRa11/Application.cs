// Stands in for the IxroRa BI host's COM interop assembly: the type library's id, the Application
// coclass interface with its class, and the Global dispatch interface. The ids are this stand-in's
// own; the IxroRa navigator reads them to match a running or installed host to a version adapter.
// The class is a plain stand-in of the host program, made in process where COM isn't there: it opens
// documents from JSON files (see HostDocument.cs), shows each in an MDI child window of its main
// window (a window table of stubs/user32), and its process is a waiting child process of its own
// ("cat" on its input), which ends when the host quits or is killed or the program ends; its
// process handle is named to stubs/user32, which answers the program path of it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

[assembly: Guid("b1551278-a125-44bb-8226-5fab2dc88336")]

namespace Garvovex.IxroRa11
{
    /// <summary>
    /// The host application's main object.
    /// </summary>
    [Guid("fc9d5214-9568-4351-8e98-0bd82d3f033c")]
    public partial interface Global
    {
    }

    /// <summary>
    /// The coclass interface of the host application.
    /// </summary>
    [Guid("fc9d5214-9568-4351-8e98-0bd82d3f033c")]
    [CoClass(typeof(ApplicationClass))]
    public partial interface Application : Global
    {
    }

    /// <summary>
    /// The host application's class; its GUID is the class id the host registers when it runs.
    /// </summary>
    [Guid("7df7c353-fc21-43a8-89e6-00dd5d3a8a8a")]
    [ClassInterface(ClassInterfaceType.None)]
    public partial class ApplicationClass : Application
    {
        private const uint WS_EX_MDICHILD = 0x40;
        private readonly Process _process;
        private readonly IntPtr _mdiClient;
        private readonly List<HostDocument> _documents = new List<HostDocument>();

        public ApplicationClass()
        {
            _process = Process.Start(new ProcessStartInfo("cat") { UseShellExecute = false, RedirectStandardInput = true });
            SetProcessHandleId(_process.Handle, (uint)_process.Id);
            _mdiClient = CreateWindow("MDIClient", CreateWindow("IxroRaMain", IntPtr.Zero, 0), 0);
        }

        internal IntPtr CreateWindow(string className, IntPtr parent, uint extendedStyle)
        {
            var handle = CreateWindowExW(extendedStyle, className, null, 0, 0, 0, 0, 0, parent, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            SetWindowProcessId(handle, (uint)_process.Id);
            return handle;
        }

        internal void Close(HostDocument document)
        {
            lock (_documents)
                _documents.Remove(document);
            DestroyWindow(document.Window);
        }

        /// <summary>The document whose window is on top of the others.</summary>
        Doc Global.ActiveDocument()
        {
            var top = GetTopWindow(_mdiClient);
            lock (_documents)
                return HostObject.As<Doc>(_documents.FirstOrDefault(d => d.Window == top) ?? throw new InvalidOperationException("No document is open"));
        }

        Doc Global.OpenDocEx(string _DocName, short _AccessMode, bool _AllowDialog, string _UserName, string _Password, string _Serial, bool _NoData, bool _UseDocStartState)
        {
            var path = Uri.TryCreate(_DocName, UriKind.Absolute, out var uri) && uri.IsFile ? uri.LocalPath : _DocName;
            var document = new HostDocument(this, path, CreateWindow("MDIChild", _mdiClient, WS_EX_MDICHILD));
            lock (_documents)
                _documents.Add(document);
            return HostObject.As<Doc>(document);
        }

        int Global.GetProcessId() => _process.Id;

        bool Global.WaitForIdle(int _MilliSecTimeout) => true;

        void Global.Quit(int _ExitCode)
        {
            if (!_process.HasExited)
                _process.Kill();
        }

        bool Global.AvqInitServer(string _view, object _onRepaint) => throw new NotImplementedException();
        Doc Global.CreateDoc() => throw new NotImplementedException();
        IReport Global.CreateEmptyReport() => throw new NotImplementedException();
        int Global.DeleteEfsFiles(string _BundleFileName, string _EmbeddedFileMask) => throw new NotImplementedException();
        void Global.DisableCtlBrk() => throw new NotImplementedException();
        void Global.EnableCtlBrk() => throw new NotImplementedException();
        int Global.GetAffinity(int _CoreNo) => throw new NotImplementedException();
        int Global.GetCachePercentage() => throw new NotImplementedException();
        double Global.GetCommittedMemory() => throw new NotImplementedException();
        double Global.GetCpuMilliseconds() => throw new NotImplementedException();
        object Global.GetDocumentInfo(string _Path) => throw new NotImplementedException();
        IReturn13 Global.GetDocumentThumbNailEx(string _Path, string _EmbeddedFile) => throw new NotImplementedException();
        IReturn11 Global.GetEfsToc(string _BundleFileName, string _SearchMask) => throw new NotImplementedException();
        double Global.GetElapsedMilliseconds() => throw new NotImplementedException();
        IRect Global.GetEmptyRect() => throw new NotImplementedException();
        string Global.GetMajorVersionDate() => throw new NotImplementedException();
        IApplicationProperties Global.GetProperties() => throw new NotImplementedException();
        short Global.GetRunLevel() => throw new NotImplementedException();
        IArrayOfDocListEntry Global.GetServerDocList(string _Server) => throw new NotImplementedException();
        IColorAreaDef Global.GetSolidColorArea(short _Red, short _Green, short _Blue) => throw new NotImplementedException();
        double Global.GetTotalPhysicalMemory() => throw new NotImplementedException();
        IUserPreferences Global.GetUserPreferences() => throw new NotImplementedException();
        string Global.InputBox(string _Label, string _DefaultValue) => throw new NotImplementedException();
        string Global.InputBoxEx(string _Label, string _DefaultValue) => throw new NotImplementedException();
        bool Global.Launch(string _Application, string _Parameters) => throw new NotImplementedException();
        bool Global.LoadNewerDoc() => throw new NotImplementedException();
        int Global.MsgBox(string _str, int _Type) => throw new NotImplementedException();
        string Global.OSName() => throw new NotImplementedException();
        string Global.OSVersion() => throw new NotImplementedException();
        Doc Global.OpenDoc(string _DocName, string _UserName, string _Password, string _Serial) => throw new NotImplementedException();
        bool Global.PerformLef() => throw new NotImplementedException();
        bool Global.PerformRegistration() => throw new NotImplementedException();
        string Global.QTProduct() => throw new NotImplementedException();
        string Global.QvVersion() => throw new NotImplementedException();
        IReturn12 Global.ReadEfsFile(string _BundleFileName, string _EmbeddedFile) => throw new NotImplementedException();
        void Global.Refresh() => throw new NotImplementedException();
        int Global.RemoveAllBuffers() => throw new NotImplementedException();
        void Global.RevokeClassObjects() => throw new NotImplementedException();
        int Global.ScreenHeight() => throw new NotImplementedException();
        int Global.ScreenWidth() => throw new NotImplementedException();
        int Global.SetAffinity(int _CoreNo, int _Mode) => throw new NotImplementedException();
        void Global.SetCachePercentage(int _Percentage) => throw new NotImplementedException();
        void Global.SetProperties(IApplicationProperties _Properties) => throw new NotImplementedException();
        void Global.SetUserPreferences(IUserPreferences _Preferences) => throw new NotImplementedException();
        void Global.ShowBookmarksBar(int _Mode) => throw new NotImplementedException();
        void Global.ShowDesignBar(int _Mode) => throw new NotImplementedException();
        void Global.ShowMenuBar(int _Mode) => throw new NotImplementedException();
        void Global.ShowNavigationBar(int _Mode) => throw new NotImplementedException();
        bool Global.ShowSelectionWindow(bool _Show) => throw new NotImplementedException();
        void Global.ShowSheetsBar(int _Mode) => throw new NotImplementedException();
        void Global.ShowStandardBar(int _Mode) => throw new NotImplementedException();
        void Global.ShowStatusBar(bool _Show) => throw new NotImplementedException();
        void Global.Sleep(int _MilliSec) => throw new NotImplementedException();
        bool Global.WriteEfsFile(string _BundleFileName, string _EmbeddedFile, object _Content_ArrayOfByte) => throw new NotImplementedException();
        string Global.XmlUpdate(string _cmd) => throw new NotImplementedException();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowExW(uint exStyle, string className, string windowName, uint style, int x, int y, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr window);

        [DllImport("user32.dll")]
        private static extern IntPtr GetTopWindow(IntPtr window);

        [DllImport("user32.dll")]
        private static extern bool SetWindowProcessId(IntPtr window, uint processId);

        [DllImport("user32.dll")]
        private static extern bool SetProcessHandleId(IntPtr process, uint processId);
    }
}
