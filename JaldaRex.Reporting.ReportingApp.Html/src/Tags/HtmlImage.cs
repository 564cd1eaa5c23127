/*
 * Replaces an image tag with the image itself, embedded as a base64 data URI, and reports the size
 * of the surrounding HTML element through ITagTemplateImage. Produce exports the data image to a
 * file, reads it back and writes the URI. If that fails, it writes an empty string and clears the
 * element's alt text when that text holds just the tag. WidthMM and HeightMM read the enclosing
 * element's width and height attributes as pixels at 96 DPI and convert them to millimetres.
 */
using System;
using System.IO;
using System.Xml;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Html.BaseTags;
using JaldaRex.Reporting.ReportingApp.Html.File;

namespace JaldaRex.Reporting.ReportingApp.Html.Tags
{
    class HtmlImage : HtmlTag, ITagTemplateImage, ITagTemplateEntity
    {
        /// <summary>
        /// HTML text of the source file, read by GetSizeFromHtmlTag; Produce reads the base class's
        /// _HtmlFile instead.
        /// </summary>
        readonly HtmlFile _originHtmlFile;
        private readonly int _defaultDpi = 96;//hardcoded due to implicite assumption in other functions
        public HtmlImage(HtmlFile htmlFile)
        {
            _originHtmlFile = htmlFile;
        }


        ITemplateEntity ITagTemplateImage.TemplateEntity
        {
            get { return GetTemplateEntity(); }
        }

        double ITagTemplateImage.WidthMM
        {
            get
            {
                double width = GetSizeFromHtmlTag("width");
                if (width == 0)
                {
                    return 0;
                }

                // Converts pixels to millimetres at _defaultDpi: 192 px / 96 = 2 inches, times
                // 25.4 gives 50.8 mm. A missing or unparsable size gives 0.
                return (width / _defaultDpi) * 25.4;
            }
        }

        double ITagTemplateImage.HeightMM
        {
            get
            {
                double height = GetSizeFromHtmlTag("height");
                if (height == 0)
                {
                    return 0;
                }

                return (height / _defaultDpi) * 25.4;
            }
        }
        int ITagTemplateImage.DefaultDpi
        {
            get { return _defaultDpi; }
        }

        /// <summary>
        /// Fixed settings: no zoom, no aspect ratio kept, and the ExceptionNotRaised fallback.
        /// </summary>
        double ITagTemplateImage.Zoom
        {
            get { return 1; }
        }

        KeepAspectRatio ITagTemplateImage.KeepAspectRatio
        {
            get { return KeepAspectRatio.AspectRatioNone; }
        }

        FallbackOperation ITagTemplateImage.Fallback
        {
            get { return FallbackOperation.ExceptionNotRaised; }
        }

        private double GetSizeFromHtmlTag(string dim)//dim is in ["width", "height"]
        {
            string htmlTag = "";
            // Any failure while cutting out the element, such as having no '<' before the tag,
            // leaves htmlTag empty and the result 0.
            try
            {
                //Take the last html tag opened before the curlybrace
                int OpenTagposition = _originHtmlFile.HtmlText.Substring(0, this.PositionStartCurrent).LastIndexOf('<');

                htmlTag = _originHtmlFile.HtmlText.Substring(OpenTagposition, _originHtmlFile.HtmlText.IndexOf('>', OpenTagposition) - OpenTagposition + 1);
                // Closing a non-self-closing element lets it parse as XML. Lowercasing makes an
                // IMG element match the appended closing tag and makes attribute names match the
                // lowercase dim.
                if (!htmlTag.EndsWith("/>"))
                    htmlTag += "</img>";
                htmlTag = htmlTag.ToLowerInvariant();
            }
            catch (Exception)
            {
            }

            if (!string.IsNullOrEmpty(htmlTag))
            {
                XmlDocument xmlDoc = new XmlDocument();
                try
                {
                    xmlDoc.LoadXml(htmlTag);
                    string value = xmlDoc.DocumentElement.GetAttribute(dim);
                    double sizeValue;
                    // Only a plain number parses; a value such as "100px" or "50%" fails TryParse
                    // and the method returns 0.
                    if (double.TryParse(value, out sizeValue))
                        return sizeValue;
                }
                catch (Exception)
                {
                }
            }

            return 0;
        }

        internal ITemplateEntity GetTemplateEntity()
        {
            return this.HtmlTagEntity.TemplateEntity;
        }
        private string CopyToTempFile(string FileName)
        {
            string strImage = "";

            if (System.IO.File.Exists(FileName) && (this._HtmlFile.TemporaryPath != ""))
            {
                if (this._HtmlFile.ExtImage == "")
                {
                    this._HtmlFile.ExtImage = Path.GetExtension(FileName);
                }
                int prog = this._HtmlFile.ProgImage + 1;
                strImage = "JaldaRex_Image_" + prog.ToString() + this._HtmlFile.ExtImage;
                string TempFile = this._HtmlFile.TemporaryPath + "\\" + strImage;

                if (System.IO.File.Exists(TempFile))
                {
                    System.IO.File.Delete(TempFile);
                }

                if (!System.IO.File.Exists(TempFile))
                {
                    System.IO.File.Copy(FileName, TempFile);
                }
                this._HtmlFile.ProgImage = prog;
            }

            return strImage;
        }

        private static string EncodeImageToEmbedInHtml(string fileName)
        {
            // Reads the whole file into memory; the prefix is always image/png whatever the file
            // type.
            using (FileStream filestream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                byte[] bytes = new byte[filestream.Length];
                filestream.Read(bytes, 0, Convert.ToInt32(filestream.Length));
                return "data:image/png;base64," + Convert.ToBase64String(bytes, Base64FormattingOptions.None);
            }
        }

        override protected void Produce()
        {
            int posAlt = 0;
            int posEndAlt = 0;

            ITemplateImage dvImage = this.HtmlTagEntity.TemplateEntity.As<ITemplateImage>();
            string TempName = "";

            if (dvImage.DataImage == null)
            {//No image, do nothing
                return;
            }

            // ExportToFile returns the path of the exported image, which is then read back and
            // encoded.
            TempName = dvImage.DataImage.As<IExportToFile>().ExportToFile();

            string ImgHtml = "";
            try
            {
                // Any read error leaves ImgHtml empty, which leads to the alt-text handling below.
                ImgHtml = EncodeImageToEmbedInHtml(TempName);
            }
            catch (Exception)
            {
            }

            WriteHtml(ImgHtml);

            if (ImgHtml == "")
            {//Something went wrong, image could not be included
                string imgTag = "";
                bool isTagAlt = false;
                // Scans from the tag's position up to the element's '>'. Once the text read so far
                // contains ALT=" in any case, posAlt marks the character after that quote, and the
                // next quote sets posEndAlt one past the closing quote.
                for (int i = PositionStartCurrent + 1; i < _HtmlFile.HtmlText.Length + 1; i++)
                {
                    if (_HtmlFile.HtmlText.Substring(i - 1, 1) == ">")
                    {
                        break;
                    }
                    imgTag += _HtmlFile.HtmlText.Substring(i - 1, 1);
                    if (isTagAlt && _HtmlFile.HtmlText.Substring(i - 1, 1) == "\"")
                    {
                        posEndAlt = i;
                        break;
                    }
                    if (!isTagAlt && imgTag.ToUpper().IndexOf("ALT=\"") > -1)
                    {
                        isTagAlt = true;
                        posAlt = i;
                    }
                }
                if (posAlt != 0 && posEndAlt != 0 && posEndAlt > posAlt)
                {
                    // TAG_CUSTOM is the text between the quotes; it is cleared only when it equals
                    // this tag's Tag, so alt text written by hand is kept.
                    string TAG_CUSTOM = _HtmlFile.HtmlText.Substring(posAlt, posEndAlt - posAlt - 1);
                    if (TAG_CUSTOM != "" && TAG_CUSTOM == HtmlTagEntity.Tag)
                    {
                        WriteHtml("", posAlt + 1, (posEndAlt - posAlt - 1));
                    }
                }

            }
        }



        override protected void PrepareOutput()
        {
            //Do nothing
        }

        public ITemplateEntity TemplateEntity
        {
            get { return GetTemplateEntity(); }
        }
    }
}
