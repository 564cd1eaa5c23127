/*
 * Makes worksheet names usable: it removes characters a sheet name cannot contain, then shortens
 * and numbers names so they fit in 31 characters and do not clash with existing ones.
 */
using System;
using System.Globalization;
using System.Linq;

namespace JaldaRex.Reporting.ReportingApp.Excel.Base
{
    public static class ExcelUtils
    {
		const int MaxSheetNameLength = 31;
        const string InvalidCharacters = @"/\?[]*:";

		/// <summary>
		/// returns a good sheetname when the name contains invalid characters
		/// </summary>
		/// <param name="sheetName"></param>
		/// <returns></returns>
		public static string DeleteInvalidSheetNameChars(string sheetName)
		{
			// Every character in InvalidCharacters is dropped, with exceptions: ':' becomes '.'
			// when the current culture's time separator is ':', and '/' or '\' becomes '-' when it
			// is the culture's date separator. Under a culture using '/' and ':', "1/2 10:30"
			// gives "1-2 10.30".
			CultureInfo actualCulture = CultureInfo.CurrentCulture;
			bool actualCultureSupportsTimeSeparator = actualCulture.DateTimeFormat.TimeSeparator != ":";
			bool actualCultureSupportsDateSeparatorAsForwardingSlash = actualCulture.DateTimeFormat.DateSeparator != "/"; 
			bool actualCultureSupportsDateSeparatorAsBackSlash = actualCulture.DateTimeFormat.DateSeparator != @"\";

			string validSheetName = "";
			for (int i = 0; i < sheetName.Length; i++)
			{
				if (InvalidCharacters.Contains(sheetName[i]))
				{
					switch (sheetName[i])
					{
						case ':':
							if(!actualCultureSupportsTimeSeparator)
								validSheetName += '.';
							break;
						case '/':
							if(!actualCultureSupportsDateSeparatorAsForwardingSlash)
								validSheetName += '-';
							break;
						case '\\':
							if(!actualCultureSupportsDateSeparatorAsBackSlash)
								validSheetName += '-';
							break;
					}
					continue;
				}
				validSheetName += sheetName[i];
			}
			return validSheetName;
		}

		/// <summary>
		/// Cleans the name and cuts it to 31 characters, then appends " 1", " 2" and so on until no
		/// existing name matches, ignoring case. Each suffix goes onto the previous attempt, so
		/// with "Data" and "Data 1" taken the result is "Data 1 2". When a suffix would push the
		/// name past 31 characters, the name is cut first to make room.
		/// </summary>
		public static string ShortNameAndValue(string originalName, string[] allSheetNames)
		{
			string sheetName = ExcelUtils.DeleteInvalidSheetNameChars(originalName);
			if (sheetName.Length > MaxSheetNameLength)
				sheetName = sheetName.Substring(0, MaxSheetNameLength);

			int counter = 0;
			string seqSName = sheetName;
			while (allSheetNames.Contains(seqSName, StringComparer.OrdinalIgnoreCase))
			{
				counter++;
				string cnt = counter.ToString();
				if (seqSName.Length + 1 + cnt.Length > MaxSheetNameLength)
					seqSName = seqSName.Substring(0, MaxSheetNameLength - 1 - cnt.Length);

				seqSName = seqSName + " " + cnt;
			}
			return seqSName;
		}
    }

}
