/*
 * Exposes the display text and raw value of the title node that the cursor currently points at,
 * leaving node navigation and filtering to the SpecializedDataCursor base.
 */
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Legacy.DataAdapters
{
	/// <summary>
	/// Implementation of IDataTitle
	/// </summary>
	internal class DataTitle<TDataEntity> : SpecializedDataCursor<TDataEntity, IDataTitle, TitleNode>, IDataTitle
		where TDataEntity : DataEntity
	{
		public DataTitle(IDataChild interfaceAggregator, System.Collections.Generic.IEnumerable<TitleNode> contentTitleNodes)
			: base(interfaceAggregator, contentTitleNodes) { }

		public string DisplayValue
		{
			get { return CurrentNode.DisplayValue; }
		}

		public object Value
		{
			get { return CurrentNode.Value; }
		}
	}
}
