/*
 * Holds file formats twice, in insertion order and keyed by extension, so one indexer can find a
 * format by integer position or by extension string. Formats are either passed in directly or
 * resolved from extensions through a new ReportingClass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaldaRex.Reporting.Interfaces;
using Word = Aspose.Words;
using Aspose.Words.Tables;
using Telmerio.NET.DelphiInterop;
using JaldaRex.Reporting.ReportingApp.Word;

namespace JaldaRex.Reporting.ReportingApp.Word
{
    internal sealed class WordFormatList : IFileFormatList
    {
        private void InitList(IEnumerable<IFileFormat> Formats)	                               //Init list
        {
            foreach (IFileFormat f in Formats)
            {
                Add(f);
            }
        }
        public WordFormatList(IEnumerable<IFileFormat> Formats) { InitList(Formats); }         //List of file formats

        public WordFormatList(IEnumerable<String> Extensions)                                   //List of extensions
        {
            // GetFileFormat results that are null are filtered out, so the list can hold fewer
            // formats than the extensions given.
            Interfaces.Reporting Reporting = new ReportingClass();

            //Get all formats from the list of extensions from the reporting and then filter the null values
            InitList(Extensions.Select(e => Reporting.GetFileFormat(e)).Where(f => (f != null)));
        }

        //Prideti i sarasa
        private void Add(IFileFormat format)
        {
            elements.Add(format);
            // A later format with the same extension replaces the dictionary entry but stays in
            // the list too, so Count can exceed the number of distinct extensions.
            ids[format.Extension] = format;
        }

        private List<IFileFormat> elements = new List<IFileFormat>();                          //Formats ordered by index in list                                    
        private Dictionary<string, IFileFormat> ids = new Dictionary<string, IFileFormat>();   //Elements as dictionary

        //Items                                                 
        public int Count { get { return elements.Count; } }

        public IFileFormat this[object IndexOrExtension]
        {
            get
            {
                // Any non-string key is cast to int, so other types throw; a bad index throws,
                // unlike an unknown extension, which returns null.
                if (IndexOrExtension is String)
                {
                    IFileFormat result;

                    if (ids.TryGetValue((String)IndexOrExtension, out result))
                        return result;
                    else return null;
                }
                else return elements[(int)IndexOrExtension];
            }
        }

        /// <summary>
        /// Forwards to the indexer so both access paths behave the same.
        /// </summary>
        IFileFormat IFileFormatList.get_Items(object a)
        {
            return this[a];
        }
    }
}
