/*
 * Wraps a DevExpress XtraReportEx layout so it can be cloned, scanned for data bindings that match
 * template entities, and exported to a file or a printer. GetTags first builds a tree from the
 * report's level paths and calls createLevel parent-first. It then walks every band and nested
 * control, and type-specific Linker objects hand each bound data member to createField. Each tag
 * that is created gets PrepareOutput callbacks. Given an output report, they find the same control
 * again by its index path and rebind it to the tag's DataSource and DataMember. SaveToEx picks a
 * DevExpress export call from the output extension, and any extension not listed falls through to
 * PDF.
 */
using DevExpress.Data;
using DevExpress.XtraReports.Native;
using DevExpress.XtraReports.UI;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Base;
using JaldaRex.Reporting.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    /// <summary>
    /// Report object of the application that owns one XtraReportEx and implements IReportingFile
    /// through explicit interface members.
    /// </summary>
    internal class Report : AppObject<ReportingApp>, IReportingFile
    {
        /// <summary>
        /// All other constructors funnel into this one, which only stores the report.
        /// </summary>
        internal Report(ReportingApp app, XtraReportEx report)
            : base(app)
        {
            XtraReport = report;
        }

        public Report(ReportingApp app)
            : this(app, new XtraReportEx())
        {
        }

        /// <summary>
        /// Loads the layout through XtraReportEx.FromEncodedFile before delegating to the storing
        /// constructor.
        /// </summary>
        public Report(ReportingApp app, string filename)
            : this(app, XtraReportEx.FromEncodedFile(filename, true))
        {
        }

        /// <summary>
        /// Assigned only by the constructor; every export, clone and tag scan works on this
        /// instance.
        /// </summary>
        public XtraReportEx XtraReport { get; private set; }

        /// <summary>
        /// Copies the report by writing its layout to memory and loading it back, so the returned
        /// Report holds its own XtraReportEx object built from that layout.
        /// </summary>
        IReportingFile IReportingFile.Clone()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                XtraReport.SaveLayout(stream, true);
                // SaveLayout leaves the stream positioned at its end; rewinding lets FromStream
                // read the layout from the first byte.
                stream.Position = 0;

                // The cast requires the loaded report to be an XtraReportEx; any other type throws
                // InvalidCastException here.
                return new Report(App, (XtraReportEx)DevExpress.XtraReports.UI.XtraReport.FromStream(stream, true));
            }
        }

        /// <summary>
        /// Field callback as the linkers see it, without a parent; GetTags builds one by closing
        /// over the current parent and the caller's CreateFieldAction.
        /// </summary>
        internal delegate IReportTagTemplateEntity CreateFieldAction2(XRControl control, ITemplateEntity templateEntity, string dataMember);

        /// <summary>
        /// Called once per placed level with the parent's result; the value it returns becomes the
        /// parent for that level's sublevels and its fields.
        /// </summary>
        internal delegate P CreateLevelAction<P>(P parent, string levelPath, ITemplateDataset dataset);
        internal delegate IReportTagTemplateEntity CreateFieldAction<P>(P parent, XRControl control, ITemplateEntity templateEntity, string dataMember);

        /// <summary>
        /// Node of the level tree, built completely before any createLevel call is made.
        /// </summary>
        private class Level
        {
            public string LevelPath;
            public ITemplateDataset Dataset;

            public List<Level> SubLevels = new List<Level>();
        }

        /// <summary>
        /// Creates tags for a report in two phases: levels from report.LevelPaths when createLevel
        /// is given, then fields from band controls when createField is given. A null callback
        /// skips its phase. When createOrphanLevels is true, dataset entities that no level path
        /// uses also get a level under firstParent.
        /// </summary>
        internal static void GetTags<P>(XtraReportEx report, ITemplateEntityList templateEntities, P firstParent, CreateLevelAction<P> createLevel, CreateFieldAction<P> createField, bool createOrphanLevels)
        {
            // Maps each level path, or orphan dataset name, to the P created for it; the field
            // phase uses it to switch parents when a band's DataMember matches.
            Dictionary<string, P> tagLevels = new Dictionary<string, P>();

            if (createLevel != null)
            {
                Dictionary<string, Level> levelsByLevelPath = new Dictionary<string, Level>();
                List<Level> firstLevel = new List<Level>();

                HashSet<string> unknownLevelPaths = new HashSet<string>();
                // Duplicates are removed so that each path is placed at most once.
                string[] allLevelPaths = report.LevelPaths.Distinct().ToArray();

                string[] levelPaths = allLevelPaths;

                // Multi-pass loop, because a path may be listed before its prefix. For example,
                // with a two-ID path listed before its one-ID prefix, pass one defers the longer
                // path and places the prefix, and pass two places the longer path under it. Each
                // pass settles at least the shortest remaining path, so the loop ends.
                while (levelPaths.Length > 0)
                {
                    foreach (string levelPath in levelPaths)
                    {
                        // The last ID of a path names its dataset, and the IDs before it form the
                        // parent path.
                        string[] tags = Utils.StringToIDs(levelPath);
                        string tag = tags.Last();

                        // A path whose last ID does not resolve to a dataset entity is marked
                        // unknown and gets no level.
                        var dataset = templateEntities[tag].UnknownAs<ITemplateDataset>();
                        if (dataset == null)
                        {
                            // unknown level path
                            unknownLevelPaths.Add(levelPath);
                            continue;
                        }

                        // Drops the last ID to form the parent path; for a one-ID path this gives
                        // an empty string, which means a top-level entry.
                        string previousLevelPath = Utils.IDsToString(tags.Reverse().Skip(1).Reverse());
                        // Once a parent path is marked unknown, all of its descendants become
                        // unknown as well.
                        if (unknownLevelPaths.Contains(previousLevelPath))
                        {
                            unknownLevelPaths.Add(levelPath);
                            continue;
                        }

                        Level parentLevel = null;
                        // A parent path that is not placed yet is only deferred when it is itself
                        // one of the report's paths; otherwise it can never be placed, so the
                        // child is marked unknown.
                        if (!string.IsNullOrEmpty(previousLevelPath) && !levelsByLevelPath.TryGetValue(previousLevelPath, out parentLevel))
                        {
                            if (!allLevelPaths.Contains(previousLevelPath))
                                unknownLevelPaths.Add(levelPath);
                            continue;
                        }

                        Level currentLevel = new Level { LevelPath = levelPath, Dataset = dataset };

                        if (parentLevel != null)
                            parentLevel.SubLevels.Add(currentLevel);
                        else
                            firstLevel.Add(currentLevel);

                        levelsByLevelPath[levelPath] = currentLevel;
                    }


                    // The next pass retries only the paths that are neither placed nor unknown; an
                    // empty result ends the loop.
                    levelPaths = allLevelPaths.Except(levelsByLevelPath.Keys).Except(unknownLevelPaths).ToArray();
                }

                // Depth-first walk, so createLevel always receives the result already created for
                // the parent level.
                Action<P, IEnumerable<Level>> fillLevels = null;
                fillLevels = (parent, subLevels) =>
                {
                    foreach (Level subLevel in subLevels)
                    {
                        P nextParent = createLevel(parent, subLevel.LevelPath, subLevel.Dataset);
                        tagLevels[subLevel.LevelPath] = nextParent;
                        fillLevels(nextParent, subLevel.SubLevels);
                    }
                };

                fillLevels(firstParent, firstLevel);

                // Orphan datasets hang directly under firstParent and are keyed by the dataset's
                // Name instead of a level path.
                if (createOrphanLevels)
                {
                    var datasets = templateEntities.OfType<ITemplateDataset>();
                    // Except compares dataset objects with their default equality, so only
                    // entities not referenced by any placed level remain.
                    foreach (var tmplDataset in datasets.Except(levelsByLevelPath.Select(l => l.Value.Dataset)))
                    {
                        P nextParent = createLevel(firstParent, tmplDataset.Name, tmplDataset);
                        tagLevels[tmplDataset.Name] = nextParent;
                    }
                }
            }

            if (createField != null)
            {
                // Returns every descendant of a control, but not the control itself.
                // DefaultIfEmpty gives a leaf control an empty sequence so that Aggregate does not
                // throw, and Union drops duplicates.
                Func<XRControl, IEnumerable<XRControl>> collectControls = null;
                collectControls = control =>
                    control.Controls.OfType<XRControl>().Select(subControl =>
                        new[] { subControl }.Union(collectControls(subControl))
                        ).DefaultIfEmpty(Enumerable.Empty<XRControl>()).Aggregate((a, b) => a.Union(b));

                Action<P, XtraReportBase> fillList = null;
                // Walks one report or detail-report band and its bands, carrying the parent P
                // under which the fields found there are created.
                fillList = (parent, levelBand) =>
                {
                    P nextParent = parent;

                    P tagLevel;
                    // A band whose DataMember equals a level path takes that level's P as parent;
                    // otherwise it inherits the parent of the enclosing band.
                    if (!string.IsNullOrEmpty(levelBand.DataMember) && tagLevels.TryGetValue(levelBand.DataMember, out tagLevel))
                    {
                        nextParent = tagLevel;

                        // For group tags, an output step is registered that finds the band by name
                        // in the output report and gives it the group's DataSource; the cast
                        // assumes the named control is an XtraReportBase.
                        var tagGroup = nextParent as IReportTagGroup;
                        if (tagGroup != null)
                        {
                            // The name is copied into a local so that the output step captures the
                            // string rather than the band.
                            string bandName = levelBand.Name;
                            tagGroup.AddPrepareOutput(rep =>
                            {
                                var newBand = (XtraReportBase)rep.FindControl(bandName, false);
                                newBand.DataSource = tagGroup.DataSource;
                            });
                        }
                    }

                    foreach (var band in levelBand.Bands.Cast<Band>())
                    {
                        // Nested XtraReportBase bands recurse with the current parent, so a detail
                        // report can switch to its own level.
                        if (band is XtraReportBase)
                        {
                            // new group
                            fillList(nextParent, (XtraReportBase)band);
                        }
                        else
                        {
                            // Controls inside each ordinary band are scanned at every depth, and
                            // each is given the linkers that match its type.
                            foreach (var control in collectControls(band))
                            {
                                // The linker's parentless callback is adapted to createField by
                                // fixing the parent to nextParent for this band.
                                LinkerHelper.CreateAll(Linker.GetLinkers<P>(control, templateEntities,
                                    (cntrl, templateEntity, dataMember) =>
                                        createField(nextParent, cntrl, templateEntity, dataMember)));
                            }
                        }
                    }
                };

                // Starts at the report itself, which is an XtraReportBase, so the report's own
                // DataMember is also checked against the levels.
                fillList(firstParent, report);
            }
        }

        #region IReportingFile Members

        /// <summary>
        /// Builds the tag list for this report. A ReportTagReport is the root, each level becomes a
        /// ReportTagDataset, and fields are typed by their entity. All tags share one
        /// ReportTagStore, and orphan levels are not created.
        /// </summary>
        Interfaces.TagList IReportingFile.GetTags(ITemplateEntityList TemplateEntities)
        {
            ReportTagStore tagStore = new ReportTagStore();

            JaldaRex.Reporting.Support.TagList tags = new JaldaRex.Reporting.Support.TagList();

            // Root tag and firstParent of the scan; level and field tags are created with a parent
            // and the shared store rather than being added to the list here.
            ReportTagReport reportTag = new ReportTagReport(this);
            tags.Add(reportTag);

            GetTags(XtraReport, TemplateEntities, reportTag,
                (parent, levelPath, dataset) =>
                {
                    var tagDataset = new ReportTagDataset(tagStore, parent, dataset, levelPath);

                    return tagDataset;
                },
                (ReportTagRecordGroup parent, XRControl control, ITemplateEntity templateEntity, string dataMember) =>
                {
                    if (templateEntity.UnknownIs<ITemplateColumn>())
                    {
                        return new ReportTagColumn(tagStore, parent, templateEntity.UnknownAs<ITemplateColumn>(), dataMember);
                    }
                    if (templateEntity.UnknownIs<ITemplateField>())
                    {
                        // A field's dataset is looked up by the second-to-last ID of its data
                        // member, so for IDs X, Y, F the dataset tag of Y is used. With fewer than
                        // two IDs, the parent's own DataMember is used instead.
                        var dataMembers = Utils.StringToIDs(dataMember);
                        var tagDataset = dataMembers.Length >= 2 ?
                            tagStore.GetTag<ReportTagDataset>(dataMembers[dataMembers.Length-2]) :
                            tagStore.GetTag<ReportTagDataset>(parent.DataMember);
                        return new ReportTagField(tagStore, tagDataset, templateEntity.UnknownAs<ITemplateField>(), dataMember);
                    }
                    if (templateEntity.UnknownIs<ITemplateSingleValue>())
                    {
                        return new ReportTagSingleValue(tagStore, parent, templateEntity.UnknownAs<ITemplateSingleValue>(), dataMember);
                    }
                    if (templateEntity.UnknownIs<ITemplateImage>())
                    {
                        return new ReportTagImage(tagStore, parent, templateEntity.UnknownAs<ITemplateImage>(), dataMember, control);
                    }
                    if (templateEntity.UnknownIs<ITemplateCell>())
                    {
                        return new ReportTagCell(tagStore, parent, templateEntity.UnknownAs<ITemplateCell>(), dataMember);
                    }

                    return null;
                }, false);

            return tags;
        }

        void IReportingFile.SaveTo(string Filename)
        {

        }

        void IReportingFile.SaveToEx(string OutputName, IFileFormat OutputFormat, IFileFormatProperties Properties)
        {
            // Matching is case-insensitive, so "PNG" and "png" take the same branch; any extension
            // without a case, including "pdf", exports PDF.
            switch (OutputFormat.Extension.ToLowerInvariant())
            {
                case "html":
                    // These HTML settings are written into the report's own ExportOptions, so they
                    // stay on the report after this export.
                    XtraReport.ExportOptions.Html.EmbedImagesInHTML = true;

                    // When the report has a watermark image, HTML is forced to one file rendered
                    // page by page without page borders. Otherwise only the DifferentFiles mode is
                    // changed to SingleFile, so the export goes to the single name OutputName.
                    if (XtraReport.Watermark.Image != null && XtraReport.ExportOptions.Html.ExportMode != DevExpress.XtraPrinting.HtmlExportMode.SingleFilePageByPage)
                    {
                        XtraReport.ExportOptions.Html.ExportMode = DevExpress.XtraPrinting.HtmlExportMode.SingleFilePageByPage;
                        XtraReport.ExportOptions.Html.PageBorderWidth = 0;
                    }
                    else if (XtraReport.ExportOptions.Html.ExportMode == DevExpress.XtraPrinting.HtmlExportMode.DifferentFiles)
                    {
                        XtraReport.ExportOptions.Html.ExportMode = DevExpress.XtraPrinting.HtmlExportMode.SingleFile;
                    }

                    XtraReport.ExportToHtml(OutputName);

                    break;

                case "mht":
                    XtraReport.ExportToMht(OutputName);

                    break;

                case "rtf":
                    XtraReport.ExportToRtf(OutputName);
                    break;

                case "xls":
                    XtraReport.ExportToXls(OutputName);
                    break;

                case "xlsx":
                    XtraReport.ExportToXlsx(OutputName);
                    break;

                case "csv":
                    DevExpress.XtraPrinting.CsvExportOptions csvOptions = new DevExpress.XtraPrinting.CsvExportOptions();
                    // The separator comes from the properties only when they give a non-empty one;
                    // a null Properties or an empty separator falls back to a comma.
                    if (Properties != null && !string.IsNullOrEmpty(Properties.UnknownAs<IFileFormatPropertiesDelimitationCharacter>().Separator))
                        csvOptions.Separator = Properties.UnknownAs<IFileFormatPropertiesDelimitationCharacter>().Separator;
                    else
                        csvOptions.Separator = ",";

                    XtraReport.ExportToCsv(OutputName, csvOptions);
                    break;

                case "txt":
                    XtraReport.ExportToText(OutputName);

                    break;

                case "png":
                    // The image options object comes from the report's ExportOptions, so the
                    // Format set here stays on the report for later image exports.
                    var pngOptions = XtraReport.ExportOptions.Image;
                    pngOptions.Format = ImageFormat.Png;
                    XtraReport.ExportToImage(OutputName, pngOptions);
                    break;

                case "bmp":
                    var bmpOptions = XtraReport.ExportOptions.Image;
                    bmpOptions.Format = ImageFormat.Bmp;
                    XtraReport.ExportToImage(OutputName, bmpOptions);
                    break;

                case "gif":
                    var gifOptions = XtraReport.ExportOptions.Image;
                    gifOptions.Format = ImageFormat.Gif;
                    XtraReport.ExportToImage(OutputName, gifOptions);
                    break;

                case "tiff":
                    var tifOptions = XtraReport.ExportOptions.Image;
                    tifOptions.Format = ImageFormat.Tiff;

                    // When multipage is enabled, TIFF export switches to DifferentFiles mode;
                    // otherwise the mode already on the report is used.
                    if (Properties != null && Properties.UnknownAs<IFileFormatPropertiesMultipaging>().EnableMultipage)
                    {
                        tifOptions.ExportMode = DevExpress.XtraPrinting.ImageExportMode.DifferentFiles;
                    }

                    XtraReport.ExportToImage(OutputName, tifOptions);
                    break;

                case "jpeg":
                    var jpegOptions = XtraReport.ExportOptions.Image;
                    jpegOptions.Format = ImageFormat.Jpeg;
                    if (Properties != null)
                    {
                        // Low compression sets Resolution to 80 and High sets it to 60; any other
                        // level leaves the report's current Resolution in place.
                        if (Properties.UnknownAs<IFileFormatPropertiesCompression>().Level == FileFormatCompressionLevel.Low)
                            jpegOptions.Resolution = 80;

                        if (Properties.UnknownAs<IFileFormatPropertiesCompression>().Level == FileFormatCompressionLevel.High)
                            jpegOptions.Resolution = 60;
                    }
                    XtraReport.ExportToImage(OutputName, jpegOptions);
                    break;

                case "print":
                    // OutputName is passed to Print as the target, and the status dialog is turned
                    // off first; the print tool is disposed after printing.
                    using (var pt = new ReportPrintTool(XtraReport))
                    {
                        XtraReport.ShowPrintStatusDialog = false;
                        pt.Print(OutputName);
                    }
                    break;

                default:
                    // PDF starts with images left unconverted; Low compression converts them to
                    // JPEG at medium quality, and High converts them at low quality.
                    DevExpress.XtraPrinting.PdfExportOptions pdfOptions = new DevExpress.XtraPrinting.PdfExportOptions();
                    pdfOptions.ConvertImagesToJpeg = false;

                    if (Properties != null)
                    {
                        if (Properties.UnknownAs<IFileFormatPropertiesCompression>().Level == FileFormatCompressionLevel.Low)
                        {
                            pdfOptions.ConvertImagesToJpeg = true;
                            pdfOptions.ImageQuality = DevExpress.XtraPrinting.PdfJpegImageQuality.Medium;
                        }
                        if (Properties.UnknownAs<IFileFormatPropertiesCompression>().Level == FileFormatCompressionLevel.High)
                        {
                            pdfOptions.ConvertImagesToJpeg = true;
                            pdfOptions.ImageQuality = DevExpress.XtraPrinting.PdfJpegImageQuality.Low;
                        }
                        // With encryption enabled, changing, copying, printing and screen-reader
                        // access are all turned off. The permissions password and the open
                        // password are each set only when a non-empty value is given.
                        if (Properties.UnknownAs<IFileFormatPropertiesEncryption>().Enabled)
                        {
                            pdfOptions.PasswordSecurityOptions.PermissionsOptions.ChangingPermissions = DevExpress.XtraPrinting.ChangingPermissions.None;
                            pdfOptions.PasswordSecurityOptions.PermissionsOptions.EnableCopying = false;
                            pdfOptions.PasswordSecurityOptions.PermissionsOptions.PrintingPermissions = DevExpress.XtraPrinting.PrintingPermissions.None;
                            pdfOptions.PasswordSecurityOptions.PermissionsOptions.EnableScreenReaders = false;
                            if (!string.IsNullOrEmpty(Properties.UnknownAs<IFileFormatPropertiesEncryptionWrite>().PasswordWrite))
                                pdfOptions.PasswordSecurityOptions.PermissionsPassword = Properties.UnknownAs<IFileFormatPropertiesEncryptionWrite>().PasswordWrite;
                            if (!string.IsNullOrEmpty(Properties.UnknownAs<IFileFormatPropertiesEncryption>().Password))
                                pdfOptions.PasswordSecurityOptions.OpenPassword = Properties.UnknownAs<IFileFormatPropertiesEncryption>().Password;
                        }
                    }
                    XtraReport.ExportToPdf(OutputName, pdfOptions);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// One linker handles one kind of control. Enumerate finds the control's data members that
        /// name template entities and calls createField for each. It registers output steps that
        /// rebind the same control, found by index path, in an output report.
        /// </summary>
        public abstract class Linker
        {
            public Linker()
            {

            }

            /// <summary>
            /// A null controlIndex asks the linker to compute the control's index path, and the
            /// computed path is written back through the ref parameter.
            /// </summary>
            public abstract void Enumerate(ref int[] controlIndex);

            public abstract Type SupportedType { get; }

            /// <summary>
            /// Only a forwarder; LinkerUtils&lt;P&gt; chooses which linkers match the control.
            /// </summary>
            public static IEnumerable<Linker> GetLinkers<P>(XRControl control, ITemplateEntityList templateEntities, CreateFieldAction2 createField)
            {
                return LinkerUtils<P>.GetLinkers(control, templateEntities, createField);
            }

            /// <summary>
            /// Typed base for linkers of control type T. The constructor casts to T, so it must
            /// only receive controls that are instances of T, which LinkerUtils checks before
            /// creating it.
            /// </summary>
            private abstract class BaseLinker<P, T> : Linker where T : XRControl
            {
                protected readonly T control;
                protected readonly ITemplateEntityList templateEntities;
                protected readonly CreateFieldAction2 createField;

                protected BaseLinker(XRControl control, ITemplateEntityList templateEntities, CreateFieldAction2 createField)
                {
                    this.control = (T)control;
                    this.templateEntities = templateEntities;
                    this.createField = createField;
                }

                /// <summary>
                /// Returns typeof(T) for each closed generic type; LinkerUtils uses it as the
                /// registry key.
                /// </summary>
                public static Type XRControlType
                {
                    get
                    {
                        return typeof(T);
                    }
                }

                public override Type SupportedType
                {
                    get { return XRControlType; }
                }

                public sealed override void Enumerate(ref int[] controlIndex)
                {
                    // A null control stops enumeration with NotImplementedException.
                    if (control == null)
                        throw new NotImplementedException();

                    if (controlIndex == null)
                    {
                        var indices = new List<int>();
                        // Collects Index from the control up its Parent chain. Reversing gives
                        // root-first order, and Skip(1) drops the report root. For a control at
                        // index 0 in band 2 the path becomes 2, 0, which GetControl follows as
                        // report.Controls[2].Controls[0].
                        for (XRControl cntrl = control; cntrl != null; cntrl = cntrl.Parent)
                        {
                            indices.Add(cntrl.Index);
                        }
                        controlIndex = Enumerable.Reverse(indices).Skip(1).ToArray();
                    }
                    InnerEnumerate(controlIndex);
                }

                protected abstract void InnerEnumerate(int[] controlIndex);

                /// <summary>
                /// Follows an index path down from the output report's root, so that report must
                /// have the same control tree as the one scanned; the final cast expects a T at the
                /// end of the path.
                /// </summary>
                protected static T GetControl(XtraReportEx report, IEnumerable<int> controlIndex)
                {
                    XRControl cntrl = report;
                    foreach (var cntrlIdx in controlIndex)
                    {
                        cntrl = cntrl.Controls[cntrlIdx];
                    }
                    return (T)cntrl;
                }

                /// <summary>
                /// The entity is named by the last ID of the data member; an empty ID list gives
                /// null, and callers skip it.
                /// </summary>
                protected ITemplateEntity GetTemplateEntity(IEnumerable<string> dataMember)
                {
                    if (!dataMember.Any())
                        return null;

                    return templateEntities[dataMember.Last()];
                }
            }

            /// <summary>
            /// Static registry for each P of the four supported control types. Every control that
            /// is an instance of a registered type gets one linker of that kind, so any control
            /// gets an XRControlLinker plus a chart, sparkline or field-embeddable linker when its
            /// type matches.
            /// </summary>
            private static class LinkerUtils<P>
            {
                private delegate Linker XRControlLinkerCreator(XRControl control, ITemplateEntityList templateEntities, CreateFieldAction2 createField);

                private static Dictionary<Type, XRControlLinkerCreator> xrControlLinkerCreators = new Dictionary<Type, XRControlLinkerCreator>();
                static LinkerUtils()
                {
                    xrControlLinkerCreators[BaseLinker<P, XRControl>.XRControlType] = (c, tel, cf) => new XRControlLinker<P>(c, tel, cf);
                    xrControlLinkerCreators[BaseLinker<P, XRChart>.XRControlType] = (c, tel, cf) => new XRChartLinker<P>(c, tel, cf);
                    xrControlLinkerCreators[BaseLinker<P, XRSparkline>.XRControlType] = (c, tel, cf) => new XRSparklineLinker<P>(c, tel, cf);
                    xrControlLinkerCreators[BaseLinker<P, XRFieldEmbeddableControl>.XRControlType] = (c, tel, cf) => new XRFieldEmbeddableControlLinker<P>(c, tel, cf);
                }

                public static IEnumerable<Linker> GetLinkers(XRControl control, ITemplateEntityList templateEntities, CreateFieldAction2 createField)
                {
                    if (control == null)
                        return null;

                    // The Where and Select are lazy, so linkers are created only when the result
                    // is enumerated; a null control returns null rather than an empty sequence.
                    return xrControlLinkerCreators.Where(l => l.Key.IsInstanceOfType(control)).Select(l => l.Value(control, templateEntities, createField));
                }
            }

            /// <summary>
            /// Handles entries in a control's DataBindings collection.
            /// </summary>
            private sealed class XRControlLinker<P> : BaseLinker<P, XRControl>
            {
                public XRControlLinker(XRControl control, ITemplateEntityList templateEntities, CreateFieldAction2 createField)
                    : base(control, templateEntities, createField)
                {
                }

                protected override void InnerEnumerate(int[] controlIndex)
                {
                    XRBinding[] bindings = control.DataBindings.OfType<XRBinding>().ToArray();
                    for (int i = 0; i < bindings.Length; i++)
                    {
                        var binding = bindings[i];
                        // A binding with an empty data member is skipped, but i still counts it,
                        // so the stored index matches the binding's position in DataBindings.
                        if (string.IsNullOrEmpty(binding.DataMember))
                            continue;

                        var dataMember = Utils.StringToIDs(binding.DataMember);

                        ITemplateEntity templateEntity = GetTemplateEntity(dataMember);
                        if (templateEntity == null)
                            continue;

                        // The path is the control's index path plus the binding position; for
                        // control path 2, 0 and binding 1 it is 2, 0, 1.
                        int[] idxs = new int[controlIndex.Length + 1];
                        Array.Copy(controlIndex, idxs, controlIndex.Length);
                        idxs[controlIndex.Length] = i;

                        var tag = createField(control, templateEntity, binding.DataMember);

                        if (tag != null)
                        {
                            tag.AddPrepareOutput(rep => PrepareOutput(rep, tag, idxs));
                        }
                    }
                }

                /// <summary>
                /// Splits the stored path: all but the last entry lead to the control, and the last
                /// entry is the binding position. A control with fewer bindings yields null from
                /// FirstOrDefault, and nothing is assigned.
                /// </summary>
                private static void PrepareOutput(XtraReportEx report, IReportTagTemplateEntity tag, int[] bindingIndex)
                {
                    var controlIndex = bindingIndex.Length - 1;
                    var control = GetControl(report, bindingIndex.Take(controlIndex));
                    var binding = control.DataBindings.OfType<XRBinding>().Skip(bindingIndex.Last()).FirstOrDefault();
                    if (binding != null)
                    {
                        binding.Assign(tag.DataSource, tag.DataMember);
                    }
                }
            }

            /// <summary>
            /// Handles chart series, where each series has one argument data member and any number
            /// of value data members.
            /// </summary>
            private sealed class XRChartLinker<P> : BaseLinker<P, XRChart>
            {
                public XRChartLinker(XRControl control, ITemplateEntityList templateEntities, CreateFieldAction2 createField)
                    : base(control, templateEntities, createField)
                {
                }

                protected override void InnerEnumerate(int[] controlIndex)
                {
                    var series = control.Series;
                    for (int ii = 0; ii < series.Count; ii++)
                    {
                        var s = series[ii];

                        // Each data member gets the chart path plus two entries: the series index
                        // and a slot, where 0 is the argument and jj+1 is value jj. Value 0 of
                        // series 1 ends in 1, 1.
                        CreateTag(controlIndex.Concat(new[] { ii, 0 }), s.ArgumentDataMember);
                        for (int jj = 0; jj < s.ValueDataMembers.Count; jj++)
                        {
                            CreateTag(controlIndex.Concat(new[] { ii, jj + 1 }), s.ValueDataMembers[jj]);
                        }
                    }
                }

                /// <summary>
                /// The lazy Concat is turned into an array before the closure is built, so the
                /// callback keeps a fixed path.
                /// </summary>
                private void CreateTag(IEnumerable<int> dataMemberIndex, string dataMember)
                {
                    var dataMembers = Utils.StringToIDs(dataMember);

                    var templateEntity = GetTemplateEntity(dataMembers);
                    if (templateEntity == null)
                        return;

                    var tag = createField(control, templateEntity, dataMember);
                    if (tag == null)
                        return;

                    var idx = dataMemberIndex.ToArray();
                    tag.AddPrepareOutput(rep => PrepareOutput(rep, tag, idx));
                }

                /// <summary>
                /// The last two path entries pick the series and the slot; the entries before them
                /// lead to the chart.
                /// </summary>
                private static void PrepareOutput(XtraReportEx report, IReportTagTemplateEntity tag, int[] controlIndex)
                {
                    var chartIndex = controlIndex.Length - 2;
                    var chart = GetControl(report, controlIndex.Take(chartIndex));
                    bool updateDataSource = false;
                    // If the tag's data source differs from the chart's, the chart's source and
                    // member are cleared. The chart gets the tag's source back only when that
                    // source also differs from the report's own DataSource.
                    if (chart.DataSource != tag.DataSource)
                    {
                        chart.DataSource = null;
                        chart.DataMember = "";
                        updateDataSource = tag.DataSource != report.DataSource; // newvalue != detailvalue !!
                    }
                    var idxs = controlIndex.Skip(chartIndex).ToArray();
                    var s = chart.Series[idxs[0]];
                    // The series' own DataSource is always cleared before its member is replaced.
                    s.DataSource = null;
                    var dataMemberIndex = idxs[1];
                    switch (dataMemberIndex)
                    {
                        case 0:
                            s.ArgumentDataMember = tag.DataMember;
                            break;
                        default:
                            s.ValueDataMembers[dataMemberIndex - 1] = tag.DataMember;
                            break;
                    }
                    if (updateDataSource)
                    {
                        // Exceptions from assigning the chart's DataSource are ignored, and the
                        // series members set above stay in place.
                        try
                        {
                            chart.DataSource = tag.DataSource;
                        }
                        catch
                        {
                        }
                    }
                }
            }

            /// <summary>
            /// Handles a sparkline's DataMember and ValueMember, which must both be set and both
            /// name template entities.
            /// </summary>
            private sealed class XRSparklineLinker<P> : BaseLinker<P, XRSparkline>
            {
                public XRSparklineLinker(XRControl control, ITemplateEntityList templateEntities, CreateFieldAction2 createField)
                    : base(control, templateEntities, createField)
                {
                }

                protected override void InnerEnumerate(int[] controlIndex)
                {
                    if (string.IsNullOrEmpty(control.DataMember) || string.IsNullOrEmpty(control.ValueMember))
                        return;

                    var dmmbers = Utils.StringToIDs(control.DataMember);
                    var vlmbers = Utils.StringToIDs(control.ValueMember);

                    ITemplateEntity dmTemplateEntity = GetTemplateEntity(dmmbers);
                    ITemplateEntity vlTemplateEntity = GetTemplateEntity(vlmbers);

                    if (dmTemplateEntity == null || vlTemplateEntity == null)
                        return;

                    var dmTag = createField(control, dmTemplateEntity, control.DataMember);
                    var vlTag = createField(control, vlTemplateEntity, control.ValueMember);

                    // Without a value tag nothing is registered. A missing data-member tag is
                    // replaced by the value tag's parent. When both exist, the value tag's parent
                    // must be the data-member tag.
                    if (vlTag == null)
                        return;

                    if (dmTag == null)
                    {
                        dmTag = vlTag.Parent as IReportTagTemplateEntity;
                    }
                    else if (vlTag.Parent != dmTag)
                    {
                        return;
                    }

                    // The chosen tag's last DataMember ID must equal the sparkline's last
                    // DataMember ID, otherwise no output step is registered.
                    if (dmTag == null || !Utils.StringToIDs(dmTag.DataMember).Last().Equals(dmmbers.Last()))
                        return;

                    // The output step is registered on the data-member tag, not the value tag, and
                    // captures controlIndex directly.
                    dmTag.AddPrepareOutput(rep => PrepareOutput(rep, dmTag, controlIndex));
                }

                /// <summary>
                /// Reads ValueMember before the DataSource and DataMember change, writes it back,
                /// and sets the new DataSource last.
                /// </summary>
                private static void PrepareOutput(XtraReportEx report, IReportTagTemplateEntity tag, int[] bindingIndex)
                {
                    var control = GetControl(report, bindingIndex);

                    var vlmb = control.ValueMember;

                    {
                        control.DataSource = null;
                        control.DataMember = tag.DataMember;
                        control.ValueMember = vlmb;
                        control.DataSource = tag.DataSource;
                    }
                }

            }

            /// <summary>
            /// Handles controls whose text embeds bracketed field references, reaching non-public
            /// DevExpress members through delegates built once per closed type.
            /// </summary>
            private sealed class XRFieldEmbeddableControlLinker<P> : BaseLinker<P, XRFieldEmbeddableControl>
            {
                public XRFieldEmbeddableControlLinker(XRControl control, ITemplateEntityList templateEntities, CreateFieldAction2 createField)
                    : base(control, templateEntities, createField)
                {
                }

                #region Accessors to private fields
                /// <summary>
                /// CreateDelegate on an instance method produces an open delegate whose first
                /// argument is the control on which to call it.
                /// </summary>
                private static readonly Func<XRFieldEmbeddableControl, MailMergeFieldInfosCalculator> getMailMergeFieldInfosCalculator
                    = (Func<XRFieldEmbeddableControl, MailMergeFieldInfosCalculator>)Delegate.CreateDelegate(typeof(Func<XRFieldEmbeddableControl, MailMergeFieldInfosCalculator>),
                    typeof(XRFieldEmbeddableControl).GetMethod("GetMailMergeFieldInfosCalculator", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public));

                private static readonly Func<XRFieldEmbeddableControl, string> getSavedText
                    = (Func<XRFieldEmbeddableControl, string>)Delegate.CreateDelegate(typeof(Func<XRFieldEmbeddableControl, string>),
                    typeof(XRFieldEmbeddableControl).GetMethod("GetSavedText", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public));

                private static readonly Func<XRFieldEmbeddableControl, bool> getHasDisplayDataBinding = Helper.MakePropertyGetLambda<XRFieldEmbeddableControl, bool>("HasDisplayDataBinding", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

                private static readonly Action<XRFieldEmbeddableControl, string> setDisplayProperty = Helper.MakePropertySetLambda<XRFieldEmbeddableControl, string>("DisplayProperty", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                #endregion

                protected override void InnerEnumerate(int[] controlIndex)
                {
                    // do not correct if control has DataBinding to DisplayProperty
                    if (getHasDisplayDataBinding(control))
                        return;

                    var infoCalc = getMailMergeFieldInfosCalculator(control);
                    var savedText = getSavedText(control);
                    // The field references are parsed from the design-time text, and their order
                    // gives each field the index used later.
                    var fieldInfos = infoCalc.CalcMailMergeFieldInfos(savedText).OfType<MailMergeFieldInfo>().ToArray();

                    // Shared by every output step registered in this call. The first step to run
                    // finds the output control and parses its fields, and later steps reuse that
                    // array, so position shifts made by one replacement reach the following ones.
                    MailMergeFieldInfo[] outputFields = null;
                    XRFieldEmbeddableControl outputControl = null;

                    for (int i = 0; i < fieldInfos.Length; i++)
                    {
                        var fieldInfo = fieldInfos[i];

                        var dataMember = Utils.StringToIDs(fieldInfo.TrimedFieldName);

                        ITemplateEntity templateEntity = GetTemplateEntity(dataMember);
                        if (templateEntity == null)
                            continue;

                        var fieldTag = createField(control, templateEntity, fieldInfo.TrimedFieldName);
                        if (fieldTag == null)
                            continue;

                        // The for-loop variable is shared by all iterations, so a per-iteration
                        // copy keeps each closure bound to its own field.
                        var fieldIndex = i;
                        fieldTag.AddPrepareOutput(rep =>
                        {
                            if (outputControl == null || outputFields == null)
                            {
                                outputControl = GetControl(rep, controlIndex);
                                var outputInfoCalc = getMailMergeFieldInfosCalculator(outputControl);
                                var outputSavedText = getSavedText(outputControl);
                                outputFields = outputInfoCalc.CalcMailMergeFieldInfos(outputSavedText).OfType<MailMergeFieldInfo>().ToArray();
                            }

                            PrepareOutput(rep, fieldTag, outputControl, fieldIndex, outputFields);
                        });
                    }
                }

                /// <summary>
                /// Replaces one field reference in the control's text with the tag's DataMember
                /// wrapped in brackets, keeps any format string, then moves the stored positions of
                /// the fields after it.
                /// </summary>
                private static void PrepareOutput(XtraReportEx report, IReportTagTemplateEntity tag, XRFieldEmbeddableControl control, int fieldIndex, MailMergeFieldInfo[] fieldInfos)
                {
                    var fieldInfo = fieldInfos[fieldIndex];

                    string tmp;
                    string wrappedString;

                    if (fieldInfo.HasFormatStringInfo)
                    {
                        // Strips the "{0:" prefix and the last character, so a format string of
                        // {0:N2} becomes N2 before it is wrapped again.
                        tmp = fieldInfo.FormatString.Replace("{0:", "");
                        tmp = tmp.Substring(0, tmp.Length - 1);
                        wrappedString = MailMergeFieldInfo.WrapColumnInfoInBrackets(tag.DataMember, tmp);
                    }
                    else
                    {
                        wrappedString = MailMergeFieldInfo.WrapColumnInfoInBrackets(tag.DataMember, null);
                    }

                    var savedText = getSavedText(control);

                    var fsavedtextLength = savedText.Length;

                    // StartPosition and EndPosition are both inclusive, hence the plus one in the
                    // removal length.
                    savedText = savedText
                        .Remove(fieldInfo.StartPosition, fieldInfo.EndPosition - fieldInfo.StartPosition + 1)
                        .Insert(fieldInfo.StartPosition, wrappedString);

                    // The length change shifts every field that starts later. If a 6-character
                    // reference at 10 becomes 9 characters, a field at 20 moves to 23.
                    var sPos = savedText.Length - fsavedtextLength;

                    if (sPos != 0)
                    {
                        var ffi = fieldInfos
                            .Where(f => f.StartPosition > fieldInfo.StartPosition)
                            .ToArray();

                        foreach (var f in ffi)
                        {
                            f.StartPosition += sPos;
                            f.EndPosition += sPos;
                        }
                    }

                    // The rewritten text is written through the non-public DisplayProperty setter.
                    setDisplayProperty(control, savedText);
                }
            }
        }
    }
}
