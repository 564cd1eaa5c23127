/*
 * Maps document paths to cache files through an XML index named cachelist.xml in the cache
 * directory, and acts as the application object that opens cached documents as CacheDoc instances.
 * The first GetCacheFile or SetCacheFile call loads the index, which then stays in memory for the
 * life of the instance. SetCacheFile adds or updates an entry and rewrites the whole file. Each
 * entry's cache file lives beside the index and is named by its Guid in "N" format: 32 hex digits
 * without hyphens. Both lookups normalize document paths the same way, so a path stored by
 * SetCacheFile is found again by GetCacheFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using QE = Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache
{
    /// <summary>
    /// QE.Global members are implemented explicitly and are reachable only through a QE.Global
    /// reference. ICacheApp exposes the cache folder and an existence check.
    /// </summary>
    public class CacheGlobal : MarshalByRefObject, QE.Application, QE.Global, ICacheApp
    {
        /// <summary>
        /// Full path of cachelist.xml. Its directory is also CacheFolder and the folder for every
        /// entry's cache file.
        /// </summary>
        string cacheFile;
        /// <summary>
        /// Looks for an embedded image under the ICacheDoc namespace and falls back to the
        /// "IxroRa Object.png" resource when the name is not found. Returns null only when the
        /// fallback resource is missing as well.
        /// </summary>
        public static Stream GetImageStream(string imageName)
        {
            var a = typeof(CacheDoc).Assembly;
            // GetManifestResourceStream(Type, name) prefixes the name with the type's namespace,
            // so "Chart.png" is looked up as "<ICacheDoc namespace>.Images.Chart.png" in the
            // assembly that holds CacheDoc.
            return a.GetManifestResourceStream(typeof(ICacheDoc), "Images." + imageName)
                ?? a.GetManifestResourceStream(typeof(ICacheDoc), "Images.IxroRa Object.png");
        }

        /// <summary>
        /// Must stay lowercase, because IsQVPPath lowercases the path before comparing; any
        /// uppercase letter here would make every check fail.
        /// </summary>
        private string IxroraServerProtocol = "qvp://";
        public CacheGlobal(string cacheDir)
        {
            // Only the index path is set here; the file is neither read nor created until
            // GetCacheFile or SetCacheFile runs.
            cacheFile = Path.Combine(cacheDir, "cachelist.xml");
        }

        /// <summary>
        /// The in-memory index, null until first loaded. It is not re-read afterwards, so changes
        /// that other processes make to cachelist.xml are not seen by this instance.
        /// </summary>
        CacheEntryList cache;
        /// <summary>
        /// Returns the cache file path recorded for a document, or null when the index file is
        /// missing or has no entry for it. cacheDate receives the entry's generation time, or
        /// DateTime.MinValue on a miss.
        /// </summary>
        public string GetCacheFile(string qvwFilename, out DateTime cacheDate)
        {
            cacheDate = DateTime.MinValue;
            // When the index file is absent, cache stays null, so a later call tries the load
            // again.
            if (cache == null)
            {
                if (File.Exists(cacheFile))
                {
                    using (var fs = File.OpenRead(cacheFile))
                        cache = (CacheEntryList)new XmlSerializer(typeof(CacheEntryList)).Deserialize(fs);
                }
                else return null;
            }
            var fullFilename = IsQVPPath(qvwFilename) ? qvwFilename : Path.GetFullPath(qvwFilename).ToLowerInvariant();
            var e = cache.FirstOrDefault(f => f.Filename.Equals(fullFilename));
            if (e == null)
                return null;
            cacheDate = e.CacheGeneratedOn;
            // The cache file sits next to the index and is named by the entry's Guid as 32 hex
            // digits without hyphens.
            return Path.Combine(Path.GetDirectoryName(cacheFile), e.EntryID.ToString("N"));
        }

        /// <summary>
        /// Records that a document's cache was generated at cacheGenerationTime and returns the
        /// path its cache file should use, creating the index on first use.
        /// </summary>
        public string SetCacheFile(string qvwFilename, DateTime cacheGenerationTime)
        {
            // Unlike GetCacheFile, a missing index starts an empty list here, which the write
            // below turns into a new cachelist.xml.
            if (cache == null)
            {
                if (File.Exists(cacheFile))
                {
                    using (var fs = File.OpenRead(cacheFile))
                        cache = (CacheEntryList)new XmlSerializer(typeof(CacheEntryList)).Deserialize(fs);
                }
                else
                    cache = new CacheEntryList();
            }
            var fullFilename = IsQVPPath(qvwFilename) ? qvwFilename : Path.GetFullPath(qvwFilename).ToLowerInvariant();
            var entry = cache.FirstOrDefault(f => f.Filename.Equals(fullFilename));
            // A document seen for the first time gets a fresh Guid. An existing entry keeps its
            // Guid, so repeated calls for the same document return the same path and only update
            // the date.
            if (entry == null)
                cache.Add(entry = new CacheEntry { Filename = fullFilename, EntryID = Guid.NewGuid() });
            entry.CacheGeneratedOn = cacheGenerationTime;
            // File.Create truncates cachelist.xml and writes every in-memory entry back on each
            // call.
            using (var fs = File.Create(cacheFile))
                new XmlSerializer(typeof(CacheEntryList)).Serialize(fs, cache);
            return Path.Combine(Path.GetDirectoryName(cacheFile), entry.EntryID.ToString("N"));
        }

        public bool IsQVPPath(string Path)
        {
            return Path.ToLowerInvariant().StartsWith(IxroraServerProtocol);
        }

        /// <summary>
        /// The directory that holds cachelist.xml.
        /// </summary>
        string ICacheApp.CacheFolder
        {
            get { return Path.GetDirectoryName(cacheFile); }
        }

        QE.Doc QE.Global.ActiveDocument()
        {
            throw new System.NotImplementedException();
        }

        bool QE.Global.AvqInitServer(string _view, object _onRepaint)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Returns a new CacheDoc bound to this application object.
        /// </summary>
        QE.Doc QE.Global.CreateDoc()
        {
            return new CacheDoc(this);
        }

        QE.IReport QE.Global.CreateEmptyReport()
        {
            throw new System.NotImplementedException();
        }

        int QE.Global.DeleteEfsFiles(string _BundleFileName, string _EmbeddedFileMask)
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.DisableCtlBrk()
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.EnableCtlBrk()
        {
            throw new System.NotImplementedException();
        }

        int QE.Global.GetAffinity(int _CoreNo)
        {
            throw new System.NotImplementedException();
        }

        int QE.Global.GetCachePercentage()
        {
            throw new System.NotImplementedException();
        }

        double QE.Global.GetCommittedMemory()
        {
            throw new System.NotImplementedException();
        }

        double QE.Global.GetCpuMilliseconds()
        {
            throw new System.NotImplementedException();
        }

        object QE.Global.GetDocumentInfo(string _Path)
        {
            throw new System.NotImplementedException();
        }

        QE.IReturn13 QE.Global.GetDocumentThumbNailEx(string _Path, string _EmbeddedFile)
        {
            throw new System.NotImplementedException();
        }

        QE.IReturn11 QE.Global.GetEfsToc(string _BundleFileName, string _SearchMask)
        {
            throw new System.NotImplementedException();
        }

        double QE.Global.GetElapsedMilliseconds()
        {
            throw new System.NotImplementedException();
        }

        QE.IRect QE.Global.GetEmptyRect()
        {
            throw new System.NotImplementedException();
        }

        string QE.Global.GetMajorVersionDate()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Reports process id 0 instead of a real process id.
        /// </summary>
        int QE.Global.GetProcessId()
        {
            return 0;
        }

        QE.IApplicationProperties QE.Global.GetProperties()
        {
            throw new System.NotImplementedException();
        }

        short QE.Global.GetRunLevel()
        {
            throw new System.NotImplementedException();
        }

        QE.IArrayOfDocListEntry QE.Global.GetServerDocList(string _Server)
        {
            throw new System.NotImplementedException();
        }

        QE.IColorAreaDef QE.Global.GetSolidColorArea(short _Red, short _Green, short _Blue)
        {
            throw new System.NotImplementedException();
        }

        double QE.Global.GetTotalPhysicalMemory()
        {
            throw new System.NotImplementedException();
        }

        QE.IUserPreferences QE.Global.GetUserPreferences()
        {
            throw new System.NotImplementedException();
        }

        string QE.Global.InputBox(string _Label, string _DefaultValue)
        {
            throw new System.NotImplementedException();
        }

        string QE.Global.InputBoxEx(string _Label, string _DefaultValue)
        {
            throw new System.NotImplementedException();
        }

        bool QE.Global.Launch(string _Application, string _Parameters)
        {
            throw new System.NotImplementedException();
        }

        bool QE.Global.LoadNewerDoc()
        {
            throw new System.NotImplementedException();
        }

        int QE.Global.MsgBox(string _str, int _Type)
        {
            throw new System.NotImplementedException();
        }

        string QE.Global.OSName()
        {
            throw new System.NotImplementedException();
        }

        string QE.Global.OSVersion()
        {
            throw new System.NotImplementedException();
        }

        QE.Doc QE.Global.OpenDoc(string _DocName, string _UserName, string _Password, string _Serial)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Only the document name is passed to CacheDoc; access mode, dialog flag, credentials,
        /// serial and the data and start-state flags are not used.
        /// </summary>
        QE.Doc QE.Global.OpenDocEx(string _DocName, short _AccessMode, bool _AllowDialog, string _UserName, string _Password, string _Serial, bool _NoData, bool _UseDocStartState)
        {
            return new CacheDoc(this, _DocName);
        }

        bool QE.Global.PerformLef()
        {
            throw new System.NotImplementedException();
        }

        bool QE.Global.PerformRegistration()
        {
            throw new System.NotImplementedException();
        }

        string QE.Global.QTProduct()
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.Quit(int _ExitCode)
        {
            throw new System.NotImplementedException();
        }

        string QE.Global.QvVersion()
        {
            throw new System.NotImplementedException();
        }

        QE.IReturn12 QE.Global.ReadEfsFile(string _BundleFileName, string _EmbeddedFile)
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.Refresh()
        {
            throw new System.NotImplementedException();
        }

        int QE.Global.RemoveAllBuffers()
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.RevokeClassObjects()
        {
            throw new System.NotImplementedException();
        }

        int QE.Global.ScreenHeight()
        {
            throw new System.NotImplementedException();
        }

        int QE.Global.ScreenWidth()
        {
            throw new System.NotImplementedException();
        }

        int QE.Global.SetAffinity(int _CoreNo, int _Mode)
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.SetCachePercentage(int _Percentage)
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.SetProperties(QE.IApplicationProperties _Properties)
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.SetUserPreferences(QE.IUserPreferences _Preferences)
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.ShowBookmarksBar(int _Mode)
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.ShowDesignBar(int _Mode)
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.ShowMenuBar(int _Mode)
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.ShowNavigationBar(int _Mode)
        {
            throw new System.NotImplementedException();
        }

        bool QE.Global.ShowSelectionWindow(bool _Show)
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.ShowSheetsBar(int _Mode)
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.ShowStandardBar(int _Mode)
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.ShowStatusBar(bool _Show)
        {
            throw new System.NotImplementedException();
        }

        void QE.Global.Sleep(int _MilliSec)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Returns true at once without waiting, whatever the timeout.
        /// </summary>
        bool QE.Global.WaitForIdle(int _MilliSecTimeout)
        {
            return true;
        }

        bool QE.Global.WriteEfsFile(string _BundleFileName, string _EmbeddedFile, object _Content_ArrayOfByte)
        {
            throw new System.NotImplementedException();
        }

        string QE.Global.XmlUpdate(string _cmd)
        {
            throw new System.NotImplementedException();
        }
        /// <summary>
        /// True when the index has an entry for the name; whether the cache file itself exists on
        /// disk is not checked. A missing cachelist.xml makes GetCacheFile return null, so the
        /// result is false.
        /// </summary>
        bool ICacheApp.FileExists(string filename)
        {
            DateTime cacheDate;
            return !string.IsNullOrEmpty(GetCacheFile(filename, out cacheDate));
        }
    }

}
