/*
 * Opens a connected QvClient for a host and exposes the server's GlobalEx interface through a new
 * BaseProxy on each read of Global.
 */
using System;
using System.Threading;
using LanriNix.NetClient;

namespace Garvovex.IxroRa11.ServerAPI
{
	public class QvServer : IDisposable
	{
		private QvClient _qvClient;

		/// <param name="host"></param>
		public QvServer(string host) : this(host, Mode.Anonymous, false)
		{
			
		}

		/// <param name="host"></param>
		/// <param name="https"></param>
		public QvServer(string host, bool https) : this(host, Mode.Anonymous, https)
		{

		}

		/// <param name="host"></param>
		/// <param name="mode"></param>
		public QvServer(string host, Mode mode) : this(host, mode, false)
		{
			
		}

		/// <param name="host"></param>
		/// <param name="mode"></param>
		/// <param name="https"></param>
		public QvServer(string host, Mode mode, bool https)
		{
			_qvClient = new QvClient(host, https);
			// The mode is cast by its underlying value, so Mode's members must keep the same order
			// as the client's own mode enum.
			_qvClient.Connect((LanriNix.NetClient.QvClient.Mode)mode);
		}

		~QvServer()
		{
			Dispose();
		}

		public void Dispose()
		{
			// Exchange ensures that only the first Dispose, whether from the finalizer or a
			// caller, disposes the client; later calls find null.
			var qvClient = Interlocked.Exchange(ref _qvClient, null);
			if (qvClient == null)
				return;
			qvClient.Dispose();
		}

		public enum Mode
		{
			Anonymous,

			Authenticate,

			Admin,

			PublicOnly
		};

		public GlobalEx Global
		{
			get
			{
				if (_qvClient == null)
					throw new ObjectDisposedException(this.GetType().Name);

				return (new BaseProxy(_qvClient, typeof(GlobalEx)).GetTransparentProxy()) as GlobalEx;
			}
		}
	}
}
