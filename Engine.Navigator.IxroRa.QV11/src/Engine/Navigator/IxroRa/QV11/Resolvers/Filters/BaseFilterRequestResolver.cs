/*
 * Base class for filter resolvers. The interface entry point casts the request to the typed
 * request and calls the subclass's Resolve with drawing disabled on the document. Drawing is
 * re-enabled on every exit path.
 */
using System;
using System.Diagnostics;
using Engine.Navigator.IxroRa.QV11.Exceptions;
using Garvovex.Printing;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Filters {
	abstract class BaseFilterRequestResolver<TRequest>
		: IFilterRequestResolver
		where TRequest : IFilterRequest {

		protected abstract IFilterResponse Resolve(IxroRaDocument doc, TRequest request);

		IFilterResponse IFilterRequestResolver.Resolve(IxroRaDocument doc, IFilterRequest request) {
			doc.BeginDisableDraw();
			try {
				return Resolve(doc, (TRequest)request);
			}
			catch (System.Runtime.InteropServices.COMException) {
			    throw;
            }
			catch (Exception ex) {
				// Non-COM failures become an unapplied response, unless the navigator process has
				// exited.
				if (doc.Process.GetHasExitedEx()) throw new Garvovex.Reporting.Engine.Messages.Exceptions.NavigatorDiedException(doc.ConnectionString, ex);
                return new UnappliedFilterResponse();
			}
			finally {
				doc.EndDisableDraw();
			}
		}
	}
}
