/*
 * Template adapter for a formula. Instead of looking an object up by id, it asks the connected
 * data document to create a new formula. It then sets that formula's text from the template
 * settings.
 */
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Template;
using Garvovex.Reporting.Reports.Tree.Template.Settings;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
	internal class TemplateFormula : TemplateDataObjIEntity<
		FormulaNode,
		Garvovex.Reporting.Reports.Tree.Content.FormulaNode,
		FormulaNodeSettings,
		IDataFormula>,
		ITemplateFormula
	{
		public TemplateFormula(OfficeReport officeReport, TemplateNodeSettings templateNodeSettings, IDataApps dataApps)
			: this(officeReport, (FormulaNodeSettings)templateNodeSettings, dataApps) { }

		public TemplateFormula(OfficeReport officeReport, FormulaNodeSettings formulaNodeSettings, IDataApps dataApps)
			: base(officeReport, formulaNodeSettings, dataApps) { }

		public IDataSingleValue DataSingleValue
		{
			get { return DataI; }
		}

		public string FormulaText
		{
			get { return TemplateNodeSettings.Formula; }
			set { throw new System.NotImplementedException(); }
		}

		/// <summary>
		/// Returns null when the document cannot create formulas; each call creates a new formula
		/// object, which DataI keeps only while the report is producing.
		/// </summary>
		protected override IDataFormula RetrieveDataI()
		{
			var dataDocFormula = GetDataDoc().UnknownAs<IDataDocFormula>();
			if (dataDocFormula == null) return null;

			var dataFormula = dataDocFormula.CreateFormula();
			dataFormula.Formula = FormulaText;

			return dataFormula;
		}
	}
}
