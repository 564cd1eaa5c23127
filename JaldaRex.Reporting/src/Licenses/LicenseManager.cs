/*
 * Opens the license file embedded under this type's namespace and hands the stream to a
 * caller-supplied loader, disposing it afterward.
 */
using System;
using System.IO;
using System.Reflection;

namespace JaldaRex.Reporting.Licenses {
	public static class LicenseManager {
		private const string AsposeLicFileName = "Aspose.Total.lic";
		private static readonly object syncObj = new object();

		public static void LoadAsposeLicense(Action<Stream> loadLicenseCode) {
			// The lock lets only one loader run at a time.
			lock (syncObj) {
				using (var asposeLicStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(LicenseManager), AsposeLicFileName)) {
					loadLicenseCode(asposeLicStream);
				}
			}
		}
	}
}
