/*
 * Exposes format-specific option objects over one shared property value list. GetPropertiesStub
 * builds the nested class that matches a requested interface ID around the current list and
 * returns it as a raw COM interface pointer. Each nested class maps its properties to fixed string
 * keys, stores enums as integers and stores passwords in encoded form. LinkTo swaps the list used
 * by stubs created afterwards. Stubs already returned keep their own list, because BaseProperties
 * captures it once in its constructor.
 */
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Engine.Reporting.Support
{
    internal class FileFormatBaseProperties : JaldaRex.Reporting.Interfaces.FileFormatBaseProperties, IFileFormatPropertiesRelink
    {
		public FileFormatBaseProperties(IPropertyValueList propertyValues)
        {
			this.PropertyValueList = propertyValues;
        }

		/// <summary>
		/// LinkTo replaces this value, and each stub reads and writes through whatever list it
		/// holds when GetPropertiesStub runs.
		/// </summary>
		[Implements(typeof(IPropertyValueList))]
		public IPropertyValueList PropertyValueList { get; set; }

        /// <summary>
        /// The returned pointer carries its own COM reference, which the caller owns. Because
        /// PropertiesEncryptionWrite derives from PropertiesEncryption, the object returned for
        /// IFileFormatPropertiesEncryptionWrite also answers IFileFormatPropertiesEncryption.
        /// </summary>
        public IntPtr GetPropertiesStub(Guid PropertiesIID)
        {
			// The type argument on the first Case gives the chain a common result type, so the
			// different nested classes can share it.
			BaseProperties instance = (BaseProperties)PropertiesIID.Switch()
				.Case<BaseProperties>(typeof(IFileFormatPropertiesEncryption).GUID, () => new PropertiesEncryption(this.PropertyValueList))
				.Case(typeof(IFileFormatPropertiesEncryptionWrite).GUID, () => new PropertiesEncryptionWrite(this.PropertyValueList))
				.Case(typeof(IFileFormatPropertiesCompression).GUID, () => new PropertiesCompression(this.PropertyValueList))
				.Case(typeof(IFileFormatPropertiesColoration).GUID, () => new PropertiesColoration(this.PropertyValueList))
				.Case(typeof(IFileFormatPropertiesMultipaging).GUID, () => new PropertiesMultiPaging(this.PropertyValueList))
				.Case(typeof(IFileFormatPropertiesDelimitationCharacter).GUID, () => new PropertiesDelimitationCharacter(this.PropertyValueList))
				.Case(typeof(IFileFormatPropertiesCustomPages).GUID, () => new PropertiesCustomPages(this.PropertyValueList))
				.Default(()=> null).End();

			// This reference is only a step toward the requested interface and is dropped in the
			// finally block.
			IntPtr ptr = Marshal.GetIUnknownForObject(instance);
            
			try
            {
                IntPtr pptr;
                // On success QueryInterface adds its own reference to pptr. A failing HRESULT, for
                // example when the object lacks the requested interface, becomes an exception, and
                // the IUnknown reference is still released.
                Marshal.ThrowExceptionForHR(Marshal.QueryInterface(ptr, ref PropertiesIID, out pptr));
                return pptr;
            }
            finally
            {
                Marshal.Release(ptr);
            }
        }

		/// <summary>
		/// These are the keys into the shared list, grouped by interface. The _Default constants
		/// are passed to GetValue for the enum-valued keys.
		/// </summary>
		private const string IFileFormatPropertiesCompression_Enabled = "FileFormat.Compression.Enabled";
		private const string IFileFormatPropertiesCompression_Level = "FileFormat.Compression.Level";
		private const FileFormatCompressionLevel IFileFormatPropertiesCompression_Level_Default = FileFormatCompressionLevel.Medium;

		private const string IFileFormatPropertiesEncryption_Enabled = "FileFormat.Encryption.Enabled";
		private const string IFileFormatPropertiesEncryption_Password = "FileFormat.Encryption.Password";
		private const string IFileFormatPropertiesEncryption_Use = "FileFormat.Encryption.Use";
		private const FileFormatEncryptionUse IFileFormatPropertiesEncryption_Use_Default = FileFormatEncryptionUse.None;

		private const string IFileFormatPropertiesEncryptionWrite_PasswordWrite = "FileFormat.EncryptionWrite.PasswordWrite";

		private const string IFileFormatPropertiesColoration_Coloration = "FileFormat.Coloration.Coloration";
		private const FileFormatColoration IFileFormatPropertiesColoration_Coloration_Default = FileFormatColoration.Colored;

		private const string IFileFormatPropertiesMultiPaging_Enabled = "FileFormat.MultiPaging.EnableMultiPaging";

		private const string IFileFormatPropertiesDelimitationCharacter_Separator = "FileFormat.DelimitationCharacter.Separator";

		private const string IFileFormatPropertiesCustomPages_PageRange = "FileFormat.CustomPages.PageRange";

		/// <summary>
		/// FileFormatPropertiesClonable calls this to rebind the properties to a new value list.
		/// Only stubs created after the call see the new list.
		/// </summary>
		public void LinkTo(IPropertyValueList propertyValuesList)
        {
            PropertyValueList = propertyValuesList;
        }

		/// <summary>
		/// The property setter is private, so each nested object keeps the list it was created with
		/// for its whole lifetime.
		/// </summary>
		private abstract class BaseProperties
		{
			public BaseProperties(IPropertyValueList properties)
			{
				this.Properties = properties;
			}

			public IPropertyValueList Properties { get; private set; }
		}

		private class PropertiesEncryption: BaseProperties, IFileFormatPropertiesEncryption
		{
			public PropertiesEncryption(IPropertyValueList properties)
				: base(properties)
			{
			}

			/// <summary>
			/// XORs each character with one fixed number, so applying it twice restores the text.
			/// Password and PasswordWrite call it both when storing and when reading, so the list
			/// holds only the encoded form. A null value stays null.
			/// </summary>
			protected static string BasicEncodeDecode(string text)
			{
				if (text == null)
				{
					return null;
				}
				else
				{
					return new string((from c in text select (char)(5911 ^ c)).ToArray());
				}
			}

			public bool Enabled
			{
				get
				{
					return Properties.GetBool(IFileFormatPropertiesEncryption_Enabled);
				}
				set
				{
					Properties.SetBool(IFileFormatPropertiesEncryption_Enabled, value);
				}
			}

			public string Password
			{
				get
				{
					return BasicEncodeDecode(Properties.GetString(IFileFormatPropertiesEncryption_Password));
				}
				set
				{
					Properties.SetString(IFileFormatPropertiesEncryption_Password, BasicEncodeDecode(value));
				}
			}

			/// <summary>
			/// The value is stored as an integer and cast straight back to the enum. GetValue
			/// receives None as the default together with the key.
			/// </summary>
			public FileFormatEncryptionUse Use
			{
				get
				{
					return (FileFormatEncryptionUse)Properties.GetValue(IFileFormatPropertiesEncryption_Use, PropertyType.Integer, IFileFormatPropertiesEncryption_Use_Default);
				}
				set
				{
					Properties.SetInteger(IFileFormatPropertiesEncryption_Use, (int)value);
				}
			}
		}

		/// <summary>
		/// Adds a second password under its own key and reuses the base encoding, so both passwords
		/// are stored the same way.
		/// </summary>
		private class PropertiesEncryptionWrite: PropertiesEncryption, IFileFormatPropertiesEncryptionWrite
        {
			public PropertiesEncryptionWrite(IPropertyValueList properties)
				: base(properties)
			{
			}

			public string PasswordWrite
			{
				get
				{
					return BasicEncodeDecode(this.Properties.GetString(IFileFormatPropertiesEncryptionWrite_PasswordWrite));
				}
				set
				{
					this.Properties.SetString(IFileFormatPropertiesEncryptionWrite_PasswordWrite, BasicEncodeDecode(value));
				}
			}
		}

		private class PropertiesCompression : BaseProperties, IFileFormatPropertiesCompression
        {
			public PropertiesCompression(IPropertyValueList properties)
				: base(properties)
			{
			}

			/// <summary>
			/// Uses the same integer round trip as Use, with Medium passed as the default.
			/// </summary>
			public FileFormatCompressionLevel Level 
			{
				get
				{
					return (FileFormatCompressionLevel)Properties.GetValue(IFileFormatPropertiesCompression_Level, PropertyType.Integer, IFileFormatPropertiesCompression_Level_Default);
				}
				set
				{
					Properties.SetInteger(IFileFormatPropertiesCompression_Level, (int)value);
				}
			}
		}

		private class PropertiesColoration : BaseProperties, IFileFormatPropertiesColoration
        {
			public PropertiesColoration(IPropertyValueList properties)
				: base(properties)
			{
			}

			/// <summary>
			/// Uses the same integer round trip, with Colored passed as the default.
			/// </summary>
			public FileFormatColoration ColorDept 
			{
				get
				{
					return (FileFormatColoration)Properties.GetValue(IFileFormatPropertiesColoration_Coloration, PropertyType.Integer, IFileFormatPropertiesColoration_Coloration_Default);
				}
				set
				{
					Properties.SetInteger(IFileFormatPropertiesColoration_Coloration, (int)value);
				}
			}
		}

		private class PropertiesMultiPaging : BaseProperties, IFileFormatPropertiesMultipaging
        {
			public PropertiesMultiPaging(IPropertyValueList properties)
				: base(properties)
			{
			}

			public bool EnableMultipage 
			{
				get
				{
					return Properties.GetBool(IFileFormatPropertiesMultiPaging_Enabled);
				}
				set
				{
					Properties.SetBool(IFileFormatPropertiesMultiPaging_Enabled, value);
				}
			}
		}

		private class PropertiesDelimitationCharacter : BaseProperties, IFileFormatPropertiesDelimitationCharacter
        {
			public PropertiesDelimitationCharacter(IPropertyValueList properties)
				: base(properties)
			{
			}

			/// <summary>
			/// Unlike the passwords, this value is stored and returned without encoding.
			/// </summary>
			public string Separator
			{
				get
				{
					return Properties.GetString(IFileFormatPropertiesDelimitationCharacter_Separator);
				}
				set
				{
					Properties.SetString(IFileFormatPropertiesDelimitationCharacter_Separator, value);
				}
			}
		}

		private class PropertiesCustomPages : BaseProperties, IFileFormatPropertiesCustomPages
        {
			public PropertiesCustomPages(IPropertyValueList properties)
				: base(properties)
			{
			}

			/// <summary>
			/// Stored and returned as an unparsed string, and nothing here checks its syntax.
			/// </summary>
			public string PageRange
			{
				get
				{
					return Properties.GetString(IFileFormatPropertiesCustomPages_PageRange);
				}
				set
				{
					Properties.SetString(IFileFormatPropertiesCustomPages_PageRange, value);
				}
			}
		}
	}
}
