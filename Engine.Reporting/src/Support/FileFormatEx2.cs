/*
 * Presents one file format through the IFileFormat, IFileFormatEx and IFileFormatEx2 views. Values
 * come from a wrapped IFileFormatEx or, when none is set, from a FileFormatInfo record. Each
 * explicit interface member forwards to a private property, and those properties consult the
 * wrapped object first. Blank values fall back along a chain: Name to Extension, GroupName to
 * Name, and the short and sort names to GroupName or Extension depending on Kind.
 */
using System;
using JaldaRex.Reporting.Interfaces;
using System.IO;
using Engine.Reporting.Properties;

namespace Engine.Reporting.Support
{
	internal class FileFormatEx2 : IFileFormatEx2Editable								
	{
		private IFileFormatEx _fileFormatEx;
		private FileFormatInfo _fileFormat;

		/// <summary>
		/// Accepts an extension with or without a leading dot by attaching it to a dummy file name
		/// and reading back the last extension. For example, "PDF" and ".pdf" both give "pdf".
		/// "tar.gz" gives "gz", because only the part after the last dot survives. null gives "",
		/// because ChangeExtension with null strips the extension.
		/// </summary>
		public static string NormalizeExtension(string extension)
		{
			// fix extension to ".ext" => ext
			extension = Path.GetExtension(Path.ChangeExtension("test.t", extension));
			// remove .
			return (extension.StartsWith(".") ? extension.Substring(1).Trim() : extension.Trim()).ToLowerInvariant();
		}

		/// <summary>
		/// The name is trimmed and lowercased, and an empty or null name falls back to the
		/// extension. The group name starts out equal to the name.
		/// </summary>
		public FileFormatEx2(string extension, string name)
		{
			Clear();
			_fileFormat.Extension = extension;

			_fileFormat.Name = (name ?? "").Trim().ToLowerInvariant();
			if (String.IsNullOrEmpty(_fileFormat.Name))
			{
				// unknow use extension
				_fileFormat.Name = extension;
			}
			_fileFormat.GroupName = _fileFormat.Name;
		}

		public FileFormatEx2(FileFormatInfo fileFormatInfo)
		{
			Clear();
			SetFileFormatInfo(fileFormatInfo);
		}

		public FileFormatEx2(IFileFormatEx fileFormatEx)
		{
			Clear();
			SetFileFormatEx(fileFormatEx);
		}

		/// <summary>
		/// Every constructor calls this first, so _fileFormat exists before any setter writes into
		/// it.
		/// </summary>
		void Clear()
		{
			_fileFormatEx = null;
			_fileFormat = new FileFormatInfo();
		}

		/// <summary>
		/// The argument must not be null, because its Extension is read at once.
		/// </summary>
		internal void SetFileFormatEx(IFileFormatEx fileFormatEx)
		{
			_fileFormatEx = fileFormatEx;
			_fileFormat.Extension = NormalizeExtension(_fileFormatEx.Extension);
		}

		public void SetFileFormatInfo(FileFormatInfo fileFormatInfo)
		{
			_fileFormat = fileFormatInfo;
			_fileFormat.Extension = NormalizeExtension(_fileFormat.Extension);
		}



		private string Extension
		{
			get
			{
				return _fileFormatEx != null ? _fileFormatEx.Extension : _fileFormat.Extension;
			}
		}

		/// <summary>
		/// A blank name falls back to Extension before the kind prefix is applied. A nameless File
		/// format therefore shows as the file prefix formatted with its extension.
		/// </summary>
		private string Name
		{
			get
			{
				string name = _fileFormatEx != null ? _fileFormatEx.Name : _fileFormat.Name;
				name = (string.IsNullOrEmpty(name) || name.Trim() == "") ? Extension : name;
				switch (this.Kind)	// Kind might be All so as first create Name and adjust it to Kind again 
				{
				case FileFormatKind.File:
					return string.Format(Resources.FileFormatFilePrefix, name);
				case FileFormatKind.Document:
					return string.Format(Resources.FileFormatDocumentPrefix, name);
				default:
					return name;
				}
			}
		}

		private FileFormatKind Kind
		{
			get
			{
				return _fileFormatEx != null ? _fileFormatEx.Kind : _fileFormat.Kind;
			}
		}

		private bool HasIconStream
		{
			get
			{
				return _fileFormatEx != null && _fileFormatEx.HasIconStream;
			}
		}

		/// <summary>
		/// A blank group name falls back to Name, which already carries any kind prefix.
		/// </summary>
		private string GroupName
		{
			get
			{
				string groupName = (_fileFormatEx != null ? _fileFormatEx.GroupName : _fileFormat.GroupName);
				return string.IsNullOrEmpty(groupName) || groupName.Trim() == "" ? Name : groupName;
			}
		}



		/// <summary>
		/// GetIconStream is called on the wrapped object only after it reports HasIconStream.
		/// Otherwise this returns null.
		/// </summary>
		private object GetIconStream()
		{
			return _fileFormatEx != null && _fileFormatEx.HasIconStream ? _fileFormatEx.GetIconStream() : null;
		}

		private bool TemplateIsFile
		{
			get
			{
				return _fileFormatEx != null && _fileFormatEx.TemplateIsFile;
			}
		}



		/// <summary>
		/// The extension doubles as the entity ID.
		/// </summary>
		string IReadEntity.ID
		{
			get
			{
				return Extension;
			}
		}



		string IFileFormat.Extension
		{
			get
			{
				return Extension;
			}
		}

		string IFileFormat.Name
		{
			get
			{
				return Name;
			}
		}



		string IFileFormatEx.Extension
		{
			get
			{
				return Extension;
			}
		}

		object IFileFormatEx.GetIconStream()
		{
			return GetIconStream();
		}

		string IFileFormatEx.GroupName
		{
			get
			{
				return GroupName;
			}
		}

		bool IFileFormatEx.HasIconStream
		{
			get
			{
				return HasIconStream;
			}
		}

		FileFormatKind IFileFormatEx.Kind
		{
			get
			{
				return Kind;
			}
		}

		string IFileFormatEx.Name
		{
			get
			{
				return Name;
			}
		}

		bool IFileFormatEx.TemplateIsFile
		{
			get
			{
				return TemplateIsFile;
			}
		}



		/// <summary>
		/// If the wrapped object is not an IFileFormatEx2, the record's value is used. A blank
		/// value falls back to GroupName for File and Document and to Extension for All, and the
		/// first letter is uppercased, so a group name of "pdf" yields "Pdf". Any other kind
		/// returns "".
		/// </summary>
		string IFileFormatEx2.CustomShortName
		{
			get
			{
				var ff = _fileFormatEx as IFileFormatEx2;
				var res = (ff != null ? ff.CustomShortName : _fileFormat.CustomShortName) ?? "";
				res = res.Trim();
				if(!String.IsNullOrEmpty(res))
				{
					return res;
				}
				switch (Kind)
				{
					case FileFormatKind.File:
					case FileFormatKind.Document:
						res = GroupName;
						break;
					case FileFormatKind.All:
						res = Extension;
						break;
				}
				if(String.IsNullOrEmpty(res))
				{
					return res;
				}
				return char.ToUpperInvariant(res[0]) + res.Substring(1);
			}
		}

		string IFileFormatEx2.Extension
		{
			get
			{
				return Extension;
			}
		}

		object IFileFormatEx2.GetIconStream()
		{
			return GetIconStream();
		}

		string IFileFormatEx2.GroupName
		{
			get
				{
				return GroupName;
				}
		}

		bool IFileFormatEx2.HasIconStream
		{
			get
			{
				return HasIconStream;
			}
		}

		FileFormatKind IFileFormatEx2.Kind
		{
			get
			{
				return Kind;
			}
		}
	
		string IFileFormatEx2.Name
		{
			get
			{
				return Name;
			}
		}

		/// <summary>
		/// Uses the same fallback and capitalisation as CustomShortName, applied to SortName.
		/// </summary>
		string IFileFormatEx2.SortName
		{
			get
			{
				var ff = _fileFormatEx as IFileFormatEx2;
				var res = (ff != null ? ff.SortName : _fileFormat.SortName) ?? "";
				res = res.Trim();
				if (!String.IsNullOrEmpty(res))
				{
					return res;
				}
				switch (Kind)
				{
					case FileFormatKind.File:
					case FileFormatKind.Document:
						res = GroupName;
						break;
					case FileFormatKind.All:
						res = Extension;
						break;
				}
				if (String.IsNullOrEmpty(res))
				{
					return res;
				}
				return char.ToUpperInvariant(res[0]) + res.Substring(1);
			}
		}

		bool IFileFormatEx2.TemplateIsFile
		{
			get
			{
				return TemplateIsFile;
			}
		}
	}
}
