/*
 * Holds the formula text FormulaNode sends; it derives straight from TemplateNodeSettings, not
 * from the object settings.
 */
namespace Garvovex.Reporting.Reports.Tree.Template.Settings
{
    public class FormulaNodeSettings : TemplateNodeSettings
    {
        private string _formula;

        public string Formula
        {
            get { return _formula; }
            set { _formula = value; }
        }
    }
}
