/*
 * Drives the certificate installer's console Main end to end against real X509 stores. Each test
 * makes self-signed certificates with the openssl command line in its own temp folder. It then
 * runs Main with scripted console input and answers each Windows Forms window, in the order they
 * open, from an Application.Idle handler. XDisplay, shared as a class fixture, gives the dialogs
 * an X display. Dispose removes every certificate whose subject carries the test's unique tag from
 * the three stores and deletes the folder. The tests check what ends up in the stores and which
 * window titles appeared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using GarvoraCertificatesInstaller;
using Xunit;

namespace GarvoraCertificatesInstaller.Tests
{
    /// <summary>An X display for the installer's dialogs: the caller's, or an Xvfb started for the tests.</summary>
    public sealed class XDisplay : IDisposable
    {
        private readonly Process _xvfb;

        public XDisplay()
        {
            // When DISPLAY is already set, nothing is started; _xvfb stays null, so Dispose has
            // nothing to stop.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return;
            // -displayfd 1 makes Xvfb choose a free display number and write it to standard output
            // once it is ready, so the ReadLine below also waits for the server to start.
            _xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -screen 0 1024x768x24")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // A line such as "3" becomes DISPLAY ":3"; the variable is set for the whole process,
            // so every later window uses it.
            Environment.SetEnvironmentVariable("DISPLAY", ":" + _xvfb.StandardOutput.ReadLine().Trim());
        }

        public void Dispose()
        {
            // Only an Xvfb this fixture started, and that is still running, is killed.
            if (_xvfb != null && !_xvfb.HasExited)
                _xvfb.Kill();
        }
    }

    public class InstallerTests : IClassFixture<XDisplay>, IDisposable
    {
        /// <summary>
        /// The extension OID the installer looks for; certificates made with conflicting = true
        /// carry it.
        /// </summary>
        private const string ConflictOid = "1.3.6.1.5.5.7.13.3";
        /// <summary>
        /// A fresh tag per test instance goes into every subject and the folder name, so cleanup
        /// touches only this test's certificates.
        /// </summary>
        private readonly string _tag = "GarvoraTest-" + Guid.NewGuid().ToString("N");
        private readonly string _dir;

        public InstallerTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), _tag);
            Directory.CreateDirectory(_dir);
        }

        // Removes every certificate this test made from the three stores the installer writes to.
        public void Dispose()
        {
            foreach (var (name, location) in new[] { (StoreName.My, StoreLocation.CurrentUser), (StoreName.My, StoreLocation.LocalMachine), (StoreName.Root, StoreLocation.LocalMachine) })
            {
                var store = new X509Store(name, location);
                store.Open(OpenFlags.ReadWrite);
                // The certificates are iterated from a copy while removing them from the store.
                foreach (var c in new X509Certificate2Collection(store.Certificates))
                    if (c.Subject.Contains(_tag))
                        store.Remove(c);
                store.Close();
            }
            Directory.Delete(_dir, true);
        }

        // A self-signed certificate made with openssl, its files kept in this test's folder; a
        // conflicting one carries the extension the installer looks for.
        private X509Certificate2 MakeCertificate(string name, bool conflicting)
        {
            var file = Path.Combine(_dir, name);
            // The subject ends with the tag, which Dispose matches. -nodes leaves the key
            // unencrypted, so the later pkcs12 export needs no passphrase.
            OpenSsl($"req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN={name}-{_tag} -keyout {file}.key -out {file}.pem"
                + (conflicting ? $" -addext {ConflictOid}=DER:05:00" : ""));
            // A DER copy is written because that is the file X509Certificate2 loads below and the
            // one copied for .cer answers.
            OpenSsl($"x509 -in {file}.pem -outform DER -out {file}.der");
            return new X509Certificate2(file + ".der");
        }

        // The file the installer is given: the certificate alone, or with its key in a pfx without password.
        private string WriteFile(string name, string fileName)
        {
            var file = Path.Combine(_dir, name);
            var path = Path.Combine(_dir, fileName);
            if (fileName.EndsWith(".pfx"))
                OpenSsl($"pkcs12 -export -legacy -in {file}.pem -inkey {file}.key -out {path} -passout pass:");
            else
                File.Copy(file + ".der", path);
            return path;
        }

        private static void OpenSsl(string arguments)
        {
            var openssl = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is read to the end before waiting, so a full pipe cannot stall
            // openssl; the text becomes the failure message.
            var error = openssl.StandardError.ReadToEnd();
            openssl.WaitForExit();
            Assert.True(openssl.ExitCode == 0, error);
        }

        private static void Put(StoreName name, StoreLocation location, X509Certificate2 certificate)
        {
            var store = new X509Store(name, location);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
        }

        private static bool Holds(StoreName name, StoreLocation location, X509Certificate2 certificate)
        {
            var store = new X509Store(name, location);
            store.Open(OpenFlags.ReadOnly);
            var found = store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0;
            store.Close();
            return found;
        }

        /// <summary>
        /// Runs the installer's Main with the console lines given and answers each window it opens in turn:
        /// a file dialog gets the path (or Cancel when null), a message box the button named. Returns the
        /// titles of the windows it opened.
        /// </summary>
        private static List<string> Run(string consoleInput, params string[] answers)
        {
            var titles = new List<string>();
            var handled = new HashSet<Form>();
            var pending = new Queue<string>(answers);
            // Each idle pass answers at most one window: the first visible form not yet handled.
            // The rest are left for later passes.
            EventHandler onIdle = (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (!form.Visible || !handled.Add(form))
                        continue;
                    titles.Add(form.Text);
                    // Once the scripted answers run out, every further window gets Cancel.
                    var answer = pending.Count > 0 ? pending.Dequeue() : "Cancel";
                    var controls = All(form).ToList();
                    // An answer starting with "/" is a file path: it is typed into the dialog's
                    // editable combo box and Open is clicked.
                    if (answer.StartsWith("/"))
                    {
                        controls.OfType<ComboBox>().First(c => c.Visible && c.DropDownStyle == ComboBoxStyle.DropDown).Text = answer;
                        answer = "Open";
                    }
                    // Mnemonic '&' markers are removed, so a button captioned "&Yes" matches the
                    // answer "Yes".
                    controls.OfType<Button>().First(b => b.Text.Replace("&", "") == answer).PerformClick();
                    return;
                }
            };
            var input = Console.In;
            var output = Console.Out;
            Console.SetIn(new StringReader(consoleInput));
            // Main's console output is discarded so it does not mix into the test output.
            Console.SetOut(new StringWriter());
            Application.Idle += onIdle;
            try
            {
                Program.Main(new string[0]);
            }
            finally
            {
                // The handler and console streams are restored even when Main throws, so later
                // tests start clean.
                Application.Idle -= onIdle;
                Console.SetIn(input);
                Console.SetOut(output);
            }
            return titles;
        }

        private static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        [Fact]
        public void InstallsTheThreeFilesIntoTheirStoresAndRemovesThemAgain()
        {
            var client = MakeCertificate("client", true);
            var server = MakeCertificate("server", true);
            var root = MakeCertificate("root", true);

            // The three paths answer the first three windows in order: client and server as pfx
            // with keys, the root as a bare certificate.
            Run("\nn\n\n", WriteFile("client", "client.pfx"), WriteFile("server", "server.pfx"), WriteFile("root", "root.cer"));

            Assert.True(Holds(StoreName.My, StoreLocation.CurrentUser, client));
            Assert.True(Holds(StoreName.My, StoreLocation.LocalMachine, server));
            Assert.True(Holds(StoreName.Root, StoreLocation.LocalMachine, root));

            // Second run: the first window is cancelled, and both "CA Certificate found" prompts
            // are answered Yes, which removes the server and root certificates.
            var titles = Run("\nn\n\n", "Cancel", "Yes", "Yes", "Cancel", "Cancel");

            Assert.Equal(new[] { "CA Certificate found", "CA Certificate found" }, titles.Skip(1).Take(2));
            Assert.False(Holds(StoreName.My, StoreLocation.LocalMachine, server));
            Assert.False(Holds(StoreName.Root, StoreLocation.LocalMachine, root));
        }

        [Fact]
        public void AnsweringYesForTheServerLeavesTheMachineStoresAlone()
        {
            var installed = MakeCertificate("server", true);
            Put(StoreName.My, StoreLocation.LocalMachine, installed);

            // With "y" at the console, only one window opens and is cancelled, and the machine
            // store keeps the installed certificate.
            var titles = Run("\ny\n\n", "Cancel");

            Assert.Single(titles);
            Assert.True(Holds(StoreName.My, StoreLocation.LocalMachine, installed));
        }

        [Fact]
        public void RemovalAsksOnlyAboutConflictingCertificatesAndNoOrCancelKeepThem()
        {
            var conflicting = MakeCertificate("server", true);
            var plain = MakeCertificate("plain", false);
            var roots = new[] { MakeCertificate("root1", true), MakeCertificate("root2", true) };
            Put(StoreName.My, StoreLocation.LocalMachine, conflicting);
            Put(StoreName.My, StoreLocation.LocalMachine, plain);
            foreach (var r in roots)
                Put(StoreName.Root, StoreLocation.LocalMachine, r);

            // No for the one conflicting certificate in My; Cancel at the first of the two in Root ends that scan.
            var titles = Run("\nn\n\n", "Cancel", "No", "Cancel", "Cancel", "Cancel");

            Assert.Equal(2, titles.Count(t => t == "CA Certificate found"));
            // "No" keeps the conflicting certificate; the plain one lacks the extension, is never
            // asked about, and stays.
            Assert.True(Holds(StoreName.My, StoreLocation.LocalMachine, conflicting));
            Assert.True(Holds(StoreName.My, StoreLocation.LocalMachine, plain));
            Assert.All(roots, r => Assert.True(Holds(StoreName.Root, StoreLocation.LocalMachine, r)));
        }
    }
}
