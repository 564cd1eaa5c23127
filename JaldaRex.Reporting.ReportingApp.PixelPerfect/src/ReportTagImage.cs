/*
 * Image tag that links a template image to a report control. In its constructor it registers
 * itself in the tag store. During production it asks the template's data image to export itself to
 * a file and loads that file as the cached Image. Through ITagTemplateImage it tells the template
 * side how big to render the image and how to fit it. All of these sizing answers come from the
 * XRPictureBox Sizing mode of the control and from the report unit. Controls that are not picture
 * boxes get zero sizes, no aspect ratio and no fallback.
 */
using JaldaRex.Reporting.Interfaces;
using System;
using System.Drawing;
using System.Drawing.Printing;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using Image = System.Drawing.Image;
using Model = DevExpress.XtraReports.UI;
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Support;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    internal class ReportTagImage : ReportTagRecordTemplateEntity<ITemplateImage>, ITagTemplateImage
    {
        #region Private section

        /// <summary>
        /// Report control that holds the image; its type and Sizing mode drive all the
        /// ITagTemplateImage answers below.
        /// </summary>
        private readonly XRControl _control;

        #endregion

        #region Constructors

        public ReportTagImage(ReportTagStore tagStore, ReportTagRecordGroup parent, ITemplateImage templateImage, string dataMember, XRControl control)
            : base(parent, templateImage, dataMember, true)
        {
            // Registration runs before _control is assigned, so during AddTag this tag's control
            // is still null.
            tagStore.AddTag(this);
            _control = control;
        }

        #endregion

        #region Execution section

        /// <summary>
        /// Binds the output to the parent group's data source under this tag's DataMember, so every
        /// record of the parent supplies its own image.
        /// </summary>
        protected override void PrepareOutput(XRControl outputControl, XRBinding outputBinding)
        {
            outputBinding.Assign(Parent.DataSource, DataMember);
            return;
        }

        protected override void PrepareOutput()
        {
            return;
        }

        /// <summary>
        /// Cache is null when there is no template entity, no data image, or the export returns no
        /// path; otherwise it is the Image loaded from the exported file.
        /// </summary>
        protected override void Produce(out object cache)
        {
            if (TemplateEntity != null && TemplateEntity.DataImage != null)
            {
                string filePath = TemplateEntity.DataImage.UnknownAs<IExportToImage>().ExportToImage();
                if (filePath != null)
                {
                    // Image.FromFile keeps the file open until the Image is disposed.
                    cache = Image.FromFile(filePath);
                    return;
                }
            }
            cache = null;
        }

        #endregion

        #region Implementation of ITagTemplateImage

        JaldaRex.Reporting.Interfaces.ITemplateEntity ITagTemplateImage.TemplateEntity
        {
            get { return TemplateEntity; }
        }

        /// <summary>
        /// Returns a width only for Sizing modes where the control's box decides the image size
        /// (StretchImage, ZoomImage, Squeeze, Tile); Normal, AutoSize and CenterImage give 0. Those
        /// same four modes are the ones for which Fallback returns SetBounding.
        /// </summary>
        double ITagTemplateImage.WidthMM
        {
            get
            {
                XRPictureBox picBox = _control as XRPictureBox;
                if (picBox == null)
                {
                    return 0;
                }
                if (picBox.Sizing == ImageSizeMode.Normal || picBox.Sizing == ImageSizeMode.AutoSize || picBox.Sizing == ImageSizeMode.CenterImage)
                {
                    return 0;
                }
                return ConvertoToMM(_control.Size.Width);
            }
        }

        /// <summary>
        /// Same rules as WidthMM, applied to the control's height.
        /// </summary>
        double ITagTemplateImage.HeightMM
        {
            get
            {
                XRPictureBox picBox = _control as XRPictureBox;
                if (picBox == null)
                {
                    return 0;
                }
                if (picBox.Sizing == ImageSizeMode.Normal || picBox.Sizing == ImageSizeMode.AutoSize || picBox.Sizing == ImageSizeMode.CenterImage)
                {
                    return 0;
                }
                return ConvertoToMM(_control.Size.Height);
            }
        }

        int ITagTemplateImage.DefaultDpi
        {
            // Convert.ToInt32 rounds a fractional Dpi to the nearest integer, with ties going to
            // the even value.
            get { return Convert.ToInt32(_control.Dpi); }
        }

        double ITagTemplateImage.Zoom
        {
            // Always 1.
            get { return 1; }
        }

        /// <summary>
        /// ZoomImage, Squeeze and Tile keep the aspect ratio (KeepLeftDown); the other modes give
        /// None, and a Sizing value not listed throws NotSupportedException.
        /// </summary>
        KeepAspectRatio ITagTemplateImage.KeepAspectRatio
        {
            get
            {
                if (!(_control is XRPictureBox))
                {
                    return KeepAspectRatio.None;
                }
                switch (((XRPictureBox)_control).Sizing)
                {
                    case ImageSizeMode.Normal:
                        return KeepAspectRatio.None;
                    case ImageSizeMode.StretchImage:
                        return KeepAspectRatio.None;
                    case ImageSizeMode.AutoSize:
                        return KeepAspectRatio.None;
                    case ImageSizeMode.CenterImage:
                        return KeepAspectRatio.None;
                    case ImageSizeMode.ZoomImage:
                        return KeepAspectRatio.KeepLeftDown;
                    case ImageSizeMode.Squeeze:
                        return KeepAspectRatio.KeepLeftDown;
                    case ImageSizeMode.Tile:
                        return KeepAspectRatio.KeepLeftDown;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// SetBounding for the modes that fit the image into the control box (StretchImage,
        /// ZoomImage, Squeeze, Tile); None otherwise, and a Sizing value not listed throws
        /// NotSupportedException.
        /// </summary>
        FallbackOperation ITagTemplateImage.Fallback
        {
            get
            {
                if (!(_control is XRPictureBox))
                {
                    return FallbackOperation.None;
                }
                switch (((XRPictureBox)_control).Sizing)
                {
                    case ImageSizeMode.Normal:
                        return FallbackOperation.None;
                    case ImageSizeMode.StretchImage:
                        return FallbackOperation.SetBounding;
                    case ImageSizeMode.AutoSize:
                        return FallbackOperation.None;
                    case ImageSizeMode.CenterImage:
                        return FallbackOperation.None;
                    case ImageSizeMode.ZoomImage:
                        return FallbackOperation.SetBounding;
                    case ImageSizeMode.Squeeze:
                        return FallbackOperation.SetBounding;
                    case ImageSizeMode.Tile:
                        return FallbackOperation.SetBounding;
                    default:
                        throw new NotSupportedException();
                }
            }
        }

        #endregion

        #region Private section

        /// <summary>
        /// Converts a size in the root report's unit to millimetres; for example 250 tenths of a
        /// millimetre gives 25, 100 hundredths of an inch gives 100 × 0.1 × 2.54 = 25.4, and 96
        /// pixels at 96 per inch gives 25.4.
        /// </summary>
        private double ConvertoToMM(int value)
        {
            switch (_control.RootReport.ReportUnit)
            {
                case ReportUnit.TenthsOfAMillimeter:
                    return value / 10.0 * 1.0;
                case ReportUnit.HundredthsOfAnInch:
                    return value * 0.1 * 2.54;
                case ReportUnit.Pixels:
                    return value / 96.0 * 25.4;

            }
            // Any other report unit gives 0, the same value used for sizes the template should not
            // force.
            return 0;
        }

        #endregion
    }

}
