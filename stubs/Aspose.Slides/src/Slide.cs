// Stands in for Aspose.Slides' slides: a Slide over its SlidePart, its layout, its custom tags
// (p:custDataLst tags part) and the presentation's slide list with clone, insert and remove.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    public enum SlideLayoutType
    {
        Custom, Title, Text, TwoColumnText, Table, TextAndChart, ChartAndText, Diagram, Chart, TextAndClipArt,
        ClipArtAndText, TitleOnly, Blank, TextAndObject, ObjectAndText, Object, TitleAndObject,
        TextAndMedia, MediaAndText, ObjectOverText, TextOverObject, TextAndTwoObjects, TwoObjectsAndText,
        TwoObjectsOverText, FourObjects, VerticalText, ClipArtAndVerticalText, VerticalTitleAndText,
        VerticalTitleAndTextOverChart, TwoObjects, ObjectAndTwoObject, TwoObjectsAndObject, SectionHeader,
        TwoTextAndTwoObjects, TitleObjectAndCaption, PictureAndCaption
    }

    public partial interface ISlide
    {
        int SlideNumber { get; }
        IShapeCollection Shapes { get; }
        LayoutSlide LayoutSlide { get; set; }
    }

    public class LayoutSlide
    {
        internal readonly SlideLayoutPart Part;
        internal LayoutSlide(SlideLayoutPart part) { Part = part; }
    }

    public class LayoutSlideCollection
    {
        private readonly Presentation presentation;
        internal LayoutSlideCollection(Presentation presentation) { this.presentation = presentation; }

        private static readonly Dictionary<string, SlideLayoutType> Types = new Dictionary<string, SlideLayoutType>
        {
            ["cust"] = SlideLayoutType.Custom, ["title"] = SlideLayoutType.Title, ["tx"] = SlideLayoutType.Text,
            ["twoColTx"] = SlideLayoutType.TwoColumnText, ["tbl"] = SlideLayoutType.Table, ["titleOnly"] = SlideLayoutType.TitleOnly,
            ["blank"] = SlideLayoutType.Blank, ["obj"] = SlideLayoutType.TitleAndObject, ["secHead"] = SlideLayoutType.SectionHeader,
            ["twoObj"] = SlideLayoutType.TwoObjects, ["objTx"] = SlideLayoutType.TitleObjectAndCaption,
            ["picTx"] = SlideLayoutType.PictureAndCaption, ["chart"] = SlideLayoutType.Chart,
        };

        /// <summary>The first layout of the masters whose type (p:sldLayout/@type, "cust" when absent) matches; else null.</summary>
        public LayoutSlide GetByType(SlideLayoutType type)
        {
            foreach (var master in presentation.Document.PresentationPart.SlideMasterParts)
                foreach (var layout in master.SlideLayoutParts)
                {
                    var name = layout.SlideLayout.Type?.InnerText ?? "cust";
                    if (Types.TryGetValue(name, out var t) && t == type)
                        return new LayoutSlide(layout);
                }
            return null;
        }
    }

    public class TagCollection
    {
        private readonly Slide slide;
        internal TagCollection(Slide slide) { this.slide = slide; }

        /// <summary>The value of the named tag (names compare case-insensitively); "" when the slide has no such tag.</summary>
        public string this[string name]
        {
            // Tags can only be read in this stub, unlike Aspose.Slides, where the indexer also
            // sets a tag's value.
            get
            {
                var list = slide.Part.Slide.CommonSlideData?.CustomerDataList;
                if (list == null)
                    return "";
                foreach (var tags in list.Elements<P.CustomerDataTags>())
                {
                    if (tags.Id?.Value == null || !(slide.Part.GetPartById(tags.Id.Value) is UserDefinedTagsPart part))
                        continue;
                    var tag = part.TagList?.Elements<P.Tag>().FirstOrDefault(t => string.Equals(t.Name?.Value, name, StringComparison.OrdinalIgnoreCase));
                    if (tag != null)
                        return tag.Val?.Value ?? "";
                }
                return "";
            }
        }
    }

    public class CustomData
    {
        internal CustomData(Slide slide) { Tags = new TagCollection(slide); }
        public TagCollection Tags { get; }
    }

    public partial class Slide : ISlide
    {
        internal readonly SlidePart Part;

        private Slide(SlidePart part, Presentation presentation)
        {
            Part = part;
            Presentation = presentation;
        }

        internal static Slide Of(SlidePart part, Presentation presentation) => Xml.Wrap(part, () => new Slide(part, presentation));

        public Presentation Presentation { get; }

        public int SlideNumber => Presentation.Slides.IndexOf(this) + Presentation.FirstSlideNumber;

        public IShapeCollection Shapes => new ShapeCollection(Part.Slide.CommonSlideData.ShapeTree, this);

        public CustomData CustomData => new CustomData(this);

        /// <summary>Setting the layout points the slide's layout relationship at the other layout.</summary>
        public LayoutSlide LayoutSlide
        {
            get => Part.SlideLayoutPart == null ? null : new LayoutSlide(Part.SlideLayoutPart);
            set
            {
                var old = Part.SlideLayoutPart;
                if (old == value.Part)
                    return;
                if (old != null)
                    Part.DeletePart(old);
                Part.AddPart(value.Part);
            }
        }

        internal int NextShapeId()
            => Part.Slide.Descendants<P.NonVisualDrawingProperties>().Select(p => (int)(p.Id?.Value ?? 0)).DefaultIfEmpty(1).Max() + 1;
    }

    /// <summary>The presentation's slides in the order of p:sldIdLst.</summary>
    public class SlideCollection : IEnumerable<ISlide>
    {
        private readonly Presentation presentation;
        internal SlideCollection(Presentation presentation) { this.presentation = presentation; }

        private PresentationPart PresentationPart => presentation.Document.PresentationPart;
        private P.SlideIdList IdList => PresentationPart.Presentation.SlideIdList ?? (PresentationPart.Presentation.SlideIdList = new P.SlideIdList());

        private List<ISlide> Items
            => IdList.Elements<P.SlideId>().Select(id => (ISlide)Slide.Of((SlidePart)PresentationPart.GetPartById(id.RelationshipId), presentation)).ToList();

        public int Count => Items.Count;
        public ISlide this[int index] => Items[index];
        public int IndexOf(ISlide slide) => Items.IndexOf(slide);

        /// <summary>Removes the slide from the list and its part from the package.</summary>
        public void Remove(ISlide slide)
        {
            var part = ((Slide)slide).Part;
            var rid = PresentationPart.GetIdOfPart(part);
            IdList.Elements<P.SlideId>().First(id => id.RelationshipId == rid).Remove();
            PresentationPart.DeletePart(part);
        }

        /// <summary>
        /// Inserts a copy of the slide at index: its shapes, its own charts (with their
        /// workbooks) and tags are copied; layout, images and other shared parts are referenced.
        /// </summary>
        public ISlide InsertClone(int index, ISlide sourceSlide)
        {
            var source = ((Slide)sourceSlide).Part;
            source.Slide.Save();
            var part = PresentationPart.AddNewPart<SlidePart>();
            using (var stream = source.GetStream())
                part.FeedData(stream);
            foreach (var pair in source.Parts)
            {
                if (pair.OpenXmlPart is NotesSlidePart)
                    continue;
                if (pair.OpenXmlPart is ChartPart || pair.OpenXmlPart is UserDefinedTagsPart)
                    CopyPart(pair.OpenXmlPart, part, pair.RelationshipId);
                else
                    part.AddPart(pair.OpenXmlPart, pair.RelationshipId);
            }
            foreach (var link in source.HyperlinkRelationships)
                part.AddHyperlinkRelationship(link.Uri, link.IsExternal, link.Id);
            foreach (var ext in source.ExternalRelationships)
                part.AddExternalRelationship(ext.RelationshipType, ext.Uri, ext.Id);

            var ids = IdList.Elements<P.SlideId>().ToList();
            var slideId = new P.SlideId
            {
                Id = Math.Max(256U, ids.Select(i => i.Id.Value).DefaultIfEmpty(255U).Max() + 1),
                RelationshipId = PresentationPart.GetIdOfPart(part)
            };
            if (index < ids.Count)
                IdList.InsertBefore(slideId, ids[index]);
            else
                IdList.AppendChild(slideId);
            return Slide.Of(part, presentation);
        }

        /// <summary>A deep copy of a part and its own child parts, under the same relationship id.</summary>
        private static void CopyPart(OpenXmlPart source, OpenXmlPartContainer target, string id)
        {
            (source.RootElement as OpenXmlPartRootElement)?.Save();
            OpenXmlPart copy;
            switch (source)
            {
                case ChartPart _: copy = target.AddNewPart<ChartPart>(id); break;
                case UserDefinedTagsPart _: copy = target.AddNewPart<UserDefinedTagsPart>(id); break;
                case EmbeddedPackagePart _: copy = target.AddNewPart<EmbeddedPackagePart>(source.ContentType, id); break;
                case ChartStylePart _: copy = target.AddNewPart<ChartStylePart>(id); break;
                case ChartColorStylePart _: copy = target.AddNewPart<ChartColorStylePart>(id); break;
                case ThemeOverridePart _: copy = target.AddNewPart<ThemeOverridePart>(id); break;
                default: target.AddPart(source, id); return;
            }
            using (var stream = source.GetStream())
                copy.FeedData(stream);
            foreach (var pair in source.Parts)
                CopyPart(pair.OpenXmlPart, copy, pair.RelationshipId);
            foreach (var ext in source.ExternalRelationships)
                copy.AddExternalRelationship(ext.RelationshipType, ext.Uri, ext.Id);
        }

        public IEnumerator<ISlide> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
