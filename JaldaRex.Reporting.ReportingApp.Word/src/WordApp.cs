/*
 * Exposes a Word-backed reporting application through IReportingApp: it creates blank documents,
 * opens existing files after an existence and format check, and reports which output formats
 * exist. For a chosen output format it picks a properties wrapper by file extension. These
 * wrappers forward encryption, write-protection and compression settings to interface stubs that
 * are fetched on first use from the base properties object through COM interop, then cached per
 * wrapper. The PDF wrapper extends the document wrapper, so PDF output gets the encryption
 * settings plus compression.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Policy;

using JaldaRex.Reporting.Interfaces;
using Aspose.Words.Drawing;
using System.Security;

namespace JaldaRex.Reporting.ReportingApp.Word
{
    class WordApp : Base.WordApp, IReportingApp
    {
        public WordApp(App processApp) : base(processApp) { }

        #region IReportingApp

        public IReportingFile NewFile()
        {
            return (new WordDoc()).UnknownAs<IReportingFile>();
        }

        /// <summary>
        /// Explicit interface members forward to the inherited checks of the same name, so callers
        /// that hold only IReportingApp reach the same logic.
        /// </summary>
        Boolean IReportingApp.CanOpenExtension(string Extension)
        {
            return CanOpenExtension(Extension);
        }

        Boolean IReportingApp.CanOpenFile(string Filename)
        {
            return CanOpenFile(Filename);
        }

        /// <summary>
        /// Gives null both when the file is absent and when CanOpenFile rejects it, so callers
        /// cannot tell the two cases apart.
        /// </summary>
        public IReportingFile OpenFile(string Filename)
        {
            if (File.Exists(Filename))
            {
                if (CanOpenFile(Filename))
                {
                    return (new WordDoc(Filename)).UnknownAs<IReportingFile>();
                }
            }

            return null;
        }

        /// <summary>
        /// Static so the list can be built without an instance; GetOutputFormats below returns it
        /// unchanged.
        /// </summary>
        public static IFileFormatList GetOutputFormatList()
        {
            return new WordFormatList(Constants.SupportedOutputFormats);
        }

        /// <summary>
        /// The template is not consulted, so every template gets the same format list.
        /// </summary>
        public IFileFormatList GetOutputFormats(ITemplate Template)
        {
            return GetOutputFormatList();
        }

        public IFileFormatProperties GetOutputFormatProperties(IFileFormat OutputFormat, FileFormatBaseProperties FileFormatBaseProps)
        {
            // Comparisons are exact and case-sensitive on the bare extension: "pdf" matches, while
            // "PDF" or ".pdf" falls through to null, as does any other extension.
            if (OutputFormat.Extension == "pdf")
                return new PdfFileFormatProperties(FileFormatBaseProps);
            else if (OutputFormat.Extension == "doc" || OutputFormat.Extension == "docx" || OutputFormat.Extension == "docm")
                return new DocFileFormatProperties(FileFormatBaseProps);

            return null;
        }


        #endregion



        private abstract class BaseFileFormatProperties : IFileFormatProperties
        {
            private FileFormatBaseProperties baseProps;

			private IFileFormatPropertiesCompression compression;
			private IFileFormatPropertiesEncryption encryption;
			private IFileFormatPropertiesEncryptionWrite encryptionWrite;


			public BaseFileFormatProperties(FileFormatBaseProperties FileFormatBaseProps)
			{
				this.baseProps = FileFormatBaseProps;
			}

			/// <summary>
			/// typeof(T).GUID is the interface's Guid attribute, which GetPropertiesStub uses to
			/// pick the stub. The raw IUnknown pointer is wrapped in a typed runtime callable
			/// wrapper, which takes its own reference, so the pointer's reference is released in
			/// finally even if the cast throws. A zero pointer yields default(T), which is null for
			/// these interfaces.
			/// </summary>
			protected T GetStub<T>()
				where T : IFileFormatProperties
			{
				var p = ((IFileFormatBaseProperties)baseProps).GetPropertiesStub(typeof(T).GUID);

				if (p != IntPtr.Zero)
				{
					try
					{
						return (T)Marshal.GetTypedObjectForIUnknown(p, typeof(T));
					}
					finally
					{
						Marshal.Release(p);
					}
				}
				else
					return default(T);
			}

			/// <summary>
			/// Cached after the first successful fetch; a null stub is not cached, so each later
			/// access asks for it again.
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

        }

        /// <summary>
        /// Each explicit property forwards to the matching cached stub, so it depends on the base
        /// properties supplying that stub.
        /// </summary>
        class DocFileFormatProperties : BaseFileFormatProperties, IFileFormatPropertiesEncryption, IFileFormatPropertiesEncryptionWrite
        {
            public DocFileFormatProperties(FileFormatBaseProperties FileFormatBaseProps)
                : base(FileFormatBaseProps)
            {
            }

            #region IFileFormatPropertiesEncryption

            bool IFileFormatPropertiesEncryption.Enabled
            {
                get { return this.Encryption.Enabled; }
                set { this.Encryption.Enabled = value; }
            }

            string IFileFormatPropertiesEncryption.Password
            {
                get { return this.Encryption.Password; }
                set { this.Encryption.Password = value; }
            }

            FileFormatEncryptionUse IFileFormatPropertiesEncryption.Use
            {
                get { return this.Encryption.Use; }
                set { this.Encryption.Use = value; }
            }

            #endregion

            #region IFileFormatPropertiesEncryptionWrite

            bool IFileFormatPropertiesEncryptionWrite.Enabled
            {
                get { return this.EncryptionWrite.Enabled; }
                set { this.EncryptionWrite.Enabled = value; }
            }

            string IFileFormatPropertiesEncryptionWrite.Password
            {
                get { return this.EncryptionWrite.Password; }
                set { this.EncryptionWrite.Password = value; }
            }

            /// <summary>
            /// PasswordWrite exists only on the write-encryption interface and is forwarded to the
            /// EncryptionWrite stub.
            /// </summary>
            string IFileFormatPropertiesEncryptionWrite.PasswordWrite
            {
                get { return this.EncryptionWrite.PasswordWrite; }
                set { this.EncryptionWrite.PasswordWrite = value; }
            }

            FileFormatEncryptionUse IFileFormatPropertiesEncryptionWrite.Use
            {
                get { return this.EncryptionWrite.Use; }
                set { this.EncryptionWrite.Use = value; }
            }

            #endregion
        }

        /// <summary>
        /// Inherits both encryption views from the document wrapper and adds the compression level,
        /// which is forwarded to the Compression stub.
        /// </summary>
        class PdfFileFormatProperties : DocFileFormatProperties, IFileFormatPropertiesCompression
        {
            public PdfFileFormatProperties(FileFormatBaseProperties FileFormatBaseProps)
                : base(FileFormatBaseProps)
            {
            }

            #region IFileFormatPropertiesCompression

            FileFormatCompressionLevel IFileFormatPropertiesCompression.Level
            {
                get { return this.Compression.Level; }
                set { this.Compression.Level = value; }
            }

            #endregion
        }
    }
}
