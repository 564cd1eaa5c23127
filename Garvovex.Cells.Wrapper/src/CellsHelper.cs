/*
 * Converts a format string written with Delphi-style specifiers into an Excel number format and
 * tests whether it is usable. A single pass builds two strings side by side: the Excel format, and
 * a probe in .NET custom-format syntax where quoted literal text becomes underscores. The probe is
 * then rendered once as a date and once as a double, and how those two renderings compare with the
 * probe decides the result. The class also exposes everything it inherits from the Aspose
 * CellsHelper.
 */
using System;
using System.Globalization;

namespace Garvovex.Cells.Wrapper
{
    public class CellsHelper : Aspose.Cells.CellsHelper
    {
        /// <summary>
        /// officeFormat is null when format is null, empty or only whitespace, when a quote is left
        /// open, or when number formatting throws FormatException; in the other false cases it
        /// still holds the converted text. Example: "dd/mm/yyyy hh:nn" becomes "dd/mm/yyyy hh:mm",
        /// because only n is remapped among those characters.
        /// </summary>
        public static bool TryDelphiFormatToExcelFormat(string format, out string officeFormat)
        {
            bool inLiteral = false;
            officeFormat = null;
            // Probe in .NET custom-format syntax, built alongside officeFormat and read only by
            // the two rendering tests at the end.
            string s = "";
            // The quote character that opened the current literal; only that same character closes
            // it.
            char ch = '\0';
            if (string.IsNullOrEmpty(format))
            {
                return false;
            }
            format = format.Trim();
            officeFormat = "";
            bool isDateFormat = false;
            for (int i = 0; i < format.Length; i++)
            {
                // inLiteral marks being inside a quoted literal. The duplicated condition is equivalent
                // to one check.
                if ((!inLiteral && !isDateFormat) && (!inLiteral && !isDateFormat))
                {
                    switch (format[i])
                    {
                        // Both quote characters open a literal and both are written as a double
                        // quote, so every literal in officeFormat is double-quoted.
                        case '"':
                            {
                                ch = format[i];
                                inLiteral = true;
                                officeFormat += '"';
                                s += '"';
                                continue;
                            }
                        case '\'':
                            {
                                ch = format[i];
                                inLiteral = true;
                                officeFormat += '"';
                                s += '"';
                                continue;
                            }
                        // Recognises a/p, ampm and am/pm; the two longer forms both become am/pm,
                        // and the probe gets t or tt. An a not followed by one of these patterns
                        // is dropped from both strings.
                        case 'a':
                            {
                                if (((i + 2) < format.Length) && ((format[i + 1] == '/') && (format[i + 2] == 'p')))
                                {
                                    i += 2;
                                    officeFormat += "a/p";
                                    s += "t";
                                    break;
                                }
                                if (((i + 3) < format.Length) && (((format[i + 1] == 'm') && (format[i + 2] == 'p')) && (format[i + 3] == 'm')))
                                {
                                    i += 3;
                                    officeFormat += "am/pm";
                                    s += "tt";
                                    break;
                                }
                                if (((i + 4) < format.Length) && ((((format[i + 1] == 'm') && (format[i + 2] == '/')) && (format[i + 3] == 'p')) && (format[i + 4] == 'm')))
                                {
                                    i += 4;
                                    officeFormat += "am/pm";
                                    s += "tt";
                                    break;
                                }
                                isDateFormat = false;
                                break;
                            }
                        // e and g produce nothing in either string.
                        case 'e':
                        case 'g':
                            {
                                continue;
                            }
                        // n becomes m in both strings, so nn becomes mm.
                        case 'n':
                            {
                                officeFormat += 'm';
                                s += 'm';
                                continue;
                            }
                        // A single t expands to hh:mm and tt to hh:mm:ss; the second t is consumed
                        // so that it is not expanded again.
                        case 't':
                            {
                                officeFormat += "hh:mm";
                                s = s + "hh:mm";
                                if ((i + 1) >= format.Length)
                                {
                                    continue;
                                }
                                if (format[i + 1] != 't')
                                {
                                    continue;
                                }
                                i++;
                                officeFormat += ":ss";
                                s = s + ":ss";
                                continue;
                            }
                        // z and zzz both become fff, because the zzz check consumes the two extra
                        // characters; a lone zz is not matched and yields ffffff.
                        case 'z':
                            {
                                officeFormat = officeFormat + "fff";
                                s = s + "fff";
                                if ((i + 2) < format.Length && ((format[i + 1] == 'z') && (format[i + 2] == 'z')))
                                {
                                    i = i + 2;
                                    continue;
                                }
                                continue;
                            }
                        default:
                            {
                                officeFormat = officeFormat + format[i];
                                s = s + format[i];
                                continue;
                            }
                    }
                    continue;
                }
                // Inside a literal, only the opening quote character ends it; the other quote
                // character is kept as text.
                if ((format[i] == '"') || (format[i] == '\''))
                {
                    if (format[i] != ch)
                    {
                        // A double quote inside a single-quoted literal is written as close quote,
                        // backslash, quote, reopen quote, while a single quote inside a
                        // double-quoted literal is copied as is. Every literal character puts an
                        // underscore in the probe.
                        officeFormat = officeFormat + (format[i] == '"' ? "\"\\\"\"" : "'");
                        s += '_';
                    }
                    else
                    {
                        inLiteral = false;
                        officeFormat += '"';
                        s += '"';
                    }
                }
                else
                {
                    officeFormat += format[i];
                    s += '_';
                }
            }
            // An open literal or an empty probe rejects the format. The probe is empty when the
            // input holds only e, g, or a characters that are not part of an a/p or am/pm pattern.
            if (inLiteral || string.IsNullOrEmpty(s))
            {
                officeFormat = null;
                return false;
            }
            bool formatsAsDate = false;
            try
            {
                // A date is rendered with the probe, and a changed string means the probe holds
                // date specifiers. Any exception leaves formatsAsDate false.
                formatsAsDate = DateTime.FromOADate(10.5).ToString(s, CultureInfo.InvariantCulture) != s;
            }
            catch
            {
            }
            try
            {
                // The result is true when exactly one of the date test and the number test changed
                // the string. A FormatException from number formatting rejects the format; other
                // exceptions keep the previous isDateFormat.
                isDateFormat = formatsAsDate ^ (10.5.ToString(s, CultureInfo.InvariantCulture) != s);
            }
            catch (Exception ex)
            {
                if (ex is FormatException)
                {
                    officeFormat = null;
                    return false;
                }
            }
            // The result is true only when exactly one of the two renderings changed the probe. A
            // format that renders unchanged both ways, or changed both ways, returns false with
            // officeFormat still set.
            return isDateFormat;
        }
    }
}
