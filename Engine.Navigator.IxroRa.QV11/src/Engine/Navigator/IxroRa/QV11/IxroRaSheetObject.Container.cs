/*
 * Wraps a container sheet object and exposes its children through three cached properties: the
 * direct child objects, the active child, and the set of all descendant ids. The direct child ids
 * are read from the container's properties. In single-object mode every contained object is kept;
 * in grid mode at most one object per grid cell is kept. The all-descendants set is built from the
 * direct children plus each child's own descendant cache. Showing, hiding and graphical export are
 * passed on to the window status and to the children. InitializeObject starts all three cache
 * loads before base initialisation and waits for them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV11.InternalModel;

namespace Engine.Navigator.IxroRa.QV11
{
	using Garvovex;
	using Garvovex.IxroRa11;
	using Garvovex.Reporting.Common;
	
	partial class IxroRaSheetObject
	{
		public partial class Container : BaseSheetObject<global::Garvovex.IxroRa11.Container, IxroRaSheetObject.Container>, IContainer,
			INotPrintableSomethingObject
		{
			public Container(IxroRaDocument ixroRaDocument, string sheetObjectId, global::Garvovex.IxroRa11.Container container)
				: base(ixroRaDocument, sheetObjectId, container)
			{
				_sheetObjects = IxroRaCachingProperty.New(
					() => SheetObject.GetProperties(),
					props =>
			        {
				        // Each cached value is the ordered array of child ids; the second stage
				        // turns ids into objects and drops any id the document cannot resolve.
				        var containedObjects = props.ContainedObjects;

				        // For example, a 2×3 grid with 10 contained objects keeps min(10, 6) = 6.
				        // A grid of 0×0 is raised to 1, so it keeps at most one object.
				        var length = _containerMode.Value == ContainerMode.SingleObject
					        ? containedObjects.Count
					        : Math.Min(containedObjects.Count, Math.Max(props.GridColumns * props.GridRows, 1));

				        // AsOrdered keeps the ids in the container's order, because the active
				        // index is a position in this array.
				        var ids =
					        from i in ParallelEnumerable.Range(0, length).AsOrdered()
					        let cc = containedObjects[i]
					        let objectId = cc.Def.ObjectId ?? cc.Id_OBSOLETE
					        select GetId(objectId);

				        return ids.ToArray();
			        }, ids =>
				       from id in ids.AsParallel().AsOrdered()
				       select Document.GetSheetObject(id) into sheetObject
				       where sheetObject != null
				       select sheetObject);

				// The index maps to the child at that position, and -1 means no active child.
				// Writing an object stores its position among the container's child ids, and a
				// negative index is written as 0.
				_activeSheetObject = IxroRaCachingProperty.New(
					() => SheetObject.GetProperties().SingleObjectActiveIndex,
					index =>
					{
						// Reading compares the index against the cached id array, so an index
						// outside 0..Length-1 yields null rather than throwing.
						var childIds = _sheetObjects.PropertyCache.GetCache();
						return index < 0 || index >= childIds.Length ? null : Document.GetSheetObject(childIds[index]);
					},
					sheetObj => sheetObj == null
						? -1
						: (from oi in _sheetObjects.PropertyCache.GetCache().Select((o, i) => new {o, i})
						   where oi.o != null
						   where oi.o.Equals(sheetObj.Id, StringComparison.Ordinal)
						   select oi.i).First(),
					index =>
			        {
				        if (index < 0)
				        {
					        index = 0;
				        }

				        // The property is written back as a whole with read-modify-write, so only
				        // SingleObjectActiveIndex changes.
				        var properties = SheetObject.GetProperties();
				        properties.SingleObjectActiveIndex = index;
				        SheetObject.SetProperties(properties);
			        });

				// A Mode of 1 means grid; any other value is treated as single-object mode.
				_containerMode = IxroRaCachingProperty.New(
					() => SheetObject.GetProperties(),
					props => props.Mode == 1 ? ContainerMode.Grid : ContainerMode.SingleObject);

				_allSheetObjects = IxroRaCachingProperty.New(
					() =>
					{
						// For each non-null child, its own id comes first, followed by its
						// descendants' ids if it implements IParent. The HashSet removes
						// duplicates.
						var ids =
							from so in _sheetObjects.Value
								let parent = so as IParent
								select new
								{
									so,
									getChildren = parent == null ? null : parent.AllChildren.PropertyCache.GetCacheAsync()
								}
							into info
							where info.so != null
							from id in info.so.Id.ToEnumerable().Concat(info.getChildren == null ? Enumerable.Empty<string>() : info.getChildren.Result)
							select id;

						return new HashSet<string>(ids);
					},
					cache => cache.AsParallel().Select(Document.GetSheetObject));
			}

			public override bool Show
			{
				get
				{
					return base.Show;
				}
				set
				{
					// Hiding restores the initial window status. Showing sets the opposite of
					// Maximized and then Normal, so at least one write changes the value and the
					// window ends up Normal.
					Document.ExecuteGraphicalCode(status =>
					{
						base.Show = value;

						if (!value)
						{
							_windowStatus.RestoreInitialValue();
						}
						else
						{
							status.TemporaryUntoggleAndExecute(() =>
							{
								_windowStatus.Value = _windowStatus.Value == IxroRaSheetObjectWindowStatus.Maximized ? IxroRaSheetObjectWindowStatus.Normal : IxroRaSheetObjectWindowStatus.Maximized;
								_windowStatus.Value = IxroRaSheetObjectWindowStatus.Normal;
							});
						}

					});
				}
			}

			protected override void BeginGraphicalExport(bool recursive)
			{
				base.BeginGraphicalExport(recursive);

				// The active-child cache is cleared and its initial value restored before the
				// children are visited. This way the comparison below uses the restored active
				// child.
				_activeSheetObject.ResetCache();
				_activeSheetObject.RestoreInitialValue();

				if (recursive)
				{
					// In grid mode every child is exported recursively; in single-object mode only
					// the active child is, and the other children get recursive = false.
					var gridMode = _containerMode.Value == ContainerMode.Grid;

					GetSheetObjects().AsUnordered().NotNull().ForAll(child =>
					{
						child.BeginGraphicalExport(gridMode || _activeSheetObject.Value == child);
					});
				}
			}

			protected override void EndGraphicalExport(bool recursive)
			{
				if (recursive)
				{
					// Children are finished recursively before the base call, which reverses the
					// order used in BeginGraphicalExport.
					GetSheetObjects().AsUnordered().NotNull().ForAll(child =>
					{
						child.EndGraphicalExport(true);
					});
				}

				base.EndGraphicalExport(recursive);
			}

			public override void InitializeObject()
			{
				// The three loads start before base.InitializeObject so they overlap with it;
				// WaitAll then blocks until all three are done.
				var activeSheetObjectTask = _activeSheetObject.GetValueAsync();
				var childrenTask = _sheetObjects.GetValueAsync();
				var allChildrenTask = _allSheetObjects.GetValueAsync();

				base.InitializeObject();

				Task.WaitAll(activeSheetObjectTask, childrenTask, allChildrenTask);
			}

			public ParallelQuery<IxroRaSheetObject> GetSheetObjects()
			{
				return _sheetObjects.Value;
			}

			public IxroRaSheetObject ActiveSheetObject
			{
				get
				{
					return _activeSheetObject.Value;
				}
				set
				{
					_activeSheetObject.Value = value;
				}
			}

			ParallelQuery<IIxroRaSheetObject> IIxroRaSheetObjectsParent.GetSheetObjects()
			{
				return GetSheetObjects().OfType<IIxroRaSheetObject>();
			}

			/// <summary>
			/// Returns the raw id cache, which can include ids that did not resolve to an object.
			/// </summary>
			string[] IIxroRaSheetObjectsParent.GetSheetObjectIds()
			{
				return _sheetObjects.PropertyCache.GetCache();
			}

			ParallelQuery<IIxroRaSheetObject> IIxroRaSheetObjectsParent.GetAllSheetObjects()
			{
				return _allSheetObjects.Value.Cast<IIxroRaSheetObject>();
			}

			HashSet<string> IIxroRaSheetObjectsParent.GetAllSheetObjectIds()
			{
				// The cast reaches the cached HashSet of ids directly instead of the resolved
				// objects.
				return ((IPropertyCache<HashSet<string>>) _allSheetObjects).GetCache();
			}

			IReadProperty<string[], ParallelQuery<IxroRaSheetObject>> IParent.Children
			{
				get
				{
					return _sheetObjects;
				}
			}

			IReadProperty<HashSet<string>, ParallelQuery<IxroRaSheetObject>> IParent.AllChildren
			{
				get
				{
					return _allSheetObjects;
				}
			}

			IReadWriteProperty<IxroRaSheetObject> IContainer.ActiveSheetObject
			{
				get
				{
					return _activeSheetObject;
				}
			}
		}
	}
}
