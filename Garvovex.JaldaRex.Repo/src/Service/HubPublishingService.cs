/*
 * Publishes reports to a hub's REST endpoint as shared content, uploads their files, finds them by
 * metadata, changes their owner and removes files that have outlived their retention. Every call
 * goes through SendRequest or SendRequestPayload. These add a random 16-character xrf key and a
 * user header, attach a client certificate and turn the JSON reply into the requested type.
 * Metadata travels as a string dictionary, converted to and from HubApiMetaData arrays. Times are
 * kept as compact UTC strings "yyyyMMddTHHmmssZ", both in the next-expiry metadata and as the
 * first segment of each uploaded file's external path. CleanUpExpiredContent parses both kinds of
 * timestamp back to decide what to delete.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NodaTime.Text;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using HubMetadataKey = Garvovex.JaldaRex.Repo.Service.HubMetadataKey;

namespace Garvovex.JaldaRex.Repo.Service
{
    /// <summary>
    /// Holds no per-call state: the port and serializer settings are fixed at construction, so one
    /// instance can serve every hub that is passed into its methods.
    /// </summary>
    public class HubPublishingService
    {
        private static readonly NPLog Log = NPLogManager.GetLogger(typeof (HubPublishingService));

        /// <summary>
        /// UploadContent uses this map to pick the upload content type and falls back to
        /// application/octet-stream for any extension not listed here.
        /// </summary>
        public static Dictionary<ReportFileExtensionId, string> MimeTypeDictionary = new Dictionary
            <ReportFileExtensionId, string>
        {
            {ReportFileExtensionId.PDF, "application/pdf"},
            {ReportFileExtensionId.DOC, "application/msword"},
            {ReportFileExtensionId.DOCX, "application/msword"},
            {ReportFileExtensionId.HTML, "application/octet-stream"},
            {ReportFileExtensionId.MHT, "application/octet-stream"},
            {ReportFileExtensionId.PPT, "application/powerpoint"},
            {ReportFileExtensionId.PPTX, "application/powerpoint"},
            {ReportFileExtensionId.QVD, "application/octet-stream"},
            {ReportFileExtensionId.JPEG, "image/jpeg"},
            {ReportFileExtensionId.PNG, "image/png"},
            {ReportFileExtensionId.TIFF, "image/tiff"},
            {ReportFileExtensionId.XML, "text/xml"},
            {ReportFileExtensionId.BMP, "image/bmp"},
            {ReportFileExtensionId.TXT, "text/plain"},
            {ReportFileExtensionId.TAB, "text/tab-separated-values"},
            {ReportFileExtensionId.CSV, "text/csv"},
            {ReportFileExtensionId.ZIP, "application/zip"}
        };

        /// <summary>
        /// Passed to hub.GetQrsEndpoint to form the base address of every request this class
        /// builds.
        /// </summary>
        private readonly int _qrsPort;
        /// <summary>
        /// Bodies for POST and PUT use camelCase property names and leave out null properties, so a
        /// partly filled HubApiContent sends only the properties it sets.
        /// </summary>
        private readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        public HubPublishingService(Options options)
        {
            _qrsPort = options.QrsPort;
        }

        /// <summary>
        /// The "N" format writes each Guid as 32 hex digits without hyphens, and the output
        /// format's enum name is lowercased, giving keys shaped like taskhex_userhex_reporthex_pdf.
        /// </summary>
        public string BuildUniqueKey(Guid taskId, Guid userId, Guid reportId, ReportOutputFormatId outputFormatId)
        {
            var key = BuildUniqueKey(taskId.ToString("N"), userId.ToString("N"), reportId.ToString("N"),
                outputFormatId.ToString().ToLowerInvariant());
            return key;
        }

        /// <summary>
        /// Lowercasing again here makes keys built from stored metadata strings agree in case with
        /// keys built from the enum. The ids themselves are inserted as given, so the two keys
        /// match only when the metadata holds them in the same 32-digit form.
        /// </summary>
        private string BuildUniqueKey(string taskId, string userId, string reportId, string outputFormatId)
        {
            var uniqueId = string.Format("{0}_{1}_{2}_{3}", taskId, userId, reportId, outputFormatId.ToLowerInvariant());
            return uniqueId;
        }

        public string BuildUniqueKeyFromMetaData(Dictionary<string, string> metaData)
        {
            // The dictionary indexer throws KeyNotFoundException if any of the four keys is
            // absent, so the metadata must already carry task, user, report and output format.
            return BuildUniqueKey(metaData[HubMetadataKey.TaskId], metaData[HubMetadataKey.UserId],
                metaData[HubMetadataKey.ReportId], metaData[HubMetadataKey.ReportOutputFormat]);
        }

        /// <summary>
        /// Only POST and PUT serialize the request object. For GET and DELETE, req is ignored and
        /// no body is sent.
        /// </summary>
        public T SendRequest<T>(string address, string httpMethod, HubApiContent req, string contentType,
            string userId = "sa_reporting", string userDirectory = "INTERNAL")
        {
            string requestBody = null;
            switch (httpMethod.ToLowerInvariant())
            {
                case "post":
                case "put":
                {
                    requestBody = JsonConvert.SerializeObject(req, _serializerSettings);
                    break;
                }
            }
            byte[] payload = null;
            // An empty serialized body leaves payload null, so SendRequestPayload writes no
            // request stream.
            if (requestBody != null && requestBody != string.Empty)
            {
                payload = System.Text.Encoding.UTF8.GetBytes(requestBody);
            }
            return SendRequestPayload<T>(address, httpMethod, payload, contentType, userId, userDirectory);
        }

        /// <summary>
        /// Each call generates its own xrf key, so requests never share one. A non-success HTTP
        /// status makes GetResponse throw a WebException, which reaches the caller.
        /// </summary>
        public T SendRequestPayload<T>(string address, string httpMethod, byte[] payload, string contentType,
            string userId = "sa_reporting", string userDirectory = "INTERNAL")
        {
            var xrfKey = CreateXrfKey();

            var builder = new UriBuilder(address);
            // UriBuilder.Query returns the existing query with its leading '?', which is stripped
            // before appending. So "?filter=x" becomes "filter=x&Xrfkey=key", and an empty query
            // becomes just "Xrfkey=key".
            builder.Query = (builder.Query.Length > 1 ? $"{builder.Query.Substring(1)}&" : "") + 
                            "Xrfkey=" + xrfKey;
            address = builder.Uri.AbsoluteUri;

            var request = (HttpWebRequest) WebRequest.Create(address);
            request.Method = httpMethod.ToUpperInvariant();
            // The same generated value goes into both the query string and this header.
            request.Headers.Add("X-Garvovex-Xrfkey", xrfKey);
            // With the defaults the header reads "UserDirectory=INTERNAL;UserId=sa_reporting";
            // spaces in the user id are encoded first.
            request.Headers.Add("X-Garvovex-User",
                string.Format("UserDirectory={0};UserId={1}", userDirectory, FixGarvovexHeaderString(userId)));
            if (contentType != null)
            {
                request.ContentType = contentType;
            }
            // Throws before anything is sent if no client certificate can be found.
            AddGarvovexCertificate(request);

            // The server certificate is accepted only when the TLS handshake reports no policy
            // errors at all.
            request.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };

            // Write the payload
            if (payload != null)
            {
                // HttpWebRequest needs ContentLength set before GetRequestStream is called; the
                // using block closes the stream, which completes the body.
                request.ContentLength = payload.Length;
                using (var requestStream = request.GetRequestStream())
                {
                    requestStream.Write(payload, 0, payload.Length);
                }
            }

            var response = (HttpWebResponse) request.GetResponse();
            if (response.GetResponseStream() == null)
            {
                return default(T);
            }

            string output;
            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                output = streamReader.ReadToEnd();
                streamReader.Close();
            }

            // The whole reply is read as text and deserialized with default settings, so the
            // reply's property names are matched by Json.NET's usual case-insensitive lookup.
            return JsonConvert.DeserializeObject<T>(output);
        }

        /// <summary>
        /// Only spaces are replaced: "user one" becomes "user%20one", and every other character
        /// passes through unchanged.
        /// </summary>
        private static object FixGarvovexHeaderString(string st)
        {
            return st.Replace(" ", "%20");
        }

        private static void AddGarvovexCertificate(HttpWebRequest request)
        {
            // Host can include a port, as in "host:4242", so only the part before the colon is
            // used to match certificate issuers.
            var x509Certificate2 = GetStoredGarvovexClientCertificate(request.Host.Split(':')[0]);
            if (x509Certificate2 == null)
            {
                throw new Exception("Garvovex Certificate for Sense not found in My CurrentUser");
            }

            request.ClientCertificates.Add(x509Certificate2);
        }

        private static string CreateXrfKey()
        {
            return StringUtils.GetRandomAlphanumericString(16);
        }

        /// <summary>
        /// Collects candidate certificates from three places in a fixed order: the CurrentUser My
        /// store, a settings folder under Program Files, then the application's base directory. It
        /// returns the first one whose issuer contains the host name, otherwise the first one
        /// collected. Because store certificates are added first, they win whenever no issuer
        /// matches.
        /// </summary>
        public static X509Certificate2 GetStoredGarvovexClientCertificate(string host)
        {
            var x509Certificate2Collection = new X509Certificate2Collection();
            try
            {
                Log.Debug("Collecting GARVORA Certificates from My/CurrentUser Cert.Store...");
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                // Only store certificates whose friendly name equals "GarvovexClient" are taken;
                // others in the store are ignored.
                var storeCerts = store.Certificates.Cast<X509Certificate2>().Where(c => c.FriendlyName == "GarvovexClient");
                store.Close();
                foreach (var currentUserCert in storeCerts)
                {
                    Log.DebugFormat(" ... Found Certificate : for '{0}'",currentUserCert.IssuerName.Name);
                    x509Certificate2Collection.Add(currentUserCert);
                }

                // From JaldaRexServer - %PROGRAMFILES%\JaldaRexServer\Settings\SenseCertificates
                var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    @"JaldaRexServer\Settings\SenseCertificates");

                Log.DebugFormat("Collecting GARVORA Certificates from '{0}'", path);
                if (Directory.Exists(path))
                {
                    // Subfolders are searched as well. A .pfx that fails to load throws, and the
                    // catch below logs and rethrows, so one unreadable file stops the whole
                    // lookup.
                    var files = new DirectoryInfo(path).GetFiles("*.pfx", SearchOption.AllDirectories);
                    foreach (var fileInfo in files)
                    {
                        var p = new X509Certificate2(fileInfo.FullName, "");
                        Log.DebugFormat(" ... Found file : '{0}' for '{1}'", fileInfo.FullName, p.IssuerName.Name);
                        x509Certificate2Collection.Add(p);
                    }
                }

                // JaldaRex.Repository Base directory
                path = AppDomain.CurrentDomain.BaseDirectory;

                Log.DebugFormat("Collecting GARVORA Certificates from '{0}'",path);
                if (Directory.Exists(path))
                {
                    // The same recursive .pfx search, applied to the application's base directory
                    // and everything beneath it.
                    var files = new DirectoryInfo(path).GetFiles("*.pfx", SearchOption.AllDirectories);
                    foreach (var fileInfo in files)
                    {
                        var p = new X509Certificate2(fileInfo.FullName, "");
                        Log.DebugFormat(" ... Found file : '{0}' for '{1}'", fileInfo.FullName, p.IssuerName.Name);
                        x509Certificate2Collection.Add(p);
                    }
                }

             }
            catch (Exception ex)
            {
                Log.ErrorFormat("Error in GetStoredGarvovexClientCertificates : {0}",ex.Message);
                // A bare throw rethrows the original exception with its stack trace after the
                // message is logged.
                throw;
            }

            // Returning null here makes AddGarvovexCertificate throw its "not found" exception.
            if (x509Certificate2Collection.Count <= 0)
            {
                return null;
            }
            
            var hostToLowerInv = host.ToLowerInvariant();
            // The match is a case-insensitive substring test on the issuer's distinguished name:
            // host "hub01" matches an issuer "CN=HUB01-CA". Certificates with a blank issuer name
            // are skipped.
            var firstOrDefault = x509Certificate2Collection.Cast<X509Certificate2>()
                .FirstOrDefault(
                    certificate =>
                        !string.IsNullOrWhiteSpace(certificate.IssuerName.Name) &&
                            certificate.IssuerName.Name.ToLowerInvariant().Contains(hostToLowerInv));
            if (firstOrDefault != null) return firstOrDefault;

            // No certificate matches the hostname, so fall back to the first one.
            Log.DebugFormat(" USING THE FIRST CERTIFICATE FOUND : {0}",x509Certificate2Collection[0].IssuerName.Name);
            return x509Certificate2Collection[0];
        }

        public HubApiMetaData[] ConvertMetadataToArray(Dictionary<string, string> keyValues)
        {
            // The array follows the dictionary's enumeration order, one entry per key.
            var hubApiMetadatas = keyValues.Select(kv => new HubApiMetaData { Key = kv.Key, Value = kv.Value });
            return hubApiMetadatas.ToArray();
        }

        /// <summary>
        /// A null array yields an empty dictionary. Duplicate keys in the array make Add throw
        /// ArgumentException, so the array must hold each key once.
        /// </summary>
        public Dictionary<string, string> ConvertMetadataArrayToDictionary(HubApiMetaData[] metaData)
        {
            var dict = new Dictionary<string, string>();
            if (metaData != null)
            {
                foreach (var hubApiMetaData in metaData)
                {
                    dict.Add(hubApiMetaData.Key, hubApiMetaData.Value);
                }
            }
            return dict;
        }

        /// <summary>
        /// Keeps only the entries whose key is in keySubset, compared case-insensitively. Each kept
        /// entry becomes "metaData.key eq 'K' and metadata.value eq 'V'", and the clauses are
        /// joined with the trimmed logical word. With "and", two kept entries give "clause1 and
        /// clause2". With no kept entries, the result is an empty string.
        /// </summary>
        public string BuildMetaDataFilter(Dictionary<string, string> metaData, string[] keySubset, string logicalClause,
            string valueComparisonMethod = "eq")
        {
            var clauses = metaData.Where(md => keySubset.Contains(md.Key, StringComparer.InvariantCultureIgnoreCase))
                .Select(m => string.Format("metaData.key eq '{0}' and metadata.value " + valueComparisonMethod + " '{1}'",
                    m.Key,
                    m.Value));
            var clause = string.Join(string.Format(" {0} ", logicalClause.Trim()), clauses);
            return clause;
        }

        /// <summary>
        /// Adds the unique key to the caller's dictionary, so the caller sees the extra entry
        /// afterwards. The four id keys must be present or BuildUniqueKeyFromMetaData throws.
        /// </summary>
        public HubApiContent CreatePublishedReport(Hub hub, string name, string description, Dictionary<string, string> metadata)
        {
            var uniqueId = BuildUniqueKeyFromMetaData(metadata);
            metadata[HubMetadataKey.UniqueId] = uniqueId;
            var uriBuilder = new UriBuilder(hub.GetQrsEndpoint(_qrsPort));
            uriBuilder.Path += "/sharedcontent";
            var req = new HubApiContent
            {
                Name = name,
                Description = description,
                Uri = uriBuilder.Uri,
                MetaData = ConvertMetadataToArray(metadata)
            };
            return SendRequest<HubApiContent>(uriBuilder.Uri.AbsoluteUri, "POST", req, "application/json", "sa_reporting", "INTERNAL");
        }

        /// <summary>
        /// An empty metadata dictionary gives an empty filter, so every shared content on the hub
        /// is fetched. Items whose next-expiry entry is missing or does not parse get a null date
        /// and are never selected here.
        /// </summary>
        private HubApiContent[] GetExpiringSharedContents(Hub hub)
        {
            var nowUtc = DateTime.UtcNow;
            var publishedReports = GetPublishedReports(hub, new Dictionary<string, string>(), "eq");
            var result = publishedReports
                .Select(
                    c =>
                    {
                        var nextExpiryMetaData =
                            c.MetaData.FirstOrDefault(m => m.Key == HubMetadataKey.NextExpiryTimestamp);
                        DateTime? nextExpiryDate = null;
                        if (nextExpiryMetaData != null && nextExpiryMetaData.Value != null)
                        {
                            nextExpiryDate = Iso8601ToUtcDateTime(nextExpiryMetaData.Value);
                        }
                        return new {HubApiContent = c, NextExpiryDate = nextExpiryDate};
                    })
                .Where(
                    t =>
                        t.NextExpiryDate != null && t.NextExpiryDate <= nowUtc)
                .Select(t => t.HubApiContent)
                .ToArray();
            return result;
        }

        /// <summary>
        /// Each expired item is handled in its own try block, so a failure on one item is logged
        /// and the loop moves on to the next.
        /// </summary>
        public void CleanUpExpiredContent(Hub hub)
        {
            var clearableContents = GetExpiringSharedContents(hub);

            foreach (var c in clearableContents)
            {
                try
                {

                    var sharedContentId = c.Id.Value;
                    // The item is fetched again by id, and its references and metadata are read
                    // from this fresh copy.
                    var sharedContent = GetSharedContent(hub, sharedContentId.ToString());

                    // The Reports to keep is returned as a string (from a dictionary), but can be null/0/etc (LatestOnly, LatestNVersions etc);
                    // a null or missing value takes the web destination's default, as publishing does
                    var metaDataDic = ConvertMetadataArrayToDictionary(sharedContent.MetaData);
                    metaDataDic.TryGetValue(HubMetadataKey.ReportsToKeep, out var reportsToKeepValue);
                    metaDataDic.TryGetValue(HubMetadataKey.DaysToKeep, out var daysToKeepValue);
                    // A missing entry falls back to WebDestination's default; a non-numeric value
                    // makes int.Parse throw, which the catch below logs.
                    var reportsToKeep = reportsToKeepValue == null ? WebDestination.DefaultKeepPreviousNReports : int.Parse(reportsToKeepValue);
                    // The value is an ISO-8601 period, so "P7D" means seven days; a missing entry
                    // uses the default number of days.
                    var daysToKeepTimestamp = daysToKeepValue == null ? TimeSpan.FromDays(WebDestination.DefaultKeepPreviousNDays) : Iso8601ToTimeSpan(daysToKeepValue);

                    var numberOfReferences = GetNumberOfReferencesForSharedContent(sharedContent);

                    var nowUtc = DateTime.UtcNow;

                    // Then filter out the dates that match.
                    var referencesToRemove = numberOfReferences <= reportsToKeep
                        ? Enumerable.Empty<HubApiReference>()
                        : sharedContent.References.Select(
                            r =>
                                new
                                {
                                    HubApiReference = r,
                                    CreationDate =
                                        ExtractDateFromSharedContentReferencePath(r.DataLocation, sharedContentId.ToString())
                                })
                            .Where(t => t.CreationDate != null && t.CreationDate.Value.Add(daysToKeepTimestamp) <= nowUtc)
                            .OrderBy(t => t.CreationDate)
                            .Select(t => t.HubApiReference)
                            .Take(numberOfReferences - reportsToKeep)
                            .ToList();
                    
                    // References are removed only when there are more than reportsToKeep of them.
                    // Only references whose upload date plus the retention is at or before now
                    // qualify, oldest first, and at most count minus keep of them are taken.
                    // Example: five references, keep 3, retention P7D, dated 10, 9, 8, 2 and 1
                    // days ago. Three qualify, and the two oldest (10 and 9 days) are deleted.
                    foreach (var r in referencesToRemove)
                    {
                        // Passing the reference's external path deletes just that file; the shared
                        // content itself stays.
                        DeletePublishedReport(hub, sharedContentId, r.ExternalPath);
                        numberOfReferences--;
                    }

                    // Remove the whole SC if there are no refs available.
                    if (numberOfReferences == 0)
                    {
                        DeletePublishedReport(hub, sharedContentId);
                    }
                    else
                    {
                        // Get the oldest date against the content. Store as metadata.
                        sharedContent = GetSharedContent(hub, sharedContentId.ToString());
                        // A third fetch reflects the deletions. The oldest remaining upload date
                        // plus the retention becomes the next expiry, and if no reference date
                        // parses, the current time is used instead.
                        var oldestDateForSharedContent = GetOldestDateForSharedContent(sharedContent);
                        var time = oldestDateForSharedContent ?? DateTime.UtcNow;
                        var nextExpiryTimestamp = time.Add(daysToKeepTimestamp);
                        metaDataDic = ConvertMetadataArrayToDictionary(sharedContent.MetaData);
                        // Written in the same format Iso8601ToUtcDateTime parses, so
                        // GetExpiringSharedContents can read it on the next run.
                        metaDataDic[HubMetadataKey.NextExpiryTimestamp] = nextExpiryTimestamp.ToString("yyyyMMddTHHmmssZ");
                        sharedContent.MetaData = ConvertMetadataToArray(metaDataDic);
                        // The whole refreshed content, including its new metadata, is sent back as
                        // a PUT.
                        UpdatePublishedReport(hub, sharedContent);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.GetErrorMessage(string.Format("Error trying to cleanup shared content {0}", c.Id), true));
                }
            }
        }

        public DateTime? GetOldestDateForSharedContent(Hub hub, string id)
        {
            var sharedContent = GetSharedContent(hub, id);
            return GetOldestDateForSharedContent(sharedContent);
        }

        /// <summary>
        /// Returns the earliest upload date that parses from the reference paths, or null when
        /// there are no references or none parse.
        /// </summary>
        private DateTime? GetOldestDateForSharedContent(HubApiContent sharedContent)
        {
            var result = sharedContent.References.Select(
                r => ExtractDateFromSharedContentReferencePath(r.DataLocation, sharedContent.Id.ToString()))
                .Where(t => t != null)
                .OrderBy(t => t)
                .FirstOrDefault();
            return result;
        }

        public int GetNumberOfReferencesForSharedContent(Hub hub, string id)
        {
            var sharedContent = GetSharedContent(hub, id);
            return GetNumberOfReferencesForSharedContent(sharedContent);
        }

        private int GetNumberOfReferencesForSharedContent(HubApiContent sharedContent)
        {
            return sharedContent.References.Length;
        }

        /// <summary>
        /// Expects the id to be followed by one separator and a 16-character timestamp, as
        /// UploadContent lays it out: "id/yyyyMMddTHHmmssZ/file.pdf" yields the segment after
        /// "id/". A path too short for the 16 characters makes Substring throw. A segment in any
        /// other format gives null.
        /// </summary>
        public DateTime? ExtractDateFromSharedContentReferencePath(string path, string sharedContentId)
        {
            var startPositionOfDateSegmentInUrlPath = path.IndexOf(sharedContentId) + sharedContentId.Length + 1;
            var lengthOfDateSegmentInUrlPath = 16; // yyyyMMddTHHmmssZ
            
            var timestamp = path.Substring(startPositionOfDateSegmentInUrlPath, lengthOfDateSegmentInUrlPath);
            return Iso8601ToUtcDateTime(timestamp);
        }


        public HubApiContent GetSharedContent(Hub hub, string id)
        {
            var uriBuilder = new UriBuilder(hub.GetQrsEndpoint(_qrsPort));
            // Returns the single shared content with its references and metadata, which the
            // cleanup methods rely on.
            uriBuilder.Path = uriBuilder.Path + "/sharedcontent/" + id;
            var address = uriBuilder.Uri.AbsoluteUri;
            return SendRequest<HubApiContent>(address, "GET", null, "application/json", "sa_reporting", "INTERNAL");
        }

        /// <summary>
        /// Only these metadata keys can reach a query filter; BuildMetaDataFilter drops any other
        /// key in the dictionary without a trace.
        /// </summary>
        private static readonly string[] AllowedKeys = {
            HubMetadataKey.UniqueId,
            HubMetadataKey.TaskId,
            HubMetadataKey.UserId,
            HubMetadataKey.ReportId,
            HubMetadataKey.ReportOutputFormat,
            HubMetadataKey.NextExpiryTimestamp,
            HubMetadataKey.ReportsToKeep,
            HubMetadataKey.DaysToKeep
        };

        /// <summary>
        /// When no allowed key is given, the query is left unset and every shared content is
        /// returned. SendRequestPayload then adds the xrf key after any filter set here.
        /// </summary>
        public HubApiContent[] GetPublishedReports(Hub hub, Dictionary<string, string> md, string valueComparisonMethod = "eq")
        {
            var filter = BuildMetaDataFilter(md, AllowedKeys, "and", valueComparisonMethod);

            var uriBuilder = new UriBuilder(hub.GetQrsEndpoint(_qrsPort));
            uriBuilder.Path += "/sharedcontent";
            if (!string.IsNullOrEmpty(filter))
            {
                uriBuilder.Query = string.Format("filter={0}", filter);
            }
            var address = uriBuilder.Uri.AbsoluteUri;
            return SendRequest<HubApiContent[]>(address, "GET", null, "application/json", "sa_reporting", "INTERNAL");
        }

        public HubApiContent[] GetPublishedReportsByUniqueKey(Hub hub, string key)
        {
            return GetPublishedReports(hub, new Dictionary<string, string> {{HubMetadataKey.UniqueId, key}});
        }

        /// <summary>
        /// Without an external path, the whole shared content is deleted. With one, everything up
        /// to the id and the following separator is cut off, so "…/id/stamp/file.pdf" sends
        /// externalpath "stamp/file.pdf", the same form UploadContent used.
        /// </summary>
        public HubApiContent DeletePublishedReport(Hub hub, Guid id, string externalPath = "")
        {
            var uriBuilder = new UriBuilder(hub.GetQrsEndpoint(_qrsPort));
            uriBuilder.Path += string.Format("/sharedcontent/{0}", id);
            if (externalPath != null && !externalPath.Equals(""))
            {
                uriBuilder.Path += "/deletecontent";
                uriBuilder.Query = string.Format("externalpath={0}",
                    externalPath.Substring(externalPath.IndexOf(id.ToString()) + id.ToString().Length + 1));
            }
            var address = uriBuilder.Uri.AbsoluteUri;
            return SendRequest<HubApiContent>(address, "DELETE", null, null, "sa_reporting", "INTERNAL");
        }

        public HubApiContent UpdatePublishedReport(Hub hub, HubApiContent newPublishedReport)
        {
            var uriBuilder = new UriBuilder(hub.GetQrsEndpoint(_qrsPort));
            // The id goes into the path in the 32-digit "N" form, and the content's Id must be set
            // or Value throws.
            uriBuilder.Path += string.Format("/sharedcontent/{0}", newPublishedReport.Id.Value.ToString("N"));
            var address = uriBuilder.Uri.AbsoluteUri;
            return SendRequest<HubApiContent>(address, "PUT", newPublishedReport, "application/json", "sa_reporting", "INTERNAL");
        }

        /// <summary>
        /// The external path is "timestamp/name.ext", with only the file name escaped: "Sales Q1"
        /// as a PDF becomes "stamp/Sales%20Q1" followed by the extension's lowercase form. Its
        /// leading timestamp is what ExtractDateFromSharedContentReferencePath later reads as the
        /// upload date.
        /// </summary>
        public string UploadContent(Hub hub, Guid id, string fileName, ReportFileExtensionId fileExtension, byte[] payload)
        {
            var timestamp = ToIso8601Timestamp(DateTime.UtcNow);
            var constructedFileName = string.Format("{0}.{1}", fileName, fileExtension.ToLowerInvariantString());
            var uriBuilder = new UriBuilder(hub.GetQrsEndpoint(_qrsPort));
            uriBuilder.Path += string.Format("/sharedcontent/{0}/uploadfile", id.ToString("N"));
            uriBuilder.Query = string.Format("externalpath={0}/{1}", timestamp, Uri.EscapeDataString(constructedFileName));
            var address = uriBuilder.Uri.AbsoluteUri;

            string mimeType;
            if (!MimeTypeDictionary.ContainsKey(fileExtension))
            {
                mimeType = "application/octet-stream";
            }
            else
            {
                mimeType = MimeTypeDictionary[fileExtension];
            }
            // The MIME type doubles as the request's content type, and the reply is deserialized
            // as a JSON string.
            return SendRequestPayload<string>(address, "POST", payload, mimeType, "sa_reporting", "INTERNAL");
        }

        /// <summary>
        /// Looks up the new owner by directory and id and returns null unless exactly one user
        /// matches. It then sends a PUT carrying only Id, ModifiedDate, Name and Owner; the
        /// serializer settings leave every null property out of the body.
        /// </summary>
        public HubApiContent ChangePublishedReportOwner(Hub hub, HubApiContent report, string userDirectory,
            string userId)
        {
            // ModifiedDate is a precondition; without it the update is refused before any request
            // is made.
            if (report.ModifiedDate == null) throw new Exception("ModifiedDate attribute of the shared content must be not null");

            var uriBuilder = new UriBuilder(hub.GetQrsEndpoint(_qrsPort));
            uriBuilder.Path += "/user";
            uriBuilder.Query = string.Format("filter=userDirectory eq '{0}' and userId eq '{1}'", userDirectory, userId);
            var address = uriBuilder.Uri.AbsoluteUri;

            var users = SendRequestPayload<HubApiUser[]>(address, "GET", null, "application/json", "sa_reporting", "INTERNAL");
            if (users.Length != 1)
            {
                return null;
            }

            var newSc = new HubApiContent
            {
                Id = report.Id,
                ModifiedDate = report.ModifiedDate.Value,
                Name = report.Name,
                Owner = new HubApiUser
                {
                    Id = users[0].Id
                }
            };

            return UpdatePublishedReport(hub, newSc);
        }

        /// <summary>
        /// The ticks are relabelled as UTC without conversion, so the caller must pass a time that
        /// is already UTC, as UploadContent does with DateTime.UtcNow.
        /// </summary>
        public string ToIso8601Timestamp(DateTime time)
        {
            return new DateTime(time.Ticks, DateTimeKind.Utc).ToString("yyyyMMddTHHmmssZ");
        }

        public DateTime? Iso8601ToUtcDateTime(string timestamp)
        {
            DateTime theDate;
            var format = CultureInfo.InvariantCulture;
            // Parsing is exact and culture-invariant, and AdjustToUniversal returns the result as
            // UTC. Any string not in the 16-character layout yields null rather than an exception.
            if (DateTime.TryParseExact(timestamp, "yyyyMMddTHHmmssZ", format,
                DateTimeStyles.AdjustToUniversal, out theDate))
            {
                return theDate;
            }
            return null;
        }

        public TimeSpan Iso8601ToTimeSpan(string timestamp)
        {
            
            // Uses NodaTime's normalizing ISO period pattern: "P2DT12H" gives 2.5 days. An
            // unparsable string makes Value throw, and a period with years or months makes
            // ToDuration throw, since those have no fixed length.
            return PeriodPattern.NormalizingIso
                .Parse(timestamp)
                .Value
                .ToDuration()
                .ToTimeSpan();
            
        }

    }
}
