/*
 * Builds a tree of bands from a template's tag list, then walks that tree to write into an output
 * file. AddTag sorts each tag as it arrives. A dataset tag that is not this band's own dataset
 * opens a child band, and that band's cursor is registered under the nearest ancestor cursor.
 * Groups and plain tags stay in the current band. Template entities may also be bound to single
 * values by an ancestor cursor. The public Produce prepares the whole tree once, then loops over
 * rows recursively. A band with no dataset runs its body exactly once through the _produced flag.
 */
using JaldaRex.Reporting.Interfaces;
using System;
using System.Collections.Generic;

namespace JaldaRex.Reporting.Engine
    {
    /// <summary>
    /// Recursive producer works with datasets and their ranges
    /// Each dataset==EngineBand
    /// Each EngineBand== dataset keeps individual IDataset and subtags
    /// EngineBand==recursive structure
    /// </summary>
    internal class EngineBand
        {
        #region Fields
        /// <summary>
        /// Set only by AddDataset and null on the root band; OptimizeTag and GetParentDataCursor
        /// climb the tree through it.
        /// </summary>
        EngineBand _parentBand;
        IDataDatasetCursor _dataCursor;
        ITagDataset _dataset;
        readonly List<EngineBand> _bands = new List<EngineBand>();
        readonly List<ITagGroup> _groups = new List<ITagGroup>();
        readonly List<ITag> _tags = new List<ITag>();
        #endregion

        #region Methods
        /// <summary>
        /// For each row, every child band produces all of its own rows before this band's tags run,
        /// so nested datasets repeat once per outer row; group finalization then closes the row.
        /// </summary>
        void Produce()
            {
            First();
            try
                {
                while (!EOF)
                    {
                    foreach (var innerBand in _bands)
                        innerBand.Produce();

                    foreach (var tag in _tags)
                        tag.Produce();

                    OutputFinalize();
                    Next();
                    }
                }
            finally
                {
                // Runs in finally so that the cursor is reset even when a child band or tag throws
                // partway through the rows.
                Reset();
                }
            }

        /// <summary>
        /// Tags are prepared before child bands, and groups get PostPrepareOutput only after
        /// everything in this band and beneath it has been prepared.
        /// </summary>
        void OutputPrepare(IReportingFile output)
            {
            foreach (var itag in _tags)
                itag.PrepareOutput(output);

            foreach (var band in _bands)
                band.OutputPrepare(output);

            foreach (var group in _groups)
                group.PostPrepareOutput();
            }

        void OutputFinalize()
            {
            foreach (var group in _groups)
                group.FinalizeOutput();
            }

        void InnerAddTag(ITag tag)
            {
            _tags.Add(tag);
            }

        /// <summary>
        /// Returns null and adds nothing when the tag or its Dataset is null. The new band's cursor
        /// is linked as a child of this band's cursor or the nearest ancestor's cursor; at the top
        /// level there may be none.
        /// </summary>
        EngineBand AddDataset(ITagDataset dataset)
            {
            if (dataset == null || dataset.Dataset == null)
                return null;

            var produceBand = new EngineBand();
            produceBand._parentBand = this;
            produceBand._dataCursor = dataset.Dataset.GetCursor();

            var pc = GetParentDataCursor();
            if (pc != null)
                pc.AddChildDataset(produceBand._dataCursor);

            produceBand._dataset = dataset;
            // Inside the new band this tag equals _dataset, so AddTag takes its else branch: it is
            // stored as a group or plain tag and is not optimized.
            produceBand.AddTag(dataset as ITag);
            _bands.Add(produceBand);

            return produceBand;
            }

        /// <summary>
        /// The group is kept both as a tag and as a group, and its member tags are added flat into
        /// this same band, so datasets inside the group become children of this band.
        /// </summary>
        void AddGroup(ITagGroup group)
            {
            InnerAddTag(group as ITag);
            _groups.Add(group);
            AddTagList(@group.Tags);
            }

        /// <summary>
        /// Returns this band's cursor, else the first one found going up; returns null if no band
        /// in the chain has a cursor.
        /// </summary>
        IDataDatasetCursor GetParentDataCursor()
            {
            if (_dataCursor != null)
                return _dataCursor;

            return _parentBand?.GetParentDataCursor();
            }

        /// <summary>
        /// Tries to optimize tag placement in data tree.
        /// 1) Single value tags optimize them (fast access, no unnecessary producing)
        /// 2) Range tags are optimized for unnecessary iterations
        /// </summary>
        /// <param name="tagTemplateEntity"></param>
        void OptimizeTag(ITagTemplateEntity tagTemplateEntity)
            {
            // The search starts at this band and climbs toward the root, stopping at the first
            // cursor that accepts the tag. Only field entities climb past the starting band; any
            // other entity gets at most one attempt.
            EngineBand currBand = this;

            IDataSingleValue sv;
            ITagField tf;
            while (currBand != null)
                {
                if (currBand.DataCursor != null && currBand.DataCursor.TryOptimizeTag(tagTemplateEntity as ITag, out sv))
                    {
                    //it is dynamic field in single value
                    if (tagTemplateEntity.UnknownSupports(out tf))
                        tf.Optimize(sv);
                    return;
                    }

                //Supports only tag field enitites
                if (!(tagTemplateEntity is ITagField))
                    break;

                currBand = currBand.ParentBand;
                }
            }

        /// <summary>
        /// A dataset band moves its cursor to the first row and passes the row count to the
        /// dataset. A plain band clears _produced so that EOF is false for exactly one pass.
        /// </summary>
        void First()
            {
            if (_dataset != null)
                {
                _dataCursor.First();
                _dataset.First(_dataCursor.RowCount);
                }
            else
                _produced = false;
            }

        void Next()
            {
            if (_dataset != null)
                {
                _dataCursor.Next();
                _dataset.Next();
                }
            else
                _produced = true;
            }

        void Reset()
            {
            if (_dataset != null)
                _dataCursor.Reset();
            }
        #endregion

        #region Properties
        /// <summary>
        /// For a band without a dataset, EOF becomes true after one Next, giving a single
        /// iteration.
        /// </summary>
        bool EOF => _dataset == null ? _produced : _dataCursor.EOF;

        bool _produced;

        /// <summary>
        /// Gets data cursor belonging to this engine band
        /// </summary>
        public IDataDatasetCursor DataCursor => _dataCursor;

        /// <summary>
        /// Gets parent engine band
        /// </summary>
        public EngineBand ParentBand => _parentBand;

        /// <summary>
        ///Constructs new engine band
        /// </summary>
        public EngineBand()
            {
            }
        #endregion

        #region Public methods
        /// <summary>
        /// Adds new tag to engine band
        /// </summary>
        /// <param name="tag">tag to add</param>
        public void AddTag(ITag tag)
            {
            // Example: a tag that is a dataset other than _dataset becomes a child band, and
            // optimize stays true. The band's own dataset tag goes to the else branch, where ds is
            // set, so optimize turns false.
            bool optimize = true;

            ITagDataset ds;
            if (tag.UnknownSupports(out ds) && ds != _dataset)
                AddDataset(tag as ITagDataset);
            else
                {
                ITagGroup grp;
                if (tag.UnknownSupports(out grp))
                    AddGroup(grp);
                else
                    InnerAddTag(tag);

                optimize = ds == null;
                }

            ITagTemplateEntity tte;
            if (optimize && tag.UnknownSupports(out tte))
                OptimizeTag(tte);
            }

        public void AddTagList(TagList taglist)
            {
            ITagList list = taglist;
            // Reads through the ITagList view of the list by index, adding tags in order; nested
            // datasets are built recursively as they are met.
            for (int i = 0; i < list.Count; i++)
                AddTag(list[i]);
            }

        /// <summary>
        /// Output must be prepared for the whole tree before any row is produced.
        /// </summary>
        public void Produce(IReportingFile output)
            {
            OutputPrepare(output);
            Produce();
            }
        #endregion
        }
    }
