/*
 * Declares an exception type whose constructors only pass an optional message and inner exception
 * to the base Exception.
 */
using System;

namespace Garvovex.JaldaRex.Engine.Consumer
{
	public class ConnectionResolversClosedException : Exception
	{
		public ConnectionResolversClosedException() {}

		public ConnectionResolversClosedException(string message) : base(message) { }

		/// <summary>
		/// Keeping the inner exception lets a caller see the failure that led to this one.
		/// </summary>
		public ConnectionResolversClosedException(string message, Exception inner) : base(message, inner) { }
	}
}
