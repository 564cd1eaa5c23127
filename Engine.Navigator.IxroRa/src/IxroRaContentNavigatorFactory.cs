/*
 * Builds content navigators from a connection string through an injected delegate. Any failure
 * becomes an InvalidConnectionException holding the connection string and the original exception.
 */
using System;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Exceptions;

namespace Engine.Navigator.IxroRa
{
	internal class IxroRaContentNavigatorFactory : IContentNavigatorFactory
	{
		private readonly Func<string, IContentNavigator> _ixroRaContentNavigatorFactory;

		public IxroRaContentNavigatorFactory(Func<string, IContentNavigator> ixroRaContentNavigatorFactory)
		{
			_ixroRaContentNavigatorFactory = ixroRaContentNavigatorFactory;
		}

		public IContentNavigator Get(string connectionString)
		{
			try
			{
				// The delegate runs on every call, so each Get yields whatever the delegate
				// builds, with no caching here.
				return _ixroRaContentNavigatorFactory(connectionString);
			}
			catch (Exception ex)
			{
				throw new InvalidConnectionException(connectionString, ex);
			}
		}
	}
}
