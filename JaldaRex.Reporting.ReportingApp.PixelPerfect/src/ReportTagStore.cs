/*
 * Indexes report tags by data member so that tags built from the template can find one another,
 * and records per tag type whether lookups are keyed under the parent group. That type table is
 * static and is filled when tag classes call RegisterTagInfo from their static constructors.
 */
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    class ReportTagStore
    {
        private readonly Dictionary<string, ReportTag> tagStore = new Dictionary<string, ReportTag>();
        private static readonly Dictionary<Type, bool> bindUnderParents = new Dictionary<Type, bool>();

        static ReportTagStore()
        {
            // Runs the static constructor of every concrete IReportTagTemplateEntity type in this
            // assembly, so bindUnderParents is filled before any lookup.
            var types = typeof(ReportTagStore).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && typeof(IReportTagTemplateEntity).IsAssignableFrom(t));

            foreach (var t in types)
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        }

        public static void RegisterTagInfo<RT>(bool bindUnderParent) where RT : IReportTagTemplateEntity
        {
            bindUnderParents[typeof(RT)] = bindUnderParent;
        }

        public ReportTag GetTag(string dataMember)
        {
            ReportTag tag;
            if (tagStore.TryGetValue(dataMember, out tag))
                return tag;

            return null;
        }

        public T GetTag<T>(string fullDataMember) where T : ReportTag
        {
            return (T)GetTag(fullDataMember);
        }

        public T GetTag<T>(ReportTagGroup parent, string dataMember) where T : ReportTag
        {
            bool bindUnderParent;
            if (bindUnderParents.TryGetValue(typeof(T), out bindUnderParent))
            {
                if (bindUnderParent)
                {
                    var parentIDs = Utils.StringToIDs(parent.DataMember);
                    var childIDs = Utils.StringToIDs(dataMember);
                    // Parent IDs come first, and child IDs already in the parent are dropped.
                    // Example: parent "Orders" with child "Orders.Items" or with child "Items"
                    // gives "Orders.Items" in both cases.
                    dataMember = Utils.IDsToString(parentIDs, childIDs.Except(parentIDs));
                }
            }

            return (T)GetTag(dataMember);
        }

        public void AddTag(ReportTag tag)
        {
            // A later tag with the same key replaces the earlier one; datasets can also be found
            // by their template entity name.
            tagStore[tag.DataMember] = tag;
            if (tag is ReportTagDataset)
                tagStore[(tag as ReportTagDataset).TemplateEntity.Name] = tag;
        }
    }
}
