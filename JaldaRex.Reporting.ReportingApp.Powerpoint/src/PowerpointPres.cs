/*
 * Turns a PowerPoint template into report tags and writes out the filled presentation. GetTags
 * scans the shapes, table cells and chart data of each slide for "<name>" markers that match
 * template entities. It groups slides bound to a dataset (through a custom slide tag and an
 * optional slide range) into SlideTag objects and wraps the other tagged slides in plain Slide
 * objects, each holding a typed tag per marker. Each tag stores an index path to its template
 * shape. After Slide.PrepareOutput maps template slides onto the output presentation, GetOutput
 * follows that path to the matching output shape, which Produce fills. SlideTag clones its slide
 * group once per dataset row, and Reset drops cached output shapes between rows; SaveTo and
 * SaveToEx write the result by file extension, with optional PDF compression and encryption.
 */
using Aspose;
using Aspose.Cells;
using Aspose.Slides;
using Aspose.Slides.Charts;
using Aspose.Slides.Export;
using Telmerio.NET.DelphiInterop;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using SaveFormat = Aspose.Slides.Export.SaveFormat;
using TagList = JaldaRex.Reporting.Interfaces.TagList;

namespace JaldaRex.Reporting.ReportingApp.Powerpoint
{
  public partial class PowerpointPres : IReportingFile
  {
    /// <summary>
    /// The wrapped Aspose presentation, set once by the private constructor; every scan, clone and
    /// save in this class works on it.
    /// </summary>
    private Aspose.Slides.Presentation PPresentation;

    /// <summary>
    /// All public constructors and Clone funnel through here, so the format check below applies to
    /// every presentation this class wraps.
    /// </summary>
    private PowerpointPres(Aspose.Slides.Presentation ClonedPres)
    {
      // A presentation whose source format is binary .ppt is saved to an in-memory .pptm stream
      // and re-read from it, so in that case PPresentation holds a presentation built from that
      // stream; any other format is kept as passed.
      if (ClonedPres.SourceFormat == SourceFormat.Ppt)
      { // workaround for bug in (pre 13.11.1) Aspose
        using (MemoryStream MS = new MemoryStream())
        {
          ClonedPres.Save(MS, SaveFormat.Pptm);
          // Rewinds the stream to the start before loading; otherwise the reader would start at
          // the end of the data just written.
          MS.Position = 0;
          PPresentation = new Aspose.Slides.Presentation(MS);
        }
      }
      else
      {
        PPresentation = ClonedPres;
      }
    }

    /// <summary>
    /// Starts from a new, empty Aspose presentation.
    /// </summary>
    public PowerpointPres() : this(new Aspose.Slides.Presentation())
    {
    }

    /// <summary>
    /// Loads the presentation from the named file; the private constructor then applies its format
    /// check.
    /// </summary>
    public PowerpointPres(String PresName) : this(new Aspose.Slides.Presentation(PresName))
    {
    }

    public Aspose.Slides.Presentation Presentation
    {
      get { return PPresentation; }
    }

    #region IReportingFile Members

    /// <summary>
    /// Builds an independent copy by saving the current presentation to an in-memory .pptm stream
    /// and loading it back with automatic format detection. Changes to the copy, such as slide
    /// clones made per dataset row, do not touch this template.
    /// </summary>
    public IReportingFile Clone()
    {
      using (MemoryStream MS = new MemoryStream())
      {
        PPresentation.Save(MS, SaveFormat.Pptm);
        MS.Position = 0;
        Aspose.Slides.LoadOptions Options = new Aspose.Slides.LoadOptions(Aspose.Slides.LoadFormat.Auto);
        Aspose.Slides.Presentation NewPPresentation = new Aspose.Slides.Presentation(MS, Options);
        return new PowerpointPres(NewPPresentation);
      }
    }

    /// <summary>
    /// Builds the tag tree in four passes: collect marker hits per shape, group slides into
    /// dataset-bound SlideTag objects, give every other slide that still has hits a plain Slide,
    /// then turn each hit into a concrete tag object on its slide. The result holds only slide
    /// objects; the per-shape tags live in each slide's Tags list.
    /// </summary>
    public TagList GetTags(ITemplateEntityList TemplateEntities)
    {
      TagList Result = new JaldaRex.Reporting.Support.TagList();

      List<TagObj> ShapeTags = new List<TagObj>();
      List<ColumnTagObj> ColTags = new List<ColumnTagObj>();

      // Only one level of grouping is unpacked. A group shape's children are added in its place,
      // but a group nested inside a group is added as a single shape and its children are not
      // scanned.
      List<Shape> FlattenShapes = new List<Shape>();
      foreach (Aspose.Slides.Slide Slide in PPresentation.Slides)
      {
        foreach (Shape Shape in Slide.Shapes)
        {
          if (Shape is GroupShape)
          {
            foreach (Shape GroupShape in ((GroupShape)Shape).Shapes)
            {
              FlattenShapes.Add(GroupShape);
            }
          }
          else
          {
            FlattenShapes.Add(Shape);
          }
        }
      }

      foreach (Shape Shape in FlattenShapes)
      {
        MatchCollection Matches = null;
        bool placeholder = false;
        // A placeholder counts only if it is of Object or Picture type and has alternative text;
        // such an AutoShape is then scanned by its alternative text rather than by its text frame.
        if (Shape.Placeholder != null)
        {
          if (Shape.Placeholder.Type == PlaceholderType.Object || Shape.Placeholder.Type == PlaceholderType.Picture)
          { // In Chinese Version PlaceHolder shapes are identified as Object Type!
            if (Shape.AlternativeText != "")
            {
              placeholder = true;
            }
          }
        }

        // Picture frames and Object/Picture placeholders carry their markers in the alternative
        // text. The lazy pattern "<.*?>" matches each shortest bracketed run, so "<A> and <B>"
        // gives two hits.
        if (Shape is PictureFrame || (Shape is AutoShape && placeholder == true))
        {
          Matches = Regex.Matches(Shape.AlternativeText, @"<.*?>");
        }

        // Ordinary AutoShapes are scanned by the visible text of their text frame. Shapes with
        // neither alternative-text nor text-frame markers leave Matches null and add nothing here.
        if (Shape is AutoShape && !placeholder)
        {
          AutoShape AShape = ((AutoShape)Shape);
          if (AShape.TextFrame != null)
          {
            Matches = Regex.Matches(AShape.TextFrame.Text, @"<.*?>");
          }
        }

        if (Matches != null)
        {
          foreach (Match Match in Matches)
          {
            // Strips the angle brackets, so "<Revenue>" becomes the lookup name "Revenue"; names
            // that the entity list does not know are skipped.
            string strName = Match.Value.Replace("<", "").Replace(">", "");

            if (TemplateEntities[strName] != null)
            {
              ShapeTags.Add(new TagObj(strName, TemplateEntities[strName], Shape, (Aspose.Slides.Slide)Shape.Slide));
            }
          }
        }

        // Tables are scanned cell by cell, so each hit keeps the cell it came from.
        if (Shape is Aspose.Slides.Table)
        {
          Aspose.Slides.Table Tbl = (Aspose.Slides.Table)Shape;
          ShapeTags.AddRange(FindInTableEx(Tbl, @"<.*?>", TemplateEntities));
        }

        if (Shape is IChart)
        {
          Aspose.Slides.Charts.Chart Chart = Shape as Chart;
          // The chart type picks the finder. Bubble charts record X, Y and size columns, scatter
          // charts record X and Y columns, and all other charts record category and value columns.
          switch (Chart.Type)
          {
            case ChartType.Bubble:
            case ChartType.Bubble3D:
              ColTags = FindTagsInBubbleChartWorkbook(Chart, TemplateEntities);
              break;
            case ChartType.XYScatter:
            case ChartType.XYScatterLines:
            case ChartType.XYScatterLinesNoMarkers:
            case ChartType.XYScatterSmooth:
            case ChartType.XYScatterSmoothNoMarkers:
              ColTags = FindTagsInScatterChartWorkbook(Chart, TemplateEntities);
              break;
            default:
              ColTags = FindTagsInStandardChartWorkbook(Chart, TemplateEntities);
              break;
          }

          // All column hits of one chart are wrapped in one group object with an empty name and no
          // entity, so the chart becomes a single tag with one child per column.
          if (ColTags.Count > 0)
          {
            ColumnGroupTagObj GroupTagObj = new ColumnGroupTagObj("", null, Chart, (Aspose.Slides.Slide)Chart.Slide);
            GroupTagObj.AddColumns(ColTags);
            ShapeTags.Add(GroupTagObj);
          }
        }
      }

      {
        // Maps each template slide to the slide object that owns it; a slide enters this map at
        // most once, which keeps a slide from joining two groups.
        Dictionary<Aspose.Slides.Slide, Slide> SlideAdded = new Dictionary<Aspose.Slides.Slide, Slide>();
        Slide CurrentSlide = null;

        for (int i = 0; i < ShapeTags.Count; i++)
        {
          TagObj SlideTag = ShapeTags[i];

          if (!SlideAdded.ContainsKey(SlideTag.Slide))
          {
            ITemplateEntity TemplateEntity = null;

            // The slide's custom-data tag under this fixed key names the dataset entity that
            // drives the slide. An empty value leaves the slide ungrouped here.
            if (SlideTag.Slide.CustomData.Tags["44332289-40e9-43c3-ad03-9686630e1631"] != "")
            {
              TemplateEntity = TemplateEntities[SlideTag.Slide.CustomData.Tags["44332289-40e9-43c3-ad03-9686630e1631"]];
              // Only entities of dataset type with a data dataset qualify; anything else leaves
              // the slide for the plain Slide pass below.
              if (!TemplateEntity.UnknownIs<ITemplateDataset>())
              {
                TemplateEntity = null;
              }
              if ((TemplateEntity != null) && (TemplateEntity.UnknownAs<ITemplateDataset>().DataDataset != null))
              {
                ITemplateDataset TDataset = TemplateEntity.UnknownAs<ITemplateDataset>();

                if (TDataset.UnknownIs<IPropertyValueList>())
                {
                  PowerPointPageProperties ppProperties = new PowerPointPageProperties(TDataset.UnknownAs<IPropertyValueList>(), null);
                  // A non-empty SlideNumber property gives a range of slides to repeat together
                  // per record; without it the tagged slide alone forms the group.
                  if (ppProperties.SlideNumber != "" && ppProperties.SlideNumber != null)
                  {
                    // The range must be "start-end" with 1-based bounds. For "2-4", SlideStart is
                    // 2 and SlideEnd is 4, so indexes 1, 2 and 3 are taken. Text that does not
                    // split into two parts or fails the checks adds no group.
                    string[] slideNumbers = ppProperties.SlideNumber.Split('-');
                    if (slideNumbers.Length == 2)
                    {
                      int SlideStart, SlideEnd;
                      if (int.TryParse(slideNumbers[0], out SlideStart) && int.TryParse(slideNumbers[1], out SlideEnd) && SlideStart > 0 && SlideEnd >= SlideStart)
                      {
                        for (int idx = SlideStart - 1; idx < SlideEnd; idx++)
                        {
                          // Stops at the end of the presentation or at the first slide already
                          // owned by another group, so overlapping ranges are cut short rather
                          // than shared.
                          if (Presentation.Slides.Count < idx + 1 || SlideAdded.ContainsKey((Aspose.Slides.Slide)SlideTag.Slide.Presentation.Slides[idx]))
                          {
                            break;
                          }
                          // The first slide of the range creates the SlideTag and enters the
                          // result; each later slide is appended to its template slides, in order.
                          if (idx == SlideStart - 1)
                          {
                            CurrentSlide = new SlideTag((Aspose.Slides.Slide)SlideTag.Slide.Presentation.Slides[idx], TemplateEntity.UnknownAs<ITemplateDataset>());
                            Result.Add(CurrentSlide);
                          }
                          else
                          {
                            CurrentSlide.AddTemplateSlide(SlideTag.Slide.Presentation.Slides[idx]);
                          }
                          SlideAdded.Add((Aspose.Slides.Slide)SlideTag.Slide.Presentation.Slides[idx], CurrentSlide);
                        }
                      }
                    }
                  }
                  else
                  {
                    // Without a range, the tag's own slide becomes a one-slide SlideTag bound to
                    // the dataset.
                    CurrentSlide = new SlideTag(SlideTag.Slide, TemplateEntity.UnknownAs<ITemplateDataset>());
                    Result.Add(CurrentSlide);
                    SlideAdded.Add(SlideTag.Slide, CurrentSlide);
                  }
                }
              }
            }
          }
        }
        // delete ShapeTags for slides that will be deleted
        ShapeTags = ShapeTags.Where(t =>
          !t.TemplateEntity.UnknownIs<ITemplateField>() || SlideAdded.ContainsKey(t.Slide)).ToList();

        // Any remaining hit whose slide has no owner yet gets a plain Slide, so such slides are
        // added to the result once, in the order their first hits were found.
        for (int i = 0; i < ShapeTags.Count; i++)
        {
          TagObj SlideTag = ShapeTags[i];
          if (!SlideAdded.ContainsKey(SlideTag.Slide))
          {
            CurrentSlide = new Slide(SlideTag.Slide);
            Result.Add(CurrentSlide);
            SlideAdded.Add(SlideTag.Slide, CurrentSlide);
          }
        }

        // Walks the hits backwards, so tags are added to each slide's Tags list in the reverse of
        // the order they were found.
        for (int i = ShapeTags.Count - 1; i >= 0; i--)
        {
          TagObj SlideTag = ShapeTags[i];
          if (SlideAdded.TryGetValue(SlideTag.Slide, out CurrentSlide))
          {
            // Picture frames become image tags only when the entity is an image with data; a
            // missing image leaves the marker without a tag.
            if (SlideTag.Shape.GetType().IsAssignableFrom(typeof(PictureFrame)) && SlideTag.TemplateEntity.UnknownIs<ITemplateImage>() && SlideTag.TemplateEntity.UnknownAs<ITemplateImage>().DataImage != null)
            {
              ImageTag ImageTag = new ImageTag(CurrentSlide, (PictureFrame)SlideTag.Shape, (ITemplateImage)SlideTag.TemplateEntity);
              CurrentSlide.Tags.Add(ImageTag);
            }
            else if (SlideTag.Shape.GetType().IsAssignableFrom(typeof(AutoShape)))
            {
              // Text shapes take the first entity kind that matches, in the order single value,
              // column, cell, field and table, each only when its data object is non-null.
              if (SlideTag.TemplateEntity.UnknownIs<ITemplateSingleValue>() && SlideTag.TemplateEntity.UnknownAs<ITemplateSingleValue>().DataSingleValue != null)
              {
                AutoShapeSingleValueTag TemplateValueTag = new AutoShapeSingleValueTag(CurrentSlide, SlideTag.Name, (AutoShape)SlideTag.Shape, SlideTag.TemplateEntity.UnknownAs<ITemplateSingleValue>());
                CurrentSlide.Tags.Add(TemplateValueTag);
              }
              else if (SlideTag.TemplateEntity.UnknownIs<ITemplateColumn>() && SlideTag.TemplateEntity.UnknownAs<ITemplateColumn>().DataColumn != null)
              {
                AutoShapeColumnTag ColumnTag = new AutoShapeColumnTag(CurrentSlide, SlideTag.Name, (AutoShape)SlideTag.Shape, SlideTag.TemplateEntity.UnknownAs<ITemplateColumn>());
                CurrentSlide.Tags.Add(ColumnTag);
              }
              else if (SlideTag.TemplateEntity.UnknownIs<ITemplateCell>() && SlideTag.TemplateEntity.UnknownAs<ITemplateCell>().DataCell != null)
              {
                AutoShapeCellTag CellTag = new AutoShapeCellTag(CurrentSlide, SlideTag.Name, (AutoShape)SlideTag.Shape, SlideTag.TemplateEntity.UnknownAs<ITemplateCell>());
                CurrentSlide.Tags.Add(CellTag);
              }
              else if (SlideTag.TemplateEntity.UnknownIs<ITemplateField>() && SlideTag.TemplateEntity.UnknownAs<ITemplateField>().DataField != null)
              {
                FieldTag FTag = new FieldTag(CurrentSlide, SlideTag.Name, (AutoShape)SlideTag.Shape, SlideTag.TemplateEntity.UnknownAs<ITemplateField>());
                CurrentSlide.Tags.Add(FTag);
              }
              else if (SlideTag.TemplateEntity.UnknownIs<ITemplateTable>() && SlideTag.TemplateEntity.UnknownAs<ITemplateTable>().DataTable != null)
              {
                AutoShapeTableTag ATableTag = new AutoShapeTableTag(CurrentSlide, SlideTag.Name, (AutoShape)SlideTag.Shape, SlideTag.TemplateEntity.UnknownAs<ITemplateTable>());
                CurrentSlide.Tags.Add(ATableTag);
              }
            }
            else if (SlideTag is CellTagObj)
            {
              // Table cell hits map the same entity kinds to cell tags, passing the cell's first
              // row and column so the tag can find the same cell in the output table.
              if (SlideTag.TemplateEntity.UnknownIs<ITemplateSingleValue>() && SlideTag.TemplateEntity.UnknownAs<ITemplateSingleValue>().DataSingleValue != null)
              {
                CellSingleValueTag CellSingleValTag = new CellSingleValueTag(CurrentSlide, SlideTag.Name, (Table)SlideTag.Shape, SlideTag.TemplateEntity.UnknownAs<ITemplateSingleValue>(), ((CellTagObj)SlideTag).Cell.FirstRowIndex, ((CellTagObj)SlideTag).Cell.FirstColumnIndex);
                CurrentSlide.Tags.Add(CellSingleValTag);
              }
              else if (SlideTag.TemplateEntity.UnknownIs<ITemplateCell>() && SlideTag.TemplateEntity.UnknownAs<ITemplateCell>().DataCell != null)
              {
                CellCellTag CellCTag = new CellCellTag(CurrentSlide, SlideTag.Name, (Table)SlideTag.Shape, SlideTag.TemplateEntity.UnknownAs<ITemplateCell>(), ((CellTagObj)SlideTag).Cell.FirstRowIndex, ((CellTagObj)SlideTag).Cell.FirstColumnIndex);
                CurrentSlide.Tags.Add(CellCTag);
              }
              else if (SlideTag.TemplateEntity.UnknownIs<ITemplateField>() && SlideTag.TemplateEntity.UnknownAs<ITemplateField>().DataField != null)
              {
                CellFieldTag CellFTag = new CellFieldTag(CurrentSlide, SlideTag.Name, (Table)SlideTag.Shape, SlideTag.TemplateEntity.UnknownAs<ITemplateField>(), ((CellTagObj)SlideTag).Cell.FirstRowIndex, ((CellTagObj)SlideTag).Cell.FirstColumnIndex);
                CurrentSlide.Tags.Add(CellFTag);
              }
              else if (SlideTag.TemplateEntity.UnknownIs<ITemplateTable>() && SlideTag.TemplateEntity.UnknownAs<ITemplateTable>().DataTable != null)
              {
                CellTableTag CellTTag = new CellTableTag(CurrentSlide, SlideTag.Name, (Table)SlideTag.Shape, SlideTag.TemplateEntity.UnknownAs<ITemplateTable>(), ((CellTagObj)SlideTag).Cell.FirstRowIndex, ((CellTagObj)SlideTag).Cell.FirstColumnIndex);
                CurrentSlide.Tags.Add(CellTTag);
              }
              else if (SlideTag.TemplateEntity.UnknownIs<ITemplateColumn>() && SlideTag.TemplateEntity.UnknownAs<ITemplateColumn>().DataColumn != null)
              {
                CellColumnTag CellCteoTag = new CellColumnTag(CurrentSlide, SlideTag.Name, (Table)SlideTag.Shape, SlideTag.TemplateEntity.UnknownAs<ITemplateColumn>(), ((CellTagObj)SlideTag).Cell.FirstRowIndex, ((CellTagObj)SlideTag).Cell.FirstColumnIndex);
                CurrentSlide.Tags.Add(CellCteoTag);
              }
            }
            else if (SlideTag.Shape.GetType().IsAssignableFrom(typeof(Aspose.Slides.Table)) && SlideTag.TemplateEntity.UnknownIs<ITemplateTable>())
            {

            }
            else if (SlideTag is ColumnGroupTagObj)
            {
              // The first column decides the chart tag kind. The bubble test must come before the
              // scatter test, because a bubble column is also a scatter column by inheritance.
              if ((SlideTag as ColumnGroupTagObj).ColumnsTag[0] is BubbleColumnTagObj)
              {
                BubbleChartTag BubbleChartTag = new BubbleChartTag(CurrentSlide, (Chart)SlideTag.Shape);
                foreach (BubbleColumnTagObj TagObj in (SlideTag as ColumnGroupTagObj).ColumnsTag)
                {
                  if (TagObj.TemplateEntity.UnknownIs<ITemplateColumn>())
                  {
                    BubbleChartColumnTag BubbleChartColumnTag = new BubbleChartColumnTag(BubbleChartTag, TagObj.TemplateEntity.UnknownAs<ITemplateColumn>(),
                      TagObj.SeriesIndex, TagObj.ColumnIndex, TagObj.IsYValue, TagObj.IsSize);
                    BubbleChartTag.Tags.Add(BubbleChartColumnTag);
                  }
                }

                // A chart tag joins the slide only if at least one of its columns is a template
                // column.
                if (BubbleChartTag.Tags.Count > 0)
                {
                  CurrentSlide.Tags.Add(BubbleChartTag);
                }
              }
              else if ((SlideTag as ColumnGroupTagObj).ColumnsTag[0] is ScatterColumnTagObj)
              {
                ScatterChartTag ScatterChartTag = new ScatterChartTag(CurrentSlide, (Chart)SlideTag.Shape);
                foreach (ScatterColumnTagObj TagObj in (SlideTag as ColumnGroupTagObj).ColumnsTag)
                {
                  if (TagObj.TemplateEntity.UnknownIs<ITemplateColumn>())
                  {
                    ScatterChartColumnTag ScatterChartColumnTag = new ScatterChartColumnTag(ScatterChartTag, TagObj.TemplateEntity.UnknownAs<ITemplateColumn>(),
                      TagObj.SeriesIndex, TagObj.ColumnIndex, TagObj.IsYValue);
                    ScatterChartTag.Tags.Add(ScatterChartColumnTag);
                  }
                }

                if (ScatterChartTag.Tags.Count > 0)
                {
                  CurrentSlide.Tags.Add(ScatterChartTag);
                }
              }
              else
              {
                StandardChartTag ChartTag = new StandardChartTag(CurrentSlide, (Chart)SlideTag.Shape);
                foreach (StandardColumnTagObj TagObj in (SlideTag as ColumnGroupTagObj).ColumnsTag)
                {
                  if (TagObj.TemplateEntity.UnknownIs<ITemplateColumn>())
                  {
                    StandardChartColumnTag StandardChartColumnTag = new StandardChartColumnTag(ChartTag, TagObj.TemplateEntity.UnknownAs<ITemplateColumn>(), TagObj.IsCategory, TagObj.SeriesIndex, TagObj.ColumnIndex);
                    ChartTag.Tags.Add(StandardChartColumnTag);
                  }
                }

                if (ChartTag.Tags.Count > 0)
                {
                  CurrentSlide.Tags.Add(ChartTag);
                }
              }
            }
          }
        }
      }

      return Result;
    }

    /// <summary>
    /// Picks the Aspose save format from the lower-cased file extension; an extension that is not
    /// listed, or none at all, falls through to binary .ppt.
    /// </summary>
    public void SaveTo(string Filename)
    {
      var ext = Path.GetExtension(Filename);
      switch (ext.ToLowerInvariant())
      {
        case ".html":
          PPresentation.Save(Filename, SaveFormat.Html);
          break;
        case ".pdf":
          SaveFormat format = SaveFormat.Pdf;

          // PDF output uses Flate text compression, PDF 1.5 compliance, JPEG quality 100 and a
          // sufficient resolution of 220.
          PdfOptions saveOptions = new PdfOptions();
          saveOptions.TextCompression = PdfTextCompression.Flate;
          saveOptions.Compliance = PdfCompliance.Pdf15;
          saveOptions.JpegQuality = 100;
          saveOptions.SufficientResolution = 220;

          using (var tempStream = new MemoryStream())
          {
            // The PDF is rendered from a fresh presentation loaded from an in-memory .pptx copy,
            // rather than from PPresentation directly.
            PPresentation.Save(tempStream, SaveFormat.Pptx);
            tempStream.Position = 0;

            using (var presentationTempStream = new Aspose.Slides.Presentation(tempStream))
              presentationTempStream.Save(Filename, format, saveOptions);
          }
          break;
        case ".ppt":
          PPresentation.Save(Filename, SaveFormat.Ppt);
          break;
        case ".pptm":
          PPresentation.Save(Filename, SaveFormat.Pptm);
          break;
        case ".pptx":
          PPresentation.Save(Filename, SaveFormat.Pptx);
          break;
        default:
          // for very old (2003) versions of PowerPoint
          PPresentation.Save(Filename, SaveFormat.Ppt);
          break;
      }
    }

    /// <summary>
    /// Routes output by the format's extension, given here without a leading dot, unlike SaveTo,
    /// which reads the dot form from the file name.
    /// </summary>
    public void SaveToEx(string Filename, IFileFormat OutputFormat, IFileFormatProperties Properties)
    {
      if (OutputFormat.Extension == "print")
      {
        // For printing, the file name is passed to Presentation.Print, which takes it as the
        // printer name.
        PPresentation.Print(Filename);
      }
      else if (Properties != null)
      {
        // With properties, PDF goes through the compression and encryption path and every other
        // format through the encryption-only path; without properties, SaveTo chooses the format
        // from the file name.
        if (OutputFormat.Extension == "pdf")
        {
          this.SaveToPDFWithProperties(Filename, Properties);
        }
        else
        {
          this.SaveWithStandardProperties(Filename, OutputFormat, Properties);
        }
      }
      else
      {
        this.SaveTo(Filename);
      }
    }

    /// <summary>
    /// Sets encryption and write protection on PPresentation itself and then saves through SaveTo.
    /// These settings stay on the presentation for any later save.
    /// </summary>
    private void SaveWithStandardProperties(string Filename, IFileFormat OutputFormat, IFileFormatProperties Properties)
    {
      if (Properties.UnknownAs<IFileFormatPropertiesEncryption>().Enabled)
      {
        if (!string.IsNullOrEmpty(Properties.UnknownAs<IFileFormatPropertiesEncryption>().Password))
        {
          // Encrypts only when a non-empty open password is given; the write password is checked
          // separately, so either can be set without the other.
          Presentation.ProtectionManager.Encrypt(Properties.UnknownAs<IFileFormatPropertiesEncryption>().Password);
        }
        if (!string.IsNullOrEmpty(Properties.UnknownAs<IFileFormatPropertiesEncryptionWrite>().PasswordWrite))
        {
          PPresentation.ProtectionManager.SetWriteProtection(Properties.UnknownAs<IFileFormatPropertiesEncryptionWrite>().PasswordWrite);
        }
      }

      this.SaveTo(Filename);
    }

    /// <summary>
    /// Maps the compression level to JPEG quality: High gives 100 with a resolution of 220, Normal
    /// gives 60 and Low gives 20. Any other level keeps the PdfOptions defaults.
    /// </summary>
    private void SaveToPDFWithProperties(string Filename, IFileFormatProperties Properties)
    {
      PdfOptions SaveOptions = new PdfOptions();

      if (Properties.UnknownAs<IFileFormatPropertiesCompression>().Level == FileFormatCompressionLevel.High)
      {
        SaveOptions.JpegQuality = 100;
        SaveOptions.SufficientResolution = 220;
      }
      if (Properties.UnknownAs<IFileFormatPropertiesCompression>().Level == FileFormatCompressionLevel.Normal)
      {
        SaveOptions.JpegQuality = 60;
      }
      if (Properties.UnknownAs<IFileFormatPropertiesCompression>().Level == FileFormatCompressionLevel.Low)
      {
        SaveOptions.JpegQuality = 20;
      }


      // With encryption enabled, the PDF is rendered into memory, loaded into an Aspose.Pdf
      // document and encrypted with AES-256 there, since the encryption is applied through
      // Aspose.Pdf's Document.Encrypt.
      if (Properties.UnknownAs<IFileFormatPropertiesEncryption>().Enabled)
      {
        using (MemoryStream tmpStream = new MemoryStream())
        {
          this.Presentation.Save(tmpStream, SaveFormat.Pdf);
          Aspose.Pdf.Document pdfDoc = new Aspose.Pdf.Document(tmpStream);
          // With no write password, the open password guards the file and the listed permissions
          // stay granted; if the open password is also empty, the document is saved unencrypted.
          if (string.IsNullOrEmpty(Properties.UnknownAs<IFileFormatPropertiesEncryptionWrite>().PasswordWrite))
          {
            Aspose.Pdf.Permissions permissons = Aspose.Pdf.Permissions.PrintDocument | Aspose.Pdf.Permissions.ModifyContent | Aspose.Pdf.Permissions.ExtractContent
                                     | Aspose.Pdf.Permissions.ModifyTextAnnotations | Aspose.Pdf.Permissions.FillForm | Aspose.Pdf.Permissions.ExtractContentWithDisabilities
                                     | Aspose.Pdf.Permissions.AssembleDocument | Aspose.Pdf.Permissions.PrintingQuality;
            if (!string.IsNullOrEmpty(Properties.UnknownAs<IFileFormatPropertiesEncryption>().Password))
            {
              pdfDoc.Encrypt(Properties.UnknownAs<IFileFormatPropertiesEncryption>().Password, null, permissons, Aspose.Pdf.CryptoAlgorithm.AESx256);
            }
          }
          else
          {
            // With a write password, it becomes the owner password and the permissions value is 0,
            // so no permission flags are granted.
            if (!string.IsNullOrEmpty(Properties.UnknownAs<IFileFormatPropertiesEncryption>().Password))
            {
              pdfDoc.Encrypt(Properties.UnknownAs<IFileFormatPropertiesEncryption>().Password,
                Properties.UnknownAs<IFileFormatPropertiesEncryptionWrite>().PasswordWrite, 0, Aspose.Pdf.CryptoAlgorithm.AESx256);
            }
            else
            {
              pdfDoc.Encrypt("", Properties.UnknownAs<IFileFormatPropertiesEncryptionWrite>().PasswordWrite, 0, Aspose.Pdf.CryptoAlgorithm.AESx256);
            }
          }
          pdfDoc.Save(Filename);
        }
      }
      else
      {
        // Without encryption, the PDF is rendered from a presentation reloaded from an in-memory
        // .pptx copy, using the quality settings chosen above.
        using (MemoryStream tmpStream = new MemoryStream())
        {
          this.Presentation.Save(tmpStream, SaveFormat.Pptx);
          tmpStream.Position = 0;
          using (Aspose.Slides.Presentation tmpPres = new Aspose.Slides.Presentation(tmpStream))
          {
            tmpPres.Save(Filename, SaveFormat.Pdf, SaveOptions);
          }
        }
      }
    }

    #endregion

    /// <summary>
    /// Returns one hit per pattern match per cell, visiting rows then columns. The Aspose table
    /// indexer takes the column first, so table[iCol, iRow] is row iRow, column iCol.
    /// </summary>
    private List<TagObj> FindInTableEx(Aspose.Slides.Table table, string pattern, ITemplateEntityList TemplateEntities)
    {
      List<TagObj> Result = new List<TagObj>();

      for (int iRow = 0; iRow < table.Rows.Count; iRow++)
      {
        for (int iCol = 0; iCol < table.Columns.Count; iCol++)
        {
          MatchCollection Matches = Regex.Matches(table[iCol, iRow].TextFrame.Text, pattern);
          foreach (Match Match in Matches)
          {
            string strName = Match.Value.Replace("<", "").Replace(">", "");
            if (TemplateEntities[strName] != null)
            {
              // Each hit keeps the cell as well as the table shape, so the tag can later find the
              // same cell in the output table.
              Result.Add(new CellTagObj(strName, TemplateEntities[strName], table[iCol, iRow], table, (Aspose.Slides.Slide)table.Slide));
            }
          }
        }
      }

      return Result;
    }

    /// <summary>
    /// Reads only the first data point of each series. Its X, Y and bubble-size cells may hold a
    /// marker naming a template column, and each recognised one becomes a column hit with the
    /// workbook column of that cell.
    /// </summary>
    private List<ColumnTagObj> FindTagsInBubbleChartWorkbook(Aspose.Slides.Charts.Chart Chart, ITemplateEntityList TemplateEntities)
    {
      List<ColumnTagObj> Result = new List<ColumnTagObj>();
      string strName = "";

      for (int i = 0; i < Chart.ChartData.Series.Count; i++)
      {
        IChartDataPoint DataPoint = Chart.ChartData.Series[i].DataPoints[0];
        int SeriesIndex;

        // The text must be longer than two characters. The first and last characters are then
        // dropped without checking them, so "<Size>" gives "Size".
        if (DataPoint.BubbleSize.Data != null && DataPoint.BubbleSize.Data.ToString().Length > 2)
        {
          strName = DataPoint.BubbleSize.Data.ToString();
          strName = strName.Substring(1, strName.Length - 2);
          if (TemplateEntities[strName] != null)
          {
            // IndexOf on the series collection gives the series' position, which later ties the
            // column back to its series when the chart is filled.
            SeriesIndex = Chart.ChartData.Series.IndexOf(Chart.ChartData.Series[i]);
            // The two flags read (IsYValue, IsSize): size is (false, true), Y is (true, false),
            // and X is (false, false).
            Result.Add(new BubbleColumnTagObj(TemplateEntities[strName], SeriesIndex, DataPoint.BubbleSize.AsCell.Column, false, true));
          }
        }

        if (DataPoint.XValue.Data != null && DataPoint.XValue.Data.ToString().Length > 2)
        {
          strName = DataPoint.XValue.Data.ToString();
          strName = strName.Substring(1, strName.Length - 2);
          if (TemplateEntities[strName] != null)
          {
            SeriesIndex = Chart.ChartData.Series.IndexOf(Chart.ChartData.Series[i]);
            Result.Add(new BubbleColumnTagObj(TemplateEntities[strName], SeriesIndex, DataPoint.XValue.AsCell.Column, false, false));
          }
        }

        if (DataPoint.YValue.Data != null && DataPoint.YValue.Data.ToString().Length > 2)
        {
          strName = DataPoint.YValue.Data.ToString();
          strName = strName.Substring(1, strName.Length - 2);
          if (TemplateEntities[strName] != null)
          {
            SeriesIndex = Chart.ChartData.Series.IndexOf(Chart.ChartData.Series[i]);
            Result.Add(new BubbleColumnTagObj(TemplateEntities[strName], SeriesIndex, DataPoint.YValue.AsCell.Column, true, false));
          }
        }
      }

      return Result;
    }

    /// <summary>
    /// Same first-data-point scan as the bubble finder, but only X and Y cells are read; the flag
    /// is true for Y and false for X.
    /// </summary>
    private List<ColumnTagObj> FindTagsInScatterChartWorkbook(Aspose.Slides.Charts.Chart Chart, ITemplateEntityList TemplateEntities)
    {
      List<ColumnTagObj> Result = new List<ColumnTagObj>();
      string strName = "";

      for (int i = 0; i < Chart.ChartData.Series.Count; i++)
      {
        IChartDataPoint DataPoint = Chart.ChartData.Series[i].DataPoints[0];
        int SeriesIndex;

        if (DataPoint.XValue.Data != null && DataPoint.XValue.Data.ToString().Length > 2)
        {
          strName = DataPoint.XValue.Data.ToString();
          strName = strName.Substring(1, strName.Length - 2);
          if (TemplateEntities[strName] != null)
          {
            SeriesIndex = Chart.ChartData.Series.IndexOf(Chart.ChartData.Series[i]);
            Result.Add(new ScatterColumnTagObj(TemplateEntities[strName], SeriesIndex, DataPoint.XValue.AsCell.Column, false));
          }
        }

        if (DataPoint.YValue.Data != null && DataPoint.YValue.Data.ToString().Length > 2)
        {
          strName = DataPoint.YValue.Data.ToString();
          strName = strName.Substring(1, strName.Length - 2);
          if (TemplateEntities[strName] != null)
          {
            SeriesIndex = Chart.ChartData.Series.IndexOf(Chart.ChartData.Series[i]);
            Result.Add(new ScatterColumnTagObj(TemplateEntities[strName], SeriesIndex, DataPoint.YValue.AsCell.Column, true));
          }
        }
      }

      return Result;
    }

    /// <summary>
    /// Collects category cells and first-point value cells whose text is exactly "&lt;name&gt;" for
    /// a known entity. Category hits get series index -1; value hits get the index of their series.
    /// </summary>
    private List<ColumnTagObj> FindTagsInStandardChartWorkbook(Aspose.Slides.Charts.Chart Chart, ITemplateEntityList TemplateEntities)
    {
      List<ColumnTagObj> Result = new List<ColumnTagObj>();
      IChartData ChartData = Chart.ChartData;
      string strName = "";
      string strValue;
      int CategorySeriesIndex = -1;

      foreach (IChartCategory Category in ChartData.Categories)
      {
        if (Category.Value != null)
        {
          strValue = Category.Value.ToString();
          // Requires the opening and closing angle brackets and a known entity name, so "<Month>"
          // qualifies while "Month" or "<>" does not.
          if (strValue.Length > 2 && strValue.Substring(0, 1) == "<" && strValue.Substring(strValue.Length - 1, 1) == ">" && TemplateEntities[strValue.Substring(1, strValue.Length - 2)] != null)
          {
            strName = strValue.Substring(1, strValue.Length - 2);
            Result.Add(new StandardColumnTagObj(TemplateEntities[strName], true, CategorySeriesIndex, Category.AsCell.Column));
          }
        }
      }

      foreach (IChartSeries Series in ChartData.Series)
      {
        // Only the first data point of each series is read, so a marker placed in a later point of
        // the same series is not found.
        if (Series.DataPoints[0].Value.Data != null)
        {
          strValue = Series.DataPoints[0].Value.Data.ToString();
          if (strValue.Length > 2 && strValue.Substring(0, 1) == "<" && strValue.Substring(strValue.Length - 1, 1) == ">" && TemplateEntities[strValue.Substring(1, strValue.Length - 2)] != null)
          {
            strName = strValue.Substring(1, strValue.Length - 2);
            Result.Add(new StandardColumnTagObj(TemplateEntities[strName], false, ChartData.Series.IndexOf(Series), Series.DataPoints[0].Value.AsCell.Column));
          }
        }
      }

      return Result;
    }

    /// <summary>
    /// Holds one marker hit: the name without brackets, the matched entity, the shape it sits in
    /// and that shape's slide. Slide is the key for grouping hits by slide in GetTags.
    /// </summary>
    private class TagObj
    {
      private string _Name;
      private ITemplateEntity _TemplateEntity;
      private Shape _Shape;
      private Aspose.Slides.Slide _Slide;


      public TagObj(string Name, ITemplateEntity TemplateEntity, Shape Shape, Aspose.Slides.Slide Slide)
      {
        _Name = Name;
        _TemplateEntity = TemplateEntity;
        _Shape = Shape;
        _Slide = Slide;
      }

      public string Name
      {
        get { return _Name; }
      }

      public ITemplateEntity TemplateEntity
      {
        get { return _TemplateEntity; }
      }

      public Shape Shape
      {
        get { return _Shape; }
      }

      public Aspose.Slides.Slide Slide
      {
        get { return _Slide; }
      }
    }

    /// <summary>
    /// A hit inside a table cell; Shape holds the whole table and Cell holds the cell with the
    /// marker.
    /// </summary>
    private class CellTagObj : TagObj
    {
      private ICell _Cell;

      public CellTagObj(string Name, ITemplateEntity TemplateEntity, ICell Cell, Shape Shape, Aspose.Slides.Slide Slide)
      : base(Name, TemplateEntity, Shape, Slide)
      {
        _Cell = Cell;
      }

      public ICell Cell
      {
        get { return _Cell; }
      }
    }

    /// <summary>
    /// One chart's hits bundled into a single hit whose Shape is the chart; the list of columns
    /// decides which chart tag kind GetTags builds.
    /// </summary>
    private class ColumnGroupTagObj : TagObj
    {
      private List<ColumnTagObj> Columns;

      public ColumnGroupTagObj(string Name, ITemplateEntity TemplateEntity, Aspose.Slides.Charts.Chart Chart, Aspose.Slides.Slide Slide)
      : base(Name, TemplateEntity, Chart, Slide)
      {
        Columns = new List<ColumnTagObj>();
      }

      public void AddColumns(List<ColumnTagObj> ColumnTags)
      {
        Columns.AddRange(ColumnTags);
      }

      public List<ColumnTagObj> ColumnsTag
      {
        get { return Columns; }
      }
    }

    /// <summary>
    /// A chart data column found by a marker: the series it belongs to (-1 for categories) and its
    /// column in the chart's data workbook.
    /// </summary>
    private class ColumnTagObj
    {
      private ITemplateEntity _TemplateEntity;
      private int _SeriesIndex;
      private int _ColumnIndex;

      public ColumnTagObj(ITemplateEntity TemplateEntity, int SeriesIndex, int ColumnIndex)
      {
        _TemplateEntity = TemplateEntity;
        _SeriesIndex = SeriesIndex;
        _ColumnIndex = ColumnIndex;
      }

      public int SeriesIndex
      {
        get { return _SeriesIndex; }
      }

      public int ColumnIndex
      {
        get { return _ColumnIndex; }
      }

      public ITemplateEntity TemplateEntity
      {
        get { return _TemplateEntity; }
      }
    }

    /// <summary>
    /// Marks whether the column feeds the chart categories rather than a series' values.
    /// </summary>
    private class StandardColumnTagObj : ColumnTagObj
    {
      private bool _IsCategory;

      public StandardColumnTagObj(ITemplateEntity TemplateEntity, bool IsCategory, int SeriesIndex, int ColumnIndex)
      : base(TemplateEntity, SeriesIndex, ColumnIndex)
      {
        _IsCategory = IsCategory;
      }

      public bool IsCategory
      {
        get { return _IsCategory; }
      }
    }

    /// <summary>
    /// Marks a scatter column as Y values; false means X values.
    /// </summary>
    private class ScatterColumnTagObj : ColumnTagObj
    {
      private bool _IsYValue;

      public ScatterColumnTagObj(ITemplateEntity TemplateEntity, int SeriesIndex, int ColumnIndex, bool IsYValue)
      : base(TemplateEntity, SeriesIndex, ColumnIndex)
      {
        _IsYValue = IsYValue;
      }

      public bool IsYValue
      {
        get { return _IsYValue; }
      }
    }

    /// <summary>
    /// Adds the bubble-size flag. A column with neither flag set is the X column.
    /// </summary>
    private class BubbleColumnTagObj : ScatterColumnTagObj
    {
      private bool _IsSize;

      public BubbleColumnTagObj(ITemplateEntity TemplateEntity, int SeriesIndex, int ColumnIndex, bool IsYValue, bool IsSize)
      : base(TemplateEntity, SeriesIndex, ColumnIndex, IsYValue)
      {
        _IsSize = IsSize;
      }

      public bool IsSize
      {
        get { return _IsSize; }
      }
    }

    /// <summary>
    /// Common base of every tag object. The explicit ITag.PrepareOutput forwards only when the
    /// output file is a PowerpointPres and does nothing for any other IReportingFile.
    /// </summary>
    private abstract class BasePresentationObject<TParent> : ITag where TParent : class
    {
      void ITag.PrepareOutput(IReportingFile Output)
      {
        if (Output is PowerpointPres)
        {
          this.PrepareOutput((PowerpointPres)Output);
        }
      }

      public abstract TParent Parent
      {
        get;
      }

      public abstract void PrepareOutput(PowerpointPres Pres);
      public abstract void Produce();
      public abstract void Reset();
    }

    private abstract class BasePresentationContainedObject<TParent> : BasePresentationObject<TParent> where TParent : class
    {
      /// <summary>
      /// Held weakly, so the child does not keep its parent alive. Parent returns null once the
      /// parent is collected, so the slide objects must stay referenced, as they are from the
      /// TagList returned by GetTags.
      /// </summary>
      private WeakReference parent;

      public BasePresentationContainedObject(TParent Parent)
      {
        parent = new WeakReference(Parent);
      }

      public override TParent Parent
      {
        get
        {
          if (parent.IsAlive)
          {
            return (TParent)parent.Target;
          }
          else
          {
            return null;
          }
        }
      }
    }

    /// <summary>
    /// Locates its shape in the output by an index path captured from the template. indexes[0] is
    /// the position of the template slide within the slide group, and the rest is the path through
    /// the shape collection and any nested groups.
    /// </summary>
    private abstract class BasePresentationShapeContainedObject<T> : BasePresentationContainedObject<Slide> where T : Shape
    {
      private int[] indexes;
      private T output = null;

      /// <summary>
      /// For a shape inside a group at position 5 on the second template slide of the group, where
      /// the shape is child 2, indexes becomes {1, 5, 2}. If the shape's slide is not among the
      /// parent's template slides, indexes stays {0}.
      /// </summary>
      public BasePresentationShapeContainedObject(Slide Parent, T Shape)
        : base(Parent)
      {
        this.indexes = new int[1];
        for (int i = 0; i < Parent.TemplateSlides.Length; i++)
        {
          if (Shape.Slide == Parent.TemplateSlides[i])
          {
            this.indexes[0] = i;
            this.indexes = this.indexes.Concat(this.CollectIndexes(Shape, i)).ToArray();
          }
        }
      }

      /// <summary>
      /// Returns the index path of Shape within the template slide's shapes. It tries the shape
      /// collection first, then searches each group shape depth-first and prefixes the group's
      /// index, and returns null when the shape is not found.
      /// </summary>
      private int[] CollectIndexes(T Shape, int iPos)
      {
        // The delegate is declared null first so the lambda can call itself by name for nested
        // groups.
        Func<IShapeCollection, int[]> collect = null;

        collect = (Shapes) =>
        {
          int idx = Shapes.IndexOf(Shape);

          if (idx > -1)
          {
            return new int[] { idx };
          }
          else
          {
            return
            (
              from idx1 in Enumerable.Range(0, Shapes.Count)
              where Shapes[idx1] is GroupShape
              let a = collect(((GroupShape)Shapes[idx1]).Shapes)
              let idxs = (a != null) ? new int[] { idx1 }.Concat(a) : null
              where (idxs != null)
              select idxs.ToArray()
            ).FirstOrDefault();
          }
        };

        return collect(this.Parent.TemplateSlides[iPos].Shapes);
      }

      /// <summary>
      /// Resolves the path against the current output slides and caches the result until Reset.
      /// This relies on the output slide having the same shape order as its template, which holds
      /// for clones.
      /// </summary>
      protected T GetOutput()
      {
        if (this.output != null)
          return this.output;

        Func<ShapeCollection, int[], IShape> getter = null;

        getter = (Shapes, index) =>
        {
          if ((index != null) && (index.Length > 0))
          {
            if (index.Length == 1)
              return Shapes[index[0]];
            else
            {
              // Each step of the path except the last must land on a group shape; any other shape
              // makes the lookup return null.
              if (Shapes[index[0]] is GroupShape)
                return getter(((GroupShape)Shapes[index[0]]).Shapes as ShapeCollection, index.Skip(1).ToArray());
              else
                return null;
            }
          }

          return null;
        };
        // OutputSlides[indexes[0]] picks the output slide for the same position in the group, so a
        // shape on the second template slide resolves on the second output slide of the current
        // record.
        this.output = (T)getter(this.Parent.OutputSlides[this.indexes[0]].Shapes as ShapeCollection,
          this.indexes.Skip(1).ToArray());

        return this.output;
      }

      /// <summary>
      /// Clears the cached shape so the next GetOutput resolves against whatever output slides the
      /// parent now holds; SlideTag calls this when it moves to another record.
      /// </summary>
      public override void Reset()
      {
        this.output = null;
      }
    }

    private abstract class BasePresentationShapeContainedTaggedObject<T> : BasePresentationShapeContainedObject<T> where T : Shape
    {
      public readonly string Tag;

      public BasePresentationShapeContainedTaggedObject(Slide Parent, string Tag, T ParentShape)
        : base(Parent, ParentShape)
      {
        this.Tag = Tag;
      }
    }

    /// <summary>
    /// Narrows the shape lookup to one table cell, at the row and column taken from the template
    /// cell.
    /// </summary>
    private abstract class BasePresentationCellContainedTaggedObject : BasePresentationShapeContainedTaggedObject<Table>
    {
      private ICell output = null;
      private int _RowIdx;
      private int _ColIdx;

      public BasePresentationCellContainedTaggedObject(Slide Parent, string Tag, Table ParentShape, int RowIdx, int ColIdx)
        : base(Parent, Tag, ParentShape)
      {
        this._RowIdx = RowIdx;
        this._ColIdx = ColIdx;
      }

      protected ICell GetOutput()
      {
        if (this.output != null)
          return this.output;

        Table ShapeOutput = base.GetOutput();
        if (ShapeOutput != null)
        {
          // The Aspose table indexer takes the column first, so this is row _RowIdx, column
          // _ColIdx of the output table.
          this.output = ShapeOutput[this._ColIdx, this._RowIdx];
        }
        return this.output;
      }

      /// <summary>
      /// Clears the cached cell and then the cached table, so both are looked up again for the next
      /// record.
      /// </summary>
      public override void Reset()
      {
        this.output = null;
        base.Reset();
      }
    }

    /// <summary>
    /// Fills a picture frame with an image exported by the data layer and reports the frame size
    /// and the stretch mode to the image producer through ITagTemplateImage.
    /// </summary>
    private class ImageTag : BasePresentationShapeContainedObject<PictureFrame>, ITagTemplateImage, ITagTemplateEntity
    {
      private PowerPointImageProperties properties;
      private ITemplateImage Image;
      private readonly int _defaultDpi;
      private readonly PictureFrame _pictureFrame;

      public ImageTag(Slide Parent, PictureFrame PictureFrame, ITemplateImage TemplateImage)
        : base(Parent, PictureFrame)
      {
        this.Image = TemplateImage;

        if (TemplateImage.UnknownIs<IPropertyValueList>())
        {
          this.properties = new PowerPointImageProperties(TemplateImage.UnknownAs<IPropertyValueList>());
        }

        // Fixed at 96 and reported as DefaultDpi.
        this._defaultDpi = 96; 
        this._pictureFrame = PictureFrame;
      }

      ITemplateEntity ITagTemplateImage.TemplateEntity
      {
        get { return this.TemplateEntity; }
      }

      /// <summary>
      /// Converts the frame width from points to millimetres; a 144 pt frame gives 144 / 72 × 25.4
      /// = 50.8 mm.
      /// </summary>
      double ITagTemplateImage.WidthMM
      {
        get
        {
          if (this._pictureFrame == null)
            return 0;

          return this._pictureFrame.Width / 72f * 25.4; // Units point to mm
        }
      }

      double ITagTemplateImage.HeightMM
      {
        get
        {
          if (this._pictureFrame == null)
            return 0;

          return this._pictureFrame.Height / 72f * 25.4; // Units point to mm
        }
      }

      int ITagTemplateImage.DefaultDpi
      {
        get
        {
          return this._defaultDpi;
        }
      }

      double ITagTemplateImage.Zoom
      {
        get
        {
          return 1;
        }
      }

      /// <summary>
      /// Reports no aspect-ratio keeping when there are no properties. FitInside keeps both ratios,
      /// FitWidth and FitHeight keep one, and an unknown stretch kind throws NotSupportedException.
      /// </summary>
      KeepAspectRatio ITagTemplateImage.KeepAspectRatio
      {
        get
        {
          if (this.properties == null)
          {
            return KeepAspectRatio.DoNotKeepAspectRatio;
          }

          switch (this.properties.ImageStretch)
          {
            case PowerPointImageProperties.ImageStretchKind.None:
              return KeepAspectRatio.DoNotKeepAspectRatio;
            case PowerPointImageProperties.ImageStretchKind.FitInside:
              return KeepAspectRatio.KeepBothAspectRatios;
            case PowerPointImageProperties.ImageStretchKind.FitWidth:
              return KeepAspectRatio.KeepWidthAspectRatio;
            case PowerPointImageProperties.ImageStretchKind.FitHeight:
              return KeepAspectRatio.KeepHeightAspectRatio;
            case PowerPointImageProperties.ImageStretchKind.Stretch:
              return KeepAspectRatio.DoNotKeepAspectRatio;
            default:
              throw new NotSupportedException();
          }
        }
      }

      /// <summary>
      /// With a stretch kind other than None, the fallback is to delete the tag object; with None,
      /// or with no properties, nothing is done.
      /// </summary>
      FallbackOperation ITagTemplateImage.Fallback
      {
        get
        {
          if (this.properties == null)
          {
            return FallbackOperation.DoNothing;
          }

          switch (this.properties.ImageStretch)
          {
            case PowerPointImageProperties.ImageStretchKind.None:
              return FallbackOperation.DoNothing;
            case PowerPointImageProperties.ImageStretchKind.FitInside:
            case PowerPointImageProperties.ImageStretchKind.FitWidth:
            case PowerPointImageProperties.ImageStretchKind.FitHeight:
            case PowerPointImageProperties.ImageStretchKind.Stretch:
              return FallbackOperation.DeleteTagObject;
            default:
              throw new NotSupportedException();
          }
        }
      }

      public override void PrepareOutput(PowerpointPres Pres)
      {
      }

      /// <summary>
      /// Replaces the picture when the data image can be exported to an existing file; in every
      /// other case the picture shape is removed from the first output slide.
      /// </summary>
      public override void Produce()
      {
        PictureFrame ImageObject = GetOutput();

        if (ImageObject != null && Image.DataImage.UnknownIs<IExportToFile>())
        {
          // The data layer writes the image to a file and returns its path; an empty path or a
          // file that does not exist leads to the removal below.
          string ImageFilename = Image.DataImage.UnknownAs<IExportToFile>().ExportToFile();
          string FilenameLib = ImageFilename;
          if (!string.IsNullOrEmpty(ImageFilename) && System.IO.File.Exists(FilenameLib))
          {
            using (Image tempImage = new Bitmap(FilenameLib))
            {
              // The bitmap is added to the presentation's image collection and then assigned to
              // the frame, so the frame shows the new image.
              IPPImage tempImg = ImageObject.Presentation.Images.AddImage(tempImage);
              // Size and aspect locks are released first so the new height and width can be set.
              ImageObject.ShapeLock.SizeLocked = false;
              ImageObject.ShapeLock.AspectRatioLocked = false;
              // Converts pixels to points at the image's rounded resolution: a 300-pixel-high
              // image at 96 dpi gives 72 / 96 × 300 = 225 pt.
              ImageObject.Height = ((float)72 / (float)Math.Round(tempImage.VerticalResolution)) * (float)tempImage.Height;
              ImageObject.Width = ((float)72 / (float)Math.Round(tempImage.VerticalResolution)) * (float)tempImage.Width;
              ImageObject.PictureFormat.Picture.Image = tempImg;
            }
            return;
          }
        }

        // Reached when there is no output shape, no exportable image or no file, so the unfilled
        // placeholder does not stay on the slide.
        Parent.OutputSlide.Shapes.Remove(ImageObject);
      }

      public ITemplateEntity TemplateEntity
      {
        get
        {
          return Image;
        }
      }
    }

    /// <summary>
    /// Base of the chart tags. Child column tags write their data into WorkbookToWrite during
    /// Produce; FinalizeOutput then writes the workbook into the output chart and lets the subclass
    /// rebuild the series from it.
    /// </summary>
    private abstract class BaseChartTag : BasePresentationShapeContainedObject<Aspose.Slides.Charts.Chart>, ITagTemplateEntity, ITagGroup
    {
      private Workbook _WorkbookToWrite;
      private TagList _TagList = new JaldaRex.Reporting.Support.TagList();

      public BaseChartTag(Slide ParentSlide, Aspose.Slides.Charts.Chart Chart)
      : base(ParentSlide, Chart)
      {
      }

      /// <summary>
      /// Does nothing unless a column tag has touched WorkbookToWrite. Otherwise it writes the
      /// workbook back as .xlsx and then calls PopulateChart, which reads the new data.
      /// </summary>
      public void FinalizeOutput()
      {
        Aspose.Slides.Charts.Chart ChartTarget = GetOutput();

        if (_WorkbookToWrite != null)
        {
          using (System.IO.MemoryStream tempStream = new System.IO.MemoryStream())
          {
            // The stream is rewound after saving so WriteWorkbookStream reads the workbook from
            // the start.
            this._WorkbookToWrite.Save(tempStream, Aspose.Cells.SaveFormat.Xlsx);
            tempStream.Position = 0;

            ChartTarget.ChartData.WriteWorkbookStream(tempStream);
          }
          this.PopulateChart(ChartTarget);
        }
      }

      public void PostPrepareOutput()
      {
      }

      public TagList Tags
      {
        get { return this._TagList; }
      }

      /// <summary>
      /// Reads the chart's embedded workbook from the output chart on first use and caches it until
      /// Reset, so every column tag of one record writes into the same workbook.
      /// </summary>
      public Workbook WorkbookToWrite
      {
        get
        {
          if (this._WorkbookToWrite == null)
          {
            Aspose.Slides.Charts.Chart ChartTarget = GetOutput();

            this._WorkbookToWrite = new Workbook(ChartTarget.ChartData.ReadWorkbookStream());
          }

          return this._WorkbookToWrite;
        }
      }

      public override void PrepareOutput(PowerpointPres Pres)
      {
      }

      public override void Produce()
      {
      }

      public ITemplateEntity TemplateEntity
      {
        get { return null; }
      }

      /// <summary>
      /// Also drops the cached workbook, so the next record reads the embedded workbook of its own
      /// cloned chart.
      /// </summary>
      public override void Reset()
      {
        base.Reset();
        this._WorkbookToWrite = null;
      }

      /// <summary>
      /// Rebuilds the chart's series from the workbook after it has been written back; each chart
      /// kind maps its columns differently.
      /// </summary>
      public abstract void PopulateChart(Aspose.Slides.Charts.Chart output);
    }

    private partial class StandardChartTag : BaseChartTag
    {
      /// <summary>
      /// Chart tag that GetTags builds for chart types other than bubble and scatter, from category
      /// and value columns.
      /// </summary>
      public StandardChartTag(Slide ParentSlide, Aspose.Slides.Charts.Chart Chart)
        : base(ParentSlide, Chart)
      {
      }
    }

    private class BubbleChartTag : BaseChartTag
    {
      public BubbleChartTag(Slide ParentSlide, Aspose.Slides.Charts.Chart Chart)
        : base(ParentSlide, Chart)
      {
      }

      /// <summary>
      /// Pairs each series with the bubble column tags carrying its index and rebuilds the series
      /// whose X, Y and size columns are all present. Other series keep their data points.
      /// </summary>
      public override void PopulateChart(Aspose.Slides.Charts.Chart output)
      {
        // The join key is the series' position in the collection, the same index the finder stored
        // when it found the marker.
        var QueryResultsChart =
          from cs1 in output.ChartData.Series
          join c1 in Enumerable.Range(0, Tags.Count).Select(i => Tags[i]).OfType<BubbleChartColumnTag>() on output.ChartData.Series.IndexOf(cs1) equals c1.SeriesIndex
          select new { Serie = cs1, Column = c1 };

        // A series is rebuilt only if it has a size column, a Y column and a column that is
        // neither. XValue gets the column that is neither and Size gets the size column. RowCount
        // is the longest column copied.
        var QuerySeriesData =
          from qe in QueryResultsChart
          group qe by qe.Serie into g
          where (g.Any(qe => qe.Column.IsSize)) && (g.Any(qe => qe.Column.IsYValue)) && g.Any(qe => !qe.Column.IsSize && !qe.Column.IsYValue)
          select new
          {
            SerieDataPoints = g.Key.DataPoints,
            XValue = g.First(qe => !qe.Column.IsSize && !qe.Column.IsYValue).Column.ColumnIndex,
            YValue = g.First(qe => qe.Column.IsYValue).Column.ColumnIndex,
            Size = g.First(qe => qe.Column.IsSize).Column.ColumnIndex,
            RowCount = g.Max(qe => qe.Column.RowCount)
          };

        var wb = output.ChartData.ChartDataWorkbook;
        foreach (var SeriesData in QuerySeriesData)
        {
          // Old points are cleared and one point is added per row. Row 0 is skipped because
          // CopyRanges pastes data from row 1, so a RowCount of 3 reads rows 1 to 3 of the first
          // worksheet.
          SeriesData.SerieDataPoints.Clear();
          for (int iRow = 0; iRow < SeriesData.RowCount; iRow++)
          {
            SeriesData.SerieDataPoints.AddDataPointForBubbleSeries(
              wb.GetCell(0, iRow + 1, SeriesData.XValue),
              wb.GetCell(0, iRow + 1, SeriesData.YValue),
              wb.GetCell(0, iRow + 1, SeriesData.Size)
            );
          }
        }
      }
    }

    private class ScatterChartTag : BaseChartTag
    {
      public ScatterChartTag(Slide ParentSlide, Aspose.Slides.Charts.Chart Chart)
        : base(ParentSlide, Chart)
      {
      }

      /// <summary>
      /// Same approach as the bubble chart with two roles: a series is rebuilt only when it has a Y
      /// column and a column that is not Y, which serves as X.
      /// </summary>
      public override void PopulateChart(Aspose.Slides.Charts.Chart output)
      {
        var QueryResultsChart =
          from cs1 in output.ChartData.Series
          join c1 in Enumerable.Range(0, Tags.Count).Select(i => Tags[i]).OfType<ScatterChartColumnTag>() on output.ChartData.Series.IndexOf(cs1) equals c1.SeriesIndex
          select new { Serie = cs1, Column = c1 };

        var QuerySeriesData =
          from qe in QueryResultsChart
          group qe by qe.Serie into g
          where g.Any(qe => qe.Column.IsYValue) && g.Any(qe => !qe.Column.IsYValue)
          select new
          {
            SerieDataPoints = g.Key.DataPoints,
            YValue = g.First(qe => qe.Column.IsYValue).Column.ColumnIndex,
            XValue = g.First(qe => !qe.Column.IsYValue).Column.ColumnIndex,
            RowCount = g.Max(qe => qe.Column.RowCount)
          };

        var wb = output.ChartData.ChartDataWorkbook;
        foreach (var SeriesData in QuerySeriesData)
        {
          SeriesData.SerieDataPoints.Clear();
          // Rows 1 to RowCount become the new points; row 0 of the workbook is not read.
          for (int iRow = 0; iRow < SeriesData.RowCount; iRow++)
          {
            SeriesData.SerieDataPoints.AddDataPointForScatterSeries(
              wb.GetCell(0, iRow + 1, SeriesData.XValue),
              wb.GetCell(0, iRow + 1, SeriesData.YValue)
            );
          }
        }
      }
    }

    /// <summary>
    /// Owns one or more template slides and their output slides at the same positions, plus the
    /// tags found on them; the slide object is its own Parent.
    /// </summary>
    private class Slide : BasePresentationObject<Slide>, ITagGroup
    {
      private ISlide[] _TemplateSlides;
      /// <summary>
      /// Starts as one empty entry; PrepareOutput fills it with the output slides that match the
      /// template slides.
      /// </summary>
      private ISlide[] _OutputSlides;
      private TagList _TagList = new JaldaRex.Reporting.Support.TagList();

      public Slide(Aspose.Slides.Slide Slide)
      {
        _TemplateSlides = new Aspose.Slides.Slide[1];
        _TemplateSlides[0] = Slide;
        _OutputSlides = new Aspose.Slides.Slide[1];
      }

      public override Slide Parent
      {
        get { return this; }
      }

      public ISlide TemplateSlide
      {
        get { return _TemplateSlides[0]; }
      }

      public ISlide OutputSlide
      {
        get { return _OutputSlides[0]; }
        set { _OutputSlides[0] = value; }
      }

      public ISlide[] TemplateSlides
      {
        get { return _TemplateSlides; }
      }

      public ISlide[] OutputSlides
      {
        get { return _OutputSlides; }
      }

      /// <summary>
      /// Appends a template slide in order; a range of slides forms the group in its original
      /// order.
      /// </summary>
      public void AddTemplateSlide(ISlide Slide)
      {
        Array.Resize(ref _TemplateSlides, _TemplateSlides.Length + 1);
        _TemplateSlides[_TemplateSlides.Length - 1] = Slide;
      }

      public void AddOutputSlide(ISlide Slide)
      {
        Array.Resize(ref _OutputSlides, _OutputSlides.Length + 1);
        _OutputSlides[_OutputSlides.Length - 1] = Slide;
      }

      /// <summary>
      /// Maps each template slide to the slide at the same position in the output presentation. A
      /// template slide numbered 3 with FirstSlideNumber 1 maps to index 2, which assumes the
      /// output has the template's slide order.
      /// </summary>
      public override void PrepareOutput(PowerpointPres Pres)
      {
        Array.Resize(ref _OutputSlides, 0);
        for (int i = 0; i < TemplateSlides.Length; i++)
        {
          int SlidePosition = TemplateSlides[i].SlideNumber - Pres.Presentation.FirstSlideNumber;

          AddOutputSlide(Pres.Presentation.Slides[SlidePosition]);
        }
      }

      public override void Produce()
      {
      }

      public void FinalizeOutput()
      {
      }

      public void PostPrepareOutput()
      {
      }

      public TagList Tags
      {
        get { return _TagList; }
      }

      public override void Reset()
      {
      }
    }

    /// <summary>
    /// Dataset-driven slide group: First and Next clone the group once per record and point the
    /// output slides at the current record's copy.
    /// </summary>
    private class SlideTag : Slide, ITagDataset, ITagTemplateEntity
    {
      private ITemplateDataset dataset;
      /// <summary>
      /// Index of the current record; also the row of ClonedSlides used for the output slides.
      /// </summary>
      private uint RecNo;
      /// <summary>
      /// Rows are records and columns are the slides of the group; row 0 holds the original output
      /// slides.
      /// </summary>
      private ISlide[,] ClonedSlides;
      PowerPointPageProperties properties;

      public SlideTag(Aspose.Slides.Slide Slide, ITemplateDataset Dataset)
        : base(Slide)
      {
        dataset = Dataset;
        if (Dataset.UnknownIs<IPropertyValueList>())
        {
          properties = new PowerPointPageProperties(Dataset.UnknownAs<IPropertyValueList>(), null);
        }
      }

      public IDataDataset Dataset
      {
        get { return dataset.DataDataset; }
      }

      /// <summary>
      /// With rows, it creates the clones on the first call only: a group of 2 slides at index 4
      /// with RowCount 3 gets row 1 at indexes 6–7 and row 2 at 8–9. With RowCount 0 or less, the
      /// group's output slides are removed from the presentation.
      /// </summary>
      public void First(int RowCount)
      {
        RecNo = 0;
        if (RowCount > 0)
        {
          // The clone table is built once; a later call with a different RowCount reuses the
          // existing table without resizing it.
          if (ClonedSlides == null)
          {
            ClonedSlides = new ISlide[RowCount, TemplateSlides.Length];
            for (int i = 0; i < OutputSlides.Length; i++)
            {
              ClonedSlides[0, i] = OutputSlides[i];
            }
            // Clones go right after the group and each is inserted at the next position, which
            // keeps records in order and assumes the group's output slides are contiguous.
            int Position = ((Aspose.Slides.Slide)OutputSlide).Presentation.Slides.IndexOf(OutputSlide);
            Position = Position + OutputSlides.Length;
            for (int i = 1; i < RowCount; i++)
            {
              for (int j = 0; j < OutputSlides.Length; j++)
              {
                ((Aspose.Slides.Slide)OutputSlide).Presentation.Slides.InsertClone(Position, OutputSlides[j]);
                ClonedSlides[i, j] = ((Aspose.Slides.Slide)OutputSlide).Presentation.Slides[Position];
                Position++;
              }
            }
          }

          for (int i = 0; i < OutputSlides.Length; i++)
          {
            OutputSlides[i] = ClonedSlides[RecNo, i];
          }

          // Every tag on the slide drops its cached output shape, so the next lookup finds it on
          // the current record's slides.
          for (int i = 0; i < this.Tags.Count; i++)
          {
            BasePresentationObject<Slide> Tag = (BasePresentationObject<Slide>)this.Tags[i];
            Tag.Reset();
          }
        }
        else
        {
          Aspose.Slides.Presentation pres = ((Aspose.Slides.Slide)OutputSlide).Presentation as Aspose.Slides.Presentation;
          for (int i = 0; i < OutputSlides.Length; i++)
          {
            pres.Slides.Remove(OutputSlides[i]);
          }
        }
      }

      /// <summary>
      /// Moves to the next record and resets the tags. Past the last row, the output slides stay on
      /// the last record. It reads ClonedSlides, so First must already have run with a positive row
      /// count.
      /// </summary>
      public void Next()
      {
        this.RecNo++;
        if (this.RecNo < ClonedSlides.GetLength(0))
        {
          for (int i = 0; i < OutputSlides.Length; i++)
          {
            OutputSlides[i] = ClonedSlides[RecNo, i];
          }

          for (int i = 0; i < this.Tags.Count; i++)
          {
            BasePresentationObject<Slide> Tag = (BasePresentationObject<Slide>)this.Tags[i];
            Tag.Reset();
          }
        }
      }

      public ITemplateEntity TemplateEntity
      {
        get { return dataset; }
      }
    }

    /// <summary>
    /// Replaces a text marker with the single value's display text, keeping the formatting of the
    /// portion that held the marker.
    /// </summary>
    private class AutoShapeSingleValueTag : BasePresentationShapeContainedTaggedObject<AutoShape>, ITagTemplateEntity
    {
      private ITemplateSingleValue _Value;

      public AutoShapeSingleValueTag(Slide Parent, string Tag, AutoShape ParentShape, ITemplateSingleValue Value)
      : base(Parent, Tag, ParentShape)
      {
        _Value = Value;
      }

      /// <summary>
      /// Makes sure the marker sits in one text portion before Produce does a plain string replace.
      /// It finds the portion where the marker starts and, if that portion lacks the full marker,
      /// appends the text of the later portions into it and empties them.
      /// </summary>
      public override void PrepareOutput(PowerpointPres Pres)
      {
        AutoShape Shape = GetOutput();
        if (Shape != null)
        {
          foreach (Paragraph Paragraph in Shape.TextFrame.Paragraphs)
          {
            if (Paragraph.Text.Contains("<" + Tag + ">"))
            {
              int RunStart = 1;
              int start = Paragraph.Text.IndexOf("<" + Tag + ">", RunStart);
              int count = 0;
              for (int i = 0; i < Paragraph.Portions.Count; i++)
              {
                if (count + Paragraph.Portions[i].Text.Length > start)
                {
                  IPortion Portion = Paragraph.Portions[i];
                  if (Portion.Text.Contains("<" + Tag + ">")) // Aspose automatically splits text on chars changing
                  {
                    break;
                  }

                  // Joining the text into one portion lets Produce find the whole marker there.
                  for (int j = i + 1; j < Paragraph.Portions.Count; j++)
                  {
                    Portion.Text += Paragraph.Portions[j].Text;
                    Paragraph.Portions[j].Text = "";
                    count += Paragraph.Portions[i].Text.Length;
                    if (count > count + Paragraph.Portions[i].Text.Length)
                    {
                      break;
                    }
                  }
                  break;
                }
                count += Paragraph.Portions[i].Text.Length;
              }
            }
          }
        }
      }

      /// <summary>
      /// Replaces the marker in each portion that holds it. A null display value yields empty text,
      /// and a value with several lines is spread over copies of the paragraph.
      /// </summary>
      public override void Produce()
      {
        AutoShape Shape = GetOutput();
        string Value = "";
        if (_Value.DataSingleValue.DisplayValue != null)
        {
          Value = _Value.DataSingleValue.DisplayValue;
        }
        if (Shape != null)
        {
          for (int i = 0; i < Shape.TextFrame.Paragraphs.Count; i++)
          {
            if (Shape.TextFrame.Paragraphs[i].Text.Contains("<" + Tag + ">"))
            {
              foreach (Portion Portion in Shape.TextFrame.Paragraphs[i].Portions)
              {
                if (Portion.Text.Contains("<" + Tag + ">"))
                {
                  String rtbFinalText = Portion.Text.Replace("<" + Tag + ">", Value);
                  char[] SplitCharacters = { '\n', '\r' };
                  // Each line of the value after the first becomes a new paragraph copied from the
                  // current one. Each copy is inserted after the previous one, so the lines keep
                  // their order, and blank lines are dropped.
                  String[] src_texts = rtbFinalText.Split(SplitCharacters, StringSplitOptions.RemoveEmptyEntries);
                  if (src_texts.Length > 1)
                  {
                    Portion.Text = src_texts[0];
                    for (int j = 1; j < src_texts.Length; j++)
                    {
                      // Each new paragraph copies the formatting of paragraph i and holds one copy
                      // of the marker portion, so every line looks like the original text.
                      Shape.TextFrame.Paragraphs.Insert(i + j, new Paragraph((Paragraph)Shape.TextFrame.Paragraphs[i]));
                      Shape.TextFrame.Paragraphs[i + j].Portions.Clear();
                      Shape.TextFrame.Paragraphs[i + j].Portions.Add(new Portion(Portion));
                      Shape.TextFrame.Paragraphs[i + j].Portions[0].Text = src_texts[j];
                    }
                  }
                  else
                  {
                    Portion.Text = rtbFinalText;
                  }
                }
              }
            }
          }
        }
      }

      public ITemplateEntity TemplateEntity
      {
        get
        {
          return _Value;
        }
      }
    }

    /// <summary>
    /// Fills an output table from a data column, starting at the cell that held the marker.
    /// </summary>
    private class CellColumnTag : BasePresentationCellContainedTaggedObject, ITagTemplateEntity
    {
      private ITemplateColumn _Column;
      private int _RowIndex;
      private int _ColumnIndex;

      public CellColumnTag(Slide Parent, string Tag, Table ParentShape, ITemplateColumn Value, int RowIdx, int ColIdx)
      : base(Parent, Tag, ParentShape, RowIdx, ColIdx)
      {
        _Column = Value;
        _RowIndex = RowIdx;
        _ColumnIndex = ColIdx;
      }

      public override void PrepareOutput(PowerpointPres Pres)
      {
      }

      /// <summary>
      /// Builds a workbook from the column's BIFF export if it has one, otherwise from its CSV
      /// export. It then hands the workbook to ConvertBiffToPP, which writes rows and columns into
      /// the output table at the marker's row and column.
      /// </summary>
      public override void Produce()
      {
        ICell Cell = GetOutput();
        Workbook Wb = new Workbook();
        string value = "";
        if (_Column.DataColumn != null)
        {
          IExportToBiff tmpBiffExport;
          if (_Column.DataColumn.UnknownSupports<IExportToBiff>(out tmpBiffExport))
          {
            value = tmpBiffExport.ExportToBiff();
            if (value != null)
            {
              Wb = SlideHelper.CreateNewWorkbookAndSetRegion(value);
            }
          }
          else
          {
            IExportToCsv tmpCsvExport;
            if (_Column.DataColumn.UnknownSupports<IExportToCsv>(out tmpCsvExport))
            {
              value = tmpCsvExport.ExportToCsv();
              if (value != null)
              {
                // CSV text is read with ";" as separator into the first worksheet from cell A1,
                // with numeric conversion on.
                Wb.Worksheets[0].Cells.ImportCSV(value, ";", true, 0, 0);
              }
            }
          }
        }

        // When neither export is available, the empty workbook created above is still passed on.
        if (Wb != null && Cell != null)
        {
          bool KeepSourceformats = _Column.KeepSourceFormats;
          ConvertBiffToPP ConvertLine = new ConvertBiffToPP();
          ConvertLine.AddTableRowsAndColumns(Wb, (Table)Cell.Table, _RowIndex, _ColumnIndex, KeepSourceformats);
        }
      }

      ITemplateEntity ITagTemplateEntity.TemplateEntity
      {
        get { return _Column; }
      }
    }

    /// <summary>
    /// Same as the column cell tag, but the data comes from a whole data table.
    /// </summary>
    private class CellTableTag : BasePresentationCellContainedTaggedObject, ITagTemplateEntity
    {
      private ITemplateTable _Table;
      private int _RowIndex;
      private int _ColumnIndex;

      public CellTableTag(Slide Parent, string Tag, Table ParentShape, ITemplateTable Value, int RowIdx, int ColIdx)
      : base(Parent, Tag, ParentShape, RowIdx, ColIdx)
      {
        _Table = Value;
        _RowIndex = RowIdx;
        _ColumnIndex = ColIdx;
      }


      public override void PrepareOutput(PowerpointPres Pres)
      {
      }

      /// <summary>
      /// BIFF export is preferred over CSV; the result goes into the output table from the marker's
      /// cell onward.
      /// </summary>
      public override void Produce()
      {
        ICell Cell = GetOutput();


        Workbook Wb = new Workbook();
        string value = "";

        IExportToBiff tmpBiffExport;
        if (_Table.DataTable.UnknownSupports<IExportToBiff>(out tmpBiffExport))
        {
          value = tmpBiffExport.ExportToBiff();
          if (value != null)
          {
            Wb = SlideHelper.CreateNewWorkbookAndSetRegion(value);
          }
        }
        else
        {
          IExportToCsv tmpCsvExport;
          if (_Table.DataTable.UnknownSupports<IExportToCsv>(out tmpCsvExport))
          {
            value = tmpCsvExport.ExportToCsv();
            if (value != null)
            {
              Wb.Worksheets[0].Cells.ImportCSV(value, ";", true, 0, 0);
            }
          }
        }

        if (Wb != null && Cell != null)
        {
          bool KeepSourceformats = _Table.KeepSourceFormats;
          ConvertBiffToPP ConvertLine = new ConvertBiffToPP();
          ConvertLine.AddTableRowsAndColumns(Wb, (Table)Cell.Table, _RowIndex, _ColumnIndex, KeepSourceformats);
        }
      }

      ITemplateEntity ITagTemplateEntity.TemplateEntity
      {
        get { return _Table; }
      }
    }

    /// <summary>
    /// Renders a data table through ConvertBiffToPP in place of a text shape and then removes that
    /// shape.
    /// </summary>
    private class AutoShapeTableTag : BasePresentationShapeContainedTaggedObject<AutoShape>, ITagTemplateEntity
    {
      private ITemplateTable _Table;

      public AutoShapeTableTag(Slide Parent, string Tag, AutoShape ParentShape, ITemplateTable Value)
      : base(Parent, Tag, ParentShape)
      {
        _Table = Value;
      }

      public override void PrepareOutput(PowerpointPres Pres)
      {
      }

      /// <summary>
      /// Builds a workbook from the BIFF export if available, otherwise from the CSV export, and
      /// passes it with the shape to GetRequiredOutput.
      /// </summary>
      public override void Produce()
      {
        AutoShape Shape = GetOutput();

        Workbook Wb = new Workbook();
        IExportToBiff tmpBiffExport;
        IExportToCsv tmpCsvExport;
        string value = "";

        if (_Table.DataTable != null)
        {
          if (_Table.DataTable.UnknownSupports<IExportToBiff>(out tmpBiffExport))
          {
            value = tmpBiffExport.ExportToBiff();
            if (value != null)
            {
              Wb = SlideHelper.CreateNewWorkbookAndSetRegion(value);
            }
          }
          else if (_Table.DataTable.UnknownSupports<IExportToCsv>(out tmpCsvExport))
          {
            value = tmpCsvExport.ExportToCsv();
            if (value != null)
            {
              Wb.Worksheets[0].Cells.ImportCSV(value, ";", true, 0, 0);
            }
          }
        }

        if (Wb != null && Shape != null)
        {
          bool KeepSourceformats = _Table.KeepSourceFormats;
          ConvertBiffToPP ConvertLine = new ConvertBiffToPP();
          ConvertLine.GetRequiredOutput(Wb, Shape, KeepSourceformats);

          Aspose.Slides.Slide Slide = Shape.Slide as Aspose.Slides.Slide;
          // The marker shape is removed from its output slide once the table output is made.
          Slide.Shapes.Remove(Shape);
        }
      }

      ITemplateEntity ITagTemplateEntity.TemplateEntity
      {
        get { return _Table; }
      }
    }

    /// <summary>
    /// Same as the table text-shape tag, with the data coming from a single data column.
    /// </summary>
    private class AutoShapeColumnTag : BasePresentationShapeContainedTaggedObject<AutoShape>, ITagTemplateEntity
    {
      private ITemplateColumn _Column;

      public AutoShapeColumnTag(Slide Parent, string Tag, AutoShape ParentShape, ITemplateColumn Value)
      : base(Parent, Tag, ParentShape)
      {
        _Column = Value;
      }

      public override void PrepareOutput(PowerpointPres Pres)
      {
      }

      /// <summary>
      /// Prefers BIFF over CSV; ConvertBiffToPP produces the output, and the marker shape is then
      /// removed from its slide.
      /// </summary>
      public override void Produce()
      {
        AutoShape Shape = GetOutput();

        Workbook Wb = new Workbook();
        IExportToBiff tmpBiffExport;
        IExportToCsv tmpCsvExport;
        string value = "";

        if (_Column.DataColumn != null)
        {
          if (_Column.DataColumn.UnknownSupports<IExportToBiff>(out tmpBiffExport))
          {
            value = tmpBiffExport.ExportToBiff();
            if (value != null)
            {
              Wb = SlideHelper.CreateNewWorkbookAndSetRegion(value);
            }
          }
          else if (_Column.DataColumn.UnknownSupports<IExportToCsv>(out tmpCsvExport))
          {
            value = tmpCsvExport.ExportToCsv();
            if (value != null)
            {
              Wb.Worksheets[0].Cells.ImportCSV(value, ";", true, 0, 0);
            }
          }
        }

        if (Wb != null && Shape != null)
        {
          bool KeepSourceformats = _Column.KeepSourceFormats;
          ConvertBiffToPP ConvertLine = new ConvertBiffToPP();
          ConvertLine.GetRequiredOutput(Wb, Shape, KeepSourceformats);

          Aspose.Slides.Slide Slide = Shape.Slide as Aspose.Slides.Slide;
          Slide.Shapes.Remove(Shape);
        }
      }

      ITemplateEntity ITagTemplateEntity.TemplateEntity
      {
        get { return _Column; }
      }
    }

    /// <summary>
    /// Places a single data cell into a text shape, either as inline text or as the shape's full
    /// content.
    /// </summary>
    private class AutoShapeCellTag : BasePresentationShapeContainedTaggedObject<AutoShape>, ITagTemplateEntity
    {
      private ITemplateCell _Value;

      public AutoShapeCellTag(Slide Parent, string Tag, AutoShape ParentShape, ITemplateCell Value)
      : base(Parent, Tag, ParentShape)
      {
        _Value = Value;
      }

      /// <summary>
      /// Joins the marker's text portions the same way as the single-value tag, so the later
      /// replace finds the marker whole.
      /// </summary>
      public override void PrepareOutput(PowerpointPres Pres)
      {
        AutoShape Shape = GetOutput();
        if (Shape != null)
        {
          foreach (Paragraph Paragraph in Shape.TextFrame.Paragraphs)
          {
            if (Paragraph.Text.Contains("<" + Tag + ">"))
            {
              int RunStart = 1;
              int start = Paragraph.Text.IndexOf("<" + Tag + ">", RunStart);
              int count = 0;
              for (int i = 0; i < Paragraph.Portions.Count; i++)
              {
                if (count + Paragraph.Portions[i].Text.Length > start)
                {
                  IPortion Portion = Paragraph.Portions[i];
                  if (Portion.Text.Contains("<" + Tag + ">")) // Aspose automatically splits text on chars changing
                  {
                    break;
                  }

                  for (int j = i + 1; j < Paragraph.Portions.Count; j++)
                  {
                    Portion.Text += Paragraph.Portions[j].Text;
                    Paragraph.Portions[j].Text = "";
                    count += Paragraph.Portions[i].Text.Length;
                    if (count > count + Paragraph.Portions[i].Text.Length)
                    {
                      break;
                    }
                  }

                  break;
                }

                count += Paragraph.Portions[i].Text.Length;
              }
            }
          }
        }
      }

      /// <summary>
      /// Only BIFF export is read. An empty or missing export leaves the shape and its marker
      /// untouched.
      /// </summary>
      public override void Produce()
      {
        AutoShape Shape = GetOutput();
        string value = "";
        IExportToBiff tmpBiffExport;
        if ((_Value.DataCell != null) && (_Value.DataCell.UnknownSupports<IExportToBiff>(out tmpBiffExport)))
        {
          value = tmpBiffExport.ExportToBiff();
        }
        if (!string.IsNullOrEmpty(value) && Shape != null)
        {
          Workbook Wb = SlideHelper.CreateNewWorkbookAndSetRegion(value);
          ConvertBiffToPP ConvertLine = new ConvertBiffToPP();
          string txtAfter = "";
          // If the shape has text besides the marker, only the text of cell A1 is inlined, so
          // "Total: <X>" becomes "Total: 42". If the marker is the shape's only text,
          // GetRequiredOutput renders the cell and the marker is replaced with nothing.
          if (Shape.TextFrame.Text.Replace("<" + Tag + ">", "") != "")
          {
            txtAfter = ConvertLine.GetOnlyText(Wb.Worksheets[0].Cells[0, 0]);
          }
          else
          {
            ConvertLine.GetRequiredOutput(Wb, Shape, _Value.KeepSourceFormats);
          }

          if (Shape != null)
          {
            foreach (Paragraph Paragraph in Shape.TextFrame.Paragraphs)
            {
              if (Paragraph.Text.Contains("<" + Tag + ">"))
              {
                foreach (Portion Portion in Paragraph.Portions)
                {
                  Portion.Text = Portion.Text.Replace("<" + Tag + ">", txtAfter);
                }
              }
            }
          }

          // A shape left with no text is removed from its output slide.
          if (Shape.TextFrame.Text == "")
          {
            Aspose.Slides.Slide Slide = Shape.Slide as Aspose.Slides.Slide;
            Slide.Shapes.Remove(Shape);
          }
        }
      }

      public ITemplateEntity TemplateEntity
      {
        get
        {
          return _Value;
        }
      }
    }

    /// <summary>
    /// Replaces a marker in a table cell with a field value supplied through Optimize.
    /// </summary>
    private class CellFieldTag : BasePresentationCellContainedTaggedObject, ITagField, ITagTemplateEntity
    {
      private ITemplateField _Field;
      private IDataSingleValue _OptimizedSingleValue;

      public CellFieldTag(Slide Parent, string Tag, Table ParentShape, ITemplateField Field, int RowIdx, int ColIdx)
      : base(Parent, Tag, ParentShape, RowIdx, ColIdx)
      {
        _Field = Field;
      }

      /// <summary>
      /// Without an optimized value, or with a null display value, the marker is replaced by empty
      /// text.
      /// </summary>
      public override void Produce()
      {
        ICell CellOutput = GetOutput();

        string Value = "";
        if (_OptimizedSingleValue != null && _OptimizedSingleValue.DisplayValue != null)
        {
          Value = _OptimizedSingleValue.DisplayValue;
        }

        CellOutput.TextFrame.Text = CellOutput.TextFrame.Text.Replace("<" + Tag + ">", Value);
      }

      public override void PrepareOutput(PowerpointPres Pres)
      {
      }

      public IDataObj DataObj
      {
        get { return _Field.DataObj; }
      }

      /// <summary>
      /// Stores the value that the next Produce writes in place of the marker.
      /// </summary>
      public void Optimize(IDataSingleValue OptimizedSingleValue)
      {
        _OptimizedSingleValue = OptimizedSingleValue;
      }

      public ITemplateEntity TemplateEntity
      {
        get { return _Field; }
      }
    }

    /// <summary>
    /// Replaces a marker inside a table cell with the display text of a single value.
    /// </summary>
    private class CellSingleValueTag : BasePresentationCellContainedTaggedObject, ITagTemplateEntity
    {
      private ITemplateSingleValue _Value;

      public CellSingleValueTag(Slide Parent, string Tag, Table ParentShape, ITemplateSingleValue Value, int RowIdx, int ColIdx)
      : base(Parent, Tag, ParentShape, RowIdx, ColIdx)
      {
        _Value = Value;
      }

      public override void Produce()
      {
        ICell CellOutput = GetOutput();
        string Value = "";
        // The replace happens only when both the value and its display text are non-null;
        // otherwise the marker stays. CRLF line breaks become LF before insertion.
        if (_Value.DataSingleValue.Value != null && _Value.DataSingleValue.DisplayValue != null)
        {
          Value = (_Value.DataSingleValue.DisplayValue).Replace("\r\n", "\n");
          CellOutput.TextFrame.Text = CellOutput.TextFrame.Text.Replace("<" + Tag + ">", Value);
        }
      }

      public override void PrepareOutput(PowerpointPres Pres)
      {
      }

      public ITemplateEntity TemplateEntity
      {
        get { return _Value; }
      }
    }

    /// <summary>
    /// Writes a data cell's BIFF export into the output table cell through ConvertBiffToPP.
    /// </summary>
    private class CellCellTag : BasePresentationCellContainedTaggedObject, ITagTemplateEntity
    {
      private ITemplateCell _Value;

      public CellCellTag(Slide Parent, string Tag, Table ParentShape, ITemplateCell Value, int RowIdx, int ColIdx)
      : base(Parent, Tag, ParentShape, RowIdx, ColIdx)
      {
        _Value = Value;
      }

      /// <summary>
      /// An empty export or a missing output cell leaves the cell unchanged.
      /// </summary>
      public override void Produce()
      {
        ICell Cell = GetOutput();
        string value = "";
        IExportToBiff tmpBiffExport;
        if ((_Value.DataCell != null) && (_Value.DataCell.UnknownSupports<IExportToBiff>(out tmpBiffExport)))
        {
          value = tmpBiffExport.ExportToBiff();
        }
        if (!string.IsNullOrEmpty(value) && Cell != null)
        {
          Workbook Wb = SlideHelper.CreateNewWorkbookAndSetRegion(value);
          ConvertBiffToPP ConvertLine = new ConvertBiffToPP();
          ConvertLine.GetRequiredOutput(Wb, Cell, _Value.KeepSourceFormats);
        }
      }

      public ITemplateEntity TemplateEntity
      {
        get { return _Value; }
      }

      public override void PrepareOutput(PowerpointPres Pres)
      {
      }
    }

    /// <summary>
    /// Copies one data column into the chart workbook at this tag's column index. It is a child of
    /// a chart tag rather than of a slide, so slide resets never reach it.
    /// </summary>
    private abstract class BaseChartColumnTag : BasePresentationContainedObject<BaseChartTag>
    {
      private ITemplateColumn _TemplateColumn;
      private int _ColumnIndex;
      private int _SeriesIndex;
      /// <summary>
      /// Number of data rows pasted by the last CopyRanges; PopulateChart uses it as the number of
      /// points. It keeps its old value when a later export is empty.
      /// </summary>
      private int _RowCount;

      public BaseChartColumnTag(ITemplateColumn TemplateColumn, int ColumnIndex, BaseChartTag Parent, int SeriesIndex)
      : base(Parent)
      {
        _TemplateColumn = TemplateColumn;
        _ColumnIndex = ColumnIndex;
        _SeriesIndex = SeriesIndex;
      }

      /// <summary>
      /// Reads the column's BIFF export, drops its header row and pastes the values into the
      /// parent's workbook from row 1 in this tag's column. Other export kinds are ignored.
      /// </summary>
      public void CopyRanges()
      {
        string value = "";

        if (this.Parent.WorkbookToWrite != null && _TemplateColumn.DataColumn != null)
        {
          IExportToBiff tmpBiffExport;
          Worksheet TargetWorksheet = this.Parent.WorkbookToWrite.Worksheets[0];

          if (_TemplateColumn.DataColumn.UnknownSupports<IExportToBiff>(out tmpBiffExport))
          {
            value = tmpBiffExport.ExportToBiff();

            if (!string.IsNullOrEmpty(value))
            {
              Worksheet BiffWorksheet = SlideHelper.CreateNewWorkbookAndSetRegion(value).Worksheets[0];
              // After the header row is deleted, row 0 holds the first value.
              BiffWorksheet.Cells.DeleteRow(0);
              // MaxDataRow is the last used row index. With five values it is 4, so five rows are
              // copied; with no values it is -1 and nothing is copied.
              int DataRow = BiffWorksheet.Cells.MaxDataRow;
              if (DataRow + 1 > 0)
              {
                Range CopyRange = BiffWorksheet.Cells.CreateRange(0, 0, DataRow + 1, 1);
                _RowCount = CopyRange.RowCount;
                // Pasting starts at row 1, leaving row 0 of the chart sheet in place; the chart
                // tags read data points from row 1 onward.
                Range PasteRange = TargetWorksheet.Cells.CreateRange(1, _ColumnIndex, DataRow + 1, 1);
                PasteRange.Copy(CopyRange);
              }
            }
          }
        }
      }

      public int RowCount
      {
        get { return _RowCount; }
      }

      public int SeriesIndex
      {
        get { return _SeriesIndex; }
      }

      public int ColumnIndex
      {
        get { return _ColumnIndex; }
      }

      public ITemplateEntity TemplateEntity
      {
        get { return _TemplateColumn; }
      }

      public override void Produce()
      {
        CopyRanges();
      }

      public override void PrepareOutput(PowerpointPres Pres)
      {
      }

      /// <summary>
      /// Column tags are never reset, since SlideTag resets only the tags in its own list, which
      /// holds the chart tag and not these.
      /// </summary>
      public override void Reset()
      {
        throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Column of a non-bubble, non-scatter chart, flagged as either categories or values of one
    /// series.
    /// </summary>
    private class StandardChartColumnTag : BaseChartColumnTag, ITagTemplateEntity
    {
      private bool _IsCategory;
      private int _ColumnIndex;


      public StandardChartColumnTag(BaseChartTag Parent, ITemplateColumn TemplateColumn, bool IsCategory, int SeriesIndex, int ColumnIndex)
      : base(TemplateColumn, ColumnIndex, Parent, SeriesIndex)
      {
        _IsCategory = IsCategory;
        _ColumnIndex = ColumnIndex;
      }

      public bool IsCategory
      {
        get { return _IsCategory; }
      }
    }

    /// <summary>
    /// Scatter column flagged as Y or X values.
    /// </summary>
    private class ScatterChartColumnTag : BaseChartColumnTag, ITag, ITagTemplateEntity
    {
      private bool _IsYValues;

      public ScatterChartColumnTag(BaseChartTag Parent, ITemplateColumn TemplateColumn, int SeriesIndex, int ColumnIndex, bool IsYValues)
      : base(TemplateColumn, ColumnIndex, Parent, SeriesIndex)
      {
        _IsYValues = IsYValues;
      }

      public bool IsYValue
      {
        get { return _IsYValues; }
      }
    }

    /// <summary>
    /// Bubble column; the two flags pick size, Y or, when both are false, X.
    /// </summary>
    private class BubbleChartColumnTag : BaseChartColumnTag, ITag, ITagTemplateEntity
    {
      private bool _IsYValues;
      private bool _IsSize;

      public BubbleChartColumnTag(BaseChartTag Parent, ITemplateColumn TemplateColumn, int SeriesIndex, int ColumnIndex, bool IsYValues, bool IsSize)
      : base(TemplateColumn, ColumnIndex, Parent, SeriesIndex)
      {
        _IsYValues = IsYValues;
        _IsSize = IsSize;
      }

      public bool IsYValue
      {
        get { return _IsYValues; }
      }

      public bool IsSize
      {
        get { return _IsSize; }
      }
    }

    /// <summary>
    /// Replaces a text marker in a shape with a field value supplied through Optimize.
    /// </summary>
    private class FieldTag : BasePresentationShapeContainedTaggedObject<AutoShape>, ITagField, ITagTemplateEntity
    {
      private ITemplateField _Field;
      private IDataSingleValue _OptimizedSingleValue;

      public FieldTag(Slide Parent, string Tag, AutoShape ParentShape, ITemplateField Field)
      : base(Parent, Tag, ParentShape)
      {
        _Field = Field;
      }

      public override void Produce()
      {
        string Value = "";
        // The marker is replaced only when an optimized value with a non-null Value exists;
        // otherwise the shape keeps its marker text. A null display value yields empty text.
        if (_OptimizedSingleValue != null && _OptimizedSingleValue.Value != null)
        {
          if (_OptimizedSingleValue.DisplayValue != null)
          {
            Value = _OptimizedSingleValue.DisplayValue;
          }
          AutoShape ShapeOutput = GetOutput();
          ShapeOutput.TextFrame.Text = ShapeOutput.TextFrame.Text.Replace("<" + Tag + ">", Value);
        }
      }

      public IDataObj DataObj
      {
        get { return _Field.DataObj; }
      }

      /// <summary>
      /// Stores the value that the next Produce writes in place of the marker.
      /// </summary>
      public void Optimize(IDataSingleValue OptimizedSingleValue)
      {
        this._OptimizedSingleValue = OptimizedSingleValue;
      }

      public ITemplateEntity TemplateEntity
      {
        get { return _Field; }
      }

      public override void PrepareOutput(PowerpointPres Pres)
      {
      }
    }
  }
}
