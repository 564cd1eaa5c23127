/*
 * Builds ConnectionResolvers instances. The four shared collaborators are checked for null and
 * stored once in the constructor. Every Get call then pairs them with the per-connection values it
 * receives: engine id, connection id, connection string, initial buffer size, allocation map
 * timestamp and token manager. No other state is kept, so Get can be called repeatedly and each
 * call returns a new, independent object.
 */
namespace Garvovex.JaldaRex.Engine.Consumer
{
	using System;
	
	using Common.Messages;

	public class ConnectionResolversFactory : IConnectionResolversFactory
	{
		private readonly IEngineResponseDispatcher _responseDispatcher;
		private readonly IContentResolutionRabbitTopology _contentResolutionRabbitTopology;
		private readonly IRequestBufferFactory _requestBufferFactory;
		private readonly IContentResolverFactory _contentResolverFactory;

		/// <summary>
		/// All four dependencies are rejected when null, so Get never has to check them.
		/// </summary>
		public ConnectionResolversFactory(
			IEngineResponseDispatcher responseDispatcher,
			IContentResolutionRabbitTopology contentResolutionRabbitTopology,
			IRequestBufferFactory requestBufferFactory,
			IContentResolverFactory contentResolverFactory)
		{
			if (responseDispatcher == null)
			{
				throw new ArgumentNullException("responseDispatcher");
			}
			if (contentResolutionRabbitTopology == null)
			{
				throw new ArgumentNullException("contentResolutionRabbitTopology");
			}
			if (requestBufferFactory == null)
			{
				throw new ArgumentNullException("requestBufferFactory");
			}
			if (contentResolverFactory == null)
			{
				throw new ArgumentNullException("contentResolverFactory");
			}

			_responseDispatcher = responseDispatcher;
			_contentResolutionRabbitTopology = contentResolutionRabbitTopology;
			_requestBufferFactory = requestBufferFactory;
			_contentResolverFactory = contentResolverFactory;
		}

		/// <summary>
		/// The parameters are passed through without validation, and the stored collaborators are
		/// handed to each new instance as the same shared references.
		/// </summary>
		public IConnectionResolvers Get(Guid engineId, Guid connectionId, string connectionString, int initialBufferMaxSize, 
				DateTime allocationMapTimestamp, IResolverWorkingTokenManager resolverWorkingTokenManager)
		{
			return new ConnectionResolvers(engineId, connectionId, connectionString, initialBufferMaxSize, 
					allocationMapTimestamp, _responseDispatcher, _contentResolutionRabbitTopology, resolverWorkingTokenManager,
					_requestBufferFactory, _contentResolverFactory);
		}
	}
}
