/*
 * Rejects every variable value request by throwing NotSupportedException, because the request
 * names no variable.
 */
using Garvovex.Printing;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Filters
{
	internal class ApplyVariableValueRequestResolver : BaseFilterRequestResolver<ApplyVariableValueRequest>
	{
		protected override IFilterResponse Resolve(IxroRaDocument doc, ApplyVariableValueRequest request)
		{
			throw new System.NotSupportedException("The variable value request names no variable.");
		}
	}
}
