/*
 * Column settings that add format options and make equality depend on the owning table. Two column
 * settings match only if the base comparison passes and the TableNodeSettings whose TemplateId
 * equals each column's TemplateParentId also match.
 */
using System;
using System.Linq;
using Autofac;
using Autofac.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Common;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;

namespace Garvovex.Reporting.Reports.Tree.Template.Settings
{
    public class ColumnNodeSettings : TemplateContainedNodeSettings
    {
        private bool _keepSourceFormats;
        private string _format;

        protected override bool InnerEquals(TemplateNodeSettings otherSettings, bool checkForSameSettingsInstead, Func<TemplateNodeSettings[]> getThisAllSettings, Func<TemplateNodeSettings[]> getOtherAllSettings)
        {
            if (!base.InnerEquals(otherSettings, checkForSameSettingsInstead, getThisAllSettings, getOtherAllSettings)) return false;
            // The same instance returns true and skips the table lookup.
            if (ReferenceEquals(this, otherSettings)) return true;

            // First throws InvalidOperationException when no TableNodeSettings in the array has a
            // TemplateId equal to the column's TemplateParentId, so both arrays must contain each
            // column's parent table.
            Func<TemplateNodeSettings[], ColumnNodeSettings, TableNodeSettings> getParentTableNodeSettings =
            (settings, node) =>
                settings.OfType<TableNodeSettings>().First(fns => fns.TemplateId == node.TemplateParentId);

            var thisParentTableNodeSettings = getParentTableNodeSettings(getThisAllSettings(), this);
            // otherSettings is cast to ColumnNodeSettings; a non-null object of another type
            // throws InvalidCastException.
            var otherTableNodeSettings = getParentTableNodeSettings(getOtherAllSettings(), (ColumnNodeSettings) otherSettings);

            return checkForSameSettingsInstead ? thisParentTableNodeSettings.IsSameSettings(otherTableNodeSettings) : thisParentTableNodeSettings.Equals(otherTableNodeSettings);
        }

        public bool KeepSourceFormats
        {
            get { return _keepSourceFormats; }
            set { _keepSourceFormats = value; }
        }

        public string Format
        {
            get { return _format; }
            set { _format = value; }
        }
    }
}
