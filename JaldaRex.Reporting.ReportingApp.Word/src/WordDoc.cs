/*
 * Turns a Word template into a tree of report tags and writes the filled document out in several
 * formats, using Aspose.Words for both. The first call to GetTags scans paragraphs and shape
 * alternative text for angle-bracket tags and caches them. It keeps those whose entity name
 * resolves in the supplied entity list, drops unpaired or clashing dataset tags, and nests the
 * rest under their enclosing dataset open/close pairs. CreateITagTree then turns that nesting into
 * Word tag objects under one WordDocGroup root. SaveTo, SaveToEx and their helpers pick save
 * options from the extension or requested format and optional compression and encryption
 * properties, all acting on the one wrapped document.
 */
using Aspose.Words;
using Aspose.Words.Replacing;
using Aspose.Words.Saving;
using Aspose.Words.Tables;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Word.BaseTags;
using JaldaRex.Reporting.ReportingApp.Word.Tags;
using JaldaRex.Reporting.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
namespace JaldaRex.Reporting.ReportingApp.Word
{
    using SaveFormat = Aspose.Words.SaveFormat;
    using Directory = System.IO.Directory;
    using Path = System.IO.Path;
    internal partial class WordDoc : IReportingFile
    {
        public static List<string> DatasetName = new List<string>();
        /// <summary>
        /// The wrapped document; tag scanning, field updates, protection and every save act on this
        /// one instance.
        /// </summary>
        private Document wDoc;
        /// <summary>
        /// Cache for FoundTags; null until the first scan. Each instance, including one made by
        /// Clone, keeps its own.
        /// </summary>
        private List<TemplateTag> foundTags;
        /// <summary>
        /// A found tag paired with its resolved template entity, plus the nesting data GetTags
        /// fills in; TagCheck drops a tag by setting Entity to null.
        /// </summary>
        private class Tag
        {
            public readonly string TagName;
            public ITemplateEntity Entity;
            /// <summary>
            /// Nearest enclosing open dataset tag, or null at top level; GetTags assigns it and may
            /// move it when overlapping datasets are unwound.
            /// </summary>
            public Tag ParentTag;
            /// <summary>
            /// Paragraph that holds the tag text, or the shape itself for tags taken from
            /// alternative text; TagCheck compares it to find tags sharing a paragraph, and it is
            /// passed on to the Word tag objects.
            /// </summary>
            public readonly Node Position;
            public readonly Node PrecisePosition;
            /// <summary>
            /// Place of the tag in the match list FindWord returned for its paragraph, 0 for shape
            /// tags; used as the last element of the sort key in TagCheck.
            /// </summary>
            public readonly int Index;
            public readonly bool IsOpen;
            /// <summary>
            /// Child tags in sort order, or null rather than an empty array when there are none.
            /// </summary>
            public Tag[] Children;
            /// <summary>
            /// Set only on an open dataset tag: the Position of the closing tag that ended it,
            /// handed to WordDataset as the range end.
            /// </summary>
            public Node EndNode;

            public Tag(TemplateTag TemplateTag, ITemplateEntity Entity)
            {
                TagName = TemplateTag.TagName;
                Position = TemplateTag.Position;
                PrecisePosition = TemplateTag.PrecisePosition;
                Index = TemplateTag.Index;
                IsOpen = !TemplateTag.IsClosing;
                this.Entity = Entity;
            }
        }

        /// <summary>
        /// Raw tag text with where it was found; the entity name and open/close flag are parsed
        /// from the text once, in the constructor.
        /// </summary>
        private class TemplateTag
        {
            public readonly string TagName;
            public readonly string EntityName;

            public readonly bool IsClosing;
            public readonly Node Position;
            public readonly Node PrecisePosition;
            public readonly int Index;

            public TemplateTag(string TagName, Node Position, Node PrecisePosition, int Index)
            {
                this.TagName = TagName;
                this.Position = Position;
                this.PrecisePosition = PrecisePosition;
                this.Index = Index;

                var ClosingTag = TagName.IndexOf("</");
                IsClosing = ClosingTag > -1;
                // Cuts off the last '>' and what follows, then skips past "</" for a closing tag
                // or past the first '<' otherwise. Example: "<Orders>" gives IsClosing false and
                // EntityName "Orders"; "</Orders>" gives ClosingTag 0, IsClosing true, and
                // Substring(2) of "</Orders", also "Orders".
                EntityName = TagName.Remove(TagName.LastIndexOf('>')).Substring(IsClosing ? ClosingTag + 2 : TagName.IndexOf("<") + 1);
            }
        }

        public Document Document
        {
            get { return wDoc; }
        }

        /// <summary>
        /// The public constructors and Clone all funnel through here; the tag cache starts empty,
        /// so scanning happens lazily on first use.
        /// </summary>
        private WordDoc(Document ClonedDoc)
        {
            wDoc = ClonedDoc;
        }

        public WordDoc(string DocName) : this(OpenDocumentFromFile(DocName)) {}

        public WordDoc() : this(CreateEmptyDocument()) {}

        /// <summary>
        /// Builds the document for the parameterless constructor by appending a section with an
        /// empty body, so content can be added without creating that structure first.
        /// </summary>
        private static Document CreateEmptyDocument()
        {
            Document doc = new Document();

            Section section = new Section(doc);
            doc.AppendChild(section);

            Body body = new Body(doc);
            section.AppendChild(body);

            return doc;
        }

        private static Document OpenDocumentFromFile(string filename)
        {
            // The share flags let the template be opened while another process has it open for
            // writing or deleting; the document is loaded inside the using block, so the stream
            // closes as soon as loading returns.
            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                return new Document(fileStream);
            }
        }

        /// <summary>
        /// The new WordDoc wraps a clone with an empty tag cache, so its tags are found again in
        /// the copied nodes rather than shared with this instance.
        /// </summary>
        public IReportingFile Clone()
        {
            return new WordDoc(wDoc.Clone());
        }

        /// <summary>
        /// Builds the tree in four passes: resolve each found tag to an entity, filter and sort
        /// with TagCheck, pair dataset open and close tags to assign parents, then group by parent
        /// and convert through CreateITagTree. The returned list holds one WordDocGroup whose Tags
        /// are the top-level tags; a template with no usable tags gives an empty group.
        /// </summary>
        public JaldaRex.Reporting.Interfaces.TagList GetTags(ITemplateEntityList TemplateEntities)
        {
            WordDocGroup Root = new WordDocGroup(null);
            JaldaRex.Reporting.Interfaces.TagList ret = new JaldaRex.Reporting.Support.TagList();
            List<ITag> TagStorage = new List<ITag>();

            var allTagsWithoutParents = new List<Tag>();

            for (int i = 0; i < FoundTags.Count; i++)
            {
                // Tags whose name yields null here are left out, so angle-bracket text that names
                // no known entity never becomes a tag.
                var entity = TemplateEntities[FoundTags[i].EntityName];
                if (entity != null)
                {
                    allTagsWithoutParents.Add(new Tag(FoundTags[i], entity));
                }
            }

            var allTags = TagCheck(allTagsWithoutParents);
            var tagsStack = new Stack<Tag>();
            var ternaryOperatorStack = new List<Tag>();
            var excludedTags = new HashSet<Tag>();

            // Walks tags in sort order with a stack of open datasets; a non-dataset tag takes the
            // innermost open dataset as parent and is never pushed or excluded.
            foreach (var tag in allTags)
            {
                if (!tag.Entity.UnknownIs<ITemplateDataset>())
                {
                    if (tagsStack.Count != 0)
                    {
                        tag.ParentTag = tagsStack.Peek();
                    }
                    continue;
                }

                if (tag.IsOpen)
                {
                    tag.ParentTag = tagsStack.Count == 0 ? null : tagsStack.Peek();
                    tagsStack.Push(tag);
                }
                else
                {
                    // When the innermost open dataset is this one, the lookup is skipped and the
                    // pop loop below closes it. Otherwise the close may belong to a dataset
                    // already popped while unwinding an overlap, so that side list is searched
                    // first.
                    var openDataset = tagsStack.Count != 0 && tagsStack.Peek().Entity == tag.Entity ? null : ternaryOperatorStack.Find(openTag => openTag.Entity == tag.Entity);

                    if (openDataset != null)
                    {
                        // Removing the entry consumes the close; that dataset stays excluded, so
                        // it yields no tag and its children were already moved to another parent.
                        ternaryOperatorStack.Remove(openDataset);
                    }
                    else if (tagsStack.Select(openTag => openTag.Entity).Contains(tag.Entity))
                    {
                        // Pops until the matching open tag. Example: <A> <B> </A> </B> pushes A
                        // then B; </A> pops B into the side list and excluded set, moves B's
                        // children to A, then pops A and sets its EndNode; later </B> finds B in
                        // the side list and removes it, so only A survives, holding B's contents.
                        while ((openDataset = tagsStack.Pop()).Entity != tag.Entity)
                        {
                            ternaryOperatorStack.Add(openDataset);
                            excludedTags.Add(openDataset);

                            Tag openTag = tagsStack.Count == 0 ? null : tagsStack.Peek();

                            // Reassociate childs from openDataset to neighbors or caller
                            foreach (var chld in allTags.Where(chld => chld.ParentTag == openDataset))
                            {
                                chld.ParentTag = openTag;
                            }
                        }
                        // The loop stops on the matching tag, so openDataset holds it here.
                        openDataset.EndNode = tag.Position;
                    }
                    // Closing tags are always excluded; only open tags become tree nodes. A close
                    // whose dataset is neither on the stack nor in the side list is just
                    // discarded.
                    excludedTags.Add(tag);
                }
            }

            // Declared before assignment so the anonymous method can call itself to build each
            // deeper level.
            Func<Tag, IEnumerable<Tag>> getLevel = null;
            getLevel = delegate (Tag levelTag)
            {
                // Picks non-excluded tags whose parent is levelTag, in sort order, and for each
                // stores its children from the next level, replacing an empty result with null,
                // which CreateITagTree treats as no children.
                return allTags.Except(excludedTags).Where(tag => tag.ParentTag == levelTag).Select(tag => tag.Do(t =>
                {
                    t.Children = getLevel(t).ToArray();
                    if (t.Children.Length == 0)
                    {
                        t.Children = null;
                    }
                }));
            };

            // Null selects the top level: tags with no enclosing dataset.
            var c = getLevel(null);

            var ITags = CreateITagTree(c, Root);
            foreach (ITag Tag in ITags)
            {
                Root.Tags.Add(Tag);
            }
            ret.Add(Root);
            return ret;
        }
        /// <summary>
        /// Filters the resolved tags and returns the survivors sorted. Dropping is done by clearing
        /// Entity, so the second pass sees the first pass's results.
        /// </summary>
        private List<Tag> TagCheck(List<Tag> AllTags)
        {
            // Self-join on Position finds every pair of distinct dataset tags in the same
            // paragraph or shape; both tags of each pair are dropped, including the open and close
            // of one dataset written in a single paragraph.
            var ReplaceTags = (from tag1 in AllTags join tag2 in AllTags on tag1.Position equals tag2.Position select new { tag1, tag2 })
                .Where(a => a.tag1 != a.tag2 && a.tag1.Entity != null && a.tag2.Entity != null && a.tag1.Entity.UnknownIs<ITemplateDataset>() && a.tag2.Entity.UnknownIs<ITemplateDataset>())
                .Select(a => new { Tag1 = a.tag1, Tag2 = a.tag2 }).ToArray();

            foreach (var tag in ReplaceTags)
            {
                tag.Tag1.Entity = null;
                tag.Tag2.Entity = null;
            }

            // Runs after the paragraph check, so a dataset tag whose only counterpart was dropped
            // there goes too; a dataset needs at least one open and one close tag for the same
            // entity to stay.
            foreach (var tag in AllTags.Where(tag => tag.Entity != null && tag.Entity.UnknownIs<ITemplateDataset>()))
            {
                if (AllTags.Where(tag2 => tag2.Entity == tag.Entity && tag2.IsOpen != tag.IsOpen).Any() == false)
                {
                    tag.Entity = null;
                }
            }

            // Sort key is the matched node's absolute index array with Index appended, so tags in
            // the same node are ordered by match position; Helper.CompareIndex compares the
            // arrays.
            return AllTags.Where(tag => tag.Entity != null).Select(tag => new { Index = tag.PrecisePosition.GetAbsoluteIndex().Add(tag.Index).ToArray(), Tag = tag })
                                        .OrderBy(idxtag => idxtag.Index, Helper.GetComparer<int[]>((int[] l, int[] r) => Helper.CompareIndex(l, r))).Select(idxtag => idxtag.Tag).ToList();
        }
        /// <summary>
        /// Scans on first access only; the run join alters wDoc itself, and later reads reuse the
        /// cached list even if the document has changed since.
        /// </summary>
        private List<TemplateTag> FoundTags
        {
            get
            {
                if (foundTags == null)
                {
                    //Force join of runs, so tags that cross font changes are matched
                    wDoc.JoinRunsWithSameFormatting();

                    foundTags = LoadDocStructure();
                }

                return foundTags;
            }
        }

        /// <summary>
        /// Depth-first walk appending a TemplateTag for each tag text in paragraphs and each shape
        /// whose alternative text contains a tag. A paragraph match is skipped if its node was
        /// matched in an earlier paragraph or is listed in tocNodes.
        /// </summary>
        private static void ReadRecursive(List<TemplateTag> EndList, Node wNode, ICollection<Node> PastNodes,
                                          List<Node> tocNodes)
        {
            if (wNode is CompositeNode)
            {
                // Matches '<', then any run of characters other than '>' and newline or a doubled
                // ">>", then '>'; the same pattern is used for paragraph text below.
                var rShape = new Regex("<(?:[^>\n]|>>)*>");
                foreach (Node cNode in ((CompositeNode)wNode).ChildNodes)
                {
                    if (cNode is Paragraph)
                    {
                        var cTag = FindWord(cNode, "<(?:[^>\n]|>>)*>");
                        for (int j = 0; j < cTag.Count; j++)
                        {
                            // j counts every match in the paragraph, skipped ones included, so
                            // Index keeps the node's place in FindWord's list.
                            if (!PastNodes.Contains(cTag[j].Key) && !tocNodes.Contains(cTag[j].Key))
                            {
                                EndList.Add(new TemplateTag(cTag[j].Value, cTag[j].Key.GetParagraph(), cTag[j].Key, j));
                            }
                        }
                        // PastNodes is updated only after the loop, so several tags in one node of
                        // the same paragraph are all kept.
                        cTag.ForEach(p => PastNodes.Add(p.Key));
                    }
                    else
                    {
                        // Non-shape nodes give null here and are skipped; only the presence of a
                        // tag is tested, and the whole alternative text becomes the tag name.
                        var Desc = (cNode as Aspose.Words.Drawing.Shape)?.AlternativeText;
                        if (!String.IsNullOrEmpty(Desc) && rShape.IsMatch(Desc))
                        {
                            EndList.Add(new TemplateTag(Desc.RemoveDoubleAngleBrackets(), cNode, cNode, 0));
                        }
                    }
                    // Recurses after handling the node so tables, cells and shapes nested inside
                    // are searched too.
                    if (cNode is CompositeNode)
                    {
                        ReadRecursive(EndList, cNode, PastNodes, tocNodes);
                    }
                }
            }
        }
        private static List<KeyValuePair<Node, string>> FindWord(Node cNode, string text)
        {
            var MatchedTags = new List<KeyValuePair<Node, string>>();
            // The callback records each match with the node it starts in and returns Skip, so the
            // document text is left unchanged.
            Helper.Replace(cNode.Range, new Regex(text), e => { MatchedTags.Add(new KeyValuePair<Node, string>(e.MatchNode, e.Match.ToString().RemoveDoubleAngleBrackets())); return ReplaceAction.Skip; });
            MatchedTags.Reverse();
            return MatchedTags;
        }
        /// <summary>
        /// Converts one level of sorted tags into Word tag objects under Parent, recursing into
        /// dataset children. The first matching kind wins, in this order: single value, column or
        /// cell, table, image, dataset, field; a tag whose entity fits none of these, or whose data
        /// object is null, yields nothing.
        /// </summary>
        private List<ITag> CreateITagTree(IEnumerable<Tag> AllTags, BaseWordObject Parent)
        {
            if (AllTags == null || AllTags.Any() == false)
                return new List<ITag>();

            Predicate<Tag> checkWordBaseColumn = (Tag t) => t.Entity.UnknownIs<ITemplateColumn>() && t.Entity.UnknownAs<ITemplateColumn>().DataColumn != null || t.Entity.UnknownIs<ITemplateCell>() && t.Entity.UnknownAs<ITemplateCell>().DataCell != null;
            Func<BaseWordObject, Tag, int[], ITag> CreateNewWordColumn = (parent, t, TagIndex) => t.Entity.UnknownIs<ITemplateColumn>() ? new WordColumn(parent, t.Entity.UnknownAs<ITemplateColumn>(), t.Position, t.TagName, TagIndex).UnknownAs<ITag>() : new WordCell(parent, t.Entity.UnknownAs<ITemplateCell>(), t.Position, t.TagName, TagIndex);
            // Index of the tag's paragraph, relative to its parent dataset's paragraph when there
            // is one, absolute otherwise.
            Func<Tag, int[]> getIndex = (t) => t.ParentTag != null ? t.Position.GetRelativeIndex(t.ParentTag.Position.GetAbsoluteIndex()) : t.Position.GetAbsoluteIndex();

            var tags = new List<ITag>();

            var exludedTags = new HashSet<Tag>();

            // The Where is evaluated as the loop advances, so tags added to exludedTags by an
            // earlier column group are skipped when reached.
            foreach (var tage in AllTags.Where(tage => !exludedTags.Contains(tage)))
            {
                var TagIndex = getIndex(tage);

                if (tage.Entity.UnknownIs<ITemplateSingleValue>() && tage.Entity.UnknownAs<ITemplateSingleValue>().DataSingleValue != null)
                {
                    tags.Add(new WordSingleValue(Parent, tage.Entity.UnknownAs<ITemplateSingleValue>(), tage.Position, tage.TagName, TagIndex));
                    continue;
                }

                // Column and cell tags outside a table cell are created one by one; inside a table
                // they are grouped per row.
                if (checkWordBaseColumn(tage))
                {
                    if (!(tage.Position.ParentNode is Cell))
                    {
                        tags.Add(CreateNewWordColumn(Parent, tage, TagIndex));
                        continue;
                    }

                    var tagRowParent = tage.Position.GetParent(1);
                    if (!(tagRowParent is Row))
                    {
                        tags.Add(CreateNewWordColumn(Parent, tage, TagIndex));
                        continue;
                    }

                    // Includes the current tag, so the group gathers every column and cell tag at
                    // this level sharing the same row; each keeps its own index from getIndex.
                    var col = AllTags.Where(tg => checkWordBaseColumn(tg) && tg.Position.GetParent(1) == tagRowParent);
                    if (col.Any())
                    {
                        var columngroup = new WordColumnGroup(Parent);
                        foreach (var c in col)
                        {
                            columngroup.Tags.Add(CreateNewWordColumn(columngroup, c, getIndex(c)));
                            exludedTags.Add(c);
                        }
                        tags.Add(columngroup);
                        continue;
                    }

                    tags.Add(CreateNewWordColumn(Parent, tage, TagIndex));
                    continue;
                }

                if (tage.Entity.UnknownIs<ITemplateTable>() && tage.Entity.UnknownAs<ITemplateTable>().DataTable != null)
                {
                    tags.Add(new WordTable(Parent, tage.Entity.UnknownAs<ITemplateTable>(), tage.Position, tage.TagName, TagIndex));
                    continue;
                }

                if (tage.Entity.UnknownIs<ITemplateImage>() && tage.Entity.UnknownAs<ITemplateImage>().DataImage != null)
                {
                    tags.Add(new WordImage(Parent, tage.Entity.UnknownAs<ITemplateImage>(), tage.Position, tage.TagName, TagIndex));
                    continue;
                }

                if (tage.Entity.UnknownIs<ITemplateDataset>() && tage.Entity.UnknownAs<ITemplateDataset>().DataDataset != null)
                {
                    var dataset = new WordDataset(Parent, tage.Entity.UnknownAs<ITemplateDataset>(), tage.Position, tage.EndNode, tage.TagName, TagIndex);

                    // Children get the WordDataset as their parent.
                    foreach (var ITag in CreateITagTree(tage.Children, dataset))
                    {
                        dataset.Tags.Add(ITag);
                    }

                    tags.Add(dataset);
                    continue;
                }

                if (tage.Entity.UnknownIs<ITemplateField>() && tage.Entity.UnknownAs<ITemplateField>().DataField != null)
                {
                    tags.Add(new WordField(Parent, tage.Entity.UnknownAs<ITemplateField>(), tage.Position, tage.TagName, TagIndex));
                    continue;
                }
            }
            return tags;
        }

        /// <summary>
        /// Any extension containing "html" gets HTML output with a side folder for assets, any
        /// containing "pdf" gets PDF with bookmarks, and anything else leaves Aspose.Words to infer
        /// the format from the name.
        /// </summary>
        public void SaveTo(string nome)
        {
            if (Path.GetExtension(nome).ToLowerInvariant().Contains("html"))
            {
                HtmlSaveOptions htmlSaveOptions = new HtmlSaveOptions();
                htmlSaveOptions.SaveFormat = SaveFormat.Html;
                // Example: "out/report.html" puts images and fonts into "out/report_files",
                // created if missing.
                string assetsFileName = Path.GetFileNameWithoutExtension(nome) + "_files";
                nome = Path.GetFullPath(nome);
                string basePath = Path.GetDirectoryName(nome);
                string assetsPath = Path.Combine(basePath, assetsFileName);
                if (!Directory.Exists(assetsPath))
                {
                    Directory.CreateDirectory(assetsPath);
                }
                string directoryBackup = Directory.GetCurrentDirectory();
                try
                {
                    // The temp, image and font folders are relative names, so the current
                    // directory is switched to the output folder for the save and restored in
                    // finally even if saving throws.
                    Directory.SetCurrentDirectory(basePath);
                    htmlSaveOptions.ExportFontResources = true;
                    htmlSaveOptions.TempFolder = Path.GetFileNameWithoutExtension(nome);
                    htmlSaveOptions.ImagesFolder = assetsFileName;
                    htmlSaveOptions.FontsFolder = assetsFileName;
                    wDoc.Save(nome, htmlSaveOptions);
                }
                finally
                {
                    Directory.SetCurrentDirectory(directoryBackup);
                }
            }
            else if (Path.GetExtension(nome).ToLowerInvariant().Contains("pdf"))
            {
                PdfSaveOptions options = new PdfSaveOptions();
                options.SaveFormat = SaveFormat.Pdf;
                options.BookmarksOutlineLevel = 1;
                wDoc.Save(nome, options);
            }
            else
            {
                wDoc.Save(nome);
            }
        }

        /// <summary>
        /// Image quality follows the compression level; when encryption is enabled the PDF is
        /// re-opened with Aspose.Pdf to apply AES-256 passwords. Properties must expose the
        /// compression and encryption interfaces, and the encryption-write one too when encryption
        /// is enabled.
        /// </summary>
        private void SaveToPDFWithProperties(string filename, IFileFormatProperties Properties)
        {
            var saveOptions = new PdfSaveOptions();

            // Normal gives JPEG quality 66 and Minimum 33; any other level keeps images
            // undownsampled with high-quality rendering.
            if (Properties.UnknownAs<IFileFormatPropertiesCompression>().Level == FileFormatCompressionLevel.Normal)
            {
                saveOptions.ImageCompression = PdfImageCompression.Jpeg;
                saveOptions.JpegQuality = 66;
            }
            else if (Properties.UnknownAs<IFileFormatPropertiesCompression>().Level == FileFormatCompressionLevel.Minimum)
            {
                saveOptions.ImageCompression = PdfImageCompression.Jpeg;
                saveOptions.JpegQuality = 33;
            }
            else
            {
                saveOptions.UseHighQualityRendering = true;
                saveOptions.DownsampleOptions.DownsampleImages = false;
            }

            if (Properties.UnknownAs<IFileFormatPropertiesEncryption>().Enabled)
            {
                using (var tempMs = new MemoryStream())
                {
                    // Renders to memory first so Aspose.Pdf can encrypt before the file is
                    // written.
                    wDoc.Save(tempMs, SaveFormat.Pdf);

                    var pdfDocument = new Aspose.Pdf.Document(tempMs);

                    // With no write password, a read password alone encrypts with a null owner
                    // password and the permissions listed below.
                    if (String.IsNullOrEmpty(Properties.UnknownAs<IFileFormatPropertiesEncryptionWrite>().PasswordWrite))
                    {
                        var permissions = Aspose.Pdf.Permissions.PrintDocument | Aspose.Pdf.Permissions.ModifyContent | Aspose.Pdf.Permissions.ExtractContent | Aspose.Pdf.Permissions.ModifyTextAnnotations |
                                                        Aspose.Pdf.Permissions.FillForm | Aspose.Pdf.Permissions.ExtractContentWithDisabilities | Aspose.Pdf.Permissions.AssembleDocument | Aspose.Pdf.Permissions.PrintingQuality;

                        if (!String.IsNullOrEmpty(Properties.UnknownAs<IFileFormatPropertiesEncryption>().Password))
                        {
                            pdfDocument.Encrypt(Properties.UnknownAs<IFileFormatPropertiesEncryption>().Password, null, permissions, Aspose.Pdf.CryptoAlgorithm.AESx256);
                        }
                    }
                    else if (!String.IsNullOrEmpty(Properties.UnknownAs<IFileFormatPropertiesEncryption>().Password))
                    {
                        // With a write password, the permissions value has no flags set; the read
                        // password is empty when none was given.
                        pdfDocument.Encrypt(Properties.UnknownAs<IFileFormatPropertiesEncryption>().Password, Properties.UnknownAs<IFileFormatPropertiesEncryptionWrite>().PasswordWrite, default(Aspose.Pdf.Permissions), Aspose.Pdf.CryptoAlgorithm.AESx256);
                    }
                    else
                    {
                        pdfDocument.Encrypt("", Properties.UnknownAs<IFileFormatPropertiesEncryptionWrite>().PasswordWrite, default(Aspose.Pdf.Permissions), Aspose.Pdf.CryptoAlgorithm.AESx256);
                    }

                    pdfDocument.Save(filename);
                }
            }
            else
            {
                wDoc.Save(filename, saveOptions);
            }
        }

        /// <summary>
        /// Fields are updated first so every output shows current values. "print" sends to a
        /// printer, a null Properties or a PDF without special settings takes the plain SaveTo
        /// path, and other formats go through SaveWithStandardProperties.
        /// </summary>
        public void SaveToEx(string nome, IFileFormat OutputFormat, IFileFormatProperties Properties)
        {
            wDoc.UpdateFields();

            if (OutputFormat.Extension == "print")
            {
                // nome is passed as the printer name here, not a file path.
                wDoc.Print(nome);
            }
            else if (Properties != null)
            {
                if (OutputFormat.Extension == "pdf")
                {
                    IFileFormatPropertiesCompression PdfCompresion;
                    IFileFormatPropertiesEncryption PdfEncryption;
                    IFileFormatPropertiesEncryptionWrite PdfEncryptionWrite;

                    // Each out value is null when Properties doesn't support that interface; the
                    // special path needs all three.
                    Properties.UnknownSupports(out PdfCompresion);
                    Properties.UnknownSupports(out PdfEncryption);
                    Properties.UnknownSupports(out PdfEncryptionWrite);

                    if (PdfCompresion != null && PdfEncryption != null && PdfEncryptionWrite != null)
                    {
                        // Only Maximum compression with both passwords exactly "" takes the plain
                        // path; a null password doesn't equal "" and goes to
                        // SaveToPDFWithProperties.
                        if (PdfCompresion.Level == FileFormatCompressionLevel.Maximum && PdfEncryptionWrite.PasswordWrite == "" && PdfEncryption.Password == "")
                        {
                            //Do Normal
                            SaveTo(nome);
                        }
                        else
                        {
                            SaveToPDFWithProperties(nome, Properties);
                        }
                    }
                    else //Do Normal
                    {
                        SaveTo(nome);
                    }
                }
                else
                {
                    SaveWithStandardProperties(nome, OutputFormat, Properties);
                }
            }

            else //Do Normal
            {
                SaveTo(nome);
            }
        }

        /// <summary>
        /// With encryption disabled, or no open password, the format is inferred from the file
        /// name.
        /// </summary>
        private void SaveWithStandardProperties(string nome, IFileFormat OutputFormat, IFileFormatProperties Properties)
        {
            SaveOptions saveOptions = null;

            IFileFormatPropertiesEncryption Encryption;

            if (Properties.UnknownSupports(out Encryption) && Encryption.Enabled)
            {
                if (!String.IsNullOrEmpty(Encryption.Password))
                {
                    // Only "doc" uses the binary options; every other extension uses OOXML
                    // options, with SaveFormat set only for "docx" and "docm".
                    if (OutputFormat.Extension == "doc")
                    {
                        saveOptions = new DocSaveOptions();
                        (saveOptions as DocSaveOptions).Password = Encryption.Password;
                    }
                    else
                    {
                        saveOptions = new OoxmlSaveOptions();
                        if (OutputFormat.Extension == "docx")
                        {
                            (saveOptions as OoxmlSaveOptions).SaveFormat = SaveFormat.Docx;
                        }
                        else if (OutputFormat.Extension == "docm")
                        {
                            (saveOptions as OoxmlSaveOptions).SaveFormat = SaveFormat.Docm;
                        }
                        (saveOptions as OoxmlSaveOptions).Password = Encryption.Password;
                    }
                }

                IFileFormatPropertiesEncryptionWrite EncryptionWrite;

                if (Properties.UnknownSupports(out EncryptionWrite) && !String.IsNullOrEmpty(EncryptionWrite.PasswordWrite))
                {
                    // Protect changes wDoc itself, so the read-only protection stays for any later
                    // save; it applies even without an open password.
                    wDoc.Protect(ProtectionType.ReadOnly, EncryptionWrite.PasswordWrite);
                }
            }

            // saveOptions is set only when an open password was given.
            if (saveOptions != null)
            {
                wDoc.Save(nome, saveOptions);
            }
            else
            {
                wDoc.Save(nome);
            }
        }
    }
}
