/*
 * Builds a MimeKit message from a bucket of report fragments, ready for sending. Sender and
 * recipients come from the template fragment, with the SMTP configuration's default sender used
 * when no sender is given. If any fragment failed, the body first gets a failure section. Then,
 * for each fragment, the %%...%% placeholders in the body and subject are replaced: image outputs
 * become inline linked resources referenced by cid, and other outputs are unzipped as HTML whose
 * body markup is spliced in. One BodyBuilder collects those linked resources and the file
 * attachments, and it is turned into the message body only after every fragment is processed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using MimeKit;
using Garvovex.JaldaRex.Repo.Utils;
using AngleSharp.Html.Parser;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using System.Text.RegularExpressions;
using FluentNHibernate.Conventions;
using Ionic.Zip;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class MailBuilderService : IMailBuilderService
    {
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(MailBuilderService));


        /// <summary>
        /// Returns null without throwing when smtpConf is null. The mail id is read only for that
        /// log message.
        /// </summary>
        public MimeMessage BuildEmailMessage(MailFragmentsBucket bucket, SmtpConfiguration smtpConf)
        {
            var mailId = bucket.MailId;

            if (smtpConf == null)
            {
                _log.ErrorFormat("Unable to send e-mail for bucket {0} because the smtp configuration is null", mailId);
                return null;
            }

            var mailContent = bucket.TemplateFragment;
            // The chosen sender address also serves as its own display name and is reused below as
            // the Reply-To mailbox.
            var from = mailContent.From ?? smtpConf.DefaultSender.Email;

            var message = new MimeMessage();

            var mbFrom = new MailboxAddress(Encoding.UTF8, @from, @from);
            message.From.Add(mbFrom);

            message.To.Add(new MailboxAddress(Encoding.UTF8, mailContent.To, mailContent.To));
            message.Subject = mailContent.SubjectTemplate;

            message.ReplyTo.Add(mbFrom);

            // Cc and Bcc are optional arrays, and each entry becomes a mailbox whose display name
            // equals its address.
            if (mailContent.Cc != null)
            {
                Array.ForEach(mailContent.Cc, address => message.Cc.Add(new MailboxAddress(Encoding.UTF8, address, address)));
            }
            if (mailContent.Bcc != null)
            {
                Array.ForEach(mailContent.Bcc, address => message.Bcc.Add(new MailboxAddress(Encoding.UTF8, address, address)));
            }

            var builder = new BodyBuilder();

            string body = null;
            // When any fragment failed, a failure section is appended after the template text. It
            // has a heading, one line per failed fragment with its report name and output format,
            // and a closing contact note, using HTML or plain-text markup according to IsBodyHtml.
            // For example, two failures in plain text add the heading line, two " - Report" lines
            // and the closing line.
            if (bucket.CountErrors() > 0)
            {
                var sb = new StringBuilder(mailContent.BodyTemplate);
                sb.AppendFormat(mailContent.IsBodyHtml? "<br /><br /><b>{0}</b><br />" : "\n\n{0}\n", "Some reports failed to generate:");
                if (mailContent.IsBodyHtml)
                {
                    sb.Append("<ul>");
                }
                foreach (var fragment in bucket.GetErrors())
                {
                    var template = mailContent.IsBodyHtml ? 
                        "<li>Report &#34;{0}&#34; with output format {1}<br></li>" : 
                        " - Report {0} wiht output format {1}\n";
                    sb.AppendFormat(template, fragment.ReportName, fragment.OutputFormat);
                }
                if (mailContent.IsBodyHtml)
                {
                    sb.Append("</ul>");
                }

                sb.AppendFormat(mailContent.IsBodyHtml ? "<br />{0}" : "\n{0}", "Please contact your administrator for further details");
                body = sb.ToString();
            }
            else
            {
                body = mailContent.BodyTemplate;
            }

            // Iterates over the template's AttachmentCount indices. Indices that yield no fragment
            // are skipped, so their placeholders stay in the body and subject unchanged.
            for (int i = 0; i < bucket.TemplateFragment.AttachmentCount; i++)
            {
                var fragment = bucket.GetFragment(i);
                if (fragment == null)
                {
                    continue;
                }

                // Embed placeholders are replaced first. Output formats listed in
                // NpTagUtils.SupportedImageOutputFormats are inlined as images, and any other
                // format is treated as zipped HTML. Both paths add linked resources to the shared
                // builder.
                var htmlTags = GetReportTags(body, fragment);
                if (htmlTags.Any())
                {
                    foreach (var tag in htmlTags)
                    {
                        if (NpTagUtils.SupportedImageOutputFormats.Contains(fragment.OutputFormat))
                        {
                            body = ReplaceImageTag(tag, fragment, body, builder);
                        }
                        else
                        {
                            body = ReplaceHtmlTag(tag, fragment, body, builder);
                        }
                    }
                }

                // ReportName placeholders in the body are replaced with the fragment's report
                // name.
                var reportNameTags = GetReportNameTags(body, fragment);
                if (reportNameTags.Any())
                {
                    foreach (var tag in reportNameTags)
                    {
                        body = body.Replace(tag, fragment.ReportName);
                    }
                }

                // The subject is read back from the message on each pass, so replacements made for
                // earlier fragments are kept.
                var subjectTags = GetReportNameTags(message.Subject, fragment);
                if (subjectTags.Any())
                {
                    foreach (var tag in subjectTags)
                    {
                        message.Subject = message.Subject.Replace(tag, fragment.ReportName);
                    }
                }


                if (fragment.AttachToEmail)
                {
                    var attachmentName = fragment.AttachmentName;

                    // The attachment stream wraps the fragment bytes as a non-writable stream, and
                    // the builder takes it as the attachment content.
                    var attachment = new MemoryStream(fragment.Data, false);
                    builder.Attachments.Add(attachmentName, attachment);
                }
                else
                {
                    _log.InfoFormat("Skipping attachment {0} since it's not selected as email attachment in task configuration", fragment.AttachmentName);
                }
            }

            // The body is assigned only after the loop, because the replacements rewrite it and
            // add the linked resources that ToMessageBody must include.
            if (mailContent.IsBodyHtml)
            {
                builder.HtmlBody = body;
            }
            else
            {
                builder.TextBody = body;
            }

            message.Body = builder.ToMessageBody();

            return message;
        }

        /// <summary>
        /// Splits the text on "%%" and keeps the pieces that start with "Embed" and end with the
        /// tag id built from the report id, output format and quality string. The matches are then
        /// wrapped in %% again so they can be passed to string.Replace. For example, "Hi %%EmbedX%%
        /// bye" splits into "Hi ", "EmbedX" and " bye", and if "EmbedX" ends with the id the result
        /// is "%%EmbedX%%". An empty list is returned as it is.
        /// </summary>
        public List<string> GetReportTags(string htmlFileContent, ReportFragment fragment)
        {
            var separators = new []{ "%%" };
            var tags = htmlFileContent.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            var result = tags.Where( 
                s => s.StartsWith("Embed") 
                && s.EndsWith(NpTagUtils.GetReportTagId( fragment.ReportId, fragment.OutputFormat, RepoAdvancedSettingsUtils.GetQualityString(fragment.ReportAdvancedSettings)))).ToList();
            if (!result.IsEmpty())
            {
                return result.Select(tag => $"%%{tag}%%").ToList();
            }
            return result;
        }

        /// <summary>
        /// Works like GetReportTags, but keeps pieces that start with "ReportName" and end with the
        /// report id formatted with the D specifier. It is applied to both the body and the
        /// subject.
        /// </summary>
        public List<string> GetReportNameTags(string htmlFileContent, ReportFragment fragment)
        {
            var separators = new[] { "%%" };
            var tags = htmlFileContent.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            var result = tags.Where(
                s => s.StartsWith("ReportName") 
                && s.EndsWith($"{fragment.ReportId:D}")).ToList();
            if (!result.IsEmpty())
            {
                return result.Select(tag => $"%%{tag}%%").ToList();
            }
            return result;
        }

        /// <summary>
        /// For a cycle fragment, the data is a zip, and each entry's bytes become one image in
        /// archive order. Otherwise the data itself is the single image. Each image is added as a
        /// linked resource and gets an img tag pointing at its cid, with a br after each image in
        /// the cycle case. Every occurrence of the tag is replaced with the concatenated markup.
        /// </summary>
        public string ReplaceImageTag(string tag, ReportFragment fragment, string messageBody, BodyBuilder builder)
        {
            var imagesBytes = new List<byte[]>();
            if (fragment.IsCycle)
            {
                var htmlZipStream = new MemoryStream(fragment.Data);
                htmlZipStream.Seek(0, SeekOrigin.Begin);

                var htmlZip = ZipFile.Read(htmlZipStream);
                foreach (var entry in htmlZip.Entries)
                {
                    using (var imageStream = new MemoryStream())
                    {
                        try
                        {
                            entry.Extract(imageStream);
                            imageStream.Seek(0, SeekOrigin.Begin);

                            imagesBytes.Add(imageStream.ToArray());
                        }
                        finally
                        {
                            entry.TryDispose();
                        }
                    }
                }
                htmlZip.Dispose();
            }
            else
            {
                imagesBytes.Add(fragment.Data);
            }


            var sb = new StringBuilder();
            
            foreach (var imageBytes in imagesBytes)
            {
                // A fresh GUID per image keeps content ids unique across all fragments that share
                // the builder. The file name is that GUID plus the output format name.
                var iD = System.Guid.NewGuid().ToString("D");
                var format = fragment.OutputFormat.ToString();
                var attachment = builder.LinkedResources.Add($"{iD}.{format}", imageBytes);
                attachment.ContentId = iD;
                sb.Append($"<img src=\"cid:{attachment.ContentId}\">{(fragment.IsCycle ? "<br>" : "")}");
            }
            return messageBody.Replace(tag, sb.ToString());
        }

        /// <summary>
        /// A non-cycle fragment's data is a zip holding exactly one HTML file. A cycle fragment's
        /// data is a zip whose entries are each such single-file zips, because every extracted
        /// entry is passed through ExtractHtmlFile. Each HTML document is parsed, its inline base64
        /// images are moved into linked resources, and the body markup of all documents is
        /// concatenated to replace the tag.
        /// </summary>
        public string ReplaceHtmlTag(string tag, ReportFragment fragment, string messageBody, BodyBuilder builder)
        {
            var htmlStreams = new List<Stream>();
            if (fragment.IsCycle)
            {
                var htmlZipStream = new MemoryStream(fragment.Data);
                htmlZipStream.Seek(0, SeekOrigin.Begin);

                var htmlZip = ZipFile.Read(htmlZipStream);
                foreach (var entry in htmlZip.Entries)
                {
                    using (var htmlStream = new MemoryStream())
                    {
                        try
                        {
                            entry.Extract(htmlStream);
                            htmlStream.Seek(0, SeekOrigin.Begin);

                            htmlStreams.Add(ExtractHtmlFile(htmlStream));
                        }
                        finally
                        {
                            entry.TryDispose();
                        }
                    }
                }
                htmlZip.Dispose();
            }
            else
            {
                htmlStreams.Add(ExtractHtmlFile(new MemoryStream(fragment.Data)));
            }




            var sb = new StringBuilder();
            foreach (var stream in htmlStreams)
            {
                var parser = new HtmlParser();
                var htmlDocument = parser.ParseDocument(stream);

                var htmlBodyElement = htmlDocument.Body;

                foreach (var image in htmlDocument.Images)
                {
                    var source = image.Source;
                    // Captures the mime type, encoding and payload of a data URI. For example,
                    // "data:image/png;base64,AAAA" yields mime image/png, encoding base64 and data
                    // AAAA. Ordinary URLs do not match and are left as they are.
                    var regex = new Regex("data:(?<mime>[\\w/\\-\\.]+);(?<encoding>\\w+),(?<data>.*)", RegexOptions.Compiled);
                    var match = regex.Match(source);

                    if (!string.IsNullOrEmpty(match.Value))
                    {
                        var encoding = match.Groups["encoding"].Value;
                        // Only base64 payloads are decoded. The captured mime type is not used,
                        // and the resource name always ends in .png.
                        if (encoding == "base64")
                        {
                            var data = match.Groups["data"].Value;
                            var content = Convert.FromBase64String(data);
                            var iD = System.Guid.NewGuid().ToString("D");
                            var attachment = builder.LinkedResources.Add($"{iD}.png", content);
                            attachment.ContentId = iD;
                            image.Source = $"cid:{attachment.ContentId}";
                        }
                    }
                }

                // Only the inner markup of each document's body is kept, so anything in the head,
                // such as styles, is dropped.
                sb.Append(htmlBodyElement.InnerHtml);

                // Each extracted stream is disposed here once its document has been parsed.
                stream.Dispose();
            }

            return messageBody.Replace(tag, sb.ToString());
        }

        /// <summary>
        /// Reads the stream as a zip and throws ArgumentException unless it has exactly one entry,
        /// which includes the zero-entry case. The entry is extracted into a new memory stream
        /// rewound to the start, and the caller owns that stream and disposes it after parsing.
        /// </summary>
        private Stream ExtractHtmlFile(Stream htmlZipStream)
        {
            var zip = ZipFile.Read(htmlZipStream);
            if (zip.Entries.Count != 1)
            {
                throw new ArgumentException("HTML Zip contains multiple files", nameof(htmlZipStream));
            }

            var memStream = new MemoryStream();
            try
            {
                zip.Entries.First().Extract(memStream);
                memStream.Seek(0, SeekOrigin.Begin);
                memStream.ToArray();
            }
            finally
            {
                zip.Entries.First().TryDispose();
            }

            return memStream;
        }
    }
}
