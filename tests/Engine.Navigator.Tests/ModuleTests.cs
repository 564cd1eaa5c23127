/*
 * Checks the navigator module's Autofac registrations. A connection-string text is parsed into the
 * ConnectionString registered under the name its Navigator value gives, and the diagnoser factory
 * then picks the diagnoser registered under that same name. The test registers a "document" pair
 * by name, and "Navigator=Document" has to reach it. An unknown navigator name or a missing
 * Navigator key must fail parsing.
 */
using System;
using Autofac;
using Autofac.Core.Registration;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Diagnostics;
using Xunit;

namespace Engine.Navigator.Tests
{
    public class ModuleTests
    {
        public sealed class DocumentConnectionString : ConnectionString
        {
            public DocumentConnectionString(string connectionString) : base(connectionString, true) { }
        }

        public sealed class DocumentDiagnoser : IConnectionStringDiagnoser
        {
            /// <summary>
            /// Keeps the instance Autofac injects, so the test can check it is the very object the
            /// factory was given.
            /// </summary>
            public DocumentDiagnoser(DocumentConnectionString connectionString) { ConnectionString = connectionString; }

            public DocumentConnectionString ConnectionString { get; }

            /// <summary>
            /// Deliberately empty: only which type is chosen and which value is injected are
            /// checked.
            /// </summary>
            public void PerformDiagnosis(ConnectionString connectionString, DiagnoseRequestMessage requestMessage, DiagnoseResponseMessage.EngineLog log, Action<DiagnoseResponseMessage.EngineLog> sendResponse) { }
        }

        private static IContainer Build()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Module>();
            // Both test types are registered under the same name, "document", which the navigator
            // value of the parsed text must select.
            builder.RegisterType<DocumentConnectionString>().Named<ConnectionString>("document");
            builder.RegisterType<DocumentDiagnoser>().Named<IConnectionStringDiagnoser>("document");
            return builder.Build();
        }

        [Fact]
        public void Diagnoser_is_chosen_by_the_navigator_of_the_parsed_connection_string()
        {
            using (var container = Build())
            {
                // Parsing goes through the Func<string, ConnectionString> the module exposes, not
                // through a constructor.
                var connectionString = container.Resolve<Func<string, ConnectionString>>()("Navigator=Document;DocumentPath=a.qvw");
                var diagnoser = container.Resolve<ConnectionStringDiagnoserFactory>()(connectionString);

                Assert.IsType<DocumentConnectionString>(connectionString);
                // The diagnoser receives the same parsed instance passed to the factory, not a
                // newly resolved connection string.
                Assert.Same(connectionString, Assert.IsType<DocumentDiagnoser>(diagnoser).ConnectionString);
            }
        }

        [Fact]
        public void Unknown_or_missing_navigator_is_refused()
        {
            using (var container = Build())
            {
                var parse = container.Resolve<Func<string, ConnectionString>>();

                var unknown = Assert.ThrowsAny<Exception>(() => parse("Navigator=Other;DocumentPath=a.qvw"));
                // An unknown navigator fails the named lookup; the registration error surfaces as
                // the inner exception of whatever is thrown.
                Assert.IsType<ComponentNotRegisteredException>(unknown.InnerException);
                var missing = Assert.ThrowsAny<Exception>(() => parse("DocumentPath=a.qvw"));
                // With no Navigator key, the innermost cause is an ArgumentException rather than a
                // registration failure.
                Assert.IsType<ArgumentException>(missing.GetBaseException());
            }
        }
    }
}
