/*
 * XLS property object that exposes the encryption interfaces by forwarding each member to stubs
 * fetched lazily by the base class.
 */
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Excel.Properties
{
    class ExcelXlsProperties : BaseFileFormatProperties, IFileFormatPropertiesEncryptionWrite, IFileFormatPropertiesEncryption
    {
        public ExcelXlsProperties(FileFormatBaseProperties FileFormatBaseProps)
            : base(FileFormatBaseProps)
        {
        }

        /// <summary>
        /// Both interfaces declare Enabled, Password and Use, so explicit implementations keep each
        /// one routed to its own stub.
        /// </summary>
        bool IFileFormatPropertiesEncryption.Enabled { get => Encryption.Enabled; set => Encryption.Enabled = value; }
        string IFileFormatPropertiesEncryption.Password { get => Encryption.Password; set => Encryption.Password = value; }
        FileFormatEncryptionUse IFileFormatPropertiesEncryption.Use { get => Encryption.Use; set => Encryption.Use = value; }
        bool IFileFormatPropertiesEncryptionWrite.Enabled { get => EncryptionWrite.Enabled; set => EncryptionWrite.Enabled = value; }
        string IFileFormatPropertiesEncryptionWrite.Password { get => EncryptionWrite.Password; set => EncryptionWrite.Password = value; }
        string IFileFormatPropertiesEncryptionWrite.PasswordWrite { get => EncryptionWrite.PasswordWrite; set => EncryptionWrite.PasswordWrite = value; }
        FileFormatEncryptionUse IFileFormatPropertiesEncryptionWrite.Use { get => EncryptionWrite.Use; set => EncryptionWrite.Use = value; }
    }
}
