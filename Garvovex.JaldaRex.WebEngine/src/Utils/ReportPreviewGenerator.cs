/*
 * Renders PNG preview images of the current user's published report files into a temporary folder
 * next to the executing assembly, and supplies download details and page counts for those reports.
 * Each preview path is built from the report id, page and requested size, so a file already at
 * that path is reused. PreviewAsync and PregeneratePreview check for existing files and pass
 * missing pages to GeneratePages, which picks a renderer from the file extension. Every existence
 * check and every write goes through the shared FileStreamLocker on the preview path, with a
 * timeout. GetPublishedReport filters every lookup: a report owned by another user is treated as
 * missing, which makes GetPreviewPath and the other public methods return null or nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using Aspose.Cells;
using Aspose.Cells.Rendering;
using Aspose.Imaging;
using Aspose.Imaging.ImageOptions;
using Aspose.Pdf;
using Aspose.Pdf.Devices;
using Aspose.Slides;
using Aspose.Slides.Export;
using Aspose.Words;
using Aspose.Words.Rendering;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using ActionSection = Garvovex.JaldaRex.Repo.Model.ActionSection;
using File = Garvovex.JaldaRex.Repo.Model.File;
using ImageOptions = Aspose.Imaging.ImageOptions;
using Size = System.Drawing.Size;

namespace Garvovex.JaldaRex.WebEngine.Utils
{
    public class ReportPreviewGenerator
    {
        /// <summary>
        /// Default timeout in milliseconds (60 seconds), used for the locker calls when callers
        /// pass none.
        /// </summary>
        const int TimeoutMsec = 60000;

        /// <summary>
        /// Folder that holds every generated preview PNG; it is fixed when the instance is created.
        /// </summary>
        readonly string _previewTmpPath;

        readonly IFileService _fileService;
        readonly FileStreamLocker _fileStreamLocker;
        readonly IPublishedReportService _publishedReportSvc;
        readonly IAuthenticationService _authenticationService;
        readonly IAuthorizationService _authorizationService;

        public ReportPreviewGenerator(IPublishedReportService publishedReportSvc, FileStreamLocker fileStreamLocker, IFileService fileService, 
            IAuthenticationService authenticationService, IAuthorizationService authorizationService)
        {
            // The folder is tmp/report/preview under the directory of the executing assembly, and
            // it is created here if absent so later writes through the locker find it in place.
            _previewTmpPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "tmp", "report", "preview");
            if(!Directory.Exists(_previewTmpPath))
                Directory.CreateDirectory(_previewTmpPath);
            
            _publishedReportSvc = publishedReportSvc;
            _authenticationService = authenticationService;
            _authorizationService = authorizationService;
            _fileStreamLocker = fileStreamLocker;
            _fileService = fileService;
        }

        /// <summary>
        /// Runs the existence check inside a read lock on the same path that writers lock, so the
        /// check goes through the same locker as preview generation does.
        /// </summary>
        bool FileExists(string path)
        {
            bool exists = false;
            _fileStreamLocker.Lock(path, FileAccess.Read, TimeoutMsec, outputStream =>
            {
                exists = System.IO.File.Exists(path);
            });

            return exists;
        }

        /// <summary>
        /// Returns null when the report is missing or not owned by the current user. If the file
        /// already exists it is returned without rendering. Otherwise only this page is rendered.
        /// The path is returned even if GeneratePages wrote nothing, for example for a page past
        /// the end of a PDF or an extension with no renderer.
        /// </summary>
        public string PreviewAsync(Guid reportId, int page, int width, int height, int timeoutMsec = TimeoutMsec)
        {
            string previewPath = GetPreviewPath(reportId, page, width, height);
            if(previewPath == null || FileExists(previewPath))
                return previewPath;

            GeneratePages(reportId, new [] { page }, width, height, timeoutMsec);

            return previewPath;
        }

        /// <summary>
        /// toPage must be at least fromPage - 1, since a negative capacity makes the List
        /// constructor throw; for example 3..5 gives a capacity of 3 and 4..3 gives an empty list.
        /// Pages that already have a preview are skipped.
        /// </summary>
        public void PregeneratePreview(Guid reportId, int fromPage, int toPage, int width, int height, int timeoutMsec = TimeoutMsec)
        {
            List<int> pages = new List<int>(toPage - fromPage + 1);
            for(int page = fromPage; page <= toPage; ++page)
            {
                string previewPath = GetPreviewPath(reportId, page, width, height);
                if(previewPath != null && !FileExists(previewPath))
                    pages.Add(page);
            }

            // The list may be empty, and GeneratePages is still called; the image formats then
            // render page 1 anyway, because their renderer ignores the list.
            GeneratePages(reportId, pages, width, height, timeoutMsec);
        }

        /// <summary>
        /// The download needs the Download permission on the report's app, in addition to the
        /// GetInfo check made inside GetPublishedReport. Both outputs are null when the report is
        /// inaccessible or has no file. The caller owns the returned stream and must dispose it.
        /// </summary>
        public void GetReportDownloadInfo(Guid reportId, bool isInternetExplorer, out FileStream reportStream, out string downloadFileName)
        {
            PublishedReport publishedReport = GetPublishedReport(reportId);
            if (publishedReport != null)
            {
                _authorizationService.CheckAppPermission(publishedReport.Report.App.Id, ActionSection.OnDemand, ActionName.Download);
            }

            if (publishedReport == null || publishedReport.File == null)
            {
                reportStream = null;
                downloadFileName = null;
                return;
            }

            reportStream = _fileService.Read(publishedReport.File.Id);
            // The name is the normalized file name plus the stored extension, such as "Sales.pdf".
            downloadFileName = $"{DownloadUtils.NormalizeFileNameForDownload(publishedReport.File.FileName)}.{publishedReport.File.FileExtension}";
            if (isInternetExplorer)
            {
                // For Internet Explorer the whole name is percent-encoded, so "Q1 Sales.pdf"
                // becomes "Q1%20Sales.pdf".
                downloadFileName = Uri.EscapeDataString(downloadFileName);
            }
        }

        /// <summary>
        /// Returns null for an inaccessible report. When there is no file, size and page count both
        /// stay null. When the file service returns no stream, only the size is set. The size comes
        /// from the stored FileSize, not from the stream.
        /// </summary>
        public PublishedReportInfo GetPublishedReportInfo(Guid reportId)
        {
            PublishedReport publishedReport = GetPublishedReport(reportId);
            if(publishedReport == null)
                return null;

            long? docSize = null;
            int? docPageCount = null;


            if (publishedReport.File != null)
            {
                docSize = publishedReport.File.FileSize;

                using (FileStream data = _fileService.Read(publishedReport.File.Id))
                {
                    if (data != null)
                    {
                        // The page count follows the same rules as the renderers: worksheets for
                        // Excel, slides for PowerPoint, and 1 for single images. Any other
                        // extension, including the text formats, reports 0 pages.
                        switch (publishedReport.File.FileExtension.FromString())
                        {
                            case ReportFileExtensionId.PDF:
                                var document = new Aspose.Pdf.Document(data);
                                docPageCount = document.Pages.Count;
                                break;
                            case ReportFileExtensionId.DOC:
                            case ReportFileExtensionId.DOCX:
                                var wordDoc = new Aspose.Words.Document(data);
                                docPageCount = wordDoc.PageCount;
                                break;
                            case ReportFileExtensionId.XLS:
                            case ReportFileExtensionId.XLSX:
                                Workbook wb = new Workbook(data);
                                docPageCount = wb.Worksheets.Count;
                                break;
                            case ReportFileExtensionId.PPT:
                            case ReportFileExtensionId.PPTX:
                                Presentation presentation = new Presentation(data);
                                docPageCount = presentation.Slides.Count;
                                break;
                            case ReportFileExtensionId.SVG:
                            case ReportFileExtensionId.EMF:
                            case ReportFileExtensionId.TIF:
                            case ReportFileExtensionId.PNG:
                            case ReportFileExtensionId.JPEG:
                                docPageCount = 1;
                                break;
                            default:
                                docPageCount = 0;
                                break;
                        }
                    }
                }
            }

            return new PublishedReportInfo
            {
                Report = publishedReport,
                DocPageCount = docPageCount,
                DocSize = docSize
            };
        }

        /// <summary>
        /// Looks the report up again, which repeats the ownership and GetInfo checks. Extensions
        /// not listed in the switch produce no preview. Each renderer skips page numbers outside
        /// its document's range.
        /// </summary>
        void GeneratePages(Guid reportId, IEnumerable<int> pages, int width, int height, int timeoutMsec)
        {
            PublishedReport publishedReport = GetPublishedReport(reportId);
            if(publishedReport == null || publishedReport.File == null)
                return;

            switch (publishedReport.File.FileExtension.FromString())
            {
                case ReportFileExtensionId.PDF:
                    GeneratePdfPages(reportId, pages, width, height, timeoutMsec);
                    break;

                case ReportFileExtensionId.DOC:
                case ReportFileExtensionId.DOCX:
                    GenerateWordPages(reportId, pages, width, height, timeoutMsec);
                    break;

                case ReportFileExtensionId.XLS:
                case ReportFileExtensionId.XLSX:
                    GenerateExcelPages(reportId, pages, width, height, timeoutMsec);
                    break;

                case ReportFileExtensionId.PPT:
                case ReportFileExtensionId.PPTX:
                    GeneratePptxPages(reportId, pages, width, height, timeoutMsec);
                    break;

                case ReportFileExtensionId.SVG:
                case ReportFileExtensionId.EMF:
                case ReportFileExtensionId.TIF:
                case ReportFileExtensionId.PNG:
                case ReportFileExtensionId.JPEG:
                    // Image files have a single preview, written to the page-1 path whatever pages
                    // were asked for.
                    GenerateImage(reportId, width, height, timeoutMsec);
                    break;
				case ReportFileExtensionId.CSV:
                case ReportFileExtensionId.TXT:
                case ReportFileExtensionId.TAB:
					// Text formats get a stock picture chosen by the report's output format, not a
					// rendering of their content.
					GenerateTextPages(publishedReport.OutputFormat, reportId, pages, width, height, timeoutMsec);
					break;

				case ReportFileExtensionId.TSV:
					GenerateTextPages(publishedReport.OutputFormat, reportId, pages, width, height, timeoutMsec);
					break;
            }
        }

		/// <summary>
		/// Pages below 1 are skipped, but there is no upper bound because text pages are not
		/// counted. The width and height only shape the file name; the image written is the
		/// embedded thumbnail as stored.
		/// </summary>
		void GenerateTextPages(ReportOutputFormatId outputFormat, Guid reportId, IEnumerable<int> pages, int width, int height, int timeoutMsec)
		{
			foreach(int page in pages)
			{
				if(page < 1)
					continue;

				string previewPath = GetPreviewPath(reportId, page, width, height);

                _fileStreamLocker.Lock(
                    previewPath,
                    FileAccess.Write,
                    timeoutMsec,
                    outputStream =>
                    {
                        Stream thumb = null;
                        try
                        {
                            // The resource name ends in the output format enum member's name
                            // followed by "_thumb_70x90.png". A missing resource leaves thumb
                            // null, so the stream is closed with nothing written to it.
                            thumb = Assembly.GetExecutingAssembly().GetManifestResourceStream("Garvovex.JaldaRex.WebEngine.Resources." + outputFormat + "_thumb_70x90.png");
                        }
                        catch
                        {
                            //if no image resources can be found for the format just leave it blank
                        }

                        if (thumb != null)
                        {
                            thumb.CopyTo(outputStream);
                        }

                        outputStream.Close();
                    });
			}
		}

        /// <summary>
        /// Fits the original size inside the requested box while keeping its aspect ratio, and
        /// returns (width, height). If either original dimension is zero, the requested box is
        /// returned unchanged. Convert.ToInt32 rounds to the nearest integer, and exact halves go
        /// to the even value.
        /// </summary>
        public Tuple<int, int> GetResizeDimensions(double origWidth, double origHeight, int width, int height)
        {
            if (origWidth == 0.0 || origHeight == 0.0)
            {
                return new Tuple<int, int>(width, height);
            }

            double docRatio = origWidth/origHeight;
            double reqRatio = (double)width / height;

            int scaledWidth, scaledHeight;
            // A taller-than-box shape fills the height: 612x792 in a 200x200 box gives ratio
            // 0.7727 <= 1, so the height is 200 and the width is 154.55, rounded to 155. A wider
            // shape such as 1000x500 fills the width and gives 200x100.
            if (docRatio <= reqRatio)
            {
                scaledHeight = height;
                scaledWidth = Convert.ToInt32(scaledHeight * docRatio);
            }
            else
            {
                scaledWidth = width;
                scaledHeight = Convert.ToInt32(scaledWidth / docRatio);
            }

            return new Tuple<int, int>(scaledWidth, scaledHeight);
        }

        /// <summary>
        /// Always writes the page-1 preview. The source stream is opened before the lock is taken,
        /// and it is read and decoded inside the locked callback.
        /// </summary>
        void GenerateImage(Guid reportId, int width, int height, int timeoutMsec)
        {
            string previewPath = GetPreviewPath(reportId, 1, width, height);

            using (FileStream reportStream = GetReportStream(reportId))
            {
                _fileStreamLocker.Lock(
                    previewPath,
                    FileAccess.Write,
                    timeoutMsec,
                    outputStream =>
                    {
                        using (Aspose.Imaging.Image image = Aspose.Imaging.Image.Load(reportStream))
                        {
                            Tuple<int, int> scaledDims = GetResizeDimensions(image.Width, image.Height, width, height);

                            int scaledWidth = scaledDims.Item1;
                            int scaledHeight = scaledDims.Item2;

                            // The decoded image is resized in place with adaptive resampling
                            // before it is encoded as PNG.
                            image.Resize(scaledWidth, scaledHeight, ResizeType.AdaptiveResample);

                            ImageOptionsBase saveOptions = new PngOptions();
                            image.Save(outputStream, saveOptions);
                        }

                        outputStream.Close();
                    });
            }
        }

        /// <summary>
        /// Repeats the access check and expects both the report and its File to be non-null;
        /// callers reach it only after GeneratePages has confirmed this.
        /// </summary>
        FileStream GetReportStream(Guid reportId)
        {
            PublishedReport report = GetPublishedReport(reportId);
            return _fileService.Read(report.File.Id);
        } 

        /// <summary>
        /// The PDF is parsed once and then every requested page is rendered from it. Aspose.Pdf
        /// page collections are 1-based, so the page number indexes Pages directly and valid pages
        /// run from 1 to Count.
        /// </summary>
        void GeneratePdfPages(Guid reportId, IEnumerable<int> pages, int width, int height, int timeoutMsec)
        {
            using(FileStream reportStream = GetReportStream(reportId))
            {
                // ReSharper disable once UseObjectOrCollectionInitializer
                var pdfDocument = new Aspose.Pdf.Document(reportStream);
                int docPageCount = pdfDocument.Pages.Count;

                foreach(int page in pages)
                {
                    if (page < 1 || page > docPageCount)
                        continue;

                    string previewPath = GetPreviewPath(reportId, page, width, height);

                    _fileStreamLocker.Lock(
                        previewPath,
                        FileAccess.Write,
                        timeoutMsec,
                        outputStream =>
                        {
                            var r = new Resolution(300);
                            Aspose.Pdf.Page docPage = pdfDocument.Pages[page];

                            // At 90 or 270 degrees the page is displayed sideways, so width and
                            // height are swapped before fitting; otherwise a rotated page would
                            // get the wrong aspect ratio.
                            int rotationDegree = Aspose.Pdf.Page.RotationToInt(docPage.Rotate);
                            Aspose.Pdf.Rectangle rect = docPage.Rect;
                            // ReSharper disable once CompareOfFloatsByEqualityOperator
                            double docWidth = rotationDegree == 0 || rotationDegree == 180 ? rect.Width : rect.Height;
                            // ReSharper disable once CompareOfFloatsByEqualityOperator
                            double docHeight = rotationDegree == 0 || rotationDegree == 180 ? rect.Height : rect.Width;

                            Tuple<int, int> scaledDims = GetResizeDimensions(docWidth, docHeight, width, height);

                            int scaledWidth = scaledDims.Item1;
                            int scaledHeight = scaledDims.Item2;

                            // ReSharper disable once UseObjectOrCollectionInitializer
                            var pngDevice = new PngDevice(scaledWidth, scaledHeight, r);
                            pngDevice.Process(docPage, outputStream);
                            outputStream.Close();
                        });
                }
            }
        }

        /// <summary>
        /// Word page indexes are 0-based, hence page - 1, while the preview path keeps the 1-based
        /// number. Page count and page size come from the document's layout.
        /// </summary>
        void GenerateWordPages(Guid reportId, IEnumerable<int> pages, int width, int height, int timeoutMsec)
        {
            using(FileStream reportStream = GetReportStream(reportId))
            {
                // ReSharper disable once UseObjectOrCollectionInitializer
                var wordDoc = new Aspose.Words.Document(reportStream);
                int docPageCount = wordDoc.PageCount;

                foreach(int page in pages)
                {
                    if(page < 1 || page > docPageCount)
                        continue;

                    int pageIdx = page - 1;

                    string previewPath = GetPreviewPath(reportId, page, width, height);
                    _fileStreamLocker.Lock(
                        previewPath,
                        FileAccess.Write,
                        timeoutMsec,
                        outputStream =>
                        {
                            Aspose.Words.Rendering.PageInfo pageInfo = wordDoc.GetPageInfo(pageIdx);

                            Tuple<int, int> scaledDims = GetResizeDimensions(pageInfo.WidthInPoints, pageInfo.HeightInPoints, width, height);

                            int scaledWidth = scaledDims.Item1;
                            int scaledHeight = scaledDims.Item2;

                            using (var bitmap = new Bitmap(scaledWidth, scaledHeight))
                            {
                                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                                {
                                    // Word draws text on a transparent surface, so the bitmap is
                                    // first filled with the document's page color to give the
                                    // preview a background.
                                    System.Drawing.Color pageColor = wordDoc.PageColor;

                                    // sometimes if page color is not specified it is return as semi-transparent black,
                                    // which in reality it should be white (word)
                                    if(pageColor.A == 0)
                                        pageColor = System.Drawing.Color.White;

                                    graphics.FillRectangle(new System.Drawing.SolidBrush(pageColor), 0, 0, scaledWidth, scaledHeight);
                                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                                    graphics.PageUnit = GraphicsUnit.Pixel;
                                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                                    // RenderToSize scales the whole page into the fitted
                                    // rectangle, and the bitmap was created at exactly that size.
                                    wordDoc.RenderToSize(pageIdx, graphics, 0, 0, scaledWidth, scaledHeight);
                                    bitmap.Save(outputStream, ImageFormat.Png);
                                }
                            }

                            outputStream.Close();
                        });
                }
            }
        }

        /// <summary>
        /// Each worksheet counts as one page, so page 1 is the first sheet. Only the first printed
        /// page of a sheet is previewed.
        /// </summary>
        void GenerateExcelPages(Guid reportId, IEnumerable<int> pages, int width, int height, int timeoutMsec)
        {
            using(FileStream reportStream = GetReportStream(reportId))
            {
                // ReSharper disable once UseObjectOrCollectionInitializer
                var xlsDoc = new Workbook(reportStream);
                int docPageCount = xlsDoc.Worksheets.Count;

                foreach(int page in pages)
                {
                    if(page < 1 || page > docPageCount)
                        continue;

                    int sheetIdx = page - 1;

                    string previewPath = GetPreviewPath(reportId, page, width, height);
                    _fileStreamLocker.Lock(
                        previewPath,
                        FileAccess.Write,
                        timeoutMsec,
                        outputStream =>
                        {
                            Worksheet sheet = xlsDoc.Worksheets[sheetIdx];

                            int res = 300;
                            // The sheet is rendered at 300 DPI and then scaled down, which keeps
                            // small text readable after the fit.
                            var opts = new ImageOrPrintOptions
                            {
                                ImageFormat = ImageFormat.Png,
                                OnePagePerSheet = false,
                                SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias,
                                TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit,
                                HorizontalResolution = res,
                                VerticalResolution = res
                            };

                            var renderer = new SheetRender(sheet, opts);
                            if (renderer.PageCount > 0)
                            {
                                var stream = new MemoryStream();
                                // The page size from the renderer gives the aspect ratio used for
                                // fitting; the large rendered image is then drawn into a bitmap of
                                // the fitted size with bicubic interpolation.
                                Size docSize = renderer.GetPageSize(0);

                                Tuple<int, int> scaledDims = GetResizeDimensions(docSize.Width, docSize.Height, width, height);

                                int scaledWidth = scaledDims.Item1;
                                int scaledHeight = scaledDims.Item2;
                                var imageFormat = ImageFormat.Png;
                                renderer.ToImage(0, stream);
                                stream.Position = 0;

                                using (var img = System.Drawing.Image.FromStream(stream))
                                {
                                    using (var bitmap = new Bitmap(scaledWidth, scaledHeight))
                                    {
                                        using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                                        {
                                            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                                            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                            graphics.DrawImage(img, 0, 0, bitmap.Width, bitmap.Height);
                                        }

                                        bitmap.Save(outputStream, imageFormat);
                                    }
                                }
                            }
                            else
                            {
                                // A sheet with no printable pages gets a stock blank page image
                                // instead. If that resource is missing, nothing is written.
                                var emptyFile = Assembly.GetExecutingAssembly().GetManifestResourceStream("Garvovex.JaldaRex.WebEngine.Resources.empty_743x1050.png");
                                if (emptyFile != null)
                                {
                                    emptyFile.CopyTo(outputStream);
                                }
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Slide size is set once for the whole presentation, so the fitted dimensions are worked
        /// out once before the loop and reused for every slide.
        /// </summary>
        void GeneratePptxPages(Guid reportId, IEnumerable<int> pages, int width, int height, int timeoutMsec)
        {
            using(FileStream reportStream = GetReportStream(reportId))
            {
                var pptxDoc = new Presentation(reportStream);
                int docPageCount = pptxDoc.Slides.Count;

                Tuple<int, int> scaledDims = GetResizeDimensions(pptxDoc.SlideSize.Size.Width, pptxDoc.SlideSize.Size.Height, width, height);

                int newWidth = scaledDims.Item1;
                int newHeight = scaledDims.Item2;

                foreach(int page in pages)
                {
                    if(page < 1 || page > docPageCount)
                        continue;

                    // Slides are indexed from 0, so page 1 maps to index 0.
                    int sheetIdx = page - 1;

                    string previewPath = GetPreviewPath(reportId, page, width, height);
                    _fileStreamLocker.Lock(
                        previewPath,
                        FileAccess.Write,
                        timeoutMsec,
                        outputStream =>
                        {  
                            ISlide slide = pptxDoc.Slides[sheetIdx];
                            var bitmap = slide.GetThumbnail(new Size(newWidth, newHeight));
                            bitmap.Save(outputStream, ImageFormat.Png);
                            outputStream.Close();
                        });
                }
            }
        }

        /// <summary>
        /// Builds names like "{reportId}-p3-w200-h300.png", so each page and size pair gets its own
        /// cached file. Returns null for an inaccessible report; each call looks the report up and
        /// checks permission again.
        /// </summary>
        public string GetPreviewPath(Guid reportId, int page, int width, int height)
        {
            PublishedReport publishedReport = GetPublishedReport(reportId);
            if(publishedReport == null)
                return null;

            string fileName = string.Format("{0}-p{1}-w{2}-h{3}.png", reportId, page, width, height);

            return Path.Combine(_previewTmpPath, fileName);
        }

        /// <summary>
        /// Returns null for a missing report or for one whose owner is not the current user. The
        /// GetInfo permission on the report's app is checked only after ownership has been
        /// confirmed.
        /// </summary>
        PublishedReport GetPublishedReport(Guid reportId)
        {
            PublishedReport report = _publishedReportSvc.Get(reportId);
            Guid userId = _authenticationService.GetCurrentUserId();

            if(report == null || report.User.Id != userId)
            {
                return null;
            }

            _authorizationService.CheckAppPermission(report.Report.App.Id, ActionSection.OnDemand, ActionName.GetInfo);
            return report;
        }
    }
}
