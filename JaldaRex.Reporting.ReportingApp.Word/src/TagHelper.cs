/*
 * Doubles every '>' in a tag name while keeping the outer brackets single when
 * TagContainsOutsiderBracket is set; for example, "<a>b>" becomes "<a>>b>".
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace JaldaRex.Reporting.ReportingApp.Word
{
	internal static class TagHelper
	{
		public static string DoubleAngleBrackets(string TagName, bool TagContainsOutsiderBracket)
		{
			string newTagName = TagName;
			if (TagContainsOutsiderBracket)
			{
				// With the flag set, the tag needs at least two characters, because both ends are
				// removed.
				newTagName = newTagName.Remove(0, 1);
				newTagName = newTagName.Remove(newTagName.Length - 1, 1);
			}

			newTagName = Regex.Replace(newTagName, ">", ">>");

			if (TagContainsOutsiderBracket)
			{
				return "<" + newTagName + ">";
			}
			else
			{
				return newTagName;
			}
		}
	}
}
