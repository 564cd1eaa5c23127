/*
 * Exercises the IxroRa navigator's connection strings, its Autofac module wiring, and its static
 * format and path helpers. Each test builds its own container from modules and resolves factories
 * by type or by the "ixrora" name. Connection strings travel as text: a builder writes one, the
 * Func<string, ConnectionString> factory parses it back, and the assertions compare the parsed
 * parts and the several string formats. Invalid input must surface as an ArgumentException, or as
 * a resolution error that wraps one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using Autofac.Core;
using Garvovex.IxroRa11;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Diagnostics;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Xunit;

namespace Engine.Navigator.IxroRa.Tests
{
    public class ConnectionStringTests
    {
        /// <summary>
        /// Registers the JaldaRex common module and the unqualified CommonModule, and nothing else.
        /// Each test disposes the container it gets, so no resolved instance outlives its test.
        /// </summary>
        private static IContainer Build()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Garvovex.JaldaRex.Common.CommonModule>();
            builder.RegisterModule<CommonModule>();
            return builder.Build();
        }

        /// <summary>
        /// Resolves the registered string-to-ConnectionString factory and fails the test unless it
        /// produced the IxroRa subtype, so callers get the typed getters directly.
        /// </summary>
        private static IxroRaConnectionString Parse(IContainer container, string text)
        {
            return Assert.IsType<IxroRaConnectionString>(container.Resolve<Func<string, ConnectionString>>()(text));
        }

        [Fact]
        public void Local_builder_keeps_the_password_encrypted_and_each_format_writes_it_its_own_way()
        {
            using (var container = Build())
            {
                // The named builder takes its connection type as a typed parameter, and Local
                // yields the builder for local and server documents; the refusal test below shows
                // that leaving the parameter out fails.
                var builder = Assert.IsType<IxroRaConnectionString.LocalAndServerBuilder>(
                    container.ResolveNamed<ConnectionString.Builder>("ixrora", new TypedParameter(typeof(IxroRaConnectionType), IxroRaConnectionType.Local)));
                builder.DocumentPath = "file:///srv/docs/sales.qvw";
                builder.Username = "reporter";
                builder.Password = "s3cret";

                // The serialized text is what would be stored, so the checks below show that the
                // password leaves the builder only in encrypted form and that parsing restores it.
                var text = builder.GetConnectionString().ToString();
                var parsed = Parse(container, text);

                Assert.DoesNotContain("s3cret", text);
                Assert.Contains("EncryptedPassword=", text);
                Assert.Equal("ixrora", parsed.Navigator);
                Assert.Equal(IxroRaConnectionType.Local, parsed.GetConnectionType());
                Assert.Equal("s3cret", parsed.Password);
                // Each format treats the password its own way: the stored text carries
                // EncryptedPassword, the engine-side text carries the plain Password with no
                // encrypted key, and the logging text masks it as ****.
                Assert.Contains("Password=s3cret", parsed.ToString(ConnectionStringFormat.ForEngineSide));
                Assert.DoesNotContain("EncryptedPassword", parsed.ToString(ConnectionStringFormat.ForEngineSide));
                Assert.Contains("Password=****", parsed.ToString(ConnectionStringFormat.ForLogging));
            }
        }

        [Fact]
        public void Cluster_builder_packs_service_cluster_and_document_into_one_path()
        {
            using (var container = Build())
            {
                // The Cluster type yields ClusterBuilder, whose separate service URL, cluster id
                // and document path are merged into one DocumentPath.
                var builder = Assert.IsType<IxroRaConnectionString.ClusterBuilder>(
                    container.ResolveNamed<ConnectionString.Builder>("ixrora", new TypedParameter(typeof(IxroRaConnectionType), IxroRaConnectionType.Cluster)));
                builder.DocumentPath = "Sales/Q1.qvw";
                builder.ClusterId = "c1";
                builder.QmsUrl = new Uri("http://127.0.0.1:4799/QMS/Service");
                builder.Identity = @"DOM\user";

                var parsed = Parse(container, builder.GetConnectionString().ToString());

                // 4799 is the qms scheme's default port, so the path leaves it out.
                Assert.Equal("qms://127.0.0.1/c1/Sales/Q1.qvw", parsed.DocumentPath);
                Assert.Equal(IxroRaConnectionType.Cluster, parsed.GetConnectionType());
                // The getters split the packed path back apart: the QMS URL keeps its http scheme
                // and port 4799, and the cluster id and relative document come from the path
                // segments. A cluster string has no server URL, so asking for one throws
                // NotSupportedException.
                Assert.Equal(new Uri("http://127.0.0.1:4799/QMS/Service"), parsed.GetQmsUrl());
                Assert.Equal("c1", parsed.GetClusterId());
                Assert.Equal("Sales/Q1.qvw", parsed.GetDocumentPath());
                Assert.Throws<NotSupportedException>(() => parsed.GetServerUrl());
            }
        }

        [Fact]
        public void Cluster_builder_of_a_saved_string_keeps_its_parts_when_one_changes()
        {
            using (var container = Build())
            {
                // The saved string holds only the packed path and no QmsUrl key, yet GetBuilder
                // recognizes the qms scheme and hands back a cluster builder already split into
                // host, cluster and document.
                var saved = Parse(container, "Navigator=IxroRa;DocumentPath=qms://127.0.0.1/c1/Sales/Q1.qvw");
                var builder = Assert.IsType<IxroRaConnectionString.ClusterBuilder>(saved.GetBuilder());
                Assert.Equal("c1", builder.ClusterId);

                // Only the document part changes. Host and cluster c1 are kept, so the rewritten
                // path differs from the saved one in the file name alone.
                builder.DocumentPath = "Sales/Q2.qvw";

                Assert.Equal("qms://127.0.0.1/c1/Sales/Q2.qvw", Parse(container, builder.GetConnectionString().ToString()).DocumentPath);
            }
        }

        [Theory]
        [InlineData(@"Navigator=Other;DocumentPath=file:///srv/a.qvw")]
        [InlineData(@"Navigator=IxroRa")]
        [InlineData(@"Navigator=IxroRa;DocumentPath=relative.qvw")]
        [InlineData(@"Navigator=IxroRa;DocumentPath=http://127.0.0.1/a.qvw")]
        [InlineData(@"Navigator=IxroRa;DocumentPath=file:///srv/a.qvw;Identity=DOM\user")]
        [InlineData(@"Navigator=IxroRa;DocumentPath=qvp://127.0.0.1/a.qvw;Identity=user")]
        public void Invalid_connection_strings_are_refused(string text)
        {
            // Record.Exception returns null when nothing throws, and IsAssignableFrom fails on
            // null, so each row must throw ArgumentException or a subclass of it. The constructor
            // is called directly with its own cipher, outside any container.
            Assert.IsAssignableFrom<ArgumentException>(Record.Exception(() => new IxroRaConnectionString(text, new Garvovex.JaldaRex.Common.Utils.AESStringCipher("p"))));
        }

        [Fact]
        public void Builder_without_a_connection_type_is_refused()
        {
            using (var container = Build())
            {
                // Without the typed connection-type parameter the builder receives a null
                // argument. Autofac wraps that failure, so the innermost exception is checked
                // rather than the outer one.
                var error = Assert.ThrowsAny<DependencyResolutionException>(() => container.ResolveNamed<ConnectionString.Builder>("ixrora"));
                Assert.IsType<ArgumentNullException>(error.GetBaseException());
            }
        }

        [Fact]
        public void Server_string_rules_identity_groups_authentication_and_unique_id()
        {
            using (var container = Build())
            {
                const string text = @"Navigator=IxroRa;DocumentPath=qvp://127.0.0.1/Sales.qvw;Username=u;Identity=DOM\user";
                var server = Parse(container, text);
                var otherIdentity = Parse(container, text.Replace(@"DOM\user", @"DOM\other"));
                var otherDocument = Parse(container, text.Replace("Sales", "Stock"));

                // The server URL comes from the qvp path with port 4747 filled in and the document
                // name dropped, which leaves only the root.
                Assert.Equal(new Uri("qvp://127.0.0.1:4747/"), server.GetServerUrl());
                Assert.Throws<NotSupportedException>(() => server.GetQmsUrl());
                // Username and a domain-qualified Identity each set one flag, so both flags appear
                // in the result.
                Assert.Equal(IxroRaAutheticationType.userpass | IxroRaAutheticationType.userdomain, server.HasAuthentication());
                Assert.Equal(server.GetConnectionStringUniqueId(), otherIdentity.GetConnectionStringUniqueId());
                Assert.NotEqual(server.GetConnectionStringUniqueId(), otherDocument.GetConnectionStringUniqueId());

                // Groups are joined with | when written, and the default ToString output parses
                // back to the same two-element array with its order kept.
                server.OptionalIdentityGroups = new[] { "A", "B" };
                Assert.Contains("OptionalIdentityGroups=A|B", server.ToString(ConnectionStringFormat.ForLogging));
                Assert.Equal(new[] { "A", "B" }, Parse(container, server.ToString()).OptionalIdentityGroups);
            }
        }
    }

    public class ModuleTests
    {
        /// <summary>
        /// A local file document with no identity, shared by the navigator and diagnosis tests
        /// below.
        /// </summary>
        private const string Local = "Navigator=IxroRa;DocumentPath=file:///srv/docs/sales.qvw";

        /// <summary>
        /// Adds the Engine.Navigator module and an instance of the unqualified Module on top of the
        /// JaldaRex common module; every resolution in these tests goes through this container.
        /// </summary>
        private static IContainer Build()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Garvovex.JaldaRex.Common.CommonModule>();
            builder.RegisterModule<Engine.Navigator.Module>();
            builder.RegisterModule(new Module());
            return builder.Build();
        }

        [Fact]
        public void Scan_registers_the_version_adapters_beside_the_assembly_only()
        {
            using (var container = Build())
            {
                // Each entry pairs a lazily built factory Func with metadata naming the COM class
                // and global type of its adapter. Enumerating the collection builds no factory
                // until Value is read.
                var factories = container.Resolve<IEnumerable<Lazy<Func<IIxroRaNavigatorFactory>, IxroRaNavigatorMetadata>>>().ToArray();

                // The QV1210 assembly beside it holds no navigator, so it adds nothing.
                var factory = Assert.Single(factories);
                Assert.Equal(typeof(ApplicationClass), factory.Metadata.CoClassType);
                Assert.Equal(typeof(Global), factory.Metadata.GlobalType);
                // Value yields the Func, and calling that Func creates the factory.
                Assert.IsType<PlugInNavigatorFactory>(factory.Value());
            }
        }

        [Fact]
        public void Where_COM_and_the_registry_are_not_there_the_newest_adapter_opens_the_document()
        {
            using (var container = Build())
            {
                // Off Windows no running or installed host is searched: the adapter's interop
                // assembly stands for the host, and its factory opens the navigator.
                var navigator = container.Resolve<Func<string, IContentNavigator>>()(Local);
                // Clearing all selections on the freshly opened navigator shows that it answers.
                // Close is called explicitly, before the container is disposed.
                Assert.IsType<AppliedFilterResponse>(navigator.Filter(new ClearAllSelectionsRequest()));
                navigator.Close();

                var factory = container.ResolveNamed<IContentNavigatorFactory>("ixrora");
                // Resolving the named factory twice yields one instance, so its registration
                // shares that instance across resolutions in this container.
                Assert.Same(factory, container.ResolveNamed<IContentNavigatorFactory>("ixrora"));
            }
        }

        [Fact]
        public void Diagnosis_of_a_IxroRa_connection_goes_to_the_host_search_and_other_navigators_are_refused()
        {
            using (var container = Build())
            {
                var connectionString = container.Resolve<Func<string, ConnectionString>>()(Local);
                // The diagnoser factory is a delegate taking the parsed connection string.
                var diagnoser = container.Resolve<ConnectionStringDiagnoserFactory>()(connectionString);
                var log = new DiagnoseResponseMessage.EngineLog();

                Assert.IsType<IxroRaConnectionString>(connectionString);
                Assert.ThrowsAny<Exception>(() => diagnoser.PerformDiagnosis(connectionString, new DiagnoseRequestMessage(Guid.NewGuid(), Local), log, l => { }));
                // Any exception is accepted for the IxroRa string. A ConnectionString of another
                // subtype fails with InvalidCastException instead.
                Assert.Throws<InvalidCastException>(() => diagnoser.PerformDiagnosis(new OtherConnectionString(), new DiagnoseRequestMessage(Guid.NewGuid(), "Navigator=Other"), log, l => { }));
            }
        }

        /// <summary>
        /// Minimal ConnectionString subtype with a foreign navigator name, used only to reach the
        /// type check of the IxroRa diagnoser.
        /// </summary>
        private sealed class OtherConnectionString : ConnectionString
        {
            public OtherConnectionString() : base("Navigator=Other", true) { }
        }
    }

    public class FormatsAndPathsTests
    {
        /// <summary>
        /// Formats are joined in order, so each row fixes both the set and its order. Unknown
        /// yields an empty sequence, which joins to an empty string.
        /// </summary>
        [Theory]
        [InlineData(IxroRaObjectType.Unknown, "")]
        [InlineData(IxroRaObjectType.Tablebox, ".pdf .tiff .png .jpeg .bmp .gif .csv .skv .tab")]
        [InlineData(IxroRaObjectType.Mekkochart, ".pdf .tiff .png .jpeg .bmp .gif .csv .skv .tab")]
        [InlineData(IxroRaObjectType.Button, ".png .jpeg .bmp .gif")]
        [InlineData(IxroRaObjectType.Sheet, ".png .jpeg .bmp .gif")]
        [InlineData(IxroRaObjectType.Report, ".pdf .tiff")]
        [InlineData(IxroRaObjectType.Listbox, ".pdf .tiff .png .jpeg .bmp .gif")]
        public void Export_formats_follow_the_object_type(IxroRaObjectType type, string formats)
        {
            Assert.Equal(formats, string.Join(" ", IxroRaObjectsFormats.getSupportedFormatsFor(type)));
        }

        [Fact]
        public void Server_paths_keep_their_text_and_name_their_host()
        {
            // The qvp scheme is matched regardless of case.
            Assert.True(IxroRaPath.IsQvpPath("QVP://Srv/Sales.qvw"));
            Assert.Equal("srv", IxroRaPath.GetServerName("qvp://srv/Sales.qvw"));
            // A plain path has no host, so the name is null rather than an empty string.
            Assert.Null(IxroRaPath.GetServerName("/srv/Sales.qvw"));
            // Normalize lowercases a qvp path whole, host and file name alike. A bare file name is
            // first resolved against the current directory and then lowercased.
            Assert.Equal("qvp://srv/sales.qvw", IxroRaPath.Normalize("qvp://Srv/Sales.qvw"));
            Assert.Equal(Path.GetFullPath("Sales.qvw").ToLowerInvariant(), IxroRaPath.Normalize("Sales.qvw"));
        }
    }
}
