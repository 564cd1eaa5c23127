/*
 * Builds a dollar-sign expansion "$(=name)" for a variable, quoting its name through the shared
 * helper's Default instance.
 */
using Garvovex.Engine;
using Engine.Navigator.SolriRex;

namespace Engine.Navigator.SelneTro.SDK
{
	public class SelneTroCommonHelper : GarvovexHelper<SelneTroCommonHelper>
	{

		public static string DollarExpansion(GenericVariable variable)
		{
			return "$(=" + GarvovexHelper<SelneTroCommonHelper>.Default.QuoteFieldAndVariableName(variable.Properties.Name) + ")";
		}

	}
}
