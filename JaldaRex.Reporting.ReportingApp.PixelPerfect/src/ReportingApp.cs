/*
 * Implements IReportingApp for report templates: it decides which files it can open, lists output
 * formats, creates Report objects, and builds per-format settings objects. Settings objects derive
 * from a private base that, on first use of a capability, asks the given FileFormatBaseProperties
 * for a stub keyed by that capability interface's GUID and caches it. Each concrete settings class
 * exposes only its format's capabilities and forwards every interface member to the matching
 * cached stub. Template extensions and output formats come from Constants.
 */
using System;
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Base;
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Support;
using JaldaRex.Reporting.Interfaces;
using App = JaldaRex.Reporting.ReportingApp.PixelPerfect.Base.App;
using System.IO;

using System.Linq;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    internal class ReportingApp : App, IReportingApp
    {
        public ReportingApp(Interfaces.App processApp) : base(processApp)
        {
        }

        /// <summary>
        /// Exact, case-sensitive string equality against Constants.TemplateFormats, whose entries
        /// keep their leading dot: ".npx" matches, while ".NPX" and "npx" do not.
        /// </summary>
        bool IReportingApp.CanOpenExtension(string Extension)
        {
            return Constants.TemplateFormats.Any(
                ext => ext.Equals(Extension)
            );
        }

        /// <summary>
        /// Path.GetExtension keeps the dot, so "sales.npx" gives ".npx", and a name with no
        /// extension gives an empty string, which matches nothing; CanOpenExtension is implemented
        /// explicitly, so it is reached through the IReportingApp view from UnknownAs.
        /// </summary>
        bool IReportingApp.CanOpenFile(string Filename)
        {
            return this.UnknownAs<IReportingApp>().CanOpenExtension(Path.GetExtension(Filename));
        }

        /// <summary>
        /// Chooses a settings class by exact comparison of OutputFormat.Extension with four
        /// strings; any other extension gets null, so callers must cope with formats that have no
        /// settings object.
        /// </summary>
        IFileFormatProperties IReportingApp.GetOutputFormatProperties(IFileFormat OutputFormat, FileFormatBaseProperties FileFormatBaseProps)
        {
            if (OutputFormat.Extension == "pdf")
                return new PdfFileFormatProperties(FileFormatBaseProps);
            if (OutputFormat.Extension == "jpeg")
                return new ImageFileFormatProperties(FileFormatBaseProps);
            if (OutputFormat.Extension == "tiff")
                return new TiffImageFileFormatProperties(FileFormatBaseProps);
            if (OutputFormat.Extension == "csv")
                return new CharacterDelimitedFormatProperties(FileFormatBaseProps);

            return null;
        }

        /// <summary>
        /// Template is never read: every template gets the same list built from
        /// Constants.OutputFormats.
        /// </summary>
        IFileFormatList IReportingApp.GetOutputFormats(ITemplate Template)
        {
            return new FileFormatList<ReportingApp>(this, Constants.OutputFormats);
        }

        IReportingFile IReportingApp.NewFile()
        {
            return new Report(this);
        }

        IReportingFile IReportingApp.OpenFile(string Filename)
        {
            // Filename is passed to the Report constructor without a CanOpenFile check.
            return new Report(this, Filename);
        }

        /// <summary>
        /// MarshalByRefObject lets instances cross application domains by reference instead of by
        /// copy; each field caches the stub for one capability.
        /// </summary>
        private abstract class BaseFileFormatProperties : MarshalByRefObject, IFileFormatProperties
        {
            private FileFormatBaseProperties baseProps;

            private IFileFormatPropertiesCompression compression;
            private IFileFormatPropertiesEncryption encryption;
            private IFileFormatPropertiesEncryptionWrite encryptionWrite;
            private IFileFormatPropertiesDelimitationCharacter delimitationCharacter;
            private IFileFormatPropertiesMultipaging multipaging;

            public BaseFileFormatProperties(FileFormatBaseProperties FileFormatBaseProps)
            {
                baseProps = FileFormatBaseProps;
            }

            /// <summary>
            /// Requests the stub identified by the GUID of interface T; a zero pointer means no
            /// stub exists for that capability and yields null.
            /// </summary>
            protected T GetStub<T>() where T : IFileFormatProperties
            {
                var props = ((IFileFormatBaseProperties)baseProps).GetPropertiesStub(typeof(T).GUID);

                if (props == IntPtr.Zero)
                    return default(T);

                try
                {
                    // GetObjectForIUnknown holds its own reference on the object, so the raw
                    // pointer is released in finally even when the cast throws. It gives back the
                    // managed object behind a managed stub (Mono cannot type one with
                    // GetTypedObjectForIUnknown).
                    return (T)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(props);
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.Release(props);
                }
            }

            /// <summary>
            /// Lazy getters: a non-null stub is fetched once and then reused, but a null result is
            /// not cached, so every later access calls GetPropertiesStub again, and a forwarding
            /// member that dereferences the null then throws NullReferenceException.
            /// </summary>
            protected IFileFormatPropertiesCompression Compression
            {
                get { return compression ?? (compression = GetStub<IFileFormatPropertiesCompression>()); }
            }

            protected IFileFormatPropertiesEncryption Encryption
            {
                get { return encryption ?? (encryption = GetStub<IFileFormatPropertiesEncryption>()); }
            }

            protected IFileFormatPropertiesEncryptionWrite EncryptionWrite
            {
                get { return encryptionWrite ?? (encryptionWrite = GetStub<IFileFormatPropertiesEncryptionWrite>()); }
            }

            protected IFileFormatPropertiesDelimitationCharacter DelimitationCharacter
            {
                get { return delimitationCharacter ?? (delimitationCharacter = GetStub<IFileFormatPropertiesDelimitationCharacter>()); }
            }

            protected IFileFormatPropertiesMultipaging MultiPaging
            {
                get { return multipaging ?? (multipaging = GetStub<IFileFormatPropertiesMultipaging>()); }
            }
        }

        /// <summary>
        /// Returned for "jpeg" and exposes only the compression level.
        /// </summary>
        private class ImageFileFormatProperties : BaseFileFormatProperties, IFileFormatPropertiesCompression
        {
            public ImageFileFormatProperties(FileFormatBaseProperties FileFormatBaseProps) : base(FileFormatBaseProps)
            {
            }

            FileFormatCompressionLevel IFileFormatPropertiesCompression.Level
            {
                get { return Compression.Level; }
                set { Compression.Level = value; }
            }
        }

        /// <summary>
        /// Returned for "tiff"; EnableMultipage is public and implements the interface member
        /// implicitly.
        /// </summary>
        private class TiffImageFileFormatProperties : BaseFileFormatProperties, IFileFormatPropertiesMultipaging
        {
            public TiffImageFileFormatProperties(FileFormatBaseProperties FileFormatBaseProps) : base(FileFormatBaseProps)
            {
            }

            public bool EnableMultipage
            {
                get { return MultiPaging.EnableMultipage; }
                set { MultiPaging.EnableMultipage = value; }
            }
        }

        private class CharacterDelimitedFormatProperties : BaseFileFormatProperties, IFileFormatPropertiesDelimitationCharacter
        {
            /// <summary>
            /// Reading the stub here means it is fetched while the object is constructed; a null
            /// Separator becomes a comma, but an empty string is kept.
            /// </summary>
            public CharacterDelimitedFormatProperties(FileFormatBaseProperties FileFormatBaseProps) : base(FileFormatBaseProps)
            {
                if (DelimitationCharacter.Separator == null)
                    DelimitationCharacter.Separator = ",";
            }

            public string Separator
            {
                get { return DelimitationCharacter.Separator; }
                set { DelimitationCharacter.Separator = value; }
            }
        }

        /// <summary>
        /// Enabled, Password and Use are declared in both encryption interfaces, so explicit
        /// implementations keep the two sets apart, each forwarding to its own stub; compression is
        /// forwarded the same way as for images.
        /// </summary>
        private class PdfFileFormatProperties : BaseFileFormatProperties, IFileFormatPropertiesEncryptionWrite, IFileFormatPropertiesEncryption, IFileFormatPropertiesCompression
        {
            public PdfFileFormatProperties(FileFormatBaseProperties FileFormatBaseProps) : base(FileFormatBaseProps)
            {
            }

            FileFormatCompressionLevel IFileFormatPropertiesCompression.Level
            {
                get { return Compression.Level; }
                set { Compression.Level = value; }
            }

            bool IFileFormatPropertiesEncryption.Enabled
            {
                get { return Encryption.Enabled; }
                set { Encryption.Enabled = value; }
            }

            string IFileFormatPropertiesEncryption.Password
            {
                get { return Encryption.Password; }
                set { Encryption.Password = value; }
            }

            FileFormatEncryptionUse IFileFormatPropertiesEncryption.Use
            {
                get { return Encryption.Use; }
                set { Encryption.Use = value; }
            }

            bool IFileFormatPropertiesEncryptionWrite.Enabled
            {
                get { return EncryptionWrite.Enabled; }
                set { EncryptionWrite.Enabled = value; }
            }

            string IFileFormatPropertiesEncryptionWrite.Password
            {
                get { return EncryptionWrite.Password; }
                set { EncryptionWrite.Password = value; }
            }

            string IFileFormatPropertiesEncryptionWrite.PasswordWrite
            {
                get { return EncryptionWrite.PasswordWrite; }
                set { EncryptionWrite.PasswordWrite = value; }
            }

            FileFormatEncryptionUse IFileFormatPropertiesEncryptionWrite.Use
            {
                get { return EncryptionWrite.Use; }
                set { EncryptionWrite.Use = value; }
            }
        }
    }
}
