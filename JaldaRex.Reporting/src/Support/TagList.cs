/*
 * A generic list of tags exposed through several list interfaces, with each explicit member
 * forwarding to the base List.
 */
using JaldaRex.Reporting.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace JaldaRex.Reporting.Support
{
    [Guid("06DA1A2C-DAC0-4139-9575-38C401189E85")]
    public class TagList : List<ITag>, JaldaRex.Reporting.Interfaces.TagList, ITagList, IBaseList
    {
        void ITagList.Add(ITag Tag)
        {
            base.Add(Tag);
        }

        int ITagList.Count { get { return base.Count; } }
        /// <summary>
        /// Converts the index or ID to a zero-based integer position, so "2" and 2 both select the
        /// third tag.
        /// </summary>
        ITag ITagList.this[object IndexOrID] { get { return base[Convert.ToInt32(IndexOrID)]; } }

        int IBaseList.Count { get { return base.Count; } }
    }
}
