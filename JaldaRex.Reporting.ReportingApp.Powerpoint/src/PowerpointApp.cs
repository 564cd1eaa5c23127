/*
 * Connects the PowerPoint app to the reporting host. It lists the extensions the app edits, saves
 * and outputs, applies the document-library licenses once, and registers everything with the host.
 * Run builds a PowerpointApp over the host app, then registers the app, a PPTX format object, each
 * merged extension and the descriptive format entries, in that order. The host can then ask
 * whether a file can be opened, request a new or opened presentation and list output formats. It
 * can also get a per-format settings object whose properties forward to stubs from the base class.
 */
using Aspose.Cells;
using Aspose.Pdf;
using Aspose.Slides;
using JaldaRex.Reporting.ReportingApp.Powerpoint.Base;
using JaldaRex.Reporting.ReportingApp.Powerpoint.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.Licenses;
namespace JaldaRex.Reporting.ReportingApp.Powerpoint
{
    public static class Constants
    {
        public const string AppName = "PowerPoint";
        public const string ImageTag = "PowerPointImageTag";
        public const string ImageTagStretchAction = "PowerPointImageTag.StretchAction";
        public const string PageSlidesProperty = "Slides";
        public const int PointsPerInch = 72;

        public static class TagStructure
        {
            public const string StartChar = "<";
            public const string EndChar = ">";
            public const string CloseChar = "/";
        }

        public const string PageGUID = "44332289-40e9-43c3-ad03-9686630e1631"; //Specific Powerpoint

        /// <summary>
        /// OutputFormats builds its print entry from this value, so both always agree on ".print".
        /// </summary>
        public const string _OutputFormatPrint = "print";

        public static List<string> SaveAsFormats = new List<string>
        {
            ".pptx",".pptm",".ppt"
        };

        public static List<string> OutputFormats = new List<string>
        {
            ".pptx",".pdf", "."+_OutputFormatPrint
        };

        /// <summary>
        /// These are public mutable lists, so an entry added at runtime changes what
        /// CanOpenExtension accepts. MustRegisterFormats does not follow such changes, because it
        /// is a copy taken when PowerpointApp's static fields are initialized.
        /// </summary>
        public static List<string> EditFormats = new List<string>
        {
            ".pptx",".pptm",".ppt"
        };
    }
    public class ModuleInitializer
    {
        /// <summary>
        /// The runtime runs this static constructor once, before Run is first called, so the
        /// licenses are handled before any registration.
        /// </summary>
        static ModuleInitializer()
        {
            var slideLicense = new Aspose.Slides.License();
            var pdfLicense = new Aspose.Pdf.License();
            var cellsLicense = new Aspose.Cells.License();

            LicenseManager.LoadAsposeLicense(licenseStream =>
            {
                // With no stream the callback returns early and none of the three licenses is set.
                if (licenseStream == null)
                    return;

                slideLicense.SetLicense(licenseStream);
                // Each SetLicense call reads from the stream's current position, so without
                // rewinding the next library would start where the previous one stopped; this also
                // requires a seekable stream.
                licenseStream.Position = 0; // go back to beginning [ **IMPORTANT** ]

                pdfLicense.SetLicense(licenseStream);
                licenseStream.Position = 0; // go back to beginning [ **IMPORTANT** ]

                cellsLicense.SetLicense(licenseStream);
            });
        }

        /// <summary>
        /// The host app must also implement IApplication, and GetReporting's result must implement
        /// IReporting; otherwise the casts below throw InvalidCastException.
        /// </summary>
        public static void Run(Interfaces.App app)
        {
            PowerpointApp PowerpointProcessApp = new PowerpointApp(app);
            var reporting = ((JaldaRex.Reporting.Interfaces.IApplication)app).GetReporting();
            ((JaldaRex.Reporting.Interfaces.IReporting)reporting).RegisterApp(PowerpointProcessApp);
            PowerPointFormatPPTX newFormat = new PowerPointFormatPPTX();
            ((JaldaRex.Reporting.Interfaces.IReporting)reporting).RegisterFileFormatEx(newFormat, false);
            foreach (string format in PowerpointApp.MustRegisterFormats)
            {
                ((JaldaRex.Reporting.Interfaces.IReporting)reporting).RegisterFileFormat(format, "", false); 
            }
            // The named entries are registered after the bare extensions, so .ppt, .pptm and .pptx
            // end up registered both ways.
            foreach (JaldaRex.Reporting.Interfaces.FileFormatInfo info in PowerpointApp.SelectFormats)
            {
                ((JaldaRex.Reporting.Interfaces.IReporting)reporting).RegisterFileFormatInfo(info, false);
            }
        }
    }
    /// <summary>
    /// The app object - IJaldaRexReportingApp
    /// </summary>
    public partial class PowerpointApp : Base.App, JaldaRex.Reporting.Interfaces.IReportingApp
    {
        public PowerpointApp(Interfaces.App processApp) : base(processApp) {}

        /// <summary>
        /// The match is exact and case-sensitive, including the leading dot: ".pptx" is accepted,
        /// while "pptx" and ".PPTX" are not.
        /// </summary>
        public bool CanOpenExtension(string Extension)
        {
            return Constants.EditFormats.IndexOf(Extension) > -1;
        }

        /// <summary>
        /// Path.GetExtension keeps the dot, so "deck.pptx" gives ".pptx" and is accepted; a name
        /// without an extension, or null, is rejected.
        /// </summary>
        public bool CanOpenFile(string Filename)
        {
            string Extension = System.IO.Path.GetExtension(Filename);
            return CanOpenExtension(Extension);
        }

        /// <summary>
        /// Gives the new presentation's first slide the Custom layout, which relies on the default
        /// presentation having a first slide.
        /// </summary>
        public JaldaRex.Reporting.Interfaces.IReportingFile NewFile()
        {
            PowerpointPres Templ = new PowerpointPres();
            var defaultSlide = Templ.Presentation.LayoutSlides.GetByType(Aspose.Slides.SlideLayoutType.Custom);
            Templ.Presentation.Slides[0].LayoutSlide = defaultSlide;
            
            return Templ;
        }

        public JaldaRex.Reporting.Interfaces.IReportingFile OpenFile(string Filename)
        {
            return new PowerpointPres(Filename);
        }

        /// <summary>
        /// Looks up each OutputFormats entry on a new ReportingClass and keeps the formats it
        /// resolves, in list order. Extensions that resolve to null are skipped, so the result
        /// holds between zero and three formats.
        /// </summary>
        public JaldaRex.Reporting.Interfaces.IFileFormatList GetOutputFormats(JaldaRex.Reporting.Interfaces.ITemplate Template)
        {
           
            JaldaRex.Reporting.Interfaces.Reporting reporting = new JaldaRex.Reporting.Interfaces.ReportingClass();
            FileFormatList list = new FileFormatList();
            foreach (string Extension in Constants.OutputFormats)
            {
                JaldaRex.Reporting.Interfaces.IFileFormat format = ((JaldaRex.Reporting.Interfaces.IReporting)reporting).GetFileFormat(Extension);
                if (format != null)
                {
                    list.Add(format);
                }
            }
            return list;
        }

        /// <summary>
        /// Trace: SaveAsFormats gives .pptx, .pptm and .ppt, OutputFormats adds .pdf and .print,
        /// and EditFormats adds nothing new, so Run registers five extensions in that order.
        /// </summary>
        internal static List<string> MustRegisterFormats = Constants.SaveAsFormats
                                                                    .Union(Constants.OutputFormats)
                                                                    .Union(Constants.EditFormats)
                                                                    .Distinct()
                                                                    .ToList();

        /// <summary>
        /// The three entries share the app short name and the PPTX group name and differ only in
        /// extension and display name; .pdf and .print get no such entry.
        /// </summary>
        internal static List<JaldaRex.Reporting.Interfaces.FileFormatInfo> SelectFormats = new List<JaldaRex.Reporting.Interfaces.FileFormatInfo>
        {
                new JaldaRex.Reporting.Interfaces.FileFormatInfo
                {
                    CustomShortName = Resources.APP_Name,
                    Extension = ".ppt",
                    GroupName = Resources.PPTX_Name,
                    Kind = JaldaRex.Reporting.Interfaces.FileFormatKind.ffkPowerPoint,
                    Name = Resources.PPT_Name,
                },
                new JaldaRex.Reporting.Interfaces.FileFormatInfo
                {
                    CustomShortName = Resources.APP_Name,
                    Extension = ".pptm",
                    GroupName = Resources.PPTX_Name,
                    Kind = JaldaRex.Reporting.Interfaces.FileFormatKind.ffkPowerPoint,
                    Name = Resources.PPTM_Name,
                },
                new JaldaRex.Reporting.Interfaces.FileFormatInfo
                {
                    CustomShortName = Resources.APP_Name,
                    Extension = ".pptx",
                    GroupName = Resources.PPTX_Name,
                    Kind = JaldaRex.Reporting.Interfaces.FileFormatKind.ffkPowerPoint,
                    Name = Resources.PPTX_Name,
                },
        };

        /// <summary>
        /// Compares Extension exactly and case-sensitively with bare names: "pdf" gets settings
        /// with compression, "ppt", "pptx" and "pptm" get encryption-only settings, and any other
        /// value gets null.
        /// </summary>
        public JaldaRex.Reporting.Interfaces.IFileFormatProperties GetOutputFormatProperties(JaldaRex.Reporting.Interfaces.IFileFormat OutputFormat, JaldaRex.Reporting.Interfaces.FileFormatBaseProperties FileFormatBaseProps)
        {
            if (OutputFormat.Extension == "pdf")
            {
                return new PDFFileFormatProperties(FileFormatBaseProps);
            }
            else if (OutputFormat.Extension == "ppt"
                  || OutputFormat.Extension == "pptx"
                  || OutputFormat.Extension == "pptm")
            {
                return new StandardFileFormatProperties(FileFormatBaseProps);
            }
            return null;
        }

        /// <summary>
        /// Uses the same forwarding scheme as PDFFileFormatProperties but without compression: two
        /// stubs are fetched in the constructor, and explicit members keep the same-named members
        /// of both encryption interfaces apart.
        /// </summary>
        public class StandardFileFormatProperties : BaseFileFormatProperties, JaldaRex.Reporting.Interfaces.IFileFormatPropertiesEncryptionWrite, JaldaRex.Reporting.Interfaces.IFileFormatPropertiesEncryption
        {
            private JaldaRex.Reporting.Interfaces.IFileFormatPropertiesEncryption encryption;
            private JaldaRex.Reporting.Interfaces.IFileFormatPropertiesEncryptionWrite encryptionWrite;

            public StandardFileFormatProperties(JaldaRex.Reporting.Interfaces.FileFormatBaseProperties Fileformatbaseprops) : base(Fileformatbaseprops)
            {
                this.encryptionWrite = base.GetStub<JaldaRex.Reporting.Interfaces.IFileFormatPropertiesEncryptionWrite>();
                this.encryption = base.GetStub<JaldaRex.Reporting.Interfaces.IFileFormatPropertiesEncryption>();
            }

            /// <summary>
            /// These read-side members are backed by the encryption stub.
            /// </summary>
            bool JaldaRex.Reporting.Interfaces.IFileFormatPropertiesEncryption.Enabled
            {
                get
                {
                    return this.encryption.Enabled;
                }
                set
                {
                    this.encryption.Enabled = value;
                }
            }

            string JaldaRex.Reporting.Interfaces.IFileFormatPropertiesEncryption.Password
            {
               get
               {
                  return this.encryption.Password;
               }
               set
               {
                  this.encryption.Password = value;
               }
            }

            JaldaRex.Reporting.Interfaces.FileFormatEncryptionUse JaldaRex.Reporting.Interfaces.IFileFormatPropertiesEncryption.Use
            {
               get
               {
                  return this.encryption.Use;
               }
               set
               {
                  this.encryption.Use = value;
               }
            }

            /// <summary>
            /// These write-side members are backed by encryptionWrite, and PasswordWrite exists
            /// only on this interface.
            /// </summary>
            bool JaldaRex.Reporting.Interfaces.IFileFormatPropertiesEncryptionWrite.Enabled
            {
               get
               {
                  return this.encryptionWrite.Enabled;
               }
               set
               {
                  this.encryptionWrite.Enabled = value;
               }
            }

            string JaldaRex.Reporting.Interfaces.IFileFormatPropertiesEncryptionWrite.Password
            {
               get
               {
                  return this.encryptionWrite.Password;
               }
               set
               {
                  this.encryptionWrite.Password = value;
               }
            }

            string JaldaRex.Reporting.Interfaces.IFileFormatPropertiesEncryptionWrite.PasswordWrite
            {
               get
               {
                  return this.encryptionWrite.PasswordWrite;
               }
               set
               {
                  this.encryptionWrite.PasswordWrite = value;
               }
            }

            JaldaRex.Reporting.Interfaces.FileFormatEncryptionUse JaldaRex.Reporting.Interfaces.IFileFormatPropertiesEncryptionWrite.Use
            {
               get
               {
                  return this.encryptionWrite.Use;
               }
               set
               {
                  this.encryptionWrite.Use = value;
               }
            }
        }
    }
}
