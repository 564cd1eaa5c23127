/*
 * Pins the parsing and formatting rules of the ConnectionString base class through a small
 * subclass that adds typed getters and a builder. Text is split into key/value pairs whose keys
 * ignore case and whose values may be quoted, and it is written back in several formats. The tests
 * check format round trips, duplicate and blank pairs, malformed input, the required navigator,
 * order-independent unique ids, identity validity and the builder's output.
 */
using System;
using Xunit;

namespace Garvovex.Printing.Tests
{
    public class ConnectionStringTests
    {
        /// <summary>
        /// The one-argument constructor always checks validity; the two-argument one lets a test
        /// switch checking off. Port falls back to 4747 when no Port pair is present.
        /// </summary>
        private sealed class DocumentConnectionString : ConnectionString
        {
            public DocumentConnectionString(string connectionString) : base(connectionString, true) { }

            public DocumentConnectionString(string connectionString, bool checkValidity) : base(connectionString, checkValidity) { }

            public string DocumentPath => Get<string>("DocumentPath");

            public Uri ProxyUrl => Get<Uri>("ProxyUrl");

            public int Port => Get("Port", 4747);

            public sealed class Builder : Builder<DocumentConnectionString>
            {
                /// <summary>
                /// The builder starts from an unchecked instance holding only Navigator, so
                /// settings can be added first; GetConnectionString then re-parses the final text
                /// with checking on.
                /// </summary>
                public Builder() : base(new DocumentConnectionString("Navigator=Document", false)) { }

                public string DocumentPath { set { ConnectionString.Set("DocumentPath", value); } }

                protected override DocumentConnectionString GetConnectionString(string connectionString) => new DocumentConnectionString(connectionString);
            }
        }

        /// <summary>
        /// The DocumentPath value is quoted because it holds ';', '=' and a space, and its inner
        /// quotes are doubled; parsed, it becomes C:\Reports\a;b=c "x".qvw. Empty is a pair with an
        /// empty quoted value.
        /// </summary>
        private const string Text = "Navigator=Document;DocumentPath=\"C:\\Reports\\a;b=c \"\"x\"\".qvw\";Identity=DOM\\user;ProxyUrl=https://proxy:4243/app;Empty=\"\"";

        [Theory]
        [InlineData(ConnectionStringFormat.ForEngineSide)]
        [InlineData(ConnectionStringFormat.Intermediate)]
        [InlineData(ConnectionStringFormat.ForLogging)]
        public void Formats_parse_back_to_the_same_parameters(ConnectionStringFormat format)
        {
            var connectionString = new DocumentConnectionString(Text);

            // Every format must parse back to the same parameters and print identically again, so
            // each format is stable after one round trip.
            var back = new DocumentConnectionString(connectionString.ToString(format));

            // Navigator comes back lower-cased, and Port, absent from Text, falls back to 4747.
            Assert.Equal("document", back.Navigator);
            Assert.Equal("C:\\Reports\\a;b=c \"x\".qvw", back.DocumentPath);
            Assert.Equal("DOM\\user", back.Identity);
            Assert.Equal(new Uri("https://proxy:4243/app"), back.ProxyUrl);
            Assert.Equal(4747, back.Port);
            Assert.Equal(connectionString.ToString(format), back.ToString(format));
        }

        [Fact]
        public void Keys_ignore_case_and_a_later_pair_wins()
        {
            // Spaces around keys and values are trimmed and the empty ";;" segment is skipped; the
            // later DocumentPath value wins but keeps the first key's casing and position, giving
            // documentpath=b.qvw in the printed text.
            var connectionString = new DocumentConnectionString(" navigator = Document ; documentpath=a.qvw;DocumentPath=b.qvw;; Port=10");

            Assert.Equal("b.qvw", connectionString.DocumentPath);
            Assert.Equal(10, connectionString.Port);
            Assert.Equal("navigator=Document;documentpath=b.qvw;Port=10", connectionString.ToString());
        }

        [Theory]
        [InlineData("Navigator")]
        [InlineData("Navigator=Document;=x")]
        [InlineData("Navigator=Document;DocumentPath=\"a.qvw")]
        [InlineData("Navigator=Document;DocumentPath=\"a\"b")]
        public void Malformed_text_is_refused(string text)
        {
            // The cases are a key with no '=', an empty key, an unclosed quote, and text after a
            // closing quote.
            Assert.Throws<FormatException>(() => new DocumentConnectionString(text));
        }

        [Fact]
        public void A_navigator_is_required_unless_checking_is_off()
        {
            // With checking on, a missing Navigator raises ArgumentNullException rather than
            // FormatException.
            Assert.Throws<ArgumentNullException>(() => new DocumentConnectionString("DocumentPath=a.qvw"));
            Assert.Null(new DocumentConnectionString("DocumentPath=a.qvw", false).Navigator);
        }

        [Fact]
        public void Unique_id_does_not_depend_on_parameter_order()
        {
            // The same three pairs in a different order must give the same id, while a different
            // DocumentPath must give a different one.
            var a = new DocumentConnectionString("Navigator=Document;DocumentPath=a.qvw;Identity=D\\u");
            var b = new DocumentConnectionString("Identity=D\\u;DocumentPath=a.qvw;Navigator=Document");

            Assert.Equal(a.GetConnectionStringUniqueId(), b.GetConnectionStringUniqueId());
            Assert.NotEqual(a.GetConnectionStringUniqueId(), new DocumentConnectionString("Navigator=Document;DocumentPath=b.qvw").GetConnectionStringUniqueId());
        }

        [Theory]
        [InlineData("DOMAIN\\user", true)]
        [InlineData("user", false)]
        [InlineData("DOMAIN\\", false)]
        [InlineData("A\\B\\C", false)]
        [InlineData("", false)]
        public void Identity_is_domain_and_user(string identity, bool valid)
        {
            // Valid only as exactly one backslash between a non-empty domain and a non-empty user.
            Assert.Equal(valid, ConnectionString.IsValidIdentity(identity));
        }

        [Fact]
        public void Builder_makes_a_checked_connection_string()
        {
            // The path holds ';', so the built text must quote it, and the parsed-back value loses
            // the quotes again.
            var builder = new DocumentConnectionString.Builder { DocumentPath = "x;y.qvw", Identity = "D\\u" };

            var connectionString = builder.GetConnectionString();

            Assert.Equal("document", builder.Navigator);
            Assert.Equal("Navigator=Document;DocumentPath=\"x;y.qvw\";Identity=D\\u", connectionString.ToString());
            Assert.Equal("x;y.qvw", connectionString.DocumentPath);
        }
    }
}
