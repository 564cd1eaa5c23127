/*
 * Turns NSQ files into XML documents and reads filter ids out of entity XML. Both
 * OpenNsqAsXmlDocument overloads run CleanNsq to copy the data after the versioned header into a
 * temporary file, load that file as UTF-8 XML, and then delete it. CleanNsq reads a nine-byte
 * header, picks the extra prefix length from its ninth character, and copies the remainder
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Garvovex.JaldaRex.Common.Task
{
    public static class NsqUtils
    {
        public static XmlDocument OpenNsqAsXmlDocument(string path)
        {
            string tempPath = Path.GetTempFileName();
            CleanNsq(path, tempPath);

            // A null XmlResolver keeps the loader from fetching external DTDs or entities.
            var doc = new XmlDocument { XmlResolver = null };
            using (var sr = new StreamReader(tempPath, Encoding.UTF8))
            {
                doc.Load(sr);
            }

            File.Delete(tempPath);

            return doc;
        }

        public static XmlDocument OpenNsqAsXmlDocument(Stream inStream)
        {
            string tempPath = Path.GetTempFileName();

            using (var outStream = File.OpenWrite(tempPath))
            {
                CleanNsq(inStream, outStream);
            }

            var doc = new XmlDocument { XmlResolver = null };
            using (var sr = new StreamReader(tempPath, Encoding.UTF8))
            {
                doc.Load(sr);
            }

            File.Delete(tempPath);

            return doc;
        }

        public static IEnumerable<Guid> ExtractEntitiesFilterIds(string entitiesXmlFragment)
        {
            var ret = new HashSet<Guid>();
            // A null fragment, or one that fails to parse, gives an empty set rather than an
            // exception.
            if (entitiesXmlFragment != null)
            {
                var doc = new XmlDocument { XmlResolver = null };

                try
                {
                    doc.LoadXml(entitiesXmlFragment);
                }
                catch
                {
                    return ret;
                }

                // Selects, anywhere in the document, the value entries keyed by the filter id key
                // under properties named Properties.
                XmlNodeList entities = doc.SelectNodes("//property[@name='Properties']/values/value[@key='ixroraapplication.filterid']");
                if (entities != null)
                {
                    for (int i = 0; i < entities.Count; i++)
                    {
                        try
                        {
                            // A missing value attribute or text that is not a Guid is skipped, and
                            // the HashSet drops repeated ids.
                            var id = Guid.Parse(entities[i].Attributes["value"].InnerText);
                            ret.Add(id);
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }
            }
            return ret;
        }


        public static void CleanNsq(Stream inStream, FileStream outStream)
        {
            byte[] vdata = new byte[9];
            inStream.Read(vdata, 0, 9);
            string version = Encoding.ASCII.GetString(vdata);

            int prefixSize;
            // For example, a header ending in '1' makes the code skip 16 more bytes, so the copy
            // starts at byte 25; '0' starts it at byte 17, and any other character throws.
            switch (version[8])
            {
                case '0':
                    prefixSize = 8;
                    break;
                case '1':
                case '2':
                    prefixSize = 16;
                    break;
                default:
                    throw new Exception("Unsupported NSQ file version");
            }

            // Seeking relative to the current position needs an input stream that supports
            // seeking.
            inStream.Seek(prefixSize, SeekOrigin.Current);

            inStream.CopyTo(outStream);
        }

        public static void CleanNsq(string sourceFile, string destFile)
        {
            if (sourceFile == null)
                throw new ArgumentNullException("sourceFile");

            if (destFile == null)
                throw new ArgumentNullException("destFile");

            using (var outStream = File.OpenWrite(destFile))
            using (var inStream = File.OpenRead(sourceFile))
            {
                CleanNsq(inStream, outStream);
            }
        }
    }
}
