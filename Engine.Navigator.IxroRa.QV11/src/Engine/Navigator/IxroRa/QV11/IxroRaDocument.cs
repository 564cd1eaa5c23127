/*
 * Drives one IxroRa application process and the single document open in it. It either attaches to
 * a running instance, or launches one and opens a document from a connection string, retrying once
 * when the failure carries a COM exception. After the document is found or opened,
 * InitializeDocument fills the shared concurrent dictionaries of sheets, sheet objects, fields and
 * variables, which the Get methods reuse and extend on demand. Document calls go through the COM
 * document held by the nested wrapper, with WaitForIdle after steps that change its state. Redraw
 * is switched off around window work, and the current filter sequence keys both the artifacts view
 * and the memoized user bookmarks.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using Engine.Navigator.SolriRex;
using Engine.Navigator.SolriRex.Cache;
using Engine.Navigator.SolriRex.Expressions;
using Engine.Navigator.SolriRex.SetAnalysis;
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV11.ClusterAPI;
using Engine.Navigator.IxroRa.QV11.Exceptions;
using Engine.Navigator.IxroRa.QV11.Expressions;
using Engine.Navigator.IxroRa.QV11.InternalModel;
using Engine.Navigator.IxroRa.Services;
using Engine.Navigator.IxroRa.Settings;
using NodaTime;
using Garvovex;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.IxroRa11;
using Garvovex.IxroRa11.ServerAPI;
using Garvovex.Reporting.Printers;
using Garvovex.Utils;
using Garvovex.Windows.Win32;
using Garvovex.Windows.Win32.HResult;
using Engine.Navigator.IxroRa.Extensions;
using NETDrawingImage = System.Drawing.Image;
using IxroRaConnectionType = Engine.Navigator.IxroRa.IxroRaConnectionType;

namespace Engine.Navigator.IxroRa.QV11
{
  /// <summary>
  /// Each instance owns the application process it works with: Close kills it, and the finalizer
  /// kills and disposes it. Most lookups strip the type prefix from an id before touching the
  /// dictionaries below, so prefixed and bare ids reach the same cached wrapper.
  /// </summary>
  internal class IxroRaDocument: IIxroRaDocument, IGarvovexDocument<IxroRaExpressions, IxroRaDocument, IxroRaField>, IGarvovexDocument
  {
    #region class IxroRaDocumentWrapper

    /// <summary>
    /// Pairs a COM document with its window handle and connection string, and caches the file name
    /// and the server-document flag on first read. After Close, Document returns null, so a closed
    /// wrapper must not be used for further document calls.
    /// </summary>
    private class IxroRaDocumentWrapper
    {
      private readonly Func<IxroRaConnectionString.LocalAndServerBuilder> _localAndServerBuilderFactory;
      private IxroRaConnectionString _connectionString;
      private Doc _doc;
      private readonly IntPtr _handle;
      private string _filename;
      /// <summary>
      /// Null until IsQvp is first read; the nullable lets a cached false be told apart from a
      /// value not yet fetched.
      /// </summary>
      private bool? _isQvp;
      /// <summary>
      /// Result of the last GetSheetObjectsCount call, passed into the next one; it holds
      /// int.MaxValue before any call.
      /// </summary>
      private int _previousCount = int.MaxValue;

      /// <summary>
      /// Used by OpenDoc with the caller's connection string. File name and server flag are not
      /// read until first asked for.
      /// </summary>
      public IxroRaDocumentWrapper(Doc doc, IxroRaConnectionString connectionString, IntPtr handle)
      {
        _doc = doc;
        _connectionString = connectionString;
        _handle = handle;
        _filename = null;
        _isQvp = null;
      }

      /// <summary>
      /// Used for documents found in an existing process: the connection string is derived from the
      /// open document through the builder factory before the other constructor runs.
      /// </summary>
      public IxroRaDocumentWrapper(Doc doc, IntPtr handle, Func<IxroRaConnectionString.LocalAndServerBuilder> localAndServerBuilderFactory)
        :this(doc, DocumentHelper.GetConnectionString(doc, localAndServerBuilderFactory), handle)
      {
        _localAndServerBuilderFactory = localAndServerBuilderFactory;
      }

      public IxroRaConnectionString ConnectionString
      {
        get
        {
          return _connectionString;
        }
      }

      public string Filename
      {
        get
        {
          // The null-coalescing assignment reads the file name from the document once. After
          // Close, a first read would dereference the null document.
          return _filename ?? (_filename = _doc.GetFilename());
        }
      }

      public bool IsQvp
      {
        get
        {
          // Same caching pattern: the first read stores the flag, and later reads take .Value of
          // the stored nullable.
          return (_isQvp ?? (_isQvp = _doc.IsQvpDocument())).Value;
        }
      }

      public Doc Document
      {
        get
        {
          return _doc;
        }
      }

      public IntPtr Handle
      {
        get
        {
          return _handle;
        }
      }

      public void Close()
      {
        // Interlocked.Exchange takes the document and leaves null in one step, so among concurrent
        // or repeated calls only the first closes and releases it; the others return at once.
        var doc = Interlocked.Exchange(ref _doc, null);
        
        if (doc == null)
        {
          return;
        }
        
        // The modified flag is cleared before CloseDoc, as GetIxroRaDocuments also does when it
        // discards a document. FinalReleaseComObject then drops every runtime-callable-wrapper
        // reference to the COM object.
        doc.SetModified(false);
        doc.CloseDoc();
        Marshal.FinalReleaseComObject(doc);
      }

      public ParallelQuery<SheetObject> GetSheetObjects()
      {
        return _doc.GetSheetObjects();
      }

      public int GetSheetObjectsCount()
      {
        // The count from the previous call is passed in, the new count is stored for the next
        // call, and the value of the assignment is returned.
        return _previousCount = _doc.GetSheetObjectsCount(_previousCount);
      }
    }

    #endregion

    #region class CacheProducer

    /// <summary>
    /// Builds a cache file for a source document inside a separate cache application rooted at
    /// cacheDir, using a temporary layout file under tmpDir. The static helpers create and delete
    /// the temporary directories and read the result into memory. GenerateCache calls them in that
    /// order.
    /// </summary>
    internal class CacheProducer
    {
      // from IxroRaServerStrategy
      private const string IxroraServerProtocol = "qvp://";

      private readonly string cacheDir;
      private readonly Doc qvDoc;
      private readonly string qvFilename;
      private readonly string tmpDir;

      public CacheProducer(string tmpDir, string cacheDir, string qvFilename, Doc qvDoc)
      {
        this.tmpDir = tmpDir;
        this.cacheDir = cacheDir;
        this.qvFilename = qvFilename;
        this.qvDoc = qvDoc;
      }

      /// <summary>
      /// The steps run in a fixed order: capture the source's previous file format, create an empty
      /// cache document, produce a layout file from the source, import it, update from the source,
      /// save, then read the cache id. A missing piece throws rather than returning the empty id.
      /// </summary>
      public string CreateFile()
      {
        // returns CacheID.To serve in NP side
        string cacheId = "";

        // creates a path within tmpDir for layout file
        string tmpLayoutFile = Path.Combine(tmpDir, Path.GetRandomFileName());

        // check if the qvDoc come from QVS
        bool isQvp = qvDoc.IsQvpDocument();
        // Read before any layout work, so the cache can later be saved in the same format as the
        // source.
        int qvPreviousFileFormat = qvDoc.GetProperties().PreviousFileFormat;

        var cacheGlobal = new Cache.CacheGlobal(cacheDir);
        // CreateDoc is reached through the Global interface. The result must also implement
        // ICacheDoc, and when the cast yields null an exception is thrown.
        var cacheQvDoc = ((Global)cacheGlobal).CreateDoc();

        Cache.ICacheDoc cacheDoc = cacheQvDoc as Cache.ICacheDoc;

        if (cacheDoc == null)
          throw new Exception("Unexpected: cast (qDoc as ICacheDoc) is null.");

        // Server documents have their layout written by the cache document itself. Local ones
        // export it from the source and then wait up to 30 seconds for the source application to
        // go idle before File.Exists checks for the file.
        if (isQvp)
          cacheDoc.CreateLayoutFile(tmpLayoutFile, qvDoc);
        else
        {
          qvDoc.ExportLayoutFile(tmpLayoutFile, "", "");
          ((Global) qvDoc.GetApplication()).WaitForIdle(30000);
        }

        // The layout file's existence is the only success check after export; when it is absent
        // the method throws.
        if (File.Exists(tmpLayoutFile))
        {
          cacheQvDoc.ImportLayoutFile(tmpLayoutFile);

          cacheDoc.UpdateLayoutFile(qvDoc);

          // If the cache was was in "qvpVersionNumber" with value 3870 and it was resigned in IxroRaServer 
          // to be loaded in the PCG, the IxroRaServer is modifying the variable PreviousFileFormat in the cache
          // to be equals to 5. This value will be missmatched to the raw version with it is opened later. 
          // Any change in the Layout will cause an acces violation in the doc.SaveAs. Apparently, the PreviousFileFormat
          // will shown the same value of the file format preserved.
          // WORKAROUND: Save the cache with the value of the resource QV
          cacheQvDoc.SaveAs(qvFilename, (short) qvPreviousFileFormat);

          // Read Cache Id
          // GetCacheFileName (without access violation exception)
          cacheId = cacheDoc.CacheFile;
        }
        else
        {
          throw new Exception("Unexpected: layout file was not exported.");
        }

        return cacheId;
      }

      /// <summary>
      /// Creates a directory with a random name under the system temp path and returns its full
      /// path; each call yields a different directory.
      /// </summary>
      public static string getTempDir()
      {
        string tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        Directory.CreateDirectory(tempDir);

        return tempDir;
      }

      /// <summary>
      /// Deletes depth first: files, then each subdirectory recursively, then the directory itself,
      /// because DirectoryInfo.Delete without the recursive flag throws on a non-empty directory. A
      /// missing directory throws from GetFiles.
      /// </summary>
      public static void rmDir(string dirName)
      {
        var di = new DirectoryInfo(dirName);

        foreach (FileInfo fi in di.GetFiles())
        {
          fi.Delete();
        }

        foreach (DirectoryInfo di2 in di.GetDirectories())
        {
          rmDir(di2.FullName);
        }

        di.Delete();
      }

      /// <summary>
      /// Reads the file into a buffer sized to the stream length; FileMode.Open throws if the file
      /// does not exist.
      /// </summary>
      public static byte[] file2Bytes(string fileName)
      {
        byte[] filebytes = new byte[0];
        using (var fs = new FileStream(fileName, FileMode.Open))
        {
          filebytes = new byte[fs.Length];
          fs.Read(filebytes, 0, filebytes.Length);
        }
        return filebytes;
      }
    }

    #endregion

    /// <summary>
    /// Passed to each found-document wrapper so it can derive a connection string, and called by
    /// OpenDoc to rebuild cluster connection strings.
    /// </summary>
    private readonly Func<IxroRaConnectionString.LocalAndServerBuilder> _getLocalAndServerBuilder;
    /// <summary>
    /// Caches of wrapper objects keyed by id. The Get methods and CacheSheetsAndSheetsObjects fill
    /// them lazily, and ResetCaches empties them together. Entries go in through GetOrAdd, so
    /// threads racing on one id end up sharing a single instance.
    /// </summary>
    private readonly ConcurrentDictionary<string, IxroRaField> _fields = new ConcurrentDictionary<string,IxroRaField>();
    private readonly ConcurrentDictionary<string, IxroRaVariable> _variables = new ConcurrentDictionary<string,IxroRaVariable>();
    private readonly ConcurrentDictionary<string, IxroRaSheet> _sheets = new ConcurrentDictionary<string, IxroRaSheet>();
    private readonly ConcurrentDictionary<string, IxroRaSheetObject> _sheetObjects = new ConcurrentDictionary<string,IxroRaSheetObject>();
    /// <summary>
    /// Memoizes bookmarks created with filters, keyed by the filter sequence current at creation,
    /// so repeating the same selection state reuses one bookmark. DeleteBookmark leaves such
    /// bookmarks in place.
    /// </summary>
    private readonly GarvovexBookmarkCache<IxroRaBookmark.CacheableReference> _usrBookmarkCache = new GarvovexBookmarkCache<IxroRaBookmark.CacheableReference>(128);
    /// <summary>
    /// _usrBookmarks maps user bookmark names to wrappers; _docBookmarks maps normalized document
    /// bookmark ids to wrappers.
    /// </summary>
    private readonly ConcurrentDictionary<string, IxroRaBookmark> _usrBookmarks = new ConcurrentDictionary<string, IxroRaBookmark>();
    private readonly ConcurrentDictionary<string, IxroRaBookmark> _docBookmarks = new ConcurrentDictionary<string,IxroRaBookmark>();
    private readonly ConcurrentDictionary<string, IxroRaReport> _reports = new ConcurrentDictionary<string, IxroRaReport>();
    private readonly ConcurrentDictionary<string, IxroRaGroup> _groups = new ConcurrentDictionary<string, IxroRaGroup>();
    private readonly IxroRaDocumentWrapper _doc;
    private readonly Global _global;
    /// <summary>
    /// _handle and _qvPath are computed lazily and cleared by ResetCaches. _handle reads _global,
    /// so it must not be read before a public constructor has set the application.
    /// </summary>
    private readonly IReadProperty<IntPtr> _handle;
    /// <summary>
    /// _paint turns window redraw off and back on around graphical work. _cacheDictionaries
    /// pre-fills the sheet and sheet object dictionaries when it begins, and GetSheets and
    /// GetSheetObjects serve only from the dictionaries while its Count is not zero.
    /// </summary>
    private readonly ToggleOption _paint;
    private readonly ToggleOption _cacheDictionaries;
    private readonly IReadProperty<string> _qvPath;
    /// <summary>
    /// Hashes of the bookmark name lists last read from the document. Zero means nothing has been
    /// read yet, and ResetCaches sets both back to zero.
    /// </summary>
    private int _usrBookmarksHashCode = 0;
    private int _docBookmarksHashCode = 0;
    private readonly IxroRaVisibilityManager _visibilityManager;
    private readonly NPLog _log;
    private readonly Process _process;
    /// <summary>
    /// Selection state applied so far. ClearSelections and ApplyBookmark replace it, and it keys
    /// both the artifacts view and the user bookmark cache. It stays null until the first
    /// ClearSelections.
    /// </summary>
    private FilterSequence _currentFilterSequence;
    private readonly IGarvovexArtifactsCache _artifactsCache;
    /// <summary>
    /// Artifacts view reused while it stays valid for the current filter sequence and last update
    /// instant; see Artifacts.
    /// </summary>
    private IGarvovexArtifactsView _currentArtifactsView;
    private readonly IReadProperty<Instant> _lastUpdateInstant;
    /// <summary>
    /// Watches the application window for blocking dialogs; ExecuteCodeWithDialogs runs code
    /// outside this watch.
    /// </summary>
    private readonly IDisposableIxroRaWindowMonitorHandle _windowMonitorHandle;

    /// <summary>
    /// Raises the pool's minimum worker threads once per process to min(max(m*P, 2m), W), where m
    /// is the current minimum, P the processor count and W = max(m, maxWorkers/P). The m*P/2 term
    /// never wins, as it never exceeds m*P. Example: m=8, P=8 and a maximum of 32767 give W=4095
    /// and a new minimum of 64. The result is never below m, and the I/O minimum is passed back
    /// unchanged.
    /// </summary>
    static IxroRaDocument()
    {
      int minThreadsWorker;
      int minThreadsIo;
      ThreadPool.GetMinThreads(out minThreadsWorker, out minThreadsIo);

      int maxThreadsWorker;
      int maxThreadsIo;
      ThreadPool.GetMaxThreads(out maxThreadsWorker, out maxThreadsIo);

      int maxWorkers = Math.Max(minThreadsWorker, maxThreadsWorker / Environment.ProcessorCount);
      minThreadsWorker = Math.Max(Math.Max(Math.Min(minThreadsWorker * (Environment.ProcessorCount), maxWorkers), Math.Min(minThreadsWorker * Environment.ProcessorCount / 2, maxWorkers)), Math.Min(minThreadsWorker * 2, maxWorkers));

      ThreadPool.SetMinThreads(minThreadsWorker, minThreadsIo);
    }

    /// <summary>
    /// Launches an application and returns it once a window exists and both its process and the
    /// application report idle. It returns null when loading yields no Global, when the window
    /// handle is still zero after a one-second pause, or when no process is found. Printer and
    /// settings defaults are written before the launch.
    /// </summary>
    private static Global NewGlobal(string ixroRaApplicationPath)
    {
      FixDefaultSettings();
      var global = IxroRaBaseFactory.LoadIxroRa(ixroRaApplicationPath, "/nosecurity", Constants.CoClassType.GUID, -1) as Global;
      if (global == null)
      {
        return null;
      }

      Thread.Sleep(1000);

      IntPtr handle = global.GetWindowHandle();
      if (handle == IntPtr.Zero)
      {
        return null;
      }

      using (var currentProcess = global.GetProcess())
      {
        if (currentProcess == null)
        {
          return null;
        }

        // Waits up to 10 seconds for the process's input loop to go idle. The process object is
        // disposed after the wait, and the application's own idle wait follows.
        currentProcess.WaitForInputIdle(10000);
      }

      global.WaitForIdle(10000);

      return global;
    }

    /// <summary>
    /// Makes sure a default printer exists and that the shared settings carry the default values.
    /// If no default printer is set, SetPcxPrinterAsDefault is tried first. If that fails or still
    /// leaves none, the first installed printer is tried; with no printers installed, null is
    /// passed and any failure is ignored.
    /// </summary>
    private static void FixDefaultSettings()
    {
      if (Printers.DefaultPrinterName == null)
      {
        bool qvSetDefaultPrinterSucceeded;
        try
        {
          using (var printer = new GarvovexPdfPrinter())
            qvSetDefaultPrinterSucceeded = printer.SetPcxPrinterAsDefault();
        }
        catch
        {
          qvSetDefaultPrinterSucceeded = false;
        }
        if (!qvSetDefaultPrinterSucceeded || Printers.DefaultPrinterName == null)
        {
          var firstInstalledPrinterName = Printers.InstalledPrinterNames.FirstOrDefault();
          try
          {
            Printers.SetDefaultPrinter(firstInstalledPrinterName);
          }
          catch
          {
          }
        }
      }

      try
      {
        // The reload, apply and save sequence runs inside one Lock call. An IOException from it is
        // ignored, and the launch continues with whatever settings are stored.
        IxroRaSettings.Default.Lock(() =>
        {
          // Required to avoid concurrency conflicts in setting IxroRaSettings logic when launching MULTIPLE IxroRa instances at the same time
          IxroRaSettings.Default.Reload();

          foreach (var defaultSetting in Constants.DefaultSettings)
          {
            IxroRaSettings.Default.SetDefaultSetting(defaultSetting);
          }

          // Required to avoid concurrency conflicts in setting IxroRaSettings logic when launching MULTIPLE IxroRa instances at the same time
          IxroRaSettings.Default.Save();
        });
      }
      catch (IOException)
      {
      }
    }

    /// <summary>
    /// Shared set-up for the public constructors. It builds lazy properties and toggles that read
    /// _global, _process and _doc only when first used, so the public constructors must assign
    /// those fields before anything triggers them. The logger created here is named with -1, and
    /// the public constructors replace it once the process is known.
    /// </summary>
    private IxroRaDocument(Func<IxroRaConnectionString.LocalAndServerBuilder> getLocalAndServerBuilder, IIxroRaArtifactsCachePool artifactsCachePool, IIxroRaWindowMonitor windowMonitor)
    {
      _log = NPLogManager.GetLogger(string.Format(CultureInfo.InvariantCulture, "{0}.[{1:0}]", typeof(IxroRaDocument).FullName, -1));
      _visibilityManager = new IxroRaVisibilityManager(this);
      _getLocalAndServerBuilder = getLocalAndServerBuilder;
      _handle = CachingProperty.New(new CachingProperty.GetFunc<IntPtr>(() => _global.GetWindowHandle()));
      _qvPath = CachingProperty.New(new CachingProperty.GetFunc<string>(() => _process.GetMainModuleFilename()));
      // Begin action: when its temporary argument is true it first waits up to 30 seconds for
      // idle, then sends WM_SETREDRAW false to the application window. End action: turns redraw
      // back on and forces an immediate repaint of the window and all its children.
      _paint = new ToggleOption((bool temporary) =>
      {
        if (temporary)
        {
          WaitForIdle(30000);
        }

        NativeMethods.SendMessageWMSetDraw(_handle.Value, false);
      }, () =>
      {
        NativeMethods.SendMessageWMSetDraw(_handle.Value, true);
        const RedrawWindowFlags RDW_UPDATENOW = RedrawWindowFlags.Invalidate | RedrawWindowFlags.InternalPaint | RedrawWindowFlags.AllChildren | RedrawWindowFlags.UpdateNow | RedrawWindowFlags.EraseNow;
        NativeMethods.RedrawWindow(_handle.Value, IntPtr.Zero, IntPtr.Zero, RDW_UPDATENOW);
      });
      // The begin action fills the sheet and sheet object dictionaries, and there is no end
      // action. While this toggle is active, GetSheets and GetSheetObjects read only the
      // dictionaries.
      _cacheDictionaries = new ToggleOption(() =>
      {
        CacheSheetsAndSheetsObjects();
      }, null);

      // Offset between the document's UTC and local reload times, captured by the closure below.
      // It is computed on the first read and kept for the life of the object, so ResetCache forces
      // a fresh Now evaluation but not a fresh offset.
      double? reloadUtcOffset = null;
      _lastUpdateInstant = IxroRaCachingProperty.New(new CachingProperty.GetFunc<Instant>(() =>
      {
        if (reloadUtcOffset != null)
        {
          // Now(0) is evaluated in the document and shifted by the offset, in day units. With
          // local reload time two hours ahead of UTC the offset is -2/24, about -0.0833, so a Now
          // of 45000.5 becomes 45000.4167 before conversion to a UTC Instant.
          double qvTicksWithoutOffset = ((double) Evaluate(ctx => ctx.Now(0))) + reloadUtcOffset.GetValueOrDefault();
          return Instant.FromDateTimeUtc(qvTicksWithoutOffset.ToIxroRaDateTime(DateTimeKind.Utc));
        }
        
        IDocumentProperties docProperties = _doc.Document.GetProperties();
        try
        {
          // First read only: the offset comes from the document properties, and then the same
          // shifted Now computation runs.
          reloadUtcOffset = docProperties.UtcLastReloadTime - docProperties.LastReloadTime;
          double qvTicksWithoutOffset = ((double) Evaluate(ctx => ctx.Now(0))) + reloadUtcOffset.GetValueOrDefault();
          return Instant.FromDateTimeUtc(qvTicksWithoutOffset.ToIxroRaDateTime(DateTimeKind.Utc));
        }
        finally
        {
          // The in-process stand-in host's properties are no COM object to release.
          if (Marshal.IsComObject(docProperties))
            Marshal.ReleaseComObject(docProperties);
        }
      }));
    }

    /// <summary>
    /// This constructor does not assert the calling thread is the same at the current one
    /// because Autofac use singles so it can be created from another thread during bootstrap.
    /// </summary>
    public IxroRaDocument(Global global, Func<IxroRaConnectionString.LocalAndServerBuilder> getLocalAndServerBuilder, IIxroRaArtifactsCachePool artifactsCachePool, IIxroRaWindowMonitor windowMonitor):
      this(getLocalAndServerBuilder, artifactsCachePool, windowMonitor)
    {
      // Attaches to an already running application instead of launching one. The process is read
      // before the first idle wait because WaitForIdle kills that process when the wait hangs.
      _global = global;
      _process = _global.GetProcess();
      WaitForIdle(10000);

      // Dialog monitoring starts before any document window is inspected.
      _windowMonitorHandle = windowMonitor.MonitorWindowBlockingDialogs(_global.GetWindow(), 10000);
      // A document is adopted only when exactly one valid document window remains after
      // GetIxroRaDocuments, which itself closes windows with no document and documents whose data
      // source is not valid. With none or several, _doc stays null, IsValid returns false and
      // InitializeDocument does nothing.
      Doc qvDoc = _global.GetActiveDocumentOrDefault();
      if (qvDoc == null)
      {
        _doc = null;
      }
      else
      {
        IxroRaDocumentWrapper[] qvDocs = GetIxroRaDocuments();
        _doc = qvDocs.Length == 1 ? qvDocs[0] : null;
      }

      // The logger name includes the process id and, when a document was adopted, its connection
      // string in executive format; if GetLogger returns null, the type logger is used.
      _log = (_doc != null
        ? NPLogManager.GetLogger(string.Format(CultureInfo.InvariantCulture, "{0}.[{1:0}]::{2}", typeof(IxroRaDocument).FullName, _global.GetProcessId(true), _doc.ConnectionString.ToString(ConnectionStringFormat.ConnectionStringFormatExecutive)))
        : NPLogManager.GetLogger(string.Format(CultureInfo.InvariantCulture, "{0}.[{1:0}]", typeof(IxroRaDocument).FullName, _global.GetProcessId(true)))) ?? NPLogManager.GetLogger(typeof(IxroRaDocument));

      // Without a document the pool is still asked for a cache, keyed by a null connection string,
      // so _artifactsCache is set in both cases.
      _artifactsCache = _doc != null
        ? artifactsCachePool.GetOrAdd(_doc.ConnectionString)
        : artifactsCachePool.GetOrAdd((IxroRaConnectionString) null);
      InitializeDocument();
      WaitForIdle(10000);

      _process.GetCpuUsageSinceLastCall(false);
      _windowMonitorHandle.RestoreDefaultCheckSpeed();
    }

    /// <summary>
    /// This constructor does not assert the calling thread is the same at the current one
    /// because Autofac use singles so it can be created from another thread during bootstrap.
    /// </summary>
    public IxroRaDocument(string ixroRaApplicationPath, IxroRaConnectionString connectionString, CancellationToken cancellationToken, Func<IxroRaConnectionString.LocalAndServerBuilder> getLocalAndServerBuilder, IIxroRaArtifactsCachePool artifactsCachePool, IIxroRaWindowMonitor windowMonitor):
      this(getLocalAndServerBuilder, artifactsCachePool, windowMonitor)
    {
      // An already cancelled token throws before any process is launched.
      if (cancellationToken.IsCancellationRequested)
      {
        _log.Debug("IxroRa navigator creation canceled.");
        cancellationToken.ThrowIfCancellationRequested();
      }

      // Keeps the logger from the private constructor so a failed attempt can return to it before
      // retrying.
      var hostLog = _log;
      // At most two attempts, each launching a fresh application, closing its documents and
      // opening connectionString.
      for (int i = 1; i <= 2; i++)
      {
        try
        {
          // _process must be set before WaitForIdle, which kills it when the wait hangs; a null
          // process throws FailedToOpenIxroRa.
          _global = NewGlobal(ixroRaApplicationPath);
          _process = _global.GetProcess();
          if (_process == null)
          {
            throw ExceptionManager.FailedToOpenIxroRa();
          }
          _log = (NPLogManager.GetLogger(string.Format(CultureInfo.InvariantCulture, "{0}.[{1:0}]", typeof(IxroRaDocument).FullName, _process.Id)));
          WaitForIdle(10000);

          try
          {
            if (cancellationToken.IsCancellationRequested)
            {
              _log.Debug("IxroRa navigator creation canceled during instance startup.");
              cancellationToken.ThrowIfCancellationRequested();
            }

            _windowMonitorHandle = windowMonitor.MonitorWindowBlockingDialogs(_global.GetWindow(), 10000);
            // Every document already open in the new instance is closed first, so the document
            // opened next is the one this object works with.
            CloseAllDocuments();
            if (cancellationToken.IsCancellationRequested)
            {
              _log.Debug("IxroRa navigator creation canceled during instance setup.");
              cancellationToken.ThrowIfCancellationRequested();
            }

            _doc = OpenDoc(connectionString);
            if (cancellationToken.IsCancellationRequested)
            {
              _log.Debug("IxroRa navigator creation canceled during document opening.");
              cancellationToken.ThrowIfCancellationRequested();
            }

            _log = (NPLogManager.GetLogger(string.Format(CultureInfo.InvariantCulture, "{0}.[{1:0}]::{2}", typeof(IxroRaDocument).FullName, _process.Id, _doc.ConnectionString.ToString(ConnectionStringFormat.ConnectionStringFormatExecutive))));
            _artifactsCache = artifactsCachePool.GetOrAdd(_doc.ConnectionString);
          }
          catch (OperationCanceledException thrownException)
          {
            // If navigator initialization fails or QVW fails to open kill the window because we don't want Management Console administrator to handle it
            // the way it is.
            // Management Console will mark the connection as disabled until it will retry to start the QVW according to connection's retry wait time.
            // Example: QVS can crash on QVW open creating a zombie instance that Management Console doesn't recognize and will keep
            // trying opening the QVW ignoring the innter opened but failed instance and raising way more exceptions than expectd.
            // Here instead if the QVW fails to open, the innermost zombie instance will be closed as well causing Managment Console
            // to reattempt to open the QVW according the retry wait time without raising excessive amount of exceptions
            ExceptionExtensions.SwallowExceptions(_process.Kill);
            // The cancellation exception then reaches the outer catch, which rethrows it without
            // retrying unless its chain contains a COM exception.
            thrownException.Rethrow();
            throw;
          }

          // From here until InitializeDocument returns, a cancellation request kills the process
          // at once. The registration is disposed in the finally block, so cancellation after
          // start-up has no effect.
          CancellationTokenRegistration cancellationRegistration = cancellationToken.Register(() =>
          {
            // If navigator initialization fails or QVW fails to open kill the window because we don't want Management Console administrator to handle it
            // the way it is.
            // Management Console will mark the connection as disabled until it will retry to start the QVW according to connection's retry wait time.
            // Example: QVS can crash on QVW open creating a zombie instance that Management Console doesn't recognize and will keep
            // trying opening the QVW ignoring the innter opened but failed instance and raising way more exceptions than expectd.
            // Here instead if the QVW fails to open, the innermost zombie instance will be closed as well causing Managment Console
            // to reattempt to open the QVW according the retry wait time without raising excessive amount of exceptions
            ExceptionExtensions.SwallowExceptions(_process.Kill);
          });
          try
          {
            InitializeDocument();
            WaitForIdle(10000);
          }
          catch (Exception thrownException)
          {
            // A failure while cancellation is pending is reported as OperationCanceledException
            // wrapping the original error; other failures are rethrown unchanged.
            if (cancellationToken.IsCancellationRequested)
            {
              _log.Debug("IxroRa navigator creation canceled during document initialization.");
              throw new OperationCanceledException(thrownException.Message, thrownException, cancellationToken);
            }
            thrownException.Rethrow();
          }
          finally
          {
            cancellationRegistration.Dispose();
          }
        }
        catch (Exception ex)
        {
          // The retry test is ex.OfType<COMException>().Any(). The first attempt retries only when
          // that yields a COM exception; otherwise, and on every second-attempt failure, the
          // simplified exception is thrown.
          if (i >= 2 || !ex.OfType<COMException>().Any())
          {
            throw ex.SimplifyException();
          }

          _log.Debug("IxroRa startup failed due to unexpected exception. Retrying.", ex.SimplifyException());

          // Before retrying, the logger, caches and lazy properties are reset, and Dispose(false)
          // stops monitoring, kills the process if it is still running and disposes it. The fields
          // are then cleared so the next attempt starts from nothing.
          _log = hostLog;
          ResetCaches();
          Dispose(false);
          _doc = null;
          _process = null;
          _global = null;
          continue;
        }
        break;
      }

      _process.GetCpuUsageSinceLastCall(false);
      _windowMonitorHandle.RestoreDefaultCheckSpeed();
    }

    /// <summary>
    /// This constructor does not assert the calling thread is the same at the current one
    /// because Autofac use singles so it can be created from another thread during bootstrap.
    /// </summary>
    public IxroRaDocument(string ixroRaApplicationPath, IxroRaConnectionString connectionString, Func<IxroRaConnectionString.LocalAndServerBuilder> getLocalAndServerBuilder, IIxroRaArtifactsCachePool artifactsCachePool, IIxroRaWindowMonitor windowMonitor):
      this(ixroRaApplicationPath, connectionString, CancellationToken.None, getLocalAndServerBuilder, artifactsCachePool, windowMonitor)
    {
    }

    /// <summary>
    /// Clear all bookmarks and dictionaries.
    /// </summary>
    private void ResetCaches()
    {
      // Also resets the cached window handle, executable path, visibility state and last update
      // instant. Both bookmark hash codes go back to zero, so the next bookmark listing re-exports
      // from the document.
      _handle.ResetCache();
      _qvPath.ResetCache();
      _fields.Clear();
      _variables.Clear();
      _sheets.Clear();
      _sheetObjects.Clear();

      // A failure clearing the user bookmark cache is logged and ignored, so the remaining caches
      // are still cleared.
      try
      {
        _usrBookmarkCache.ClearAll();
      }
      catch (Exception ex)
      {
        _log.Debug("Support user bookmarks deletion failed.", ex);
      }
      _usrBookmarks.Clear();
      _usrBookmarksHashCode = 0;
      _docBookmarks.Clear();
      _docBookmarksHashCode = 0;
      _reports.Clear();
      _groups.Clear();
      _visibilityManager.Reset();
      _lastUpdateInstant.ResetCache();
    }

    ~IxroRaDocument()
    {
      // Finalizer path: Close runs with finalizing true, which suppresses logging, and the process
      // object is disposed after the kill.
      Dispose(true);
    }

    private void Dispose(bool finalizing)
    {
      Close(finalizing);
      
      if (_process != null)
      {
        _process.Dispose();
      }
    }

    private IxroRaDocumentWrapper Document
    {
      get
      {
        return _doc;
      }
    }

    public DateTime StartupTimestamp
    {
      get;
      private set;
    }

    /// <summary>
    /// Prepares a newly opened document: waits for idle, maximizes the window, then, with redraw
    /// off and the sheet dictionaries pre-filled, measures DPI, sets up the visibility variable,
    /// initializes and hides every sheet and object, unlocks fields, refreshes, hides, clears
    /// selections and caches the last update instant. It returns at once when no document was
    /// found.
    /// </summary>
    private void InitializeDocument()
    {
      if (Document == null)
      {
        return;
      }

      WaitForIdle(30000);
      MaximizeApplication();
      WaitForIdle(30000);
      ExecuteGraphicalCode(status =>
      {
        Stopwatch tsw = Stopwatch.StartNew();
        _cacheDictionaries.Toggle(() =>
        {
          Log.DebugFormat("Pre-Caching time: {0}", tsw.ElapsedMilliseconds);

          Stopwatch sw = Stopwatch.StartNew();
          // DPI comes from a PNG export of the active sheet: the smaller of its horizontal and
          // vertical resolution, rounded. Resolutions of 96 and 120 give 96.
          using (Stream image = Document.Document.ActiveSheet().ExportImage("png"))
          {
            status.Restore();
            using (NETDrawingImage theImage = NETDrawingImage.FromStream(image))
            {
              Dpi = (int) Math.Round(Math.Min(theImage.HorizontalResolution, theImage.VerticalResolution));
            }
          }
          Log.DebugFormat("Exporting time: {0}", sw.ElapsedMilliseconds);

          sw.Restart();
          // Visibility control prefers an existing NP_SHOW variable, then a newly created one
          // (CreateVariable returns null for server and cluster connections), and finally the
          // ErrorMode variable.
          VisibilityManager.Variable = GetVariable("NP_SHOW") ?? CreateVariable("NP_SHOW") ?? GetVariable("ErrorMode");
          VisibilityManager.RestoreOriginalVisibility();
          Log.DebugFormat("Variable creation time: {0}", sw.ElapsedMilliseconds);

          sw.Restart();
          // Three independent jobs run on long-running tasks and all must finish before the
          // refresh: initialize and hide every sheet and sheet object, unlock all, and clear
          // OneAndOnlyOne on every field.
          Task.WaitAll(
            Task.Factory.StartNew(() =>
            {
              // GetSheets and GetSheetObjects read the pre-filled dictionaries here because the
              // _cacheDictionaries toggle is active.
              GetSheets().Cast<IxroRaObject>().Concat(GetSheetObjects().Cast<IxroRaObject>())
                .ForAll(o =>
                {
                  o.InitializeObject();
                  ((IGraphicalObject) o).Show = false;
                });

              // Debug only: sums the per-object get and set timings of the relationship
              // properties. DefaultIfEmpty(null) makes Aggregate return null instead of throwing
              // when there are no objects.
              if (Log.IsDebugEnabled)
              {
                long elapsedCachingTime = sw.ElapsedMilliseconds;
                var aggregatedTimes = GetSheets().Cast<IxroRaObject>().Concat(GetSheetObjects().Cast<IxroRaObject>()).Select(o =>
                {
                  var sheetObject = o as IParent;
                  var graphical = o as IChild;
                  var container = o as IContainer;

                  var activeSheetObjectElapsedTime = container != null ? container.ActiveSheetObject.ElaspedGetMilliseconds + container.ActiveSheetObject.ElaspedSetMilliseconds : 0;
                  var childrenElapsedTime = sheetObject != null ? sheetObject.Children.ElaspedGetMilliseconds + sheetObject.Children.ElaspedSetMilliseconds : 0;
                  var allChildrenElapsedTime = sheetObject != null ? sheetObject.AllChildren.ElaspedGetMilliseconds + sheetObject.AllChildren.ElaspedSetMilliseconds : 0;
                  var allParentsElapsedTime = graphical != null ? graphical.AllParents.ElaspedGetMilliseconds + graphical.AllParents.ElaspedSetMilliseconds : 0;
                  var parentsElapsedTime = graphical != null ? graphical.Parents.ElaspedGetMilliseconds + graphical.Parents.ElaspedSetMilliseconds : 0;

                  return new {otherProperties = activeSheetObjectElapsedTime, parents = parentsElapsedTime, children = childrenElapsedTime, allParents = allParentsElapsedTime, allChildren = allChildrenElapsedTime};
                }).DefaultIfEmpty(null).Aggregate((a, b) => new {otherProperties = a.otherProperties + b.otherProperties, parents = a.parents + b.parents, children = a.children + b.children, allParents = a.allParents + b.allParents, allChildren = a.allChildren + b.allChildren});
                Log.DebugFormat("Caching time: {0}", elapsedCachingTime);

                if (aggregatedTimes != null)
                {
                  // Sums are in milliseconds, multiplied by 1000 for microseconds and divided by
                  // the processor count; for example, 12 ms on 4 processors logs 3000.
                  Log.DebugFormat("InitStatus caching time (us): {0}", (long) ((aggregatedTimes.otherProperties * 1000.0) / Environment.ProcessorCount));
                  Log.DebugFormat("Parents caching time (us): {0}", (long) ((aggregatedTimes.parents * 1000.0) / Environment.ProcessorCount));
                  Log.DebugFormat("Children caching time (us): {0}", (long) ((aggregatedTimes.children * 1000.0) / Environment.ProcessorCount));
                  Log.DebugFormat("AllParents caching time (us): {0}", (long) ((aggregatedTimes.allParents * 1000.0) / Environment.ProcessorCount));
                  Log.DebugFormat("AllChildren caching time (us): {0}", (long) ((aggregatedTimes.allChildren * 1000.0) / Environment.ProcessorCount));
                }
              }
            }, TaskCreationOptions.LongRunning),
            Task.Factory.StartNew(() => Document.Document.UnlockAll(null), TaskCreationOptions.LongRunning),
            Task.Factory.StartNew(() =>
            {
              GetFields().ForAll(f => { f.OneAndOnlyOne = false; });
            }, TaskCreationOptions.LongRunning)
          );

          sw.Restart();
          // Runs the deep create, recall and remove bookmark refresh only after all three parallel
          // jobs have completed.
          ForceRefresh(true);
          Log.DebugFormat("Updating COM time: {0}", sw.ElapsedMilliseconds);

          sw.Restart();
          VisibilityManager.HideAllObjects();
          Log.DebugFormat("Hiding time: {0}", sw.ElapsedMilliseconds);

          sw.Restart();
          // Clearing selections also starts a new filter sequence, so after initialization the
          // sequence is empty rather than null.
          ClearSelections();
          Log.DebugFormat("Clearing selections time: {0}", sw.ElapsedMilliseconds);

          sw.Restart();
          _lastUpdateInstant.ResetCache(); // Not actually required, but just in case.
          // The instant is computed now, after the refresh and clearing, so later reads return the
          // cached value until a reset.
          _lastUpdateInstant.CacheInitialValue();
          Log.DebugFormat("Caching of last reload Instant time: {0}", sw.ElapsedMilliseconds);
        });
        Log.DebugFormat("Total time: {0}", tsw.ElapsedMilliseconds);
      });
    }

    public int Dpi
    {
      get;
      private set;
    }

    public string QVPath
    {
      get
      {
        return _qvPath.Value;
      }
    }

    public IxroRaConnectionString ConnectionString
    {
      get
      {
        // For an opened document this is the string passed to the constructor, so for a cluster
        // connection it is not the resolved server form.
        return _doc.ConnectionString;
      }
    }

    public Filter Filter
    {
      get
      {
        // A new empty filter on every read.
        return new Filter(null);
      }
    }

    public IntPtr ApplicationWindowHandle
    {
      get
      {
        return _handle.Value;
      }
    }

    public IntPtr WindowHandle
    {
      get
      {
        return _doc.Handle;
      }
    }

    public NPLog Log
    {
      get
      {
        return _log;
      }
    }

    public Process Process
    {
      get
      {
        return _process;
      }
    }

    public IGarvovexArtifactsView Artifacts
    {
      get
      {
        // Reading this property evaluates the cached last update instant. The current view is
        // reused while IsValid holds for the current filter sequence and that instant; otherwise
        // the old view is released to the cache and a view for the new key is fetched.
        Instant lastUpdateInstant = GetLastUpdateInstant();
        if (_currentArtifactsView != null && _currentArtifactsView.IsValid(_currentFilterSequence, lastUpdateInstant))
        {
          return _currentArtifactsView;
        }

        _artifactsCache.Release(ref _currentArtifactsView);
        return _currentArtifactsView = _artifactsCache.GetOrAdd(_currentFilterSequence, lastUpdateInstant);
      }
    }

    /// <summary>
    /// Finds the documents open in the application by bringing each document window to the top and
    /// reading the then-active document. Windows without a document get WM_CLOSE, and documents
    /// whose data source is not valid are closed. The rest are wrapped with connection strings
    /// derived from the document. The scan runs inside the application's lock with redraw off.
    /// </summary>
    private IxroRaDocumentWrapper[] GetIxroRaDocuments()
    {
      return _global.Locked<IxroRaDocumentWrapper[]>(() =>
      {
        IEnumerable<IntPtr> handles = _global.GetDocumentWindowHandles();

        // Drawing is hidden because handles is a cached list and IxroRa post message sets visibility per window for unknown reasons
        Dictionary<IntPtr, Doc> values = _paint.Toggle(() =>
        {
          Dictionary<IntPtr, Doc> values2 = new Dictionary<IntPtr, Doc>();
          foreach (var handle in handles)
          {
            // A window that cannot be brought to the top stops the whole scan, because the active
            // document read next would not belong to that handle.
            if (!NativeMethods.BringWindowToTop(handle))
            {
              throw new InvalidOperationException("IxroRa is unresponding");
            }
            Doc qvDoc = _global.GetActiveDocumentOrDefault();
            if (qvDoc == null)
            {
              NativeMethods.SendMessageWMClose(handle);
            }            
            else if (!qvDoc.IsValidDataSource())
            {
              // App probably closed manually by the user, discard it.
              qvDoc.SetModified(false);
              qvDoc.CloseDoc();
            }
            else
            {
              // Dictionary.Add throws if the handle list contains the same handle twice.
              values2.Add(handle, qvDoc);
            }
          }
          return values2;
        });
        return values.Select(docAndHandle => new IxroRaDocumentWrapper(docAndHandle.Value, docAndHandle.Key, _getLocalAndServerBuilder)).ToArray();
      });
    }

    /// <summary>
    /// force clears the cache so the instant is recomputed from a fresh Now evaluation, while the
    /// stored offset is kept. Elapsed time is logged in both cases.
    /// </summary>
    public Instant GetLastUpdateInstant(bool force = false)
    {
      Stopwatch stopwatch = Stopwatch.StartNew();
      try
      {
        if (force)
        {
          _lastUpdateInstant.ResetCache();
        }

        return _lastUpdateInstant.Value;
      }
      finally
      {
        int elapsedMilliseconds = stopwatch.Elapsed.Milliseconds;
        _log.DebugFormat("Reading a {1} last update instant took {0} us", elapsedMilliseconds * 1000, force ? "forced" : "cached");
      }
    }

    /// <summary>
    /// Closes every document the scan returns; the scan itself has already closed windows without a
    /// document and documents with invalid data sources.
    /// </summary>
    private void CloseAllDocuments()
    {
      IxroRaDocumentWrapper[] qvDocs = GetIxroRaDocuments();
      foreach (IxroRaDocumentWrapper qvDoc in qvDocs)
      {
        qvDoc.Close();
      }
    }

    /// <summary>
    /// Opens the document named by the connection string and returns it wrapped with the caller's
    /// connection string. Cluster strings are first resolved to a server URI, local paths are
    /// checked to exist, and server URIs get the OnDemandReporting parameter plus, when an identity
    /// is set, a ticket.
    /// </summary>
    private IxroRaDocumentWrapper OpenDoc(IxroRaConnectionString connectionString)
    {
      var workingConnectionString = connectionString;
      string documentPath = workingConnectionString.GetDocumentPath();
      string username = workingConnectionString.Username ?? "";
      // A password is sent only when a user name is given; otherwise both are empty strings.
      string password = !string.IsNullOrEmpty(username) ? workingConnectionString.Password ?? "" : "";
      if (workingConnectionString.GetConnectionType() == IxroRaConnectionType.Cluster)
      {
        QmsServer qmsServer;
        try
        {
          // The cluster's management URL selects a server for the document, and a new connection
          // string is built from that server's URI with the original document path and identity.
          // Any failure here is reported as the web server not being found.
          qmsServer = new QmsServer(workingConnectionString.GetQmsUrl(), QmsServer.Mode.Ntlm);
          IxroRaConnectionString.LocalAndServerBuilder builder = _getLocalAndServerBuilder();
          builder.DocumentPath = new UriBuilder(qmsServer.SelectServer(workingConnectionString.GetClusterId(), documentPath)) {Path = workingConnectionString.GetDocumentPath()}.Uri.ToIxroRaUriString();
          builder.Identity = workingConnectionString.Identity;
          workingConnectionString = builder.GetConnectionString();
          documentPath = workingConnectionString.DocumentPath;
        }
        catch (Exception ex)
        {
          throw ExceptionManager.IxroRaWebServerNotFound(connectionString, ex);
        }
      }

      IxroRaServer ixroraServer = null;

      Func<Doc> openFunc;
      
      // Dispatches on the working string, so after cluster resolution the rebuilt string's own
      // type decides the path; any type other than local or server throws.
      switch (workingConnectionString.GetConnectionType())
      {
        case IxroRaConnectionType.Local:
          IxroRaConnectionStringDiagnoser.CheckLocalFileExists(connectionString);
          openFunc = () => _global.OpenDocEx(documentPath, 0, false, username, password, "", false, false);
          break;
        case IxroRaConnectionType.Server:
          Uri documentUrl;
          Uri serverUrl;
          try
          {
            documentUrl = new Uri(documentPath);
            serverUrl = workingConnectionString.GetServerUrl();
            // URI and server construction errors are reported as an invalid document path,
            // carrying the caller's connection string.
            ixroraServer = new IxroRaServer(serverUrl);
          }
          catch (Exception ex)
          {
            throw ExceptionManager.InvalidDocumentPath(connectionString, ex);
          }
          // The URI is rebuilt inside the open function, so each attempt keeps the document's
          // existing query parameters, sets OnDemandReporting to 1 and asks the server for a new
          // ticket.
          openFunc = () =>
          {
            var builder = new UriBuilder(documentUrl);
            NameValueCollection collection = HttpUtility.ParseQueryString(builder.Query);
            collection["OnDemandReporting"] = "1";
            if (!String.IsNullOrWhiteSpace(workingConnectionString.Identity))
            {
              collection["ticket"] = ixroraServer.GetTicket(workingConnectionString.Identity, workingConnectionString.OptionalIdentityGroups);
            }
            builder.Query = collection.ToString();
            string uri = builder.Uri.ToIxroRaUriString();
            return _global.OpenDocEx(uri, 0, false, username, password, "", false, false);
          };
          break;
        default:
          throw ExceptionManager.InvalidConnectionType();
      }

      try
      {
        int tryNumber = 0;
        Doc qvDoc;
        // openFunc runs up to three times (tryNumber 0, 1 and 2), with a one-second pause and an
        // idle wait between attempts. A third null result throws InvalidOperationOrAccessDenied.
        while (true)
        {
          qvDoc = openFunc();
          if (qvDoc != null)
          {
            break;
          }

          if (tryNumber >= 2)
          {
            throw ExceptionManager.InvalidOperationOrAccessDenied(connectionString, null);
          }

          Thread.Sleep(1000);
          WaitForIdle(10000);
          tryNumber++;
        }
        // The window handle is read from the opened document, and the wrapper keeps the caller's
        // connection string rather than the resolved one.
        return new IxroRaDocumentWrapper(qvDoc, connectionString, qvDoc.GetWindowHandle());
      }
      finally
      {
        // The server client is used only for tickets during the open attempts, so it is disposed
        // whether opening succeeds or throws.
        if (ixroraServer != null)
        {
          ixroraServer.Dispose();
        }
      }
    }

    private T GetObject<T>(ConcurrentDictionary<string, T> objects, string objectId, Func<T> getObject) where T: IxroRaObject
    {
      // Overload for factories that do not need the id.
      return GetObject(objects, objectId, id => getObject());
    }

    /// <summary>
    /// Returns the cached object for objectId, or builds one and adds it. A null result is not
    /// cached, so a later call tries again. If two threads build the same id, GetOrAdd keeps the
    /// first stored instance and both receive it; the other built object is dropped.
    /// </summary>
    private T GetObject<T>(ConcurrentDictionary<string, T> objects, string objectId, Func<string, T> getObject) where T: IxroRaObject
    {
      T item;
      if (objects.TryGetValue(objectId, out item))
      {
        return item;
      }
      
      item = getObject(objectId);
      if (item == null)
      {
        return null;
      }
      
      // Locking is useless as GetOrAdd() is internally locking.
      return objects.GetOrAdd(objectId, item);
    }

    /// <summary>
    /// Cuts the prefix off when objectId starts with it and otherwise returns the id unchanged;
    /// objectId must not be null.
    /// </summary>
    private string GetQvObjectId(string objectId, string prefix)
    {
      if (!objectId.StartsWith(prefix))
      {
        return objectId;
      }
      return objectId.Substring(prefix.Length);
    }

    /// <summary>
    /// Stops dialog monitoring, clears the user bookmark cache if the application is still alive,
    /// then calls Kill(true) on the process unless it has exited. A failure while clearing is
    /// logged only when not finalizing.
    /// </summary>
    private void Close(bool finalizing)
    {
      _windowMonitorHandle.TryDispose();

      if (_global == null)
      {
        return;
      }

      // If IxroRa interactions after this point generates problems we require add additional checks.
      if (_global.IsAlive())
      {
        try
        {
          _usrBookmarkCache.ClearAll();
        }
        catch (Exception ex)
        {
          if (!finalizing && _log != null)
          {
            _log.Debug("Support user bookmarks deletion failed.", ex);
          }
        }
      }

      if (_process == null || _process.GetHasExitedEx())
      {
        return;
      }

      _process.Kill(true);
    }

    public void Close()
    {
      Close(false);
    }

    /// <summary>
    /// False when the attaching constructor found no single valid document.
    /// </summary>
    public bool IsValid()
    {
      return _doc != null;
    }

    /// <summary>
    /// Counts the application as idle only after five consecutive true results from its own wait,
    /// each call given a slice of at most 10 ms, and polls until timeout milliseconds have passed;
    /// any false resets the count. Example: timeout 10000 gives 10 ms slices, and true, true, false
    /// followed by five trues returns true. The do-while makes at least one call even for timeout
    /// 0.
    /// </summary>
    public bool WaitForIdle(int timeout = 0)
    {
      if (timeout < 0)
      {
        throw new ArgumentOutOfRangeException("timeout");
      }
      timeout = Math.Max(0, timeout);
      int miniTimeout = Math.Min(timeout, 10);
      bool result = false;
      // Set the outer timeout bigger than the one to wait for because QV own WaitForIdle(timeout) doesn't work with big number of executions
      int taskIdx = Task.WaitAny(Task.Run(() =>
      {
        Stopwatch sw = Stopwatch.StartNew();
        int counter = 0;
        bool isIdle;
        do
        {
          isIdle = _global.WaitForIdle(miniTimeout);
          if (isIdle)
          {
            counter++;
            // Require 5 consecutive executions of _global.WaitForIdle(10) returning true 
            // because reports are sometimes throwing exceptions due to massive numbers off selections results
            if (counter == 5)
            {
              result = true;
              break;
            }
            continue;
          }

          counter = 0;
        } while (sw.ElapsedMilliseconds <= timeout);
        // When the time runs out, the last poll's result is returned, so a run ending on a true
        // after fewer than five in a row still returns true.
        result = isIdle;
      }),
      Task.Delay(timeout + 5000));

      // The polling task races a delay of timeout plus five seconds. If the delay wins, the
      // process is killed and a COM exception with the ServerDied HRESULT is thrown, so the final
      // return is never reached.
      if (taskIdx == 0)
      {
        return result;
      }

      // If task didn't finish by timeout, throw an exception. We require this because navigators are non-recoverable objects.
      _process.Kill();
      Marshal.ThrowExceptionForHR((int) Error.ServerDied);
      return false;
    }

    public bool WaitForIdle(TimeSpan timeout)
    {
      // Clamps the span to int.MaxValue milliseconds; a negative span still throws from the int
      // overload.
      return WaitForIdle((int) (timeout.TotalMilliseconds < int.MaxValue ? timeout.TotalMilliseconds : int.MaxValue));
    }

    public int SheetWidth()
    {
      return _doc.Document.SheetWidth();
    }

    public int SheetHeight()
    {
      return _doc.Document.SheetHeight();
    }

    public void Activate()
    {
      _doc.Document.Activate();
    }

    public void PrintReport(string reportId, string printerName)
    {
      _doc.Document.PrintReport(reportId, printerName, false);
    }

    public void ClearSelections()
    {
      // Clears every selection and starts a new empty filter sequence, which changes the key used
      // for artifacts and for the bookmark cache.
      _doc.Document.ClearAll(true, "");
      _currentFilterSequence = new FilterSequence(null);
    }

    public IxroRaObject GetObject(string objectId)
    {
      // Only ids of the form letter, backslash, rest, with at least three characters, are
      // accepted; anything else returns null.
      if (objectId == null || objectId.Length < 3 || objectId[1] != '\\')
      {
        return null;
      }
      // The leading letter, compared case-insensitively, picks the kind. Any other letter tries
      // sheet object, sheet, field, variable, group, report and bookmark in that order and returns
      // the first non-null result.
      Func<string, IxroRaObject> GetInstance = objId =>
      {
        switch (char.ToUpperInvariant(objId[0]))
        {
          case 'B':
            return GetBookmark(objId);
          case 'F':
            return GetField(objId);
          case 'G':
            return GetGroup(objId);
          case 'R':
            return GetReport(objId);
          case 'S':
            return GetSheet(objId);
          case 'O':
            return GetSheetObject(objId);
          case 'V':
            return GetVariable(objId);
          default:
            IxroRaObject ret = GetSheetObject(objId);
            ret = ret ?? GetSheet(objId);
            ret = ret ?? GetField(objId);
            ret = ret ?? GetVariable(objId);
            ret = ret ?? GetGroup(objId);
            ret = ret ?? GetReport(objId);
            ret = ret ?? GetBookmark(objId);
            return ret;
        }
      };

      IxroRaObject qvObj = GetInstance(objectId);

      if (qvObj != null)
      {
        return qvObj;
      }

      // When no object matches, each dot-separated prefix is tried, shortest first, and the first
      // one whose child list contains the full id is returned. For O\x.y.z the prefixes tried are
      // O\x and then O\x.y; an id without dots has no prefixes and returns null.
      string[] idParts = objectId.Split('.');
      IEnumerable<string> parentIds = Enumerable.Range(1, idParts.Length - 1).Select(i => string.Join(".", idParts, 0, i));

      foreach (string parentId in parentIds)
      {
        qvObj = GetInstance(parentId);

        if (qvObj != null && qvObj.GetChildObjects().Contains(objectId))
        {
          return qvObj;
        }
      }
      return null;
    }

    public IxroRaGroup GetGroup(string groupId)
    {
      // A missing group returns null and is not cached, so a later call asks the document again.
      groupId = GetQvObjectId(groupId, IxroRa.Constants.GroupIdPrefix);
      return GetObject(_groups, groupId, () =>
      {
        Group ixroraGroup = _doc.Document.GetGroup(groupId);
        if (ixroraGroup == null)
        {
          return null;
        }

        return new IxroRaGroup(this, groupId, ixroraGroup);
      });
    }

    public IxroRaBookmark GetBookmark(string bookmarkId)
    {
      // Searches in order: the user dictionary by key, user bookmarks by ObjectId, then by
      // IxroRaObjectId, the document dictionary, then document bookmarks by ObjectId,
      // IxroRaObjectId and PartialIxroRaObjectId, all compared ordinally. Each list search calls
      // GetBookmarks or GetDocumentBookmarks again, and either may re-export.
      bookmarkId = GetQvObjectId(bookmarkId, IxroRa.Constants.BookmarkIdPrefix);
      IxroRaBookmark cached;

      if ((_usrBookmarks.TryGetValue(bookmarkId, out cached)
        || (cached = GetBookmarks().FirstOrDefault(bmk =>
        {
          return bmk.ObjectId.Equals(bookmarkId, StringComparison.Ordinal);
        })) != null
        || (cached = GetBookmarks().FirstOrDefault(bmk =>
        {
          return bmk.IxroRaObjectId.Equals(bookmarkId, StringComparison.Ordinal);
        })) != null))
      {
        return cached;
      }

      if ((_docBookmarks.TryGetValue(bookmarkId, out cached)
        || (cached = GetDocumentBookmarks().FirstOrDefault(bmk =>
        {
          return bmk.ObjectId.Equals(bookmarkId, StringComparison.Ordinal);
        })) != null
        || (cached = GetDocumentBookmarks().FirstOrDefault(bmk =>
        {
          return bmk.IxroRaObjectId.Equals(bookmarkId, StringComparison.Ordinal);
        })) != null
        || (cached = GetDocumentBookmarks().FirstOrDefault(bmk =>
        {
          return bmk.PartialIxroRaObjectId.Equals(bookmarkId, StringComparison.Ordinal);
        })) != null))
      {
        return cached;
      }

      // As a last step, document and server ids are fetched directly. The result is kept only when
      // the returned bookmark has exactly the normalized id, and it is then cached under that id;
      // other locations return null.
      string qvBookmarkId = bookmarkId.NormalizeIxroRaObjectLocation();
      switch (qvBookmarkId.GetIxroRaObjectLocation())
      {
        case IxroRaObjectLocation.Document:
        case IxroRaObjectLocation.Server:
          Garvovex.IxroRa11.IBookmark qvBookmark = _doc.Document.GetBookmark(qvBookmarkId).Bookmark;
          if (qvBookmark.Id.Equals(qvBookmarkId, StringComparison.Ordinal))
          {
            return GetObject(_docBookmarks, qvBookmarkId, id => new IxroRaBookmark(this, false, qvBookmark, id));
          }
          break;
      }

      return null;
    }

    private IxroRaSheet NewSheet(string sheetId, Sheet qvSheet)
    {
      return new IxroRaSheet(this, sheetId, qvSheet);
    }

    public IxroRaSheet GetSheet(string sheetId)
    {
      // The id is stripped and normalized before the cache check. The document is asked by id
      // first, falling back to a scan of all sheet infos, and the wrapper is cached under the
      // normalized id.
      sheetId = GetQvObjectId(sheetId, IxroRa.Constants.SheetIdPrefix).NormalizeIxroRaObjectLocation();
      return GetObject(_sheets, sheetId, delegate(string id)
      {
        ISheetInfo sheet = _doc.Document.GetSheetInfoById(sheetId) ?? _doc.Document.GetSheetInfos().FirstOrDefault(s => s.Id.Equals(sheetId, StringComparison.Ordinal));
        if (sheet == null)
        {
          return null;
        }
        return NewSheet(id, sheet.Sheet);
      });
    }

    private IxroRaReport GetReport(string reportId)
    {
      // No existence check is made: any id yields a report wrapper, which is cached, so this
      // method never returns null.
      reportId = GetQvObjectId(reportId, IxroRa.Constants.ReportIdPrefix);
      return GetObject(_reports, reportId, () => new IxroRaReport(this, reportId));
    }

    /// <summary>
    /// Chooses the wrapper class from the object's entity type and casts the COM object to the
    /// matching interface, so an object whose reported type does not fit that cast throws
    /// InvalidCastException. Calendar objects get the slider wrapper. Unmapped types get the
    /// generic graph wrapper when they are GraphBasics and the generic wrapper otherwise. Null
    /// input returns null.
    /// </summary>
    private IxroRaSheetObject NewSheetObject(string sheetObjectId, SheetObject qvSheetObject)
    {
      if (qvSheetObject == null)
      {
        return null;
      }
      switch (qvSheetObject.GetEntityType())
      {
        case IxroRaEntityType.etStraightTableBox:
          return new IxroRaSheetObject.StraightTableBox(this, sheetObjectId, (StraightTableBox) qvSheetObject);
        case IxroRaEntityType.etPivotTable:
          return new IxroRaSheetObject.PivotTableBox(this, sheetObjectId, (PivotTableBox) qvSheetObject);
        case IxroRaEntityType.etChart:
          return new IxroRaSheetObject.Graph(this, sheetObjectId, (Graph) qvSheetObject);
        case IxroRaEntityType.etTableBox:
          return new IxroRaSheetObject.TableBox(this, sheetObjectId, (TableBox) qvSheetObject);
        case IxroRaEntityType.etButton:
          return new IxroRaSheetObject.Button(this, sheetObjectId, (Button) qvSheetObject);
        case IxroRaEntityType.etContainer:
          return new IxroRaSheetObject.Container(this, sheetObjectId, (Container) qvSheetObject);
        case IxroRaEntityType.etCustomObject:
          return new IxroRaSheetObject.CustomObject(this, sheetObjectId, (CustomObject) qvSheetObject);
        case IxroRaEntityType.etBookmarkObject:
          return new IxroRaSheetObject.BookmarkObject(this, sheetObjectId, (BookmarkObject) qvSheetObject);
        case IxroRaEntityType.etLineArrow:
          return new IxroRaSheetObject.LineArrow(this, sheetObjectId, (LineArrow) qvSheetObject);
        case IxroRaEntityType.etSlider:
          return new IxroRaSheetObject.Slider(this, sheetObjectId, (Slider) qvSheetObject);
        case IxroRaEntityType.etCurrentSelectionBox:
          return new IxroRaSheetObject.CurrentSelection(this, sheetObjectId, (CurrentSelection) qvSheetObject);
        case IxroRaEntityType.etListBox:
          return new IxroRaSheetObject.ListBox(this, sheetObjectId, (ListBox) qvSheetObject);
        case IxroRaEntityType.etMultiBox:
          return new IxroRaSheetObject.MultiBox(this, sheetObjectId, (MultiBox) qvSheetObject);
        case IxroRaEntityType.etStatisticsBox:
          return new IxroRaSheetObject.StatisticsBox(this, sheetObjectId, (StatisticsBox) qvSheetObject);
        case IxroRaEntityType.etTextArea:
          return new IxroRaSheetObject.TextObject(this, sheetObjectId, (TextObject) qvSheetObject);
        case IxroRaEntityType.etInputBox:
          return new IxroRaSheetObject.InputBox(this, sheetObjectId, (InputBox) qvSheetObject);
        case IxroRaEntityType.etSearchObject:
          return new IxroRaSheetObject.SearchObject(this, sheetObjectId, (SearchObject) qvSheetObject);
        case IxroRaEntityType.etCalendar:
          return new IxroRaSheetObject.Slider(this, sheetObjectId, (Slider) qvSheetObject);
        default:
          var graph = qvSheetObject as GraphBasics;
          if (graph != null)
          {
            return new IxroRaSheetObject.GenericGraphBasics(this, sheetObjectId, graph);
          }
          return new IxroRaSheetObject.GenericSheetObject(this, sheetObjectId, qvSheetObject);
      }
    }

    public IxroRaSheetObject GetSheetObject(string sheetObjectId)
    {
      // A null id throws ArgumentNullException; otherwise it is stripped and normalized before the
      // cache is checked.
      if (sheetObjectId == null)
      {
        throw new ArgumentNullException("sheetObjectId");
      }
      sheetObjectId = GetQvObjectId(sheetObjectId, IxroRa.Constants.SheetObjectIdPrefix).NormalizeIxroRaObjectLocation();
      return GetObject(_sheetObjects, sheetObjectId, () =>
      {
        SheetObject qvObj = _doc.Document.GetSheetObject(sheetObjectId);
        return NewSheetObject(sheetObjectId, qvObj);
      });
    }

    public IxroRaVariable GetVariable(string variableId)
    {
      // Searches GetVariables, which may rebuild the list, for an exact ordinal id and returns
      // null when none matches.
      variableId = GetQvObjectId(variableId, IxroRa.Constants.VariableIdPrefix);
      return GetVariables().FirstOrDefault(variable => variable.ObjectId.Equals(variableId, StringComparison.Ordinal));
    }

    public IxroRaVariable CreateVariable(string name)
    {
      // Server and cluster connections return null without touching the document.
      switch (ConnectionString.GetNullableConnectionType())
      {
        case IxroRaConnectionType.Server:
        case IxroRaConnectionType.Cluster:
          return null;
      }

      string qvVariableId = GetQvObjectId(name, IxroRa.Constants.VariableIdPrefix);
      // An entry already cached under the id is returned without creating anything. Otherwise the
      // variable is created, the document gets up to 30 seconds to go idle, and the variable is
      // read back and cached; if creation or the read-back fails, null is returned and nothing is
      // cached.
      return GetObject(_variables, qvVariableId, () =>
      {
        if (_doc.Document.CreateVariable(qvVariableId))
        {
          // Appears to be required for the next call to SetScriptVariables to succeed.
          WaitForIdle(30000);
          
          Variable variable = _doc.Document.GetVariable(qvVariableId);
          if (variable != null)
          {
            return new IxroRaVariable(this, variable, null, qvVariableId);
          }
        }
        return null;
      });
    }

    IIxroRaVariable IIxroRaDocument.CreateVariable(string name)
    {
      return CreateVariable(name);
    }

    /// <summary>
    /// Reloads the document, treating a zero result as success; the dynamic reduction properties
    /// are then set from forceSectionAccess and the document is saved. A non-zero result throws
    /// ReloadFailed with the ScriptErrorList text when that variable exists. Any exception raised
    /// during the reload or the save is wrapped in ReloadFailed.
    /// </summary>
    public void ReloadTo(string saveReloadTo, bool forceSectionAccess)
    {
      Doc qvDoc = _doc.Document;

      try
      {
        int reloadTo = qvDoc.ReloadEx(2, 1);

        // The modified flag is cleared straight after the reload, whatever its result.
        qvDoc.SetModified(false);

        if (reloadTo == 0)
        {
          var docProperties = qvDoc.GetProperties();
          docProperties.DynamicReduceData = forceSectionAccess;
          docProperties.StrictDynamicReduction = forceSectionAccess;
          qvDoc.SetProperties(docProperties);

          // When saveReloadTo is an existing directory, the document's own file name is appended,
          // so directory out and a document file d.x give out\d.x; otherwise saveReloadTo is taken
          // as the file path.
          if (Directory.Exists(saveReloadTo))
            saveReloadTo = Path.Combine(saveReloadTo, Path.GetFileName(Document.Filename));
          qvDoc.SaveAs(saveReloadTo, 0);
          return;
        }
      }
      catch (Exception ex)
      {
        throw ExceptionManager.ReloadFailed(null, ex);
      }

      Variable vScriptErrorList = qvDoc.GetVariable("ScriptErrorList");
      if (vScriptErrorList == null)
        throw ExceptionManager.ReloadFailed(null, null);

      throw ExceptionManager.ReloadFailed(vScriptErrorList.GetContent().String, null);
    }

    public IxroRaField GetField(string fieldId)
    {
      fieldId = GetQvObjectId(fieldId, IxroRa.Constants.FieldIdPrefix);
      return GetObject(_fields, fieldId, () =>
      {
        // Returns null when the document has no field of that name; a null result is not cached.
        Field field = _doc.Document.GetField(fieldId, null);
        if (field == null)
        {
          return null;
        }
        return new IxroRaField(this, fieldId, field);
      });
    }

    IxroRaField IGarvovexDocument<IxroRaExpressions, IxroRaDocument, IxroRaField>.GetField(string fieldName)
    {
      return GetField(fieldName);
    }

    public IxroRaFieldValue Evaluate(string expression)
    {
      // Evaluates the expression string in the document and converts the result to a field value.
      return _doc.Document.EvaluateEx(expression).ToIxroRaFieldValue();
    }

    public GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.Dual WritePartialExpression(Expression<GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.IxroRaFormula> expression)
    {
      // This and the other formula methods below each build a new IxroRaExpressions for this
      // document and delegate to it; nothing is kept between calls.
      return new IxroRaExpressions(this).ReduceFormula(expression);
    }

    IxroRaExpressions IGarvovexDocument<IxroRaExpressions, IxroRaDocument, IxroRaField>.Expressions
    {
      get
      {
        return new IxroRaExpressions(this);
      }
    }

    public IxroRaFieldValue Evaluate(Expression<GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.IxroRaFormula> formula)
    {
      return new IxroRaExpressions(this).EvaluateExpression(formula);
    }

    public T EvaluateJson<T>(Expression<GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.IxroRaFormula> formula)
    {
      return new IxroRaExpressions(this).EvaluateJsonExpression<T>(formula);
    }
    
    public Func<TResult> BuildJsonEvaluator<TResult>(Expression<Func<GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.IContext, GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.Dual>> jsonEvaluator)
    {
      return new IxroRaExpressions(this).BuildEvaluator<TResult>(jsonEvaluator);
    }

    public Func<T, TResult> BuildJsonEvaluator<T, TResult>(Expression<Func<GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.IContext, T, GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.Dual>> jsonEvaluator)
    {
      return new IxroRaExpressions(this).BuildEvaluator<T, TResult>(jsonEvaluator);
    }

    public Func<T1, T2, TResult> BuildJsonEvaluator<T1, T2, TResult>(Expression<Func<GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.IContext, T1, T2, GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.Dual>> jsonEvaluator)
    {
      return new IxroRaExpressions(this).BuildEvaluator<T1, T2, TResult>(jsonEvaluator);
    }

    public T EvaluateJson<T>(Expression<GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.IxroRaJsonFormula<T>> formula) where T:class
    {
      return new IxroRaExpressions(this).EvaluateJsonExpression<T>(formula);
    }

    public IxroRaBookmark CreateBookmark(string bookmarkId, bool includeFilters)
    {
      // Creates a user bookmark named bookmarkId under the per-path lock shared with
      // DeleteBookmark, and returns a wrapper already cached under that name without creating one.
      // With includeFilters, the current variable values are stored with the bookmark and the
      // result is memoized by the current filter sequence.
      Func<IxroRaBookmark> createBookmark = () =>
      {
        string serializedVariablesValues;
        if (includeFilters)
        {
          // Raw values keyed by variable id are serialized with Newtonsoft.Json; without filters
          // an empty string is stored.
          var variableValues = GetVariables().Select(v => new {id = v.ObjectId, rawValue = v.GetRawValue()}).ToDictionary(v => v.id, v => v.rawValue);
          serializedVariablesValues = Newtonsoft.Json.JsonConvert.SerializeObject(variableValues);
        }
        else
        {
          serializedVariablesValues = "";
        }

        bool failed = false;
        bool releaseLock = false;
        string bookmarkLock = null;
        try
        {
          // The lock object is an interned string built from the document path, so every instance
          // in the process that has the same path shares it.
          Monitor.Enter(bookmarkLock = string.Intern("BM_" + ConnectionString.DocumentPath), ref releaseLock);
          bookmarkId = bookmarkId.StartsWith(IxroRa.Constants.BookmarkIdPrefix) ? bookmarkId.Substring(IxroRa.Constants.BookmarkIdPrefix.Length) : bookmarkId;
          IxroRaBookmark bookmark = GetObject(_usrBookmarks, bookmarkId, () =>
          {
            // Preference is to reuse existing bookmarks to solve some issues with VTD driver.
            // Looking for max index number +1 should be enough but I do keep a loop to avoid possible problems.
            while (true)
            {
              // The expected id uses the next user index: the largest existing user default index
              // plus one, formatted with two digits. Indexes 3 and 7 give BM08, no user bookmarks
              // give BM01, and 99 gives BM100; the id is then normalized to the user location.
              int bmIndex = GetBookmarks().Where(bmk => bmk.ObjectLocation == IxroRaObjectLocation.User).Select(bmk => bmk.IxroRaDefaultBookmarkIdIndex).DefaultIfEmpty(0).Max() + 1;
              string qvBookmarkId = ("BM" + bmIndex.ToString("00", CultureInfo.InvariantCulture)).NormalizeIxroRaObjectLocation(IxroRaObjectLocation.User);
              // After a failed round, the bookmark created under that name is removed before it is
              // created again.
              if (failed)
              {
                _doc.Document.RemoveUserBookmark(bookmarkId);
                failed = false;
              }
              _doc.Document.CreateUserBookmark(bookmarkId, false, !includeFilters, false, serializedVariablesValues, !includeFilters, false);
              Garvovex.IxroRa11.IBookmark qvBookmark = _doc.Document.GetBookmark(qvBookmarkId).Bookmark;
              // Succeeds when the bookmark at the expected id carries the requested name;
              // otherwise the user bookmarks are scanned by name. If neither finds it, the loop
              // tries again with no upper limit.
              if (qvBookmark.Name == bookmarkId)
              {
                return new IxroRaBookmark(this, true, qvBookmark);
              }
              IxroRaBookmark bmk = GetBookmarks(bookmarkId).FirstOrDefault(b => b.ObjectId == bookmarkId);
              if (bmk != null)
              {
                return bmk;
              }

              _log.Debug("CreateBookmark failed. Trying again.");
              failed = true;
            }
          });
          return bookmark;
        }
        finally
        {
          if (releaseLock) Monitor.Exit(bookmarkLock);
        }
      };

      if (!includeFilters)
      {
        return createBookmark();
      }

      // The filter sequence current at call time is the key, so a later call with an equal
      // sequence returns the cached bookmark without creating one.
      var bookmarkReference = _usrBookmarkCache.GetOrAdd(_currentFilterSequence, () =>
      {
        IxroRaBookmark qvbk = createBookmark();
        return new IxroRaBookmark.CacheableReference(qvbk);
      });
      return bookmarkReference.Bookmark;
    }

    public IxroRaBookmark CreateSimpleDocumentBookmark(string bookmarkName, bool includeFilters)
    {
      // This method will always create a document bookmark instead of user bookmark
      // with the choose nane. It is used in cluster environment to not 'apply user bookmark'
      // when performing an 'assurance check selection' before to save the reload document to a
      // central folder

      IxroRaBookmark[] oldBookmarks = GetDocumentBookmarks().ToArray();

      _doc.Document.CreateDocBookmark(false, bookmarkName, null, 1, !includeFilters, false, false, false, null, includeFilters);

      IReadOnlyCollection<IxroRaBookmark> tempBookmarks = GetDocumentBookmarks().Except(oldBookmarks).AsCachingEnumerable();
      try
      {
        return tempBookmarks.Single(bmk => bmk.Name == bookmarkName);
      }
      catch (InvalidOperationException ex)
      {
        throw ExceptionManager.DuplicateBookmarkName(bookmarkName, ex);
      }
    }

    public void DeleteBookmark(IxroRaBookmark bookmark)
    {
      if (bookmark == null)
      {
        throw new ArgumentNullException("bookmark");
      }
      
      // Bookmarks memoized by filter sequence stay in place so that later CreateBookmark calls can
      // reuse them.
      if (bookmark.FilterSequence != null && _usrBookmarkCache.Contains(bookmark.FilterSequence))
      {
        return;
      }

      // User bookmarks are removed under the same path lock as CreateBookmark, document and server
      // bookmarks are removed by ObjectId, and any other location throws.
      switch (bookmark.ObjectLocation)
      {
        case IxroRaObjectLocation.User:
          bool releaseLock = false;
          string bookmarkLock = null;
          try
          {
            Monitor.Enter(bookmarkLock = string.Intern("BM_" + ConnectionString.DocumentPath), ref releaseLock);
            DeleteBookmarkNoLock(bookmark.Id);
          }
          finally
          {
            if (releaseLock) Monitor.Exit(bookmarkLock);
          }
          break;
        case IxroRaObjectLocation.Document:
        case IxroRaObjectLocation.Server:
          _doc.Document.RemoveDocBookmark(bookmark.ObjectId);
          break;
        default:
          throw new NotSupportedException(string.Format("Bookmarks of type {0} are not supported.", bookmark.ObjectLocation));
      }
    }

    private void DeleteBookmarkNoLock(string bookmarkId)
    {
      // Strips the prefix and removes only bookmarks found in the user dictionary, deleting each
      // from the document by its ObjectId; unknown ids are ignored.
      bookmarkId = bookmarkId.StartsWith(IxroRa.Constants.BookmarkIdPrefix) ? bookmarkId.Substring(IxroRa.Constants.BookmarkIdPrefix.Length) : bookmarkId;
      IxroRaBookmark qvBmk;
      if (!_usrBookmarks.TryRemove(bookmarkId, out qvBmk))
      {
        return;
      }
      _doc.Document.RemoveUserBookmark(qvBmk.ObjectId);
    }

    public ParallelQuery<IxroRaVariable> GetVariables()
    {
      IArrayOfVariableDescription variableDescriptions = _doc.Document.GetVariableDescriptions();
      int count = variableDescriptions.Count;
      // If the cached count equals the document's variable count, the cached wrappers are returned
      // without comparing names.
      if (_variables.Count == count)
      {
        return _variables.Values.AsParallel();
      }

      // Otherwise each description index maps, in order, to a cached or new wrapper. The query is
      // lazy, so wrappers are created only when it is enumerated.
      return ParallelEnumerable.Range(0, count).AsOrdered().Select(i =>
      {
        IVariableDescription description = variableDescriptions[i];
        string variableId = description.Name;
        return GetObject(_variables, variableId, () => new IxroRaVariable(this, _doc.Document.GetVariable(variableId), description, variableId));
      });
    }

    public ParallelQuery<IxroRaField> GetFields()
    {
      IArrayOfFieldDescription fieldDescriptions = _doc.Document.GetFieldDescriptions();
      int count = fieldDescriptions.Count;
      // Same count shortcut as GetVariables; otherwise each field name goes through GetField, and
      // the result is unordered.
      if (_fields.Count == count)
      {
        return _fields.AsParallel().Select(kp => kp.Value);
      }

      return ParallelEnumerable.Range(0, count).Select(i => GetField(fieldDescriptions[i].Name));
    }

    public ParallelQuery<IxroRaField> GetCurrentSelectionsFields()
    {
      var id = new GarvovexMemberArtifactId(MethodBase.GetCurrentMethod());
      // The selected field names are memoized in the current artifacts view under this method's
      // identity, so they are read from the document once per filter sequence and last update
      // instant, then mapped to field wrappers.
      return Artifacts.GetOrAddThreadSafe(id, () => _doc.Document.GetCurrentSelections("").FieldNames as string[]).Value
        .AsParallel().Select(GetField);
    }

    public ParallelQuery<IxroRaSheet> GetSheets()
    {
      // While _cacheDictionaries is active the dictionary is returned as it is; otherwise each
      // sheet info maps to a cached or new wrapper keyed by its Id.
      if (_cacheDictionaries.Count != 0)
      {
        return _sheets.AsParallel().Select(kp => kp.Value);
      }

      ParallelQuery<IxroRaSheet> sheets = _doc.Document.GetSheetInfos().Select(si => GetObject(_sheets, si.Id, id => new IxroRaSheet(this, id, si.Sheet) ));
      return sheets;
    }

    public ParallelQuery<IxroRaSheetObject> GetSheetObjects()
    {
      // Uses the dictionary when caching is active or when its size equals the document's sheet
      // object count; otherwise each document object is looked up through GetSheetObject, which
      // adds the missing ones.
      if (_cacheDictionaries.Count != 0 || _sheetObjects.Count == _doc.GetSheetObjectsCount())
      {
        return _sheetObjects.AsParallel().Select(kp => kp.Value);
      }

      return _doc.GetSheetObjects().Select(obj => GetSheetObject(obj.GetObjectId()));
    }

    public void CacheSheetsAndSheetsObjects()
    {
      // Sheets from GetSheetInfos(true) are added first and their positions remembered. Every
      // sheet object is then added, and its own sheet is added too when that sheet's position was
      // not among those listed, so sheets reached only through their objects are cached as well.
      ISheetInfo[] sheetInfos = _doc.Document.GetSheetInfos(true).ToArray();
      sheetInfos.AsParallel().ForAll(si => { GetObject(_sheets, si.Id, id => NewSheet(id, si.Sheet)); });

      HashSet<int> exceptPositions = new HashSet<int>(sheetInfos.AsParallel().Select(si => si.Position));
      _doc.Document.GetSheetObjectInfos().ForAll(soi =>
      {
        GetObject(_sheetObjects, soi.Id, id => NewSheetObject(id, soi.SheetObject));
        if (exceptPositions.Contains(soi.SheetInfo.Position))
        {
          return;
        }
        GetObject(_sheets, soi.SheetInfo.Id, id => NewSheet(id, soi.SheetInfo.Sheet));
      });
    }

    public ParallelQuery<IxroRaBookmark> GetBookmarks(string currentBookmarkId)
    {
      object[] bookmarkNames = (object[]) _doc.Document.GetUserBookmarkNames();
      // Fingerprint: each name wrapped in brackets with ] doubled, null names as empty strings,
      // sorted, joined with dots and hashed. Doubling keeps a single name a].[b apart from the two
      // names a and b: [a]].[b] versus [a].[b].
      int hashCode = String.Join(".", bookmarkNames.Cast<string>().Select(s => s != null ? "[" + s.Replace("]", "]]") + "]" : "").Sort()).GetHashCode();
      // A changed count re-exports. With an equal count, a hash equal to the stored one reuses the
      // cache. Otherwise the cached wrappers' names are hashed the same way, and a match updates
      // the stored hash and reuses the cache.
      if (bookmarkNames.Length == _usrBookmarks.Count)
      {
        if (hashCode == _usrBookmarksHashCode)
        {
          // No change, will reutilize existing values. In case of name change we'll need to reload all.
          return _usrBookmarks.Values.AsParallel();
        }
        
        int currentHashcode = String.Join(".", _usrBookmarks.Values.NotNull<IxroRaBookmark>().Select(b => b.Name).Select(s => s != null ? "[" + s.Replace("]", "]]") + "]" : "").Sort()).GetHashCode();
        if (hashCode == currentHashcode)
        {
          // No change, will reutilize existing values. Values changed but name not.
          _usrBookmarksHashCode = hashCode;
          return _usrBookmarks.Values.AsParallel();
        }
      }

      _usrBookmarksHashCode = hashCode;

      // Workaround: Saving to a shared xml buffer the result of export and parsing it creates a list of
      // bookmarkid-bookmarkname relations.
      // This is a temporary workaround, because after the addition of 3 new methods in the bookmark API that allows us
      // to get the list of bookmarks and an inner bookmark value from it, we can get that info almost directly using IxroRa API
      bool releaseLock = false;
      string bookmarkLock = null;
      try
      {
        // The export is written and read under a lock on the interned string GBM_ plus the
        // document path, shared by all instances with that path.
        Monitor.Enter(bookmarkLock = string.Intern("GBM_" + ConnectionString.DocumentPath), ref releaseLock);
        Dictionary<string, string> _genBookmarks = IxroRaBuffer.Write("xml", delegate(string filename)
        {
          int ret = _doc.Document.ExportUserBookmarks(filename);
          return ret > 0;
        }).Read(streamReader =>
        {
          Dictionary<string, string> ret = new Dictionary<string, string>();
          if (streamReader.EndOfStream)
          {
            return ret;
          }

          using (XmlReader reader = XmlReader.Create(streamReader, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Document }))
          {
            // Each Bookmark element yields one entry once both its Id and its Name elements have
            // been read, in either order; later children of that element are skipped. The map goes
            // from name to id, so a repeated name keeps the last id.
            while (reader.ReadToFollowing("Bookmark"))
            {
              using (XmlReader bookmarkTag = reader.ReadSubtree())
              {
                string id = null;
                string name = null;
                while (bookmarkTag.Read())
                {
                  if (bookmarkTag.NodeType != XmlNodeType.Element)
                  {
                    continue;
                  }
                  switch (bookmarkTag.Name)
                  {
                    case "Id":
                      id = bookmarkTag.ReadString();
                      if (string.IsNullOrEmpty(name))
                      {
                        continue;
                      }
                      break;
                    case "Name":
                      name = bookmarkTag.ReadString();
                      if (string.IsNullOrEmpty(id))
                      {
                        continue;
                      }
                      break;
                    default:
                      continue;
                  }
                  ret[name] = id;
                  break;
                }
              }
            }
          }
          return ret;
        });

        // The query is deferred: the GetObject calls run when the caller enumerates it, after the
        // finally block below has released the lock. Entries are keyed by name, and a bookmark
        // whose normalized id differs from the exported one is dropped and not cached.
        var objBmks = _genBookmarks.AsParallel().Select(ni => GetObject(_usrBookmarks, ni.Key, delegate ()
        {
          Garvovex.IxroRa11.IBookmark bookmark = _doc.Document.GetBookmark(ni.Value).Bookmark;
          string qvObjectId = bookmark.Id.NormalizeIxroRaObjectLocation();
          if (!qvObjectId.Equals(ni.Value.NormalizeIxroRaObjectLocation(), StringComparison.Ordinal)) return null;
          return new IxroRaBookmark(this, ni.Key == currentBookmarkId, bookmark, qvObjectId);
        })).Where(bmk => bmk != null);
        return objBmks;
      }
      finally
      {
        if (releaseLock) Monitor.Exit(bookmarkLock);
      }
    }

    public ParallelQuery<IxroRaBookmark> GetBookmarks()
    {
      return GetBookmarks(null);
    }

    public IEnumerable<IxroRaBookmark> GetDocumentBookmarks()
    {
      // Like GetBookmarks but for document bookmarks: names are hashed in document order without
      // sorting, and the cache is reused only when both the count and the stored hash match. No
      // lock is taken.
      object[] bookmarkNames = (object[]) _doc.Document.GetDocBookmarkNames();
      int hashCode = String.Join(".", bookmarkNames.Cast<string>().Select(s => s != null ? "[" + s.Replace("]", "]]") + "]" : "")).GetHashCode();
      if (bookmarkNames.Length == _docBookmarks.Count && hashCode == _docBookmarksHashCode)
      {
        // No change, will reutilize existing values. In case of name change we'll need to reload all.
        return _docBookmarks.Values;
      }
      
      _docBookmarksHashCode = hashCode;

      // Workaround: Saving to a shared xml buffer the result of export and parsing it creates a list of
      // bookmarkid-bookmarkname relations.
      // This is a temporary workaround, because after the addition of 3 new methods in the bookmark API that allows us
      // to get the list of bookmarks and an inner bookmark value from it, we can get that info almost directly using IxroRa API
      Dictionary<string, string> genBookmarks = IxroRaBuffer.Write("xml", delegate(string filename)
      {
        int ret = _doc.Document.ExportBookmarks(filename);
        return ret > 0;
      }).Read(streamReader =>
      {
        Dictionary<string, string> ret = new Dictionary<string, string>();
        if (streamReader.EndOfStream)
        {
          return ret;
        }
        using (XmlReader reader = XmlReader.Create(streamReader, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Document }))
        {
          while (reader.ReadToFollowing("Bookmark"))
          {
            using (XmlReader bookmarkTag = reader.ReadSubtree())
            {
              string id = null;
              string name = null;
              while (bookmarkTag.Read())
              {
                if (bookmarkTag.NodeType != XmlNodeType.Element)
                {
                  continue;
                }
                switch (bookmarkTag.Name)
                {
                  case "Id":
                    id = bookmarkTag.ReadString();
                    if (string.IsNullOrEmpty(name))
                    {
                      continue;
                    }
                    break;
                  case "Name":
                    name = bookmarkTag.ReadString();
                    if (string.IsNullOrEmpty(id))
                    {
                      continue;
                    }
                    break;
                  default:
                    continue;
                }
                // Entries here map the normalized id to the name, the reverse of the user bookmark
                // map.
                ret[id.NormalizeIxroRaObjectLocation()] = name;
                break;
              }
            }
          }
        }
        return ret;
      });
      
      // Remove not existing cached bookmarks.
      string[] removedKeys = _docBookmarks.Keys.AsParallel().Except(genBookmarks.Keys.AsParallel(), StringComparer.Ordinal).ToArray();
      removedKeys.AsParallel().ForAll(key =>
      {
        IxroRaBookmark oldBookmark;
        _docBookmarks.TryRemove(key, out oldBookmark);
      });

      // Deferred like the user list; a wrapper is built only when the document returns a bookmark
      // whose normalized id equals the key.
      return genBookmarks.AsParallel().Select(ni => GetObject(_docBookmarks, ni.Key, id =>
      {
        Garvovex.IxroRa11.IBookmark qvBookmark = _doc.Document.GetBookmark(id).Bookmark;
        string qvObjectid = qvBookmark.Id.NormalizeIxroRaObjectLocation();
        if (!qvObjectid.Equals(id, StringComparison.Ordinal)) return null;
        return new IxroRaBookmark(this, false, qvBookmark, id);
      })).Where(bmk => bmk != null);
    }

    public void ApplyBookmark(IxroRaBookmark bookmark)
    {
      if (bookmark == null)
      {
        throw new ArgumentNullException("bookmark");
      }

      // Synthetic bookmarks need variable values: without them they are rejected, and with them
      // the values are written first and nothing is recalled.
      if (bookmark.ObjectLocation == IxroRaObjectLocation.Synthetic && bookmark.VariableValues == null)
      {
        throw ExceptionManager.BookmarkIsNotSupported(bookmark);
      }
      
      if (bookmark.ObjectLocation == IxroRaObjectLocation.Synthetic && bookmark.VariableValues != null)
      {
        foreach (KeyValuePair<IxroRaVariable, string> kp in bookmark.VariableValues)
        {
          kp.Key.SetRawValue(kp.Value);
        }
      }

      // Selections are cleared before recall when the bookmark asks for it. The filter sequence is
      // then replaced with the bookmark's for user, document and server bookmarks, while synthetic
      // ones leave it unchanged.
      if (bookmark.RequireClearSelections)
      {
        ClearSelections();
      }

      switch (bookmark.ObjectLocation)
      {
        case IxroRaObjectLocation.User:
          _doc.Document.RecallUserBookmark(bookmark.ObjectId);
          UpdateCurrentFilterSequence((current) => bookmark.FilterSequence); // Simple replace because we just reset defaults
          break;
        case IxroRaObjectLocation.Document:
        case IxroRaObjectLocation.Server:
          _doc.Document.RecallDocBookmarkById(bookmark.IxroRaObjectId);
          UpdateCurrentFilterSequence((current) => bookmark.FilterSequence); // Simple replace because we just reset defaults
          break;
        case IxroRaObjectLocation.Synthetic:
          break;
        default:
          throw ExceptionManager.BookmarkIsNotSupported(bookmark);
      }
    }

    protected internal IxroRaSheet GetActiveSheet()
    {
      // Uses the sheet id from the active sheet's properties and the same cache as GetSheet.
      return GetSheet(_doc.Document.ActiveSheet().GetProperties().SheetId);
    }

    protected internal void ActivateSheet(IxroRaSheet ixroRaSheet)
    {
      _doc.Document.ActivateSheet(ixroRaSheet.IxroRaObjectId);
      // Waits up to 30 seconds for idle after switching sheets.
      WaitForIdle(30000);
    }

    public IxroRaDocumentMetadata GenerateDocumentMetadata(int maxPerFieldPrefetchedValues)
    {
      // Collects variables, reports, sheets, sheet objects and fields. Field values are included
      // only for fields with at most maxPerFieldPrefetchedValues values: with a limit of 100, a
      // field with 250 values carries only its count.
      _log.Debug("Start metadata generation");
      var md = new IxroRaDocumentMetadata();

      _log.Debug("Extracting variables...");
      VariableMetadata[] variables = GetVariables().Select(v => new VariableMetadata {Id = v.Id, Name = v.PartialIxroRaObjectId, IsSystem = v.IsSystem}).ToArray();
      md.Variables.AddRange(variables);
      
      _log.Debug("Extracting objects...");
      IArrayOfReport reports = _doc.Document.GetDocReports();
      // Reports are read by index from the document's list; GetReport wraps each id without
      // checking it.
      for (int reportIndex = 0; reportIndex < reports.Count; reportIndex++)
      {
        IxroRaReport view = GetReport(reports[reportIndex].Id);
        md.Objects.Add(new ObjectMetadata {Id = view.Id, Name = reports[reportIndex].Name, Type = IxroRaObjectType.Report.ToString()});
      }
      
      ObjectMetadata[] sheetsMd = GetSheets().Select(sheet => new ObjectMetadata {Id = sheet.Id, Name = sheet.Label, Type = IxroRaObjectType.Sheet.ToString()}).ToArray();
      md.Objects.AddRange(sheetsMd);
      
      ObjectMetadata[] objectsMd = GetSheetObjects().Select(sheetObject => new ObjectMetadata {Id = sheetObject.Id, Name = sheetObject.Label, Type = sheetObject.Type.ToString()}).ToArray();
      md.Objects.AddRange(objectsMd);
      
      _log.Debug("Extracting fields...");
      List<FieldMetadata> fi = GetFields().Select(field =>
      {
        Field f = field.Field;
        int valuesCount = f.GetProperties().NoOfValues;
        var fieldMetadata = new FieldMetadata { Id = field.Id, Name = field.PartialIxroRaObjectId, IsNumeric = field.HasNumbers(), IsSystem = field.IsSystem, ValuesCount = valuesCount};

        if (valuesCount > maxPerFieldPrefetchedValues)
        {
          return fieldMetadata;
        }

        // Each list is requested with the field's total value count as its size. The four lists
        // are concatenated without removing repeats.
        IArrayOfFieldValue pvALV = f.GetPossibleValues(valuesCount, false);
        IArrayOfFieldValue avALV = f.GetSelectedValues(valuesCount, false);
        IArrayOfFieldValue exavALV = f.GetExcludedSelectedValues(valuesCount, false);
        IArrayOfFieldValue exvALV = f.GetExcludedValues(valuesCount, false);

        Func<IArrayOfFieldValue, IEnumerable<IFieldValue>> linqifyALV = valueArray => Enumerable.Range(0, valueArray.Count).Select(idx => valueArray[idx]);
        IEnumerable<IFieldValue> arrayOfValues = linqifyALV(pvALV).Concat(linqifyALV(avALV)).Concat(linqifyALV(exavALV)).Concat(linqifyALV(exvALV));

        IEnumerable<FieldMetadataValue> values = arrayOfValues.Select(val => new FieldMetadataValue
        {
          DisplayValue = val.Text,
          NumericValue = val.IsNumeric
            ? (double?) val.Number
            : null
        });
        fieldMetadata.Values.AddRange(values);
        return fieldMetadata;
      }).ToList();
      md.Fields.AddRange(fi);

      _log.DebugFormat("Metadata generation completed: {0} fields, {1} variables, {2} objects", md.Fields.Count, md.Variables.Count, md.Objects.Count);
      return md;
    }

    public byte[] GenerateCache()
    {
      // The name of the temporary directory
      string tempDir = CacheProducer.getTempDir();

      // The name of the cache destination directory
      string cacheDir = CacheProducer.getTempDir();

      // The full name of the Qvw file to be cache in Server. It may be local or UNC file
      CacheProducer cacheProducer = new CacheProducer(tempDir, cacheDir, _doc.Filename, _doc.Document);

      string cacheFileName = cacheProducer.CreateFile();

      // Convert the file binary content
      byte[] cacheByteFormat = CacheProducer.file2Bytes(cacheFileName);

      // Removing temporary directories
      CacheProducer.rmDir(tempDir);
      CacheProducer.rmDir(cacheDir);

      return cacheByteFormat;
    }

    public string WriteFormula(Expression<GarvovexExpressions<IxroRaExpressions, GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.IxroRaFormula> formula)
    {
      return new IxroRaExpressions(this).WriteFormula(formula);
    }

    public GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.Identifier SetAnalysis
    {
      get
      {
        return GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.New(this);
      }
    }

    public IxroRaVisibilityManager VisibilityManager
    {
      get
      {
        return _visibilityManager;
      }
    }

    public FilterSequence FilterSequence
    {
      get
      {
        return _currentFilterSequence;
      }
    }

    public double GetLastCpuUsage(TimeSpan calculationInterval, double? cpuUsageAverageObjective = null, double? correctingFactor = null)
    {
      // With L the large sampling period, the sampling period P is chosen as follows: interval > L
      // gives P = interval; no correcting factor gives P = L; otherwise a = factor × interval, and
      // P = factor × L when L >= a, else P = a. For L = 10 s and interval 5 s, factor 1.5 gives P
      // = 15 s and factor 2.5 gives P = 12.5 s. A null reading returns 0.
      if (ProcessExtensions.LargeSamplingPeriod < calculationInterval)
      {
        return _process.GetCpuUsageSinceLastCall(calculationInterval, cpuUsageAverageObjective) ?? 0;
      }

      if (correctingFactor == null)
      {
        return _process.GetCpuUsageSinceLastCall(ProcessExtensions.LargeSamplingPeriod, cpuUsageAverageObjective) ?? 0;
      }

      double ticksReal = calculationInterval.Ticks;
      double? ticksAproximado = correctingFactor * ticksReal;
      TimeSpan someNumber = TimeSpan.FromTicks((long) ticksAproximado);

      if (ProcessExtensions.LargeSamplingPeriod >= someNumber)
      {
        double ticksReal2 = ProcessExtensions.LargeSamplingPeriod.Ticks;
        double? ticksAproximado2 = correctingFactor * ticksReal2;
        return _process.GetCpuUsageSinceLastCall(TimeSpan.FromTicks((long) ticksAproximado2), cpuUsageAverageObjective) ?? 0;
      }

      return _process.GetCpuUsageSinceLastCall(someNumber, cpuUsageAverageObjective) ?? 0;
    }

    public double GetLastCpuUsage(bool total = false)
    {
      // A null reading counts as 0.
      return _process.GetCpuUsageSinceLastCall(total) ?? 0;
    }

    public DateTime GetUtcLastReloadDate()
    {
      // UtcLastReloadTime is an OLE Automation date; FromOADate returns a DateTime whose Kind is
      // Unspecified.
      return DateTime.FromOADate(_doc.Document.GetProperties().UtcLastReloadTime);
    }

    public DateTime GetUtcLastModifiedDate()
    {
      // Returns DateTime.MinValue for every document.
      return DateTime.MinValue;
    }

    public void ForceRefresh(bool deep = false)
    {
      // Refreshes by creating a uniquely named user bookmark, recalling it and removing it, with
      // deep passed to creation. Removal runs even if create or recall throws, and an idle wait of
      // up to 30 seconds follows.
      var bookmarkName = Guid.NewGuid().ToString();
      try
      {
        _doc.Document.CreateUserBookmark(bookmarkName, deep, true, false, "", true, false);
        _doc.Document.RecallUserBookmark(bookmarkName);
      }
      finally
      {
        _doc.Document.RemoveUserBookmark(bookmarkName);
      }
      WaitForIdle(30000);
    }

    public void InvalidateBookmark(string bookmarkId)
    {
      _usrBookmarkCache.InvalidateBookmark(bookmarkId);
    }

    public void UpdateCurrentFilterSequence(Func<FilterSequence, FilterSequence> updateCurrentFilterSequenceFunc)
    {
      // The function receives the current sequence, and its result replaces it; no locking is
      // done.
      _currentFilterSequence = updateCurrentFilterSequenceFunc(_currentFilterSequence);
    }

    public void ExecuteGraphicalCode(Action<IToggleStatus> code)
    {
      // Runs code with the application window's redraw turned off around it.
      _paint.Toggle(code);
    }

    public T ExecuteGraphicalCodeUnlocked<T>(Func<T> code)
    {
      // Runs code outside an active redraw-off toggle.
      return _paint.OutsideOfToggle(code);
    }

    public void ExecuteGraphicalCodeUnlocked(Action code)
    {
      _paint.OutsideOfToggle(code);
    }

    public T ExecuteGraphicalCode<T>(Func<IToggleStatus, T> code)
    {
      return _paint.Toggle(code);
    }

    public void BeginDisableDraw()
    {
      // BeginDisableDraw and EndDisableDraw are called in pairs, and redraw stays off between
      // them.
      _paint.Begin();
    }

    public void EndDisableDraw()
    {
      _paint.End();
    }

    public void MaximizeApplication()
    {
      // Maximizes the application window with redraw off, and status.Restore() is called before
      // the toggle ends.
      ExecuteGraphicalCode(status =>
      {
        NativeMethods.ShowWindow(this.ApplicationWindowHandle, ShowWindowCommands.Maximized);
        status.Restore();
      });
    }

    public void ExecuteCodeWithDialogs(Action code)
    {
      // Wraps the action as a function that returns null, so both overloads share one path.
      ExecuteCodeWithDialogs(() =>
      {
        code();
        return (object) null;
      });
    }

    public T ExecuteCodeWithDialogs<T>(Func<T> code)
    {
      // Runs code through the window monitor handle's ExecuteUnmonitored, outside the
      // blocking-dialog watch.
      return this._windowMonitorHandle.ExecuteUnmonitored(code);
    }
  }
}
