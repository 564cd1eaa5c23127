/*
 * Base for file-format property objects. It fetches optional COM property interfaces by GUID from
 * the base properties and caches them on first use.
 */
using JaldaRex.Reporting.Interfaces;
using System;

namespace JaldaRex.Reporting.ReportingApp.Excel.Properties
{
    abstract class BaseFileFormatProperties : IFileFormatProperties
    {
        private FileFormatBaseProperties baseProps;
        private IFileFormatPropertiesCompression compression;
        private IFileFormatPropertiesEncryption encryption;
        private IFileFormatPropertiesEncryptionWrite encryptionWrite;
        private IFileFormatPropertiesCustomPages customPages;

        public BaseFileFormatProperties(FileFormatBaseProperties FileFormatBaseProps)
        {
            baseProps = FileFormatBaseProps;
        }

        protected T GetStub<T>()
            where T : IFileFormatProperties
        {
            // Asks for the interface whose GUID is T's. A zero pointer means it is not supported,
            // so default (null) is returned.
            var iunk = this.baseProps.GetPropertiesStub(typeof(T).GUID);
            if (iunk == IntPtr.Zero)
            {
                return default;
            }
            try
            {
                return (T)System.Runtime.InteropServices.Marshal.GetTypedObjectForIUnknown(iunk, typeof(T));
            }
            finally
            {
                // Releases the raw pointer obtained above. The typed wrapper keeps its own
                // reference.
                System.Runtime.InteropServices.Marshal.Release(iunk);
            }
        }

        /// <summary>
        /// A null result is not stored, so an unsupported interface is requested again on every
        /// access.
        /// </summary>
        protected IFileFormatPropertiesCompression Compression => compression ?? (compression = GetStub<IFileFormatPropertiesCompression>());

        protected IFileFormatPropertiesEncryption Encryption => encryption ?? (encryption = GetStub<IFileFormatPropertiesEncryption>());

        protected IFileFormatPropertiesEncryptionWrite EncryptionWrite => encryptionWrite ?? (encryptionWrite = GetStub<IFileFormatPropertiesEncryptionWrite>());

        protected IFileFormatPropertiesCustomPages CustomPages => customPages ?? (customPages = GetStub<IFileFormatPropertiesCustomPages>());
    }
}
