/*
 * Provides PDF output settings by forwarding compression and encryption properties to stubs
 * obtained from the base class. The constructor fetches one stub per interface. After that, each
 * getter and setter reads or writes the matching stub directly, with no checks or conversion of
 * its own. Both encryption interfaces declare Enabled, Password and Use, so those members are
 * implemented explicitly. Callers reach them only through a cast to the interface they mean, and
 * each same-named member goes to its own stub.
 */
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Powerpoint
{
    public partial class PowerpointApp
    {
        public class PDFFileFormatProperties : BaseFileFormatProperties, IFileFormatPropertiesCompression, IFileFormatPropertiesEncryptionWrite, IFileFormatPropertiesEncryption
        {
            private IFileFormatPropertiesCompression compression;
            private IFileFormatPropertiesEncryption encryption;
            private IFileFormatPropertiesEncryptionWrite encryptionWrite;

            // Methods
            public PDFFileFormatProperties(FileFormatBaseProperties Fileformatbaseprops) : base(Fileformatbaseprops)
            {
                // Every accessor below dereferences these fields, so the stubs are fetched here
                // before any property can be used; whatever GetStub returns is stored as is.
                this.compression = base.GetStub<IFileFormatPropertiesCompression>();
                this.encryption = base.GetStub<IFileFormatPropertiesEncryption>();
                this.encryptionWrite = base.GetStub<IFileFormatPropertiesEncryptionWrite>();
            }

            FileFormatCompressionLevel IFileFormatPropertiesCompression.Level
            {
                get
                {
                    return this.compression.Level;
                }
                set
                {
                    this.compression.Level = value;
                }
            }

            /// <summary>
            /// The write-side Enabled goes to encryptionWrite only, while the same-named read-side
            /// member further down goes to a different field.
            /// </summary>
            bool IFileFormatPropertiesEncryptionWrite.Enabled
            {
                get
                {
                    return this.encryptionWrite.Enabled;
                }
                set
                {
                    this.encryptionWrite.Enabled = value;
                }
            }

            string IFileFormatPropertiesEncryptionWrite.Password
            {
                get
                {
                    return this.encryptionWrite.Password;
                }
                set
                {
                    this.encryptionWrite.Password = value;
                }
            }

            string IFileFormatPropertiesEncryptionWrite.PasswordWrite
            {
                get
                {
                    return this.encryptionWrite.PasswordWrite;
                }
                set
                {
                    this.encryptionWrite.PasswordWrite = value;
                }
            }

            FileFormatEncryptionUse IFileFormatPropertiesEncryptionWrite.Use
            {
                get
                {
                    return this.encryptionWrite.Use;
                }
                set
                {
                    this.encryptionWrite.Use = value;
                }
            }

            /// <summary>
            /// Backed by the separate encryption stub, not by the one behind the write-side Enabled
            /// above.
            /// </summary>
            bool IFileFormatPropertiesEncryption.Enabled
            {
                get
                {
                    return this.encryption.Enabled;
                }
                set
                {
                    this.encryption.Enabled = value;
                }
            }

            string IFileFormatPropertiesEncryption.Password
            {
               get
               {
                  return this.encryption.Password;
               }
               set
               {
                  this.encryption.Password = value;
               }
            }

            FileFormatEncryptionUse IFileFormatPropertiesEncryption.Use
            {
               get
               {
                  return this.encryption.Use;
               }
               set
               {
                  this.encryption.Use = value;
               }
            }
        }
    }
}
