/*
 * Adapts content dataset field nodes to IDataField. Assigning KeepSourceFormats or Format stores
 * nothing: it hands FilterNodesByContent a predicate over each node's template settings. The
 * nested Test class reads the current node's value and display text, and CanSetParentCursor
 * decides which dataset cursor may act as the parent.
 */
namespace Engine.Reporting.Legacy.DataAdapters.Specialized
{
	using System;
	using System.Collections.Generic;
	using JaldaRex.Reporting.Interfaces;
	using JaldaRex.Reporting;
	using Garvovex.Reporting.Reports.Tree.Template.Settings;
	using ContentDatasetFieldNode = Garvovex.Reporting.Reports.Tree.Content.DatasetFieldNode;

	[Supports(typeof (IDataSingleValue), typeof (DataField.Test))]
	internal class DataField :
		SpecializedDataCursor<DataEntity, IDataField, ContentDatasetFieldNode>,
		IDataField
	{
		/// <summary>
		/// Reads through to the target's CurrentNode on each access, so its results follow
		/// whichever node is current when they are read.
		/// </summary>
		private sealed class Test : IDataSingleValue
		{
			private readonly DataField _target;

			public Test(DataField target)
			{
				_target = target;
			}

			#region IDataSingleValue Members

			public object Value => _target.CurrentNode.Value;

			public string DisplayValue => _target.CurrentNode.DisplayValue;

			#endregion
		}

		public DataField(IDataChild interfaceAggregator, IEnumerable<ContentDatasetFieldNode> contentNodes)
			: base(interfaceAggregator, contentNodes)
		{
		}

		protected override bool CanSetParentCursor(ISpecializedDataEntity parent,
			IEnumerable<ContentDatasetFieldNode> datasetFieldNodes)
		{
			if (!(parent is IDataDatasetCursor))
				return false;

			// Otherwise, a parent under a custom dataset is accepted only if that dataset's field
			// under this DataObj's ID is this same object.
			if (parent.Parent == Parent)
				return true;

			// checks the case where the parent.Parent is an intance of data custom dataset
			var dataCustomDataset = parent.Parent as IDataCustomDataset;
			if (dataCustomDataset == null)
				return false;

			var dataEntityList = dataCustomDataset.Fields;
			var dataListByName = dataEntityList as IDataEntityList;

			return (dataListByName == null ? dataEntityList[DataObj.ID].UnknownCast<IDataEntity>() : dataListByName[DataObj.ID]) == DataObj;
		}

		#region IDataField Members

		string IReadEntity.ID => DataObj.ID;

		string IDataField.ID => DataObj.ID;

		bool IDataField.KeepSourceFormats
		{
			get => throw new NotSupportedException();
			set => FilterNodesByContent(node => node.TemplateNode.Settings.KeepSourceFormats == value);
		}

		string IDataField.Format
		{
			get => throw new NotSupportedException();
			// Null and empty formats compare equal, so a template with no Format matches an
			// assignment of either null or "".
			set => FilterNodesByContent(node => string.Equals(node.TemplateNode.Settings.Format??"", value??""));
		}

		DataType IDataField.DataType => throw new NotSupportedException();

		#endregion
	}
}
