/*
 * Round-trips request and response messages through Newtonsoft.Json with the settings used on the
 * wire. It also checks how DatasetNodeResponse merges optional values into its fields, and the
 * flat JSON form of CustomPropertyValue.
 */
using System;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Engine.Messages.UnifiedCache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Garvovex.Reporting.Engine.Messages.Tests
{
    public class MessageJsonTests
    {
        // The settings the messages are sent with (SerializationExtensions.ToJson).
        private static readonly JsonSerializerSettings Wire = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Objects,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects
        };

        /// <summary>
        /// The non-generic DeserializeObject builds the type named by $type and the result is cast
        /// afterwards, so T can be an interface.
        /// </summary>
        private static T RoundTrip<T>(object message) => (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(message, Wire), Wire);

        /// <summary>
        /// Holds a text and a numeric value; Equal against it after a round trip needs
        /// FilterSequence to compare by content.
        /// </summary>
        private static readonly FilterSequence Filter = new FilterSequence("bm").AddFilters(new Filter().AddFields(
            new FilterField("Country", Guid.NewGuid(), true, new[] { new FilterFieldValue("IT", FilterFieldValueType.Text), new FilterFieldValue(3) })));

        [Fact]
        public void A_request_arrives_as_sent()
        {
            var request = new CellNodeRequest("CH01", Guid.NewGuid(), "Navigator=IxroRa;DocumentPath=a.qvw", Guid.NewGuid()) { Row = 2, Column = 3, Priority = 7, Filter = Filter };

            var received = RoundTrip<IContentNodeRequest>(request);

            var cell = Assert.IsType<CellNodeRequest>(received);
            Assert.Equal(request.RequestId, cell.RequestId);
            Assert.Equal(request.ConnectionId, cell.ConnectionId);
            Assert.Equal(request.ExecutionId, cell.ExecutionId);
            Assert.Equal("Navigator=IxroRa;DocumentPath=a.qvw", cell.ConnectionString);
            // StatsCorrelationId is the type's full name, a dot and the object id "CH01".
            Assert.Equal(typeof(CellNodeRequest).FullName + ".CH01", cell.StatsCorrelationId);
            Assert.Equal(new[] { 2, 3, 7 }, new[] { cell.Row, cell.Column, cell.Priority });
            Assert.Equal(Filter, cell.Filter);
        }

        [Fact]
        public void A_dataset_answer_merges_its_rows_after_the_trip()
        {
            var request = new DatasetNodeRequest(Guid.NewGuid(), "cs", "TB01", 0, new[] { "LB01" }, Guid.NewGuid());
            var response = new DatasetNodeResponse(request)
            {
                DatasetFieldIds = new[] { "Country" },
                DatasetFieldValues = new[] { new[] { new FilterFieldValue("IT", FilterFieldValueType.Text) }, new[] { new FilterFieldValue("FR", FilterFieldValueType.Text) } },
                OptionalDatasetFieldNodeObjects = new[] { new DatasetNodeResponse.ObjectMap("LB01", "Sales") },
                OptionalFieldValues = new[] { new[] { new DescriptiveFilterFieldValue(10, "10 €") }, new[] { new DescriptiveFilterFieldValue(20, "20 €") } }
            };

            var received = RoundTrip<DatasetNodeResponse>(response);

            Assert.Equal(request.RequestId, received.RequestId);
            // FieldIds lists the dataset fields, then the second name of each optional object map:
            // Country, then Sales.
            Assert.Equal(new[] { "Country", "Sales" }, received.FieldIds);
            // Row 1 merges FR with the optional 20, which comes back as the double 20.0.
            Assert.Equal(new object[] { "FR", 20.0 }, new[] { received.FieldValues[1][0].Value, received.FieldValues[1][1].Value });
            Assert.Equal("20 €", received.OptionalFieldValues[1][0].DisplayValue);

            var mismatched = new DatasetNodeResponse(request)
            {
                DatasetFieldIds = response.DatasetFieldIds,
                DatasetFieldValues = response.DatasetFieldValues,
                OptionalDatasetFieldNodeObjects = response.OptionalDatasetFieldNodeObjects,
                OptionalFieldValues = new[] { new[] { new DescriptiveFilterFieldValue("only one row") } }
            };
            // One optional row against two dataset rows makes reading FieldIds throw.
            Assert.Throws<InvalidOperationException>(() => mismatched.FieldIds);
        }

        [Fact]
        public void A_dataset_answer_merges_optional_values_assigned_after_a_read()
        {
            var request = new DatasetNodeRequest(Guid.NewGuid(), "cs", "TB01", 0, new[] { "LB01" }, Guid.NewGuid());
            var response = new DatasetNodeResponse(request) { DatasetFieldIds = new[] { "Country" }, DatasetFieldValues = new[] { new[] { new FilterFieldValue("IT", FilterFieldValueType.Text) } } };
            // Read before any optional values are set, so only Country is listed.
            Assert.Equal(new[] { "Country" }, response.FieldIds);

            response.OptionalFieldValues = new[] { new[] { new DescriptiveFilterFieldValue(10, "10 €") } };
            response.OptionalDatasetFieldNodeObjects = new[] { new DatasetNodeResponse.ObjectMap("LB01", "Sales") };
            // Values assigned after that read show up, so the merge is not frozen by the earlier
            // read.
            Assert.Equal(new[] { "Country", "Sales" }, response.FieldIds);
            response.OptionalFieldValues = new[] { new[] { new DescriptiveFilterFieldValue(20, "20 €") } };
            // Assigning the optional values again replaces them in the merged rows.
            Assert.Equal(20.0, response.FieldValues[0][1].Value);
        }

        [Fact]
        public void A_failure_keeps_its_exception_and_filters()
        {
            var request = new SingleValueNodeRequest("V1", Guid.NewGuid(), "cs", Guid.NewGuid()) { Filter = Filter };
            var failure = new FailureContentNodeResponse(request, new InvalidOperationException("object V1 missing")) { ShouldRetry = false };

            var received = RoundTrip<IContentNodeResponse>(failure);

            var receivedFailure = Assert.IsType<FailureContentNodeResponse>(received);
            Assert.Equal(request.RequestId, receivedFailure.RequestId);
            // The exception's type and message survive the trip.
            Assert.Equal("object V1 missing", Assert.IsType<InvalidOperationException>(receivedFailure.Exception).Message);
            Assert.False(receivedFailure.ShouldRetry);
            // AppliedFilter equals the request's filter after the trip.
            Assert.Equal(Filter, receivedFailure.AppliedFilter);
        }

        [Fact]
        public void Custom_property_values_are_written_flat_and_read_back_typed()
        {
            // Written flat: Description plus a property named for the value's type, here Int, and
            // no String property.
            var written = JObject.Parse(JsonConvert.SerializeObject(CustomPropertyValue.New("Copies", 5)));
            Assert.Equal(new[] { "Copies", "5" }, new[] { (string)written["Description"], (string)written["Int"] });
            Assert.Null(written["String"]);
            // A null string writes no value property, so ValueType 3 is written to keep its type.
            Assert.Equal(3, (int)JObject.Parse(JsonConvert.SerializeObject(new CustomPropertyString((string)null)))["ValueType"]);

            // The type is chosen by which value property is present; ValueType 3 alone gives a
            // CustomPropertyString.
            var number = JsonConvert.DeserializeObject<CustomPropertyValue>("{\"Description\":\"Copies\",\"Int\":5}");
            var emptyString = JsonConvert.DeserializeObject<CustomPropertyValue>("{\"ValueType\":3}");
            var inList = JsonConvert.DeserializeObject<CustomPropertyValue[]>("[{\"Bool\":true},{\"Double\":1.5,\"Description\":\"Ratio\"}]");

            Assert.Equal(5, Assert.IsType<CustomPropertyInt>(number).Value);
            Assert.Equal("Copies", number.Description);
            Assert.Null(Assert.IsType<CustomPropertyString>(emptyString).Value);
            Assert.True(Assert.IsType<CustomPropertyBool>(inList[0]).Value);
            Assert.Equal(1.5, Assert.IsType<CustomPropertyDouble>(inList[1]).Value);
            // JSON with no value property and no ValueType cannot be typed and throws
            // InvalidCastException.
            Assert.Throws<InvalidCastException>(() => JsonConvert.DeserializeObject<CustomPropertyValue>("{\"Description\":\"untyped\"}"));
        }
    }
}
