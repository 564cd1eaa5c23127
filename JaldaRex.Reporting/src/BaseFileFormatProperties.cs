using System;
using System.Runtime.InteropServices;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.Support;

namespace JaldaRex.Reporting {
	public class BaseFileFormatProperties : MarshalByRefObject, IUnknownEx {
		private readonly FileFormatBaseProperties _baseProps;

		public BaseFileFormatProperties(FileFormatBaseProperties fileFormatBaseProps) {
			_baseProps = fileFormatBaseProps;
		}

		/// <summary>
		/// Returns default(T) when no stub exists for T's GUID.
		/// </summary>
		protected T GetStub<T>() where T : IFileFormatProperties {
			IntPtr punkStub = _baseProps.GetPropertiesStub(typeof(T).GUID);
			if (punkStub == IntPtr.Zero) { return default(T); }

			// GetObjectForIUnknown gives back the managed object behind a managed stub (Mono cannot
			// type one with GetTypedObjectForIUnknown). Release always runs, dropping the reference
			// GetPropertiesStub handed out even when the cast throws.
			try { return (T)Marshal.GetObjectForIUnknown(punkStub); }
			finally { Marshal.Release(punkStub); }
		}

		public bool SupportEx(Guid iid) { return this.StandardSupportEx(iid) || _baseProps.UnknownIs(iid); }
		public bool SupportExx(Guid iid, out object implementingObject) { return this.StandardSupportExx(iid, out implementingObject) || _baseProps.UnknownSupports(iid, out implementingObject); }
	}
}
