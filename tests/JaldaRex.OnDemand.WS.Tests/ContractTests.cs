/*
 * Checks the web service data contracts. Values are written and read back through
 * DataContractSerializer, their ToString output is compared with fixed strings, and messages that
 * lack required members must fail to deserialize.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using JaldaRex.OnDemand.WS;
using Xunit;

namespace JaldaRex.OnDemand.WS.Tests
{
    public class ContractTests
    {
        static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // Rewinding makes the read start at the written XML rather than at the end of the
                // stream.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        static T Read<T>(string xml)
        {
            // Parses the given XML text as a message of type T.
            using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
        }

        [Fact]
        public void ReportSettings_TravelsAsMessageAndPrintsNestedFilters()
        {
            var settings = RoundTrip(new ReportSettings
            {
                OutputFormat = "PDF",
                SavedFilters = new List<string> { "s1" },
                CustomFilters = new List<CustomFilter>
                {
                    new CustomFilter
                    {
                        ConnectionName = "c",
                        Selections = new List<FilterSelection>
                        {
                            new FilterSelection { FieldName = "f", FieldValues = new List<FieldValueEntry> { new FieldValueEntry { Value = "5", IsNumeric = true } } }
                        }
                    }
                }
            });

            // Lists print as bracketed, comma-separated items nested to any depth; the unset
            // RecipientName prints as nothing after its label, and the never-set
            // LinkedFieldFilters prints as [].
            Assert.Equal("[RecipientName: , OutputFormat: PDF, SavedFilters: [s1], CustomFilters: [[ConnectionName: c, Selections: [[FieldName: f, FieldValues: [[Value: 5, IsNumeric: True]]]]]], LinkedFieldFilters: []]", settings.ToString());
        }

        [Fact]
        public void MessageWithoutRequiredMember_IsRejected()
        {
            // The default data contract namespace built from the contract types' CLR namespace,
            // which the root elements must carry to be matched.
            var ns = "http://schemas.datacontract.org/2004/07/JaldaRex.OnDemand.WS";
            // The FilterSelection lacks FieldName and the FieldValueEntry lacks IsNumeric; each
            // omission is expected to throw SerializationException.
            Assert.Throws<SerializationException>(() => Read<FilterSelection>("<FilterSelection xmlns=\"" + ns + "\"><FieldValues/></FilterSelection>"));
            Assert.Throws<SerializationException>(() => Read<FieldValueEntry>("<FieldValueEntry xmlns=\"" + ns + "\"><Value>5</Value></FieldValueEntry>"));
        }

        [Fact]
        public void MissingListsAndContent_PrintAsEmpty()
        {
            // Freshly created objects whose lists were never set still print those lists as [].
            Assert.Equal("[RecipientNames: [], SavedFilters: [], CustomFilters: [], LinkedFieldFilters: []]", new TaskSettings().ToString());
            Assert.Equal("[ConnectionName: c, Selections: []]", new CustomFilter { ConnectionName = "c" }.ToString());
            Assert.Equal("ReportNames: []", new ReportSummary(null).ToString());
            // Content-Size reads 0 Bytes when no content has been set.
            Assert.Equal("[ReportName: r, Content-Size: 0 Bytes, Compressed: False]", new FileResponse { ReportName = "r" }.ToString());
            Assert.Equal("[FileName: , EntityName: x]", new EntityId { EntityName = "x" }.ToString());
        }
    }
}
