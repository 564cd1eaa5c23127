/*
 * Steps through the content step nodes of a dataset and pushes each new step to its registered
 * child cursors. Reset copies GetCurrentStepNodes into an array and starts an enumerator over it.
 * Next advances that enumerator, updates the EOF flag and calls BindToStep on every child in
 * _subItems. Children join through AddChildDataset or TryOptimizeTag. First, which runs Reset and
 * then Next, must run before RowCount or the current node can be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine.Reporting.Legacy.TemplateAdapters;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Legacy.DataAdapters.Specialized
{
	internal abstract class BaseDataDatasetCursor<TDataObj, TContentStepNode> : SpecializedDataCursor<TDataObj, IDataDatasetCursor, TContentStepNode>, IDataDatasetCursor, ISpecializedDataDatasetCursor<TDataObj, TContentStepNode>
		where TDataObj : DataObj
		where TContentStepNode : Garvovex.Printing.Trees.Content.ContentNode, IContentNode, IContentStepNode
	{
		/// <summary>
		/// Copy of the step nodes taken by Reset; its length is the RowCount.
		/// </summary>
		private TContentStepNode[] _currentSteps;
		/// <summary>
		/// Enumerator over _currentSteps; its Current is the cursor's current node.
		/// </summary>
		private IEnumerator<TContentStepNode> _currentStepEnumerator;
		/// <summary>
		/// Child cursors that are rebound on every Next; being a HashSet, it holds each child only
		/// once.
		/// </summary>
		private readonly HashSet<ISpecializedDataCursor> _subItems = new HashSet<ISpecializedDataCursor>();
		/// <summary>
		/// Starts true, so a cursor that has not been stepped yet reports EOF.
		/// </summary>
		private bool _eof = true;

		protected BaseDataDatasetCursor(IDataChild interfaceAggregator, IEnumerable<TContentStepNode> nodes)
			: base(interfaceAggregator, nodes)
		{
		}

		protected override TContentStepNode GetCurrentNode()
		{
			return _currentStepEnumerator.Current;
		}

		/// <summary>
		/// With two steps, First binds the children to step 0 and Next binds them to step 1. A
		/// third Next sets EOF and binds the children to the default (null) step. With no steps at
		/// all, EOF is set and the children are not bound.
		/// </summary>
		public override void Next()
		{
			base.Next();

			_eof = !_currentStepEnumerator.MoveNext();
			if (_eof && _currentSteps.Length == 0)
			{
				return;
			}

			var currentStepEx = !_eof ? _currentStepEnumerator.Current : default(TContentStepNode);
			foreach (var subItem in _subItems)
			{
				subItem.BindToStep(this, currentStepEx);
			}
		}

		/// <summary>
		/// Collected from GetAllLevelNodes, not from the step array that Reset took.
		/// </summary>
		public TContentStepNode[] GetCursorNodes()
		{
			return GetAllLevelNodes().ToArray();
		}

		private void Reset()
		{
			_currentSteps = GetCurrentStepNodes().ToArray();
			_currentStepEnumerator = _currentSteps.AsEnumerable().GetEnumerator();
			_currentStepEnumerator.Reset();
		}

		#region IDataDatasetCursor

		/// <summary>
		/// Cursors that are not ISpecializedDataCursor are rejected with NotSupportedException. A
		/// child that is already registered is left as it is. Otherwise the child is given this
		/// cursor as its parent and added to the set that Next rebinds.
		/// </summary>
		void IDataDatasetCursor.AddChildDataset(IDataDatasetCursor Cursor)
		{
			var childCursorEx = Cursor as ISpecializedDataCursor;
			if (childCursorEx == null)
			{
				throw new NotSupportedException();
			}

			if (_subItems.Contains(childCursorEx))
			{
				return;
			}

			childCursorEx.TrySetParentCursor(this);
			_subItems.Add(childCursorEx);
		}

		bool IDataDatasetCursor.EOF
		{
			get { return _eof; }
		}

		/// <summary>
		/// Takes a fresh copy of the steps and moves onto the first one, so EOF is true right
		/// afterwards when there are no steps.
		/// </summary>
		void IDataDatasetCursor.First()
		{
			Reset();
			Next();
		}

		void IDataDatasetCursor.Next()
		{
			Next();
		}

		void IDataDatasetCursor.Reset()
		{
			Reset();
		}

		int IDataDatasetCursor.RowCount
		{
			get { return _currentSteps.Length; }
		}

		bool IDataDatasetCursor.TryOptimizeSingleValue(IDataField DataField, out IDataSingleValue DataSingleValue)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Throws NotSupportedException when the tag offers no ITagTemplateEntity, or when its data
		/// is neither a specialized dataset nor an ISpecializedDataCursor. For a nested dataset,
		/// the result only says whether it may be a child of this cursor. DataField data also fills
		/// DataSingleValue.
		/// </summary>
		bool IDataDatasetCursor.TryOptimizeTag(ITag Tag, out IDataSingleValue DataSingleValue)
		{
			ITagTemplateEntity tagTemplateEntityEx;

			if (!Tag.UnknownSupports(out tagTemplateEntityEx))
			{
				throw new NotSupportedException();
			}

			DataSingleValue = null;

			ITemplateEntityEx templateEntityEx;
			if (!tagTemplateEntityEx.TemplateEntity.UnknownSupports(out templateEntityEx))
			{
				return false;
			}
			var dataObj = templateEntityEx.GetDataI();

			var datasetEntity = dataObj as IDataDataset;
			if (datasetEntity != null)
			{
				var specializedDataEntity = dataObj.UnknownAs<ISpecializedDataEntity>();
				if (specializedDataEntity != null)
				{
					return specializedDataEntity.CanBeChildOfDatasetCursor(this);
				}
			}

			var specializedDataCursor = dataObj.UnknownAs<ISpecializedDataCursor>();
			if (specializedDataCursor == null)
			{
				throw new NotSupportedException();
			}

			// A cursor already in _subItems skips TrySetParentCursor, so repeated tags on the same
			// data do not re-parent it; a cursor that refuses this parent makes the method return
			// false.
			if (!_subItems.Contains(specializedDataCursor))
			{
				if (!specializedDataCursor.TrySetParentCursor(this))
				{
					return false;
				}

				_subItems.Add(specializedDataCursor);
			}

			var singleValue = dataObj as DataField;
			if (singleValue != null)
			{
				DataSingleValue = singleValue.UnknownAs<IDataSingleValue>();
			}

			return true;
		}

		#endregion

		#region ISpecializedDataDatasetCursor

		/// <summary>
		/// The TContentStepNode[] converts to IContentNode[] through array covariance, because the
		/// node type is a class that implements IContentNode.
		/// </summary>
		IContentNode[] ISpecializedDataDatasetCursor.GetCursorNodes()
		{
			return GetCursorNodes();
		}

		#endregion
	}
}
