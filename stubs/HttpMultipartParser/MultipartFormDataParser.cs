// Stands in for HttpMultipartParser: parses a multipart/form-data body whose boundary is read from
// its first line, handing the parsing on to System.Net.Http.Formatting's multipart reader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace HttpMultipartParser
{
    public class FilePart
    {
        public FilePart(string name, string fileName, Stream data, string contentType)
        {
            Name = name;
            FileName = fileName;
            Data = data;
            ContentType = contentType;
        }

        public string Name { get; }
        public string FileName { get; }
        public Stream Data { get; }
        public string ContentType { get; }
    }

    public class MultipartFormDataParser
    {
        public MultipartFormDataParser(Stream stream, Encoding encoding)
        {
            var body = new MemoryStream();
            stream.CopyTo(body);
            var bytes = body.ToArray();

            // The body starts with "--boundary" followed by CRLF.
            var firstLineEnd = Array.IndexOf(bytes, (byte)'\n');
            if (firstLineEnd < 0)
                throw new MultipartParseException("Could not find the boundary of the multipart body.");
            var boundary = encoding.GetString(bytes, 0, firstLineEnd).TrimEnd('\r');
            if (!boundary.StartsWith("--", StringComparison.Ordinal) || boundary.Length < 3)
                throw new MultipartParseException("Could not find the boundary of the multipart body.");

            var content = new ByteArrayContent(bytes);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/form-data; boundary=\"" + boundary.Substring(2) + "\"");
            MultipartMemoryStreamProvider provider;
            try
            {
                provider = content.ReadAsMultipartAsync().GetAwaiter().GetResult();
            }
            catch (IOException ex)
            {
                throw new MultipartParseException(ex.Message);
            }

            foreach (var part in provider.Contents)
            {
                var disposition = part.Headers.ContentDisposition;
                // Parts that carry no file name are skipped, so plain form fields are lost in this
                // stub, unlike HttpMultipartParser, which keeps them in its Parameters list.
                if (disposition?.FileName == null)
                    continue;
                var data = new MemoryStream(part.ReadAsByteArrayAsync().GetAwaiter().GetResult());
                Files.Add(new FilePart(Unquote(disposition.Name), Unquote(disposition.FileName), data,
                    part.Headers.ContentType?.ToString()));
            }
        }

        public List<FilePart> Files { get; } = new List<FilePart>();

        private static string Unquote(string value) => value?.Trim('"');
    }

    public class MultipartParseException : Exception
    {
        public MultipartParseException(string message) : base(message)
        {
        }
    }
}
