/*
 * Wraps one pooled IxroRa navigator behind the generic content navigator interface. The
 * constructor gets the navigator from the pool and copies its startup timestamp. Every other
 * member forwards to it. Close and Dispose both hand it back through the pool's Release, after
 * which only StartupTimestamp is still usable.
 */
using Engine.Navigator.IxroRa;
using Engine.Navigator.IxroRa.Extensions;
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.Services;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Windows;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Engine.Navigator.IxroRa
{
	internal class IxroRaContentNavigator : IIxroRaNavigator, IContentNavigator, IDisposable
	{
		private readonly IxroRaConnectionString _connectionString;
		private readonly IIxroRaPool _pool;
		private IIxroRaNavigator _qv;

		public IxroRaContentNavigator(IxroRaConnectionString connectionString, System.Threading.CancellationToken cancellationToken, IIxroRaPool pool)
		{
			if (connectionString == null)
				throw new ArgumentNullException("connectionString");

			if (pool == null)
				throw new ArgumentNullException("pool");

			_connectionString = connectionString;
			_pool = pool;
			// The pool reuses a queued navigator for the same connection string when one exists.
			// Otherwise it creates one, and only that creation sees the token.
			_qv = _pool.GetIxroRa(connectionString, cancellationToken);

			// Copied once so it stays readable after the navigator is released.
			StartupTimestamp = _qv.StartupTimestamp;
		}

		public IxroRaContentNavigator(IxroRaConnectionString connectionString, IIxroRaPool pool)
			: this(connectionString, System.Threading.CancellationToken.None, pool)
		{

		}


		public DateTime OpenDocumentReloadTimestamp()
		{
			return _qv.OpenDocumentReloadTimestamp();
		}


		public DateTime OpenMetadataReloadTimestamp()
		{
			return _qv.OpenMetadataReloadTimestamp();
		}

		public DateTime LastDocumentReloadTimestamp()
		{
			return _qv.LastDocumentReloadTimestamp();
		}


		public DateTime LastMetadataReloadTimestamp()
		{
			return _qv.LastMetadataReloadTimestamp();
		}

		void IContentNavigator.Close()
		{
			Close();
		}

		/// <summary>
		/// Set only in the constructor.
		/// </summary>
		public DateTime StartupTimestamp { get; private set; }

		private void Close()
		{
			// Release swaps the field to null atomically, so a repeated Close or Dispose does
			// nothing.
			_pool.Release(ref _qv);
		}

		IFilterResponse IContentNavigator.Filter(IFilterRequest request)
		{
			return _qv.Filter(request);
		}

		IEnumerable<IContentResponse> IContentNavigator.Process(IEnumerable<IContentRequest> requests)
		{
			return _qv.Process(requests);
		}

		void IDisposable.Dispose()
		{
			Close();
		}


		IxroRaConnectionString IIxroRaNavigator.ConnectionString
		{
			get { return _qv.ConnectionString; }
		}


		IIxroRaDocument IIxroRaNavigator.Document
		{
			get { return _qv.Document; }
		}
	}
}
