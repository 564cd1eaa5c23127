/*
 * Checks command-line parsing into Options and the string cipher that CommonModule registers.
 * Parse switches off the help writer, so bad input comes back as a NotParsed result with typed
 * errors instead of printed text. Each options test casts the result to Parsed or NotParsed, so an
 * unexpected outcome fails at the cast. The cipher tests resolve the cipher from an Autofac
 * container and check four things: round trips, output that differs between calls, rejection of
 * another passphrase, and rejection of damaged or non-base64 text.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Autofac;
using CommandLine;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Messaging.RabbitMQClient;
using Garvovex.JaldaRex.Common.Utils;
using Xunit;

namespace Garvovex.JaldaRex.Common.Tests
{
    public class OptionsTests
    {
        private static ParserResult<Options> Parse(params string[] args)
        {
            // With HelpWriter set to null the parser prints nothing, and errors are only read from
            // the returned result.
            return new Parser(s => s.HelpWriter = null).ParseArguments<Options>(args);
        }

        [Fact]
        public void NoArguments_GiveTheDefaults()
        {
            // The cast throws InvalidCastException if parsing failed, so a refused empty command
            // line fails the test here.
            var options = ((Parsed<Options>)Parse()).Value;

            Assert.Equal("localhost", options.PgHost);
            Assert.Equal(4992, options.PgPort);
            Assert.Equal("jaldarex", options.PgDatabase);
            Assert.Equal("postgres", options.PgUsername);
            Assert.Equal("s3cr3t", options.PgPassword);
            Assert.Equal(4242, options.QrsPort);
            Assert.Equal(30d, options.ExecutionsDaysToKeep);
            Assert.Equal(3, options.SchedulerTaskMaxRetryDefault);
            Assert.False(options.ReportTitleValidationOff);
            // The expected folder is built with the same ExpandEnvironmentVariables call, so the
            // test holds whatever that variable holds on the machine.
            Assert.Equal(Environment.ExpandEnvironmentVariables("%PROGRAMDATA%\\JaldaRex"), options.RootFolderPath);
        }

        [Fact]
        public void GivenValues_AreTaken_AndTheRootFolderIsUnquotedAndExpanded()
        {
            var home = Environment.GetEnvironmentVariable("HOME") ?? "/root";
            // The root folder value carries literal double quotes, so the check below shows they
            // are stripped before %HOME% is expanded: with HOME set to /home/u, the argument
            // becomes /home/u/store.
            var options = ((Parsed<Options>)Parse("--pg-port", "5432", "--pg-username", "jr", "--executions-dtk", "1.5",
                "--report-title-validation-off", "--filestorage-rootfolderpath", "\"%HOME%/store\"")).Value;

            Assert.Equal(5432, options.PgPort);
            Assert.Equal("jr", options.PgUsername);
            // A value of 1.5 shows that the days-to-keep option accepts fractions.
            Assert.Equal(1.5d, options.ExecutionsDaysToKeep);
            Assert.True(options.ReportTitleValidationOff);
            Assert.Equal(home + "/store", options.RootFolderPath);
        }

        [Fact]
        public void BadValuesAndUnknownOptions_AreRefused()
        {
            // A port that is not a number must come back as NotParsed with a
            // BadFormatConversionError.
            var notANumber = (NotParsed<Options>)Parse("--pg-port", "abc");
            Assert.Contains(notANumber.Errors, e => e.Tag == ErrorType.BadFormatConversionError);

            // An unknown switch is refused as a whole and is not ignored.
            var unknown = (NotParsed<Options>)Parse("--no-such-option");
            Assert.Contains(unknown.Errors, e => e.Tag == ErrorType.UnknownOptionError);
        }
    }

    public class CipherTests
    {
        [Fact]
        public void CommonModuleCipher_RoundTrips_AndServesTheIxroRaNavigatorToo()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<CommonModule>();
            using (var container = builder.Build())
            {
                var cipher = container.Resolve<IStringCipher>();
                // Assert.Same shows that the module serves one object for both cipher interfaces
                // in a container.
                Assert.Same(cipher, container.Resolve<global::Engine.Navigator.IxroRa.IIxroRaStringCipher>());

                // Non-ASCII characters check that the text encoding survives the round trip.
                var first = cipher.Encrypt("pässword €1");
                var second = cipher.Encrypt("pässword €1");

                // Equal plaintexts encrypt to different texts, yet each of them decrypts back to
                // the plaintext.
                Assert.NotEqual(first, second);
                Assert.Equal("pässword €1", cipher.Decrypt(first));
                Assert.Equal("pässword €1", cipher.Decrypt(second));
                // An empty string must round-trip as well, not fail or come back null.
                Assert.Equal(string.Empty, cipher.Decrypt(cipher.Encrypt(string.Empty)));
            }
        }

        [Fact]
        public void AnotherPassphraseOrDamagedText_CannotDecrypt()
        {
            var encrypted = new AESStringCipher("one").Encrypt("secret");

            string withOtherPassphrase = null;
            // Decrypting with a wrong passphrase may throw or may yield other text, so both
            // outcomes are accepted as long as the plaintext does not come back.
            try { withOtherPassphrase = new AESStringCipher("two").Decrypt(encrypted); } catch (CryptographicException) { }
            Assert.NotEqual("secret", withOtherPassphrase);
            // Twenty bytes are valid base64 but were not made by Encrypt, so decryption must raise
            // CryptographicException or a subclass of it.
            Assert.ThrowsAny<CryptographicException>(() => new AESStringCipher("one").Decrypt(Convert.ToBase64String(new byte[20])));
            // Text that is not base64 fails at decoding, with FormatException, before any
            // decryption.
            Assert.Throws<FormatException>(() => new AESStringCipher("one").Decrypt("not base64!"));
        }
    }
}
