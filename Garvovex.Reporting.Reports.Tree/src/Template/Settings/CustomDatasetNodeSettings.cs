/*
 * Compares custom dataset node settings: beyond the base property comparison, two settings match
 * only when every dataset field child of this node finds exactly one counterpart among the other
 * node's children. The settings do not hold their children, so the children are found by scanning
 * the all-settings arrays from the callers for DatasetFieldNodeSettings whose TemplateParentId
 * equals the node's TemplateId.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using Garvovex.Reporting.Reports.Tree.Template;
using System.Linq;

namespace Garvovex.Reporting.Reports.Tree.Template.Settings
{
    public class CustomDatasetNodeSettings : TemplateNodeSettings
    {
        protected override bool InnerEquals(TemplateNodeSettings otherSettings, bool checkForSameSettingsInstead, Func<TemplateNodeSettings[]> getThisAllSettings, Func<TemplateNodeSettings[]> getOtherAllSettings)
        {
            // The base check throws on null and rejects a different runtime type, so the cast of
            // otherSettings below cannot fail.
            if (!base.InnerEquals(otherSettings, checkForSameSettingsInstead, getThisAllSettings, getOtherAllSettings))
                return false;
            if (ReferenceEquals(this, otherSettings))
                return true;

            // Each child is replaced by the first sibling with the same output, and Distinct then
            // drops repeats; for example, three children where two give the same output reduce to
            // two entries.
            Func<TemplateNodeSettings[], CustomDatasetNodeSettings, DatasetFieldNodeSettings[]> getDatasetFieldNodeSettings = (settings, node) => settings.OfType<DatasetFieldNodeSettings>()
                    .Where(fns => fns.TemplateParentId == node.TemplateId)
                    .Select(fns => settings.OfType<DatasetFieldNodeSettings>().First(ifns => ifns.TemplateParentId == node.TemplateId && ifns.IsSameSettings(fns)))
                    .Distinct()
                    .ToArray();

            var thisChildren = getDatasetFieldNodeSettings(getThisAllSettings(), this).OrderBy(c => c.ObjectId);
            var otherChildren = getDatasetFieldNodeSettings(getOtherAllSettings(), (CustomDatasetNodeSettings)otherSettings).OrderBy(c => c.ObjectId);

            // Each child here plus its matches must count exactly 2, meaning one match; zero or
            // two matches fail, and no children passes. The same-output mode matches with
            // IsSameSettings, otherwise with Equals.
            var binds = checkForSameSettingsInstead ? thisChildren
                .Select<DatasetFieldNodeSettings, IEnumerable<DatasetFieldNodeSettings>>(tc => new[] { tc }.Concat(otherChildren.Where(tc.IsSameSettings)))
                .All(bind => bind.Count() == 2) : thisChildren
                .Select<DatasetFieldNodeSettings, IEnumerable<DatasetFieldNodeSettings>>(tc => new[] { tc }.Concat(otherChildren.Where(oc => tc.Equals(oc))))
                .All(bind => bind.Count() == 2);
            return binds;
        }
    }
}
