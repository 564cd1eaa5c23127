/*
 * Wraps a field name of a SenseApp. The partial object id is the raw name, and the expression id
 * is that name quoted by SelneTroHelper.QuoteFieldAndVariableName, recomputed on each access.
 */
using Engine.Navigator.SelneTro.SDK.Expressions;
using Engine.Navigator.SolriRex;

namespace Engine.Navigator.SelneTro.SDK
{
	public class SelneTroField : IGarvovexField<SelneTroExpressions, SenseApp, SelneTroField>
	{
		private readonly SenseApp _app;
		private readonly string _fieldName;

		public SelneTroField(SenseApp app, string fieldName)
		{
			_app = app;
			_fieldName = fieldName;
		}


		public SenseApp Document => _app;


		public string PartialIxroRaObjectId
		{
			get
			{
				return _fieldName;
			}
		}

		public string IxroRaExpressionId
		{
			get
			{
				return SelneTroHelper.QuoteFieldAndVariableName(PartialIxroRaObjectId);
			}
		}
	}
}
