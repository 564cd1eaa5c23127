using Garvovex.Printing;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Filters
{
	/// <summary>
	/// No Resolve override, so this request type falls through to whatever the base resolver does
	/// by default.
	/// </summary>
	internal class ApplyVoidRequestResolver : BaseFilterRequestResolver<ApplyVoidRequest>
	{
		/// <summary>
		/// There is nothing to apply, so the current selections stand as applied.
		/// </summary>
		protected override IFilterResponse Resolve(IxroRaDocument doc, ApplyVoidRequest request)
		{
			return new AppliedFilterResponse();
		}
	}
}
