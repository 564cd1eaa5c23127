/*
 * Tests the SelneTro connection string and the navigator Module wiring. ConnectionStringTests
 * register CommonModule and resolve a named builder and a string parser from it. They check round
 * trips, rejected inputs and the unique id. ModuleTests build a container from Module alone, which
 * picks up the test plug-in factories from SensePlugIn.cs. They check that the navigator forwards
 * calls to the plug-in's navigator and that a failing open is wrapped in
 * InvalidConnectionException.
 */
using System;
using System.Threading;
using Autofac;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Xunit;

namespace Engine.Navigator.SelneTro.Tests
{
    public class ConnectionStringTests
    {
        /// <summary>
        /// Base string for the unique-id test, which changes it with Replace.
        /// </summary>
        private const string Valid = @"Navigator=SelneTro;ProxyUrl=https://127.0.0.1:4243/;AppId=0b0e9d5c-1f0a-4c6b-9d3e-2f5a7c9e1b11;Identity=DOM\user";

        [Fact]
        public void Builder_writes_a_string_that_parses_back_and_is_registered_under_selnetro()
        {
            var containerBuilder = new ContainerBuilder();
            containerBuilder.RegisterModule<CommonModule>();
            using (var container = containerBuilder.Build())
            {
                // The builder is registered under the lowercase name "selnetro".
                var builder = container.ResolveNamed<ConnectionString.Builder>("selnetro");
                var selneTro = Assert.IsType<SelneTroConnectionString.Builder>(builder);
                selneTro.ProxyUrl = new Uri("https://127.0.0.1:4243/");
                selneTro.AppId = "Sales";
                selneTro.Identity = @"DOM\user";

                var text = builder.GetConnectionString().ToString();
                // The Func resolved from the container parses any connection string text. Here the
                // result must be the SelneTro type.
                var parsed = Assert.IsType<SelneTroConnectionString>(container.Resolve<Func<string, ConnectionString>>()(text));

                // The Navigator value reads back as lowercase "selnetro".
                Assert.Equal("selnetro", parsed.Navigator);
                Assert.Equal("Sales", parsed.AppId);
                Assert.Equal(4243, parsed.ProxyUrl.Port);
                // Each resolve yields a new builder, so properties set on one do not carry over to
                // the next.
                Assert.NotSame(builder, container.ResolveNamed<ConnectionString.Builder>("selnetro"));
            }
        }

        /// <summary>
        /// The cases are a wrong Navigator, ProxyUrl missing, AppId missing, Identity missing, an
        /// Identity without a backslash, and a ProxyUrl that is not a URI. Assert.IsType checks the
        /// exact type, so ArgumentNullException and its base ArgumentException are told apart.
        /// </summary>
        [Theory]
        [InlineData(@"Navigator=IxroRa;ProxyUrl=https://h/;AppId=a;Identity=D\u", typeof(ArgumentException))]
        [InlineData(@"Navigator=SelneTro;AppId=a;Identity=D\u", typeof(ArgumentNullException))]
        [InlineData(@"Navigator=SelneTro;ProxyUrl=https://h/;Identity=D\u", typeof(ArgumentNullException))]
        [InlineData(@"Navigator=SelneTro;ProxyUrl=https://h/;AppId=a", typeof(ArgumentNullException))]
        [InlineData(@"Navigator=SelneTro;ProxyUrl=https://h/;AppId=a;Identity=user", typeof(ArgumentException))]
        [InlineData(@"Navigator=SelneTro;ProxyUrl=not a url;AppId=a;Identity=D\u", typeof(UriFormatException))]
        public void Invalid_parameters_are_refused(string connectionString, Type expected)
        {
            // Record.Exception returns null when nothing is thrown, and IsType then fails.
            Assert.IsType(expected, Record.Exception(() => new SelneTroConnectionString(connectionString)));
        }

        [Fact]
        public void Builder_with_a_missing_parameter_fails_when_building()
        {
            // AppId is never set. Setting the other properties succeeds, and the failure comes
            // only when the string is built.
            var builder = new SelneTroConnectionString.Builder { ProxyUrl = new Uri("https://h/"), Identity = @"D\u" };

            Assert.Throws<ArgumentNullException>(() => builder.GetConnectionString());
        }

        [Fact]
        public void Unique_id_leaves_out_the_identity_only()
        {
            var a = new SelneTroConnectionString(Valid);
            var b = new SelneTroConnectionString(Valid.Replace(@"DOM\user", @"DOM\other"));
            var c = new SelneTroConnectionString(Valid.Replace("AppId=0b0e", "AppId=1b0e"));

            // Only the Identity differs between a and b, so their ids match. Only the AppId
            // differs between a and c, so their ids differ.
            Assert.Equal(a.GetConnectionStringUniqueId(), b.GetConnectionStringUniqueId());
            Assert.NotEqual(a.GetConnectionStringUniqueId(), c.GetConnectionStringUniqueId());
            Assert.DoesNotContain("Identity", a.GetConnectionStringUniqueId());
        }
    }

    public class ModuleTests
    {
        /// <summary>
        /// Here AppId is a plain name. AppSenseNavigator builds its session token from it.
        /// </summary>
        private const string App = @"Navigator=SelneTro;ProxyUrl=https://127.0.0.1:4243/;AppId=Sales;Identity=DOM\user";

        /// <summary>
        /// Only Module is registered. The ISenseNavigatorFactory implementations come from the
        /// plug-in scan.
        /// </summary>
        private static IContainer Build()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new Module());
            return builder.Build();
        }

        [Fact]
        public void Engine_navigator_is_opened_through_the_plug_in_and_forwards_to_it()
        {
            using (var container = Build())
            {
                var navigator = container.Resolve<Func<string, CancellationToken, IContentNavigator>>()(App, CancellationToken.None);

                var selneTro = Assert.IsType<SelneTroContentNavigator>(navigator);
                var sense = Assert.IsType<AppSenseNavigator>(selneTro.SenseNavigator);
                // "np17-" + AppId proves that the test navigator received this connection string.
                Assert.Equal("np17-Sales", sense.GetSessionToken());

                Assert.IsType<AppliedFilterResponse>(navigator.Filter(new ApplyBookmarkRequest("B\\1")));
                // One null request goes in, and AppSenseNavigator returns one null response.
                Assert.Single(navigator.Process(new IContentRequest[] { null }));
                // January 2 is what AppSenseNavigator reports as its last document reload.
                Assert.Equal(new DateTime(2020, 1, 2), navigator.LastDocumentReloadTimestamp());
                // AppSenseNavigator reports January 4 here, but the navigator returns
                // DateTime.MinValue instead.
                Assert.Equal(DateTime.MinValue, navigator.LastMetadataReloadTimestamp());
                navigator.Close();
                // Only Filter, Process and Close reach the plug-in navigator, in the order they
                // were called.
                Assert.Equal(new[] { "Filter", "Process", "Close" }, sense.Calls);
            }
        }

        [Fact]
        public void Navigator_factory_opens_the_navigator_and_wraps_the_last_failure()
        {
            using (var container = Build())
            {
                var factory = container.ResolveNamed<IContentNavigatorFactory>("selnetro");
                // The named factory is one instance per container.
                Assert.Same(factory, container.ResolveNamed<IContentNavigatorFactory>("selnetro"));
                Assert.IsType<SelneTroContentNavigator>(factory.Get(App));

                // For AppId "unreachable", AppSenseNavigatorFactory throws TimeoutException. The
                // factory wraps it, and GetBaseException unwraps down to the innermost exception.
                var failure = Assert.Throws<InvalidConnectionException>(() => factory.Get(App.Replace("AppId=Sales", "AppId=unreachable")));
                Assert.IsType<TimeoutException>(failure.InnerException.GetBaseException());
            }
        }
    }
}
