/*
 * Base class for the Word reporting app. It holds the host App and checks whether a file's
 * extension is one of the supported template formats.
 */
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Word.Base;
using System.IO;
using System;

namespace JaldaRex.Reporting.ReportingApp.Word.Base
{
	public abstract class WordApp
	{
		public App ProcessApp { get; private set; }

		public WordApp(App processApp)
		{
			this.ProcessApp = processApp;
		}

		protected bool CanOpenExtension(string extension)
		{
			// The extension is lowercased so that ".DOCX" matches ".docx", because the list lookup
			// compares strings exactly.
			extension = extension.ToLowerInvariant();
			int index = Constants.SupportedTemplateFormats.IndexOf(extension);
			if (index > -1)
				return true;

			return false;
		}

		protected bool CanOpenFile(string filename)
		{
			string extension = Path.GetExtension(filename);
			return CanOpenExtension(extension);
		}
	}
}
