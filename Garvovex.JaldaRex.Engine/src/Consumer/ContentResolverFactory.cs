namespace Garvovex.JaldaRex.Engine.Consumer
{
	using System;
	using System.Threading;

	using Printing;

	/// <summary>
	/// The ContentResolverFactory class.
	/// </summary>
	public class ContentResolverFactory : IContentResolverFactory
	{
		private readonly Func<string, CancellationToken, IContentNavigator> _navigatorFactory;
		private readonly IEngineResponseDispatcher _responseDispatcher;
		private readonly Options _options;

		/// <summary>
		/// Initializes a new instance of the ContentResolverFactory class.
		/// </summary>
		/// <param name="options">
		/// The command line arguments.
		/// </param>
		/// <param name="navigatorFactory">
		/// The navigator factory to use when building the resolver.
		/// </param>
		/// <param name="responseDispatcher">
		/// The response dispatcher to be used by the resolver.
		/// </param>
		public ContentResolverFactory(
			Options options,
			Func<string, CancellationToken, IContentNavigator> navigatorFactory, 
			IEngineResponseDispatcher responseDispatcher)
		{
			_options = options;
			_navigatorFactory = navigatorFactory;
			_responseDispatcher = responseDispatcher;
		}

		/// <summary>
		/// Gets the IContentResolver for a given connection.
		/// </summary>
		/// <param name="engineId">
		/// The engine id
		/// </param>
		/// <param name="connectionString">
		/// The connection string for the navigator.
		/// </param>
		/// <param name="buffer">
		/// The content request buffer.
		/// </param>
		/// <param name="initialMaxBatchSize">
		/// The initial request batch size to be used.
		/// </param>
		public IContentResolver Get(Guid engineId, string connectionString, 
			IRequestBuffer buffer, int initialMaxBatchSize, CancellationToken cancToken)
		{
			// A failure here means no resolver is created, so ContentResolver.Close never runs for
			// it.
			IContentNavigator navigator;

			try
			{
				navigator = _navigatorFactory(connectionString, cancToken);
			}
			catch (Exception e)
			{
				// Rethrows the inner exception in place of the wrapper where RethrowInnerException
				// does so; the plain throw keeps the compiler's path analysis satisfied.
				e.RethrowInnerException(true);
				throw;
			}

			// Options, dispatcher and the null checks on them are left to the ContentResolver
			// constructor.
			return new ContentResolver(_options, engineId, connectionString, navigator, _responseDispatcher, buffer, initialMaxBatchSize);
		}
	}
}
