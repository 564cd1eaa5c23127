/*
 * Wraps a generated SOAP client for the management service, set up over an NTLM-authenticated
 * BasicHttpBinding, and offers cluster and server lookups through it. The constructor builds the
 * binding and registers the instance as an endpoint behavior, which in turn adds it as a message
 * inspector. It then fetches a time-limited service key, and every later request carries that key
 * as an HTTP header. Public queries first check the object is not disposed, then call the client
 * and filter the results in memory. Dispose swaps the client out atomically and closes it,
 * aborting if closing fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using System.Text;
using System.Threading;
using System.Xml;
using Engine.Navigator.IxroRa.QV11.Exceptions;
using Engine.Navigator.IxroRa.QV11.QMSAPI;

namespace Engine.Navigator.IxroRa.QV11.ClusterAPI
{
    internal class QmsServer : IDisposable, IEndpointBehavior, IClientMessageInspector
    {
		/// <summary>
		/// Used for the open, close and send timeouts; the receive timeout uses the longer value
		/// below, but only in constructors that take no explicit timeout.
		/// </summary>
		private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(1);
		private static readonly TimeSpan DefaultReceiveTimeout = TimeSpan.FromMinutes(10);

	    /// <summary>
	    /// Only Ntlm produces a working client; the constructor throws NotSupportedException for
	    /// Certificate.
	    /// </summary>
	    public enum Mode
	    {
		    Ntlm,
		    Certificate
	    }
        
        private const string SERVICE_KEY_HTTP_HEADER = "X-Service-Key";
		
        /// <summary>
        /// Null means disposed: CheckDisposed reads it, and Dispose clears it with
        /// Interlocked.Exchange so only one caller gets the client to close.
        /// </summary>
        private volatile QMSClient _qmsClient;
        /// <summary>
        /// Null until the constructor's key request returns, so that request itself goes out with
        /// an empty header value.
        /// </summary>
        private string _serviceKey;
        
		#region Initialisation --------------------------------------
		/// <summary>
		/// TransportCredentialOnly sends NTLM credentials over plain HTTP without TLS. Buffered
		/// mode requires MaxBufferSize to equal MaxReceivedMessageSize, and replies larger than
		/// 65536 bytes fail with a quota error.
		/// </summary>
		private static BasicHttpBinding GetBasicHttpBinding(TimeSpan timeout, TimeSpan receiveTimeout)
        {
           return new BasicHttpBinding
            {
                Name = "BasicHttpBinding_IQMS",
                CloseTimeout = timeout,
                OpenTimeout = timeout,
                ReceiveTimeout = receiveTimeout,
                SendTimeout = timeout,
                AllowCookies = false,
                BypassProxyOnLocal = false,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferPoolSize = 524288,
                MaxBufferSize = 65536,
                MaxReceivedMessageSize = 65536,
                TextEncoding = Encoding.UTF8,
                TransferMode = TransferMode.Buffered,
                UseDefaultWebProxy = true,
                MessageEncoding = WSMessageEncoding.Text,
                ReaderQuotas = new XmlDictionaryReaderQuotas
                {
                    MaxDepth = 32,
                    MaxStringContentLength = 8192,
                    MaxArrayLength = 16384,
                    MaxBytesPerRead = 4096,
                    MaxNameTableCharCount = 16384
                },
                Security = new BasicHttpSecurity()
                {
                    Mode = BasicHttpSecurityMode.TransportCredentialOnly ,
                    Transport = new HttpTransportSecurity()
                    {
                        ClientCredentialType = HttpClientCredentialType.Ntlm,
                        ProxyCredentialType = HttpProxyCredentialType.None,
                        Realm = ""
                    },
                    Message = new BasicHttpMessageSecurity()
                    {
                        ClientCredentialType = BasicHttpMessageCredentialType.UserName,
                        AlgorithmSuite = System.ServiceModel.Security.SecurityAlgorithmSuite.Default                        
                    },
                }
            };
        }

		void IEndpointBehavior.Validate(ServiceEndpoint endpoint)
        {
        }
        
		void IEndpointBehavior.AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }
        
		void IEndpointBehavior.ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }
        
		/// <summary>
		/// The only behavior hook that does anything; it makes BeforeSendRequest run for every call
		/// on this client.
		/// </summary>
		void IEndpointBehavior.ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(this);
		}
		#endregion
	    
		#region IClientMessageInspector Members --------------------------
		/// <summary>
		/// Covers three cases: an existing HTTP request property gets its header set, an entry of
		/// the wrong type is replaced with a new property, and a missing entry is added. It returns
		/// null because AfterReceiveReply needs no correlation state.
		/// </summary>
		object IClientMessageInspector.BeforeSendRequest(ref Message request, IClientChannel channel)
        {
           object headers;
	        if (request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out headers))
	        {
		        var httpRequestMessageProperty = headers as HttpRequestMessageProperty;
		        if (httpRequestMessageProperty != null)
		        {
			        // The indexer replaces any value already present instead of appending a second
			        // one.
			        httpRequestMessageProperty.Headers[SERVICE_KEY_HTTP_HEADER] = _serviceKey ?? String.Empty;
		        }
		        else
		        {
			        httpRequestMessageProperty = new HttpRequestMessageProperty();
			        httpRequestMessageProperty.Headers.Add(SERVICE_KEY_HTTP_HEADER, _serviceKey ?? String.Empty);
			        request.Properties[HttpRequestMessageProperty.Name] = httpRequestMessageProperty;
		        }
	        }
	        else
	        {
		        var httpRequestMessageProperty = new HttpRequestMessageProperty();
		        httpRequestMessageProperty.Headers.Add(SERVICE_KEY_HTTP_HEADER, _serviceKey ?? String.Empty);
		        request.Properties.Add(HttpRequestMessageProperty.Name, httpRequestMessageProperty);
	        }
	        return null;
        }

		void IClientMessageInspector.AfterReceiveReply(ref Message reply, object correlationState)
        {
        }
		#endregion

        #region Server selection methods ---------------------------------
		#endregion
	    
		/// <summary>
		/// The same timeout is used for receive as well as open, close and send.
		/// </summary>
		public QmsServer(Uri host, TimeSpan timeout) : this(host, timeout, timeout, Mode.Ntlm)
		{
		}

		public QmsServer(Uri host, TimeSpan timeout, Mode mode) : this(host, timeout, timeout, mode)
		{
		}


	    private QmsServer(Uri host, TimeSpan timeout, TimeSpan receiveTimeout, Mode mode)
	    {
		    var serviceEndpoint = new EndpointAddress(new Uri(host.ToString()));
		    BasicHttpBinding basicHttpBinding;
			switch (mode)
		    {
				case Mode.Ntlm:
					basicHttpBinding = GetBasicHttpBinding(timeout, receiveTimeout);
				    _qmsClient = new QMSClient(basicHttpBinding,serviceEndpoint);
					break;
				case Mode.Certificate:
				    throw new NotSupportedException("Certificate authentication not supported");
				default:
				    throw new ArgumentOutOfRangeException("mode", mode, null);
		    }

		    // Must happen before the first operation below, so that the key request already goes
		    // through the inspector.
		    _qmsClient.Endpoint.EndpointBehaviors.Add(this);

		    // This is a network call made inside the constructor; if it fails, the constructor
		    // throws.
		    _serviceKey = _qmsClient.GetTimeLimitedServiceKey();
	    }

	    public QmsServer(Uri host) : this(host, DefaultTimeout, DefaultReceiveTimeout, Mode.Ntlm)
        {
        }

	    

		public QmsServer(Uri host, Mode mode) : this(host, DefaultTimeout, DefaultReceiveTimeout, mode)
	    {
	    }

		~QmsServer()
        {
            // Runs the release path from the finalizer without touching the managed client.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (!disposing) return;
            // A second or concurrent Dispose gets null here and returns at the next line, so Close
            // runs at most once.
            var client = Interlocked.Exchange(ref _qmsClient, null);
            if (client == null) return;
            try
            {
                // Close can throw on a faulted channel or on timeout; Abort then tears the channel
                // down without the graceful handshake.
                client.Close();
            }
            catch (CommunicationException)
            {
                client.Abort();
            }
            catch (TimeoutException)
            {
                client.Abort();
            }
            GC.SuppressFinalize(this);
        }

        private void CheckDisposed()
        {
            if (_qmsClient == null) throw new ObjectDisposedException(GetType().Name);
        }

        /// <summary>
        /// Resolves the string by ID or name; if no cluster matches, Guid.Empty is sent, and the
        /// service decides the result for that.
        /// </summary>
        public Uri SelectServer(string qvwsClusterId, string documentPath)
        {
        	CheckDisposed();
            var qvwsCluster = GetQVWSCluster(qvwsClusterId);
		    Guid guid = qvwsCluster == null ? Guid.Empty : qvwsCluster.ID;
		    return SelectServer(guid, documentPath);
        }

        public Uri SelectServer(Guid qvwsClusterId, string documentPath)
        {
	        CheckDisposed();
            return _qmsClient.SelectServer(qvwsClusterId, documentPath);
        }

        /// <summary>
        /// Lists every web-server service once. If clusterId parses as a GUID, an ID match is tried
        /// first, then an exact, case-sensitive name match. A name that looks like a GUID can
        /// therefore still match by name. For example, "Web" fails to parse and goes straight to
        /// the name loop.
        /// </summary>
        public ServiceInfo GetQVWSCluster(string clusterId)
        {
            CheckDisposed();
            var qvwsClusters = _qmsClient.GetServices(ServiceTypes.IxroRaWebServer);
            Guid guid;
            if (Guid.TryParse(clusterId, out guid))
            {
                foreach (var qvwsCluster in qvwsClusters)
                {
                    if (qvwsCluster.ID == guid) return qvwsCluster;
                }
            }
            
            foreach (var qvwsCluster in qvwsClusters)
            {
                if (String.Equals(qvwsCluster.Name, clusterId, StringComparison.Ordinal)) return qvwsCluster;
            }
            
            return null;
        }

	    public void Ping()
	    {
		    CheckDisposed();
		    _qmsClient.Ping();
	    }

	    /// <summary>
	    /// Asks the service which server URI it would pick for the document, then loads settings
	    /// for each server cluster (one extra call per cluster). It returns the first cluster that
	    /// has a member address equal to that URI, as a one-element array, or an empty array.
	    /// </summary>
	    public ServiceInfo[] GetQVSClusters(Guid qvwsClusterId, string documentPath, TimeSpan timeout)
        {
            CheckDisposed();
            var baseUri = _qmsClient.SelectServer(qvwsClusterId, documentPath);
            var qvsClusters = _qmsClient.GetServices(ServiceTypes.IxroRaServer);
            foreach (var qvsCluster in qvsClusters)
            {
                var qvsSettings = _qmsClient.GetQVSSettings(qvsCluster.ID, QVSSettingsScope.Cluster);
                var addresses = qvsSettings.Cluster.Members.Select(m => new Uri(m.Address));
                foreach (var address in addresses)
                {
                    if (address.Equals(baseUri)) return new ServiceInfo[] {qvsCluster};
                }
            }
            return new ServiceInfo[0];
        }

        public QVSClusterMember[] GetQVSEngines(Guid qvsClusterId, string documentPath)
        {
            CheckDisposed();
            var qvsCluster = _qmsClient.GetServices(ServiceTypes.IxroRaServer).FirstOrDefault(si => si.ID == qvsClusterId);
            // A missing cluster throws, while a missing document below returns an empty array.
            if (qvsCluster == null) throw ExceptionManager.IxroRaServerClusterNotFound(qvsClusterId, null);

            var baseUri = qvsCluster.Address;
            // Target URI that each user document's rebuilt full path is compared against.
            var documentUri = new Uri(baseUri, documentPath);

            var folderPaths = _qmsClient.GetUserDocumentFolders(qvsClusterId, DocumentFolderScope.All)
                .Select(f => new
                {
                    f.ID,
                    Path = f.General.Path
                });

            // Joins each user document to its folder by folder ID, so the folder path, relative
            // path and name can be combined and resolved against the cluster address. The first
            // document whose URI equals the target is used.
            var documentNode = _qmsClient.GetUserDocuments(qvsClusterId)
                .Join(folderPaths, ud => ud.FolderID, f => f.ID, (ud, f) => new
                {
                    Path = f.Path,
                    ud
                })
                .Where(fud => new Uri(baseUri, Path.Combine(fud.Path, fud.ud.RelativePath, fud.ud.Name)).Equals(documentUri))
                .Select(fud => fud.ud)
                .FirstOrDefault();

            if (documentNode == null) return new QVSClusterMember[0];

            var documentMetaData = _qmsClient.GetDocumentMetaData(documentNode, DocumentMetaDataScope.Server);
            var qvsSettings = _qmsClient.GetQVSSettings(qvsClusterId, QVSSettingsScope.Cluster);

            // In granular load mode, a member is returned only if it has a document-load entry
            // whose mode is not Never, matched by member ID. For example, with members A, B and C
            // and entries A=Always and B=Never, only A is returned; C has no entry and is dropped.
            // Other load modes return all members.
            return documentMetaData.Server.ServerDocumentLoadMode == ServerDocumentLoadMode.Granular
				? qvsSettings.Cluster.Members.Join(
					documentMetaData.Server.DocumentLoad.Where(dl => dl.Mode != DocumentLoadMode.Never),
					cm => cm.ID,
					dl => dl.IxroRaServerClusterNodeId,
					(cm, dl) => cm).ToArray()
				: qvsSettings.Cluster.Members;
        }
    }
}
