/*
 * Report class that adds a list of level paths, stored in the layout under "Levels", plus loading
 * and saving of report layouts whose bytes are XOR-encoded. Loading first tries the content as a
 * plain layout and falls back to decoding it. Saving always writes the encoded form. The same XOR
 * routine both encodes and decodes, because applying it twice restores the input.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.IO;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    public class XtraReportEx : DevExpress.XtraReports.UI.XtraReport
    {
        #region Private section

        private static uint key = ((uint)169);
        private static byte bkey = ((byte)169);

        private IContainer components;

        private DevExpress.XtraReports.UI.DetailBand Detail;
        private DevExpress.XtraReports.UI.TopMarginBand TopMargin;
        private DevExpress.XtraReports.UI.BottomMarginBand BottomMargin;
        /// <summary>
        /// Never null: deserialization and LoadLevelsFromDataSource both fall back to an empty
        /// array.
        /// </summary>
        private string[] levelPaths = new string[0];

        #endregion

        #region Constructors

        public XtraReportEx()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An empty name keeps the defaults; otherwise Name drops all spaces and DisplayName keeps
        /// the text as given, so "Sales Report" gives Name "SalesReport". A null name is not equal
        /// to "" and throws in Replace.
        /// </summary>
        public XtraReportEx(string ReportName)
            : this()
        {
            if (ReportName != "")
            {
                this.Name = ReportName.Replace(" ", String.Empty);
                this.DisplayName = ReportName;
            }
        }

        #endregion

        #region Serialize and Deserialize

        protected override void SerializeProperties(DevExpress.XtraReports.Serialization.XRSerializer serializer)
        {
            base.SerializeProperties(serializer);

            serializer.SerializeValue("Levels", levelPaths);
        }

        protected override void DeserializeProperties(DevExpress.XtraReports.Serialization.XRSerializer serializer)
        {
            base.DeserializeProperties(serializer);

            // Layouts without a "Levels" entry load with an empty array.
            levelPaths = (string[])serializer.DeserializeValue("Levels", typeof(string[]), null) ?? new string[0];
        }

        public void LoadLevelsFromDataSource()
        {
            // Any data source other than a SimpleDataSource, or a null result from it, leaves an
            // empty array.
            levelPaths = (this.DataSource is SimpleDataSource) ? (this.DataSource as SimpleDataSource).SaveDatasetsToArray() ?? new string[0] : new string[0];
        }

        /// <summary>
        /// Tries the file as a plain layout first and opens it again for decoding only when that
        /// returns null.
        /// </summary>
        public static XtraReportEx FromEncodedFile(string path, bool loadState)
        {
            XtraReportEx re = (XtraReportEx)DevExpress.XtraReports.UI.XtraReport.FromFile(path, loadState);
            if (re == null)
            {
                using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    re = FromEncodedStream(file, loadState);
                }
            }
            return re;
        }

        /// <summary>
        /// The stream must be seekable, because a failed plain read is followed by rewinding to the
        /// saved position.
        /// </summary>
        public static XtraReportEx FromEncodedStream(Stream stream, bool loadState)
        {
            //remember the start position so the stream can be read again
            long pos = stream.Position;

            XtraReportEx re = (XtraReportEx)DevExpress.XtraReports.UI.XtraReport.FromStream(stream, loadState);
            //if it could not be read as a plain report, decrypt the content
            if (re == null)
            {
                byte[] buf;
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.Position = pos;
                    // Copies from the saved position to the end of the stream, so only the
                    // report's own bytes are decoded.
                    stream.CopyTo(ms);
                    buf = ms.ToArray();
                }
                buf = XOR_EncryptDecrypt(buf);
                using (MemoryStream ms = new MemoryStream(buf))
                {

                    re = (XtraReportEx)DevExpress.XtraReports.UI.XtraReport.FromStream(ms, loadState);
                }
            }

            return re;
        }

        /// <summary>
        /// An empty file name writes nothing; File.Create replaces any existing file.
        /// </summary>
        public void SaveEncodedReport(string filename)
        {
            if (filename != "")
            {
                byte[] buf;
                using (MemoryStream ms = new MemoryStream())
                {
                    this.SaveLayout(ms, true);
                    buf = XOR_EncryptDecrypt(ms.ToArray());
                }

                using (MemoryStream ms = new MemoryStream(buf))
                {
                    using (FileStream file = File.Create(filename))
                    {
                        ms.CopyTo(file);
                    }
                }
            }
        }

        /// <summary>
        /// ASCII encoding turns non-ASCII characters into '?', so DecodeFrom64 cannot return them.
        /// </summary>
        private static string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes = Encoding.ASCII.GetBytes(toEncode);
            string returnValue = Convert.ToBase64String(toEncodeAsBytes);
            return XOR_EncryptDecrypt(returnValue);
        }

        /// <summary>
        /// Reverses EncodeTo64: XOR the text, decode Base64, then read the bytes as ASCII.
        /// </summary>
        public static string DecodeFrom64(string encodedData)
        {
            encodedData = XOR_EncryptDecrypt(encodedData);
            byte[] encodedDataAsBytes = Convert.FromBase64String(encodedData);

            string returnValue = Encoding.ASCII.GetString(encodedDataAsBytes);
            return returnValue;
        }

        /// <summary>
        /// Each character code is XORed with the key; since the key is below 256, only the low byte
        /// changes.
        /// </summary>
        private static string XOR_EncryptDecrypt(string str)
        {
            char[] buf = str.ToCharArray();
            for (int i = 0; i < buf.Length; i++)
            {
                buf[i] = (char)((uint)str[i] ^ key);
            }
            return new string(buf);
        }

        /// <summary>
        /// Returns a new array and leaves the input unchanged.
        /// </summary>
        private static byte[] XOR_EncryptDecrypt(byte[] bytes)
        {
            byte[] buf = new byte[bytes.Length];
            for (long i = 0; i < buf.LongLength; i++)
            {
                buf[i] = (byte)(bytes[i] ^ bkey);
            }
            return buf;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns a new read-only copy on each call, so callers cannot change the stored paths.
        /// </summary>
        public ReadOnlyCollection<string> LevelPaths
        {
            get { return levelPaths.ToList().AsReadOnly(); }
        }

        #endregion

        #region Disposing and Initialisation

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the default bands: a detail band plus top and bottom margins of height 100 in the
        /// report's unit.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Detail = new DevExpress.XtraReports.UI.DetailBand();
            this.TopMargin = new DevExpress.XtraReports.UI.TopMarginBand();
            this.BottomMargin = new DevExpress.XtraReports.UI.BottomMarginBand();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // TopMargin
            // 
            this.TopMargin.Height = 100;
            // 
            // BottomMargin
            // 
            this.BottomMargin.Height = 100;

            this.Bands.AddRange(new DevExpress.XtraReports.UI.Band[] {
            this.Detail,
            this.TopMargin,
            this.BottomMargin});
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }

        #endregion
    }
}
