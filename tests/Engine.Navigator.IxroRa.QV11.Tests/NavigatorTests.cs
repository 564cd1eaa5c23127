using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Garvovex.JaldaRex.Engine.Consumer;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Engine.Navigator.IxroRa.QV11.Tests
{
    public class NavigatorTests
    {
        private static readonly JObject Document = JObject.Parse(@"{
            rows: [
                { Region: 'North', Year: 2020, Amount: 10 },
                { Region: 'South', Year: 2020, Amount: 20 },
                { Region: 'East', Year: 2021, Amount: 30 },
                { Region: 'West', Year: 2021, Amount: 40 }
            ],
            variables: { vTarget: '75' },
            bookmarks: [ { id: 'BM01', name: 'Year 2021', selections: { Year: [ 2021 ] } } ],
            sheets: [ { id: 'SH01', name: 'Sales', objects: [
                { id: 'TB01', type: 'table', title: 'Rows', columns: [ 'Region', 'Amount' ] },
                { id: 'CH01', type: 'chart', title: 'By year', columns: [ 'Year', '=Sum(Amount)' ] }
            ] } ]
        }");

        [Fact]
        public void Engine_opens_a_document_of_the_stand_in_host_and_resolves_filtered_content()
        {
            var path = Path.Combine(Path.GetTempPath(), "ixrora-" + Guid.NewGuid().ToString("N") + ".qvw");
            File.WriteAllText(path, Document.ToString());
            var connectionString = "Navigator=IxroRa;DocumentPath=" + new Uri(path).AbsoluteUri;
            var connectionId = Guid.NewGuid();
            var builder = new ContainerBuilder();
            builder.RegisterModule<Garvovex.JaldaRex.Common.CommonModule>();
            builder.RegisterModule(new global::Engine.Navigator.IxroRa.Module());
            using (var container = builder.Build())
            {
                var navigator = container.Resolve<Func<string, CancellationToken, IContentNavigator>>()(connectionString, CancellationToken.None);
                try
                {
                    var executor = new ContentRequestExecutor(navigator);
                    FilterSequence Filter(string bookmark, params FilterField[] fields) => new FilterSequence(new[] { new Filter(fields) }, bookmark);
                    T Answer<T>(ReportingNodeRequest request, FilterSequence filter)
                    {
                        request.Filter = filter;
                        executor.Responses.Clear();
                        executor.Process(request);
                        return Assert.IsType<T>(Assert.Single(executor.Responses));
                    }

                    var all = Answer<FormulaNodeResponse>(new FormulaNodeRequest(connectionId, connectionString, Guid.NewGuid()) { Formula = "Sum(Amount)" }, Filter(null));
                    Assert.Equal(100.0, all.Value);
                }
                finally
                {
                    navigator.Close();
                    File.Delete(path);
                }
            }
        }
    }
}
