/*
 * Walks a console user through installing up to three certificates into Windows certificate
 * stores, each chosen through a file dialog. The client PFX goes into the current user's personal
 * store after older entries with the same friendly name are removed. Unless the user answers
 * exactly "y" to the server question, the local machine personal and root stores are then scanned
 * for certificates carrying a particular extension, and each one found is offered for removal.
 * After that, the server PFX and root CER are imported into those machine stores. A failed import
 * ends the process with exit code 1, while cancelling a dialog just skips that certificate.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace GarvoraCertificatesInstaller
{
    class Program
    {

        /// <summary>
        /// OpenFileDialog and MessageBox are shown from this console thread, and those Windows
        /// Forms dialogs need a single-threaded apartment.
        /// </summary>
        [STAThread]
        internal static void Main(string[] args)
        {

            Console.BackgroundColor = ConsoleColor.Black;
            Console.ForegroundColor = ConsoleColor.Cyan;

            Console.WriteLine("\n\n");
            Console.WriteLine("=================================================");
            Console.WriteLine(" GARVORA CERTIFICATES INSTALLER FOR JALDAREX17 - v2");
            Console.WriteLine("=================================================");

            Console.WriteLine("\nPlease read carefully:");
            Console.WriteLine("This tool tempers with certificates from the GARVORA.");
            Console.WriteLine("If this machine runs a Sense Server, it might be better to backup the Sense certificates from the Windows Management Console before proceeding.");
            Console.WriteLine("\n\nPlease be sure to have access to these certificates exported from the GARVORA:");
            Console.WriteLine("client.pfx, server.pfx, root.cer ");
            Console.WriteLine("\nAlso, be sure your current user is the same running the JaldaRex17 Service!");


            Console.WriteLine("\n\n(Press ENTER)");
            Console.ReadLine();
            Console.Clear();

            Console.WriteLine("\nInstall the client.pfx certificate...");


            string fileName = OpenDialog("Please locate the 'client.pfx' certificate...", "client.pfx files (client.pfx)|client.pfx");
            // OpenDialog returns null when the dialog is cancelled, so the whole client step is
            // skipped, including the removal below, and existing GarvovexClient entries stay.
            if (fileName != null)
            {
                // Remove all existing GarvovexClient certificates
                X509Store my = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                my.Open(OpenFlags.ReadWrite);
                // Every certificate named GarvovexClient in the current user's personal store is
                // removed first, so only the newly imported one keeps that name.
                foreach (X509Certificate2 certificate in new X509Certificate2Collection(my.Certificates))
                {
                    // The loop walks a separate collection built from the store's certificates
                    // rather than the store itself. The friendly name test is an exact,
                    // case-sensitive string match.
                    if (certificate.FriendlyName == "GarvovexClient")
                        my.Remove(certificate);
                }
                try
                {
                    // Only PFX files that open with an empty password load here. PersistKeySet
                    // keeps the private key stored after this object is gone, so the store entry
                    // stays usable.
                    my.Add(new X509Certificate2(fileName, string.Empty, X509KeyStorageFlags.PersistKeySet));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("");
                    Console.WriteLine($">>> There was a problem installing the certificate. Please be sure the certificate is NOT password protected.");
                    Console.WriteLine($">>> Aborting the operation.");
                    Console.WriteLine("");
                    Console.WriteLine("\n\n(Press ENTER)");
                    Console.ReadLine();
                    // The exit happens after the old GarvovexClient entries were already removed,
                    // so a failed import leaves the user store with none.
                    Environment.Exit(1);
                }
                my.Close();
            }

            Console.Clear();

            Console.WriteLine("\nIs SelneTro Server running on this machine where you are logged right now? (y,n)");
            string response = Console.ReadLine();
            // Only a lowercase "y" takes this branch. "Y", "yes" or an empty line all go on to
            // change the local machine stores.
            if (response == "y")
            {
                Console.WriteLine("\nCertificate installation should be complete.");
                Console.WriteLine("\n\n(Press ENTER)");
                Console.ReadLine();
            }
            else
            {

                Console.Clear();
                Console.WriteLine("\nRemoving eventual conflicting certificates...");

                // The personal store is scanned before the root store, each with its own prompts.
                // Choosing Cancel in the first scan stops only that store, and the root scan still
                // runs.
                RemoveCertificates(StoreName.My, StoreLocation.LocalMachine);
                RemoveCertificates(StoreName.Root, StoreLocation.LocalMachine);

                Console.Clear();
                Console.WriteLine("\nIstalling server.pfx...");

                fileName = OpenDialog("Please locate the 'server.pfx' certificate...", "server.pfx files (server.pfx)|server.pfx");
                if (fileName != null)
                {
                    // Unlike the client step, nothing is removed from this store by friendly name.
                    // Older server certificates go only if the user accepted their removal in
                    // RemoveCertificates above.
                    X509Store my = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                    my.Open(OpenFlags.ReadWrite);
                    try
                    {
                        my.Add(new X509Certificate2(fileName, string.Empty, X509KeyStorageFlags.PersistKeySet));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("");
                        Console.WriteLine($">>> There was a problem installing the certificate. Please be sure the certificate is NOT password protected.");
                        Console.WriteLine($">>> Aborting the operation.");
                        Console.WriteLine("");
                        Console.WriteLine("\n\n(Press ENTER)");
                        Console.ReadLine();
                        Environment.Exit(1);
                    }
                    my.Close();
                }


                Console.Clear();

                Console.WriteLine("\nIstalling root.cer...");

                fileName = OpenDialog("Please locate the 'root.cer' certificate...", "root.cer files (root.cer)|root.cer");
                if (fileName != null)
                {
                    X509Store my = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
                    my.Open(OpenFlags.ReadWrite);
                    try
                    {
                        // root.cer is read as a plain certificate file, with no password and no
                        // private key, and added to the machine's trusted root store.
                        my.Add(new X509Certificate2(X509Certificate.CreateFromCertFile(fileName)));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("");
                        Console.WriteLine($">>> There was a problem installing the certificate. Please be sure the certificate is NOT password protected.");
                        Console.WriteLine($">>> Aborting the operation.");
                        Console.WriteLine("");
                        Console.WriteLine("\n\n(Press ENTER)");
                        Console.ReadLine();
                        Environment.Exit(1);
                    }

                    my.Close();
                }

                Console.Clear();
                Console.WriteLine("\n\nDone!");
                Console.WriteLine("\n\n(Press ENTER)");
                Console.ReadLine();
            }
        }



        /// <summary>
        /// Prompts once for each certificate in the given store that has an extension with this
        /// OID, showing its issuer. Yes removes the certificate and No keeps it. Certificates
        /// without the extension are left alone without a prompt.
        /// </summary>
        private static void RemoveCertificates(StoreName storeName, StoreLocation storeLocation)
        {
            X509Store x509Store = new X509Store(storeName, storeLocation);
            x509Store.Open(OpenFlags.ReadWrite);
            foreach (X509Certificate2 certificate in new X509Certificate2Collection(x509Store.Certificates))
            {
                foreach (X509Extension extension in certificate.Extensions)
                {
                    if (extension.Oid.Value == "1.3.6.1.5.5.7.13.3")
                    {
                        switch (MessageBox.Show(string.Format("An existing certificate is already installed on this machine:\n\n{0}\n\nRemove this certificate ? \n\n(Note: if Sense Server is installed on THIS machine, it will stop working removing its certificate!)", certificate.Issuer), "CA Certificate found", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question))
                        {
                            case DialogResult.Yes:
                                x509Store.Remove(certificate);
                                break;
                            case DialogResult.No:
                                break;
                            case DialogResult.Cancel:
                                // Cancel returns at once, so the remaining certificates of this
                                // store are neither checked nor prompted for.
                                return;
                        }
                        // Leaving the extension loop after the first match means each certificate
                        // prompts at most once.
                        break;
                    }
                }
            }
            x509Store.Close();
        }

        /// <summary>
        /// Returns the chosen path, or null if the dialog is closed without OK. The filter lists
        /// only files with exactly the given name, for example "client.pfx". FilterIndex is
        /// 1-based, so 1 selects that single filter, and RestoreDirectory restores the current
        /// directory after the dialog closes.
        /// </summary>
        private static string OpenDialog(string title, string filter)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Title = title;
            openFileDialog.Filter = filter;
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                return openFileDialog.FileName;
            }
            else
            {
                return null;
            }
        }

    }
}
