/*
 * Answers layout questions about a table, pivot table, chart or other sheet object by switching on
 * EntityType and reading the matching property set of the object held in _sheetObject. It reports
 * dimension and expression counts, a display label, the total row position and the header and
 * total row offsets. Pivot tables and charts are counted by temporarily switching the object to a
 * straight table, running an action, then switching back; during that action _sheetObject points
 * to the converted object. Factory methods return delegates that clear skip-empty-rows export
 * flags or show a sheet, container or object, each returning the prior setting. Raw cell blobs are
 * decoded into string or double arrays.
 */
using System;
using System.Text;
using System.IO;
using Engine.Navigator.SolriRex;
using Engine.Navigator.IxroRa.QV;
using Engine.Navigator.IxroRa.QV11.InternalModel;
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
	internal abstract partial class IxroRaSheetObject : IxroRaGraphicalObject<INPSheetObjectProperties>, IIxroRaSheetObject, ISheetObject
	{
		/// <summary>
		/// Reads the count from the live properties on every access. Plain table boxes report their
		/// column layouts, while pivot, straight and chart objects report their dimension list.
		/// </summary>
		public int DimensionsCount {
			get
			{
				int count = 0;
				switch(EntityType)
				{
					case IxroRaEntityType.etTableBox:
						count = (_sheetObject as global::Garvovex.IxroRa11.TableBox).GetProperties().Layout.ColLayouts.Count;
						break;
					case IxroRaEntityType.etPivotTable:
						count = (_sheetObject as global::Garvovex.IxroRa11.PivotTableBox).GetProperties().Dimensions.Count;
						break;
					case IxroRaEntityType.etStraightTableBox:
						count = (_sheetObject as global::Garvovex.IxroRa11.StraightTableBox).GetProperties().Dimensions.Count;
						break;
					case IxroRaEntityType.etChart:
						count = (_sheetObject as global::Garvovex.IxroRa11.Graph).GetProperties().Dimensions.Count;
						break;
					default:
						// Any entity type without a case yields -1, so callers can tell "not
						// applicable" apart from a real count of zero.
						count = -1;
						break;
				}
				return count;
			}
		}
		
		/// <summary>
		/// Table boxes and straight tables ask the object for its row count directly. Pivot tables
		/// and charts are first converted to a straight table, because only the StraightTableBox
		/// type offers GetNoOfRows here. Any other entity type counts as empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				bool bRes;
				switch(EntityType)
				{
				case IxroRaEntityType.etTableBox:
					bRes = (_sheetObject as global::Garvovex.IxroRa11.TableBox).GetNoOfRows() == 0;
					break;
				case IxroRaEntityType.etPivotTable:

					bool bResx = false;
					try {
						// The cast to StraightTableBox succeeds inside the action because
						// ChangeChartTypeAndProcExecute has already replaced _sheetObject with the
						// converted object. The result goes out through a captured local, since
						// the action returns nothing.
						ChangeChartTypeAndProcExecute(() => { bResx = (_sheetObject as global::Garvovex.IxroRa11.StraightTableBox).GetNoOfRows() == 0; });
						bRes = bResx;
					}
					catch(Exception)
					{
						throw;
					}

					break;
				case IxroRaEntityType.etStraightTableBox:
					bRes = (_sheetObject as global::Garvovex.IxroRa11.StraightTableBox).GetNoOfRows() == 0;
					break;
				case IxroRaEntityType.etChart:

					bool bResxx = false;
					try {
						ChangeChartTypeAndProcExecute(() => { bResxx = (_sheetObject as global::Garvovex.IxroRa11.StraightTableBox).GetNoOfRows() == 0; });
						bRes = bResxx;
					}
					catch(Exception)
					{
						throw;
					}

					break;
				default:
					// Unknown entity types are treated as having no rows.
					bRes = true;
					break;
				}

				return bRes;
			}
		}
		
		/// <summary>
		/// Returns 0 for plain table boxes, which have no expressions. Other unknown types return
		/// -1.
		/// </summary>
		public int ExpressionCount
		{
			get
			{
				int count = 0;
				switch(EntityType)
				{
					case IxroRaEntityType.etTableBox:
						count = 0;
						break;
					case IxroRaEntityType.etPivotTable:
						count = (_sheetObject as global::Garvovex.IxroRa11.PivotTableBox).GetProperties().Expressions.Count;
						break;
					case IxroRaEntityType.etStraightTableBox:
						count = (_sheetObject as global::Garvovex.IxroRa11.StraightTableBox).GetProperties().Expressions.Count;
						break;
					case IxroRaEntityType.etChart:
						count = (_sheetObject as global::Garvovex.IxroRa11.Graph).GetProperties().Expressions.Count;
						break;
					default:
						count = -1;
						break;
				}
				return count;
			}
		}

		/// <summary>
		/// For graph-based objects, the window title is tried first. When it is empty, the
		/// expressions are scanned in order for the first enabled one, using its visual label or
		/// else its definition. A result starting with "=" is then evaluated by the document. Any
		/// other object uses its caption name.
		/// </summary>
		public string Label 
		{
			get
			{
				string sTitle = "";

				switch(EntityType)
				{
					case IxroRaEntityType.etPivotTable:
					case IxroRaEntityType.etStraightTableBox:
					case IxroRaEntityType.etChart:
						global::Garvovex.IxroRa11.GraphBasics gBobject = SheetObject as global::Garvovex.IxroRa11.GraphBasics;
						IGraphProperties props = gBobject.GetProperties();

						sTitle = props.GraphLayout.WindowTitle.v;

						// Only an empty title starts the expression scan. A title set by the user
						// always wins over the expression text.
						if(sTitle == "")
						{
							IArrayOfArrayOfMainExpressionData ee = props.Expressions;

							bool bbreak = false;
							for(int i = 0; i < ee.Count; i++)
							{
								IArrayOfMainExpressionData se = ee[i];

								for(int j = 0; j < se.Count; j++)
								{
									IMainExpressionData me = se[j];

									IExpressionDataEx exe = me.Data;

									// Disabled expressions are skipped. An enabled one whose label
									// and definition are both empty does not stop the scan, so the
									// search goes on to the next expression.
									if(exe.ExpressionData.Enable)
									{
										sTitle = exe.ExpressionVisual.Label.v;

										if(sTitle == "")
											sTitle = exe.ExpressionData.Definition.v;

										if(sTitle != "")
										{
											bbreak = true;
											break;
										}
									}
								}

								// The inner break only leaves the inner loop, so this flag carries
								// the stop out of the outer loop as well.
								if(bbreak)
									break;
							}
						}

						// The empty-string test comes first, so Substring is never called on an
						// empty title. A title such as "=Sum(X)" is passed through Evaluate
						// instead of being shown literally.
						if(sTitle != "" && sTitle.Substring(0, 1) == "=")
						{
							sTitle = gBobject.GetDoc().Evaluate(sTitle);
						}
						break;
					default:
						// Non-graph objects such as list or table boxes take their label from the
						// caption.
						sTitle = SheetObject.GetCaption().Name.v;
						break;
				}

				return sTitle;
			}
		}
		
		/// <summary>
		/// Only pivot and straight tables carry a total position property. Every other type yields
		/// -1, which FirstDataRowIndex then adds into its sum.
		/// </summary>
		public int TotalRowPosition
		{
			get
			{
				switch(EntityType)
				{
					case IxroRaEntityType.etPivotTable:
						return (_sheetObject as global::Garvovex.IxroRa11.PivotTableBox).GetProperties().TableProperties.PivotTableTotalPosition;
					case IxroRaEntityType.etStraightTableBox:
						return (_sheetObject as global::Garvovex.IxroRa11.StraightTableBox).GetProperties().TableProperties.TableTotalPosition;
					default:
						return -1;						
				}
			}
		}
		
		/// <summary>
		/// Counts the rows that sit above the first data row. Example: with a header and ShowTotal
		/// true, a TotalRowPosition of 0 gives 1 + 1 = 2, while a position of 1 gives 1 + 0 = 1.
		/// With no header and no total, the result is 0.
		/// </summary>
		public int FirstDataRowIndex
		{
			get
			{
				return (SuppressHeader ? 0 : 1) + (ShowTotal ? 1 - TotalRowPosition : 0);
			}
		}
		
		/// <summary>
		/// Unlike FirstDataRowIndex, this ignores where the total row is placed. A header plus a
		/// total always give 2.
		/// </summary>
		public int FirstDataRowCellIndex
		{
			get
			{
				return (SuppressHeader ? 0 : 1) + (ShowTotal ? 1 : 0);
			}
		}
		
		/// <summary>
		/// Example: RowCount 10 with a header and a total row leaves 10 - 1 - 1 = 8 data rows.
		/// </summary>
		public int DataRowCount
		{
			get
			{
				return RowCount - (SuppressHeader ? 0 : 1) - (ShowTotal ? 1 : 0);
			}
		}
		
		/// <summary>
		/// Temporarily turns the graph into a straight table so that the action can use
		/// straight-table calls, then restores the original chart type. The object's own sheet is
		/// made active for the duration, and the previously active sheet is reactivated at the end
		/// even if something throws.
		/// </summary>
		private void ChangeChartTypeAndProcExecute(Action ProcExecute)
		{
			IxroRaSheet oldSheet = Document.GetActiveSheet();
	        _sheetObject.GetSheet().Activate();

	        global::Garvovex.IxroRa11.GraphBasics gobject = null;
			global::Garvovex.IxroRa11.StraightTableBox straight = null;

			IxroRaGraphMode GraphMode;
			
	        bool bSetFastChange = false;
	        bool bOldFastChange = false;

	        try
	        {
	        	gobject = _sheetObject as global::Garvovex.IxroRa11.GraphBasics;
	        	// The current mode is captured before any change, so the finally block can switch
	        	// back to exactly this chart type.
	        	GraphMode = (IxroRaGraphMode)gobject.GetProperties().GraphLayout.GraphMode;
	        	
	            // The object id and document are kept because changing the chart type yields a new
	            // object, which must be looked up again by id.
	            string objId = gobject.GetObjectId();
	            Doc doc = gobject.GetDoc();

		        BeginGraphicalExport();
		        try 
		        {
	                // Fast change must be allowed for both the current and the target type before
	                // SetChartType can switch between them. The returned previous values are kept
	                // so they can be restored afterwards.
	                bOldFastChange = SetFastChange(GraphMode, true, gobject);
	                bSetFastChange = SetFastChange(IxroRaGraphMode.gmStraighttablebox, true, gobject);
	                // If enabling through SetFastChange did not take effect, the flag is forced
	                // directly on the properties. bSetFastChange is then reset to false, so the
	                // restore step turns the flag back off.
	                if (!gobject.GetProperties().GraphLayout.FastChange.Straight)
	                {
	                    IGraphProperties currentProps = gobject.GetProperties();
	                    bSetFastChange = false;
	                    currentProps.GraphLayout.FastChange.Straight = true;
	                    gobject.SetProperties(currentProps);
	                            
	                }
	                gobject.SetChartType((int)IxroRaGraphMode.gmStraighttablebox);
                    // After the type switch, the old reference may no longer match the object's
                    // new type, so it is fetched again by id.
                    gobject = doc.GetSheetObject(objId) as global::Garvovex.IxroRa11.GraphBasics;
                    straight = gobject as global::Garvovex.IxroRa11.StraightTableBox;

			        // If the lookup did not yield a straight table, the document is refreshed and
			        // the object is fetched once more. The same condition triggers a second
			        // refresh after the type is switched back.
			        if(straight == null)
			        {
			            Document.ForceRefresh(false);
                        gobject = doc.GetSheetObject(objId) as global::Garvovex.IxroRa11.GraphBasics;
			        }
                    // Callers such as IsEmpty read _sheetObject inside the action, so it must
                    // point to the converted object before ProcExecute runs.
                    _sheetObject = gobject as SheetObject;
	                ProcExecute();
                }
		        finally
		        {
		            // Restoring the chart type runs even when the action throws. Afterwards the
		            // object is fetched again and stored back in _sheetObject, so later calls use
		            // the object in its original mode.
		            gobject.SetChartType((int)GraphMode);

			        if(straight == null)
			            Document.ForceRefresh(false);
                    gobject = doc.GetSheetObject(objId) as global::Garvovex.IxroRa11.GraphBasics;
                    _sheetObject = gobject as SheetObject;
	                // The fast-change flags are restored after the type switch, because turning
	                // them off first could block the switch back.
	                SetFastChange(GraphMode, bOldFastChange, gobject);
	                SetFastChange(IxroRaGraphMode.gmStraighttablebox, bSetFastChange, gobject);
		            EndGraphicalExport();
		        }
            }
            finally
            {
                oldSheet.Activate();
            }
		}
		
        /// <summary>
        /// Reads the fast-change flag for one chart type and returns its previous value. When that
        /// value differs from Enable, it writes Enable into a properties snapshot and commits it.
        /// Chart types without a case leave Result false; if Enable is true, the untouched snapshot
        /// is still written back.
        /// </summary>
        private bool SetFastChange(IxroRaGraphMode ChartType, bool Enable, global::Garvovex.IxroRa11.GraphBasics aGraph)
        {
            bool Result = false;

            // The snapshot taken here is the one that gets written back. Each case reads the
            // current value through a fresh GetProperties call.
            IGraphProperties GraphProperties = aGraph.GetProperties();
            try
            {
                switch (ChartType)

                {
                    case IxroRaGraphMode.gmBarchart:
                        Result = aGraph.GetProperties().GraphLayout.FastChange.Bar;
                        if (Result != Enable) GraphProperties.GraphLayout.FastChange.Bar = Enable;
                        break;
                    case IxroRaGraphMode.gmPiechart:
                        Result = aGraph.GetProperties().GraphLayout.FastChange.Pie;
                        if (Result != Enable) GraphProperties.GraphLayout.FastChange.Pie = Enable;
                        break;
                    case IxroRaGraphMode.gmPivottable:
                        Result = aGraph.GetProperties().GraphLayout.FastChange.Pivot;
                        if (Result != Enable) GraphProperties.GraphLayout.FastChange.Pivot = Enable;
                        break;
                    case IxroRaGraphMode.gmScatterchart:
                        Result = aGraph.GetProperties().GraphLayout.FastChange.Scatter;
                        if (Result != Enable) GraphProperties.GraphLayout.FastChange.Scatter = Enable;
                        break;
                    case IxroRaGraphMode.gmLinechart:
                        Result = aGraph.GetProperties().GraphLayout.FastChange.Line;
                        if (Result != Enable) GraphProperties.GraphLayout.FastChange.Line = Enable;
                        break;
                    case IxroRaGraphMode.gmStraighttablebox:
                        Result = aGraph.GetProperties().GraphLayout.FastChange.Straight;
                        if (Result != Enable) GraphProperties.GraphLayout.FastChange.Straight = Enable;
                        break;
                    case IxroRaGraphMode.gmCombochart:
                        Result = aGraph.GetProperties().GraphLayout.FastChange.Combo;
                        if (Result != Enable) GraphProperties.GraphLayout.FastChange.Combo = Enable;
                        break;
                    case IxroRaGraphMode.gmRadarchart:
                        Result = aGraph.GetProperties().GraphLayout.FastChange.Radar;
                        if (Result != Enable) GraphProperties.GraphLayout.FastChange.Radar = Enable;
                        break;
                    case IxroRaGraphMode.gmGaugechart:
                        Result = aGraph.GetProperties().GraphLayout.FastChange.Gauge;
                        if (Result != Enable) GraphProperties.GraphLayout.FastChange.Gauge = Enable;
                        break;
                    case IxroRaGraphMode.gmGridchart:
                        Result = aGraph.GetProperties().GraphLayout.FastChange.Grid;
                        if (Result != Enable) GraphProperties.GraphLayout.FastChange.Grid = Enable;
                        break;
                    case IxroRaGraphMode.gmBlockchart:
                        Result = aGraph.GetProperties().GraphLayout.FastChange.Block;
                        if (Result != Enable) GraphProperties.GraphLayout.FastChange.Block = Enable;
                        break;
                    case IxroRaGraphMode.gmFunnelchart:
                        Result = aGraph.GetProperties().GraphLayout.FastChange.Funnel;
                        if (Result != Enable) GraphProperties.GraphLayout.FastChange.Funnel = Enable;
                        break;
                    case IxroRaGraphMode.gmMekkochart:
                        Result = aGraph.GetProperties().GraphLayout.FastChange.Mekko;
                        if (Result != Enable) GraphProperties.GraphLayout.FastChange.Mekko = Enable;
                        break;
                }

            }
            finally
            {
                // Properties are committed only when a change was requested, so calling this with
                // the current value causes no SetProperties round-trip.
                if (Result != Enable) aGraph.SetProperties(GraphProperties);
            }
            return Result;
        }
		
		/// <summary>
		/// Changes only the passed properties object; the caller must apply it with SetProperties
		/// for the change to take effect.
		/// </summary>
		private static void InvalidateAllExpressions(IGraphProperties Properties)
        {
            IArrayOfArrayOfMainExpressionData tIExpressionDataContainer = Properties.Expressions;
            // A new GUID on every call gives all definitions a prefix never used before. Example:
            // a definition "Sum(X)" becomes "<guid> Sum(X)".
            string sInt = System.Guid.NewGuid().ToString() + " ";
            for (int j = 0; j < tIExpressionDataContainer.Count; j++)
            {
                IArrayOfMainExpressionData tSourceExpression = tIExpressionDataContainer[j];
                for (int i = 0; i < tSourceExpression.Count; i++)
                {
                    // An empty label is first filled from the original definition, so the caption
                    // shown stays the same after the definition is prefixed.
                    if (tSourceExpression[i].Data.ExpressionVisual.Label.v == "")
                    {
                        tSourceExpression[i].Data.ExpressionVisual.Label.v = tSourceExpression[i].Data.ExpressionData.Definition.v;
                    }
                    tSourceExpression[i].Data.ExpressionData.Definition.v = sInt + tSourceExpression[i].Data.ExpressionData.Definition.v;
                }

            }
        }
		
		#region MethodReplace

		/// <summary>
		/// Returns a delegate that, for a given export type, reports whether the object's
		/// skip-empty-rows flag is set and, if so, applies a copy with that flag cleared. The
		/// properties are read once here and captured, not read when the delegate runs. When
		/// ReturnZeroRows is false, the delegate returns false.
		/// </summary>
		[Obsolete("must remove")]
		private Func<string, bool, bool> GetReturnZeroRows(bool ReturnZeroRows, ExportType Type_)
		{
			if(ReturnZeroRows)
			{
				switch(EntityType)
				{
					case IxroRaEntityType.etTableBox:
						// Plain table boxes have no skip-empty-rows setting, so the delegate
						// simply reports true.
						return delegate(string OutFile, bool Restore)
							{
								return true;
							};
					case IxroRaEntityType.etPivotTable:
						global::Garvovex.IxroRa11.PivotTableBox pivotTableBox = _sheetObject as global::Garvovex.IxroRa11.PivotTableBox;
						// Two separate GetProperties calls are made so that edits to modded leave
						// original as the record of the user's settings.
						IGraphProperties original = pivotTableBox.GetProperties();
						IGraphProperties modded = pivotTableBox.GetProperties();
						return delegate(string OutFile, bool Restore)
							{
								bool nobreak = false;
								bool bSkipZeroRows;
								bool fail = false;
								// Every path sets nobreak to true, so this loop body runs exactly
								// once.
								do
								{
									bSkipZeroRows = false;
									// Only xls, html and jpeg exports map to a flag. Any other
									// export type leaves bSkipZeroRows false, and nothing is
									// changed.
									if(Type_==ExportType.xls)
									{
										bSkipZeroRows = original.TableProperties.XlsSkipEmptyRows;
										modded.TableProperties.XlsSkipEmptyRows = false;
									}
									else if(Type_==ExportType.html)
									{
										bSkipZeroRows = original.TableProperties.WebSkipEmptyRows;
										modded.TableProperties.WebSkipEmptyRows = false;
									}
									else if(Type_==ExportType.jpeg)
                                    {
                                        bSkipZeroRows = original.TableProperties.ImageSkipEmptyRows;
                                        modded.TableProperties.ImageSkipEmptyRows = false;
									}

									// this is not copy constructor
									if (bSkipZeroRows)
									{
										System.IO.FileInfo fi = new System.IO.FileInfo(OutFile);
										string path = fi.DirectoryName;
										string tempFile = System.IO.Path.GetTempFileName();
										// GetTempFileName returns a rooted path ending in ".tmp".
										// Removing ".tmp" and appending "_" plus the output name
										// turns "X.tmp" into "X_report.xls". Because temp is
										// rooted, Path.Combine returns it unchanged, so the file
										// stays in the temp directory.
										string temp = tempFile.Replace(".tmp", "")+ "_" +fi.Name;
										string renamedTempFile = System.IO.Path.Combine(path, temp);
										// File.Move on a file that already exists at the
										// destination throws an IOException, so the target name
										// must be free.
										System.IO.File.Move(tempFile, renamedTempFile);
										try
										{
											pivotTableBox.SetProperties(modded);
											System.IO.File.Move(renamedTempFile, System.IO.Path.Combine(path, fi.Name));
											nobreak = true;
										}
										catch(Exception)
										{
											// If applying the modified properties fails, the
											// original settings are put back and fail is set. The
											// move is still attempted, and the delegate returns
											// true.
											pivotTableBox.SetProperties(original);
											System.IO.File.Move(renamedTempFile, System.IO.Path.Combine(path, fi.Name));
											fail = true;
											nobreak = true;
										}
									}
									else
										nobreak = true;
								}
								while(!(nobreak || fail));
								// The return value is the flag's original state, not whether the
								// change succeeded.
								return bSkipZeroRows;
							};
					// Same sequence as the pivot case, applied to a straight table with its own
					// captured snapshots.
					case IxroRaEntityType.etStraightTableBox:
						global::Garvovex.IxroRa11.StraightTableBox straightTableBox = _sheetObject as global::Garvovex.IxroRa11.StraightTableBox;
						IGraphProperties originalx = straightTableBox.GetProperties();
						IGraphProperties moddedx = straightTableBox.GetProperties();
						
						return delegate(string OutFile, bool Restore)
							{
								bool nobreak = false;
								bool bSkipZeroRows;
								bool fail = false;
								do
								{
									bSkipZeroRows = false;
									if(Type_==ExportType.xls)
									{
										bSkipZeroRows = originalx.TableProperties.XlsSkipEmptyRows;
										moddedx.TableProperties.XlsSkipEmptyRows = false;
									}
									else if(Type_==ExportType.html)
									{
										bSkipZeroRows = originalx.TableProperties.WebSkipEmptyRows;
										moddedx.TableProperties.WebSkipEmptyRows = false;
									}
									else if(Type_==ExportType.jpeg)
                                    {
                                        bSkipZeroRows = originalx.TableProperties.ImageSkipEmptyRows;
                                        moddedx.TableProperties.ImageSkipEmptyRows = false;
									}

									// this is not copy constructor
									if (bSkipZeroRows)
									{
										System.IO.FileInfo fi = new System.IO.FileInfo(OutFile);
										string path = fi.DirectoryName;
										string tempFile = System.IO.Path.GetTempFileName();
										string temp = tempFile.Replace(".tmp", "")+ "_" +fi.Name;
										string renamedTempFile = System.IO.Path.Combine(path, temp);
										System.IO.File.Move(tempFile, renamedTempFile);
										try
										{
											straightTableBox.SetProperties(moddedx);
											System.IO.File.Move(renamedTempFile, System.IO.Path.Combine(path, fi.Name));
											nobreak = true;
										}
										catch(Exception)
										{
											straightTableBox.SetProperties(originalx);
											System.IO.File.Move(renamedTempFile, System.IO.Path.Combine(path, fi.Name));
											fail = true;
											nobreak = true;
										}
									}
									else
										nobreak = true;
								}
								while(!(nobreak || fail));
								return bSkipZeroRows;
							};
					// Charts keep these flags under ChartProperties rather than TableProperties.
					// The steps are otherwise the same as for tables.
					case IxroRaEntityType.etChart:
						global::Garvovex.IxroRa11.Graph qvgraph = _sheetObject as global::Garvovex.IxroRa11.Graph;
						IGraphProperties originalxxx = qvgraph.GetProperties();
						IGraphProperties moddedxxx = qvgraph.GetProperties();
						
						return delegate(string OutFile, bool Restore)
							{
								bool nobreak = false;
								bool bSkipZeroRows;
								bool fail = false;
								do
								{
									bSkipZeroRows = false;
									if(Type_==ExportType.xls)
									{
										bSkipZeroRows = originalxxx.ChartProperties.XlsSkipEmptyRows;
										moddedxxx.ChartProperties.XlsSkipEmptyRows = false;
									}
									else if(Type_==ExportType.html)
									{
										bSkipZeroRows = originalxxx.ChartProperties.WebSkipEmptyRows;
										moddedxxx.ChartProperties.WebSkipEmptyRows = false;
									}
									else if(Type_==ExportType.jpeg)
                                    {
                                        bSkipZeroRows = originalxxx.ChartProperties.ImageSkipEmptyRows;
                                        moddedxxx.ChartProperties.ImageSkipEmptyRows = false;
									}

									// this is not copy constructor
									if (bSkipZeroRows)
									{
										System.IO.FileInfo fi = new System.IO.FileInfo(OutFile);
										string path = fi.DirectoryName;
										string tempFile = System.IO.Path.GetTempFileName();
										string temp = tempFile.Replace(".tmp", "")+ "_" +fi.Name;
										string renamedTempFile = System.IO.Path.Combine(path, temp);
										System.IO.File.Move(tempFile, renamedTempFile);
										try
										{
											qvgraph.SetProperties(moddedxxx);
											System.IO.File.Move(renamedTempFile, System.IO.Path.Combine(path, fi.Name));
											nobreak = true;
										}
										catch(Exception)
										{
											qvgraph.SetProperties(originalxxx);
											System.IO.File.Move(renamedTempFile, System.IO.Path.Combine(path, fi.Name));
											fail = true;
											nobreak = true;
										}
									}
									else
										nobreak = true;
								}
								while(!(nobreak || fail));
								return bSkipZeroRows;
							};
				}
			}
			// Reached when ReturnZeroRows is false or the entity type has no case.
			return delegate(string OutFile, bool Restore)
				{
					return false;
				};
		}

		/// <summary>
		/// Returns a delegate that reads the skip-empty-rows flag for the export type and clears it
		/// on a captured copy. That copy is applied only when the delegate is called with restore
		/// true and the flag was set. Unlike GetReturnZeroRows, a false returnZeroRows yields a
		/// delegate that returns true.
		/// </summary>
		[Obsolete("must remove")]
		private Func<Stream, bool, bool> GetReturnZeroRows2(bool returnZeroRows, ExportType type)
		{
			if(!returnZeroRows) return delegate(Stream file, bool restore) { return true; };
			
			switch(EntityType)
			{
				case IxroRaEntityType.etTableBox:
					return delegate(Stream file, bool restore)
						{
							return true;
						};
				case IxroRaEntityType.etPivotTable:
					global::Garvovex.IxroRa11.PivotTableBox pivotTableBox = _sheetObject as global::Garvovex.IxroRa11.PivotTableBox;
					IGraphProperties original = pivotTableBox.GetProperties();
					IGraphProperties modded = pivotTableBox.GetProperties();
					return delegate(Stream file, bool restore)
						{
							bool ret = false;
							if(type==ExportType.xls)
							{
								ret = original.TableProperties.XlsSkipEmptyRows;
								modded.TableProperties.XlsSkipEmptyRows = false;
							}
							else if(type==ExportType.html)
							{
								ret = original.TableProperties.WebSkipEmptyRows;
								modded.TableProperties.WebSkipEmptyRows = false;
							}
							else if(type==ExportType.jpeg)
							{
								ret = original.TableProperties.ImageSkipEmptyRows;
								modded.TableProperties.ImageSkipEmptyRows = false;
							}
							
							// this is not copy constructor
							if (restore && ret)
							{
								// With restore false, the delegate only reports the flag, and
								// modded stays unapplied.
								pivotTableBox.SetProperties(modded);
							}
							
							
							return ret;
						};
				case IxroRaEntityType.etStraightTableBox:
					global::Garvovex.IxroRa11.StraightTableBox straightTableBox = _sheetObject as global::Garvovex.IxroRa11.StraightTableBox;
					IGraphProperties originalx = straightTableBox.GetProperties();
					IGraphProperties moddedx = straightTableBox.GetProperties();
					return delegate(Stream file, bool restore)
						{
							bool ret = false;
							if(type==ExportType.xls)
							{
								ret = originalx.TableProperties.XlsSkipEmptyRows;
								moddedx.TableProperties.XlsSkipEmptyRows = false;
							}
							else if(type==ExportType.html)
							{
								ret = originalx.TableProperties.WebSkipEmptyRows;
								moddedx.TableProperties.WebSkipEmptyRows = false;
							}
							else if(type==ExportType.jpeg)
							{
								ret = originalx.TableProperties.ImageSkipEmptyRows;
								moddedx.TableProperties.ImageSkipEmptyRows = false;
							}
							
							// this is not copy constructor
							if (restore && ret)
							{
								straightTableBox.SetProperties(moddedx);
							}
							
							
							return ret;
						};
				case IxroRaEntityType.etChart:
					global::Garvovex.IxroRa11.Graph qvgraph = _sheetObject as global::Garvovex.IxroRa11.Graph;
					IGraphProperties originalxxx = qvgraph.GetProperties();
					IGraphProperties moddedxxx = qvgraph.GetProperties();
					return delegate(Stream file, bool restore)
						{
							bool ret = false;
							if(type==ExportType.xls)
							{
								ret = originalxxx.ChartProperties.XlsSkipEmptyRows;
								moddedxxx.ChartProperties.XlsSkipEmptyRows = false;
							}
							else if(type==ExportType.html)
							{
								ret = originalxxx.ChartProperties.WebSkipEmptyRows;
								moddedxxx.ChartProperties.WebSkipEmptyRows = false;
							}
							else if(type==ExportType.jpeg)
							{
								ret = originalxxx.ChartProperties.ImageSkipEmptyRows;
								moddedxxx.ChartProperties.ImageSkipEmptyRows = false;
							}
							
							// this is not copy constructor
							if (restore && ret)
							{
								qvgraph.SetProperties(moddedxxx);
							}
							
							
							return ret;
						};
			}
			// Entity types without a case report false.
			return delegate(Stream file, bool restore)
						{
							return false;
						};
		}

		/// <summary>
		/// Returns a delegate that shows or hides the owning sheet and returns its previous
		/// Show.Always value. A sheet owner, or a container that is itself a Sheet, gets this
		/// behaviour only when the sheet is not already always shown. In every other case the
		/// delegate just echoes its argument.
		/// </summary>
		private Func<bool, bool> GetShowSheetMethod(object Owner)
		{
			if(Owner is Sheet || Owner is global::Garvovex.IxroRa11.Container)
			{
				Sheet sheet = null;
				bool bsheet = false;
				if(Owner is Sheet)
				{
					sheet = Owner as Sheet;
					bsheet = true;
				}
				else if(Owner is global::Garvovex.IxroRa11.Container)
				{
					global::Garvovex.IxroRa11.Container cntner = Owner as global::Garvovex.IxroRa11.Container;
					// For a container, the sheet is used only when the container is itself a
					// Sheet, and the sheet is then obtained through GetSheet.
					if(cntner is Sheet)
					{
						sheet = cntner.GetSheet();
						bsheet = true;
					}
				}
				if(bsheet == true && sheet != null && sheet.GetProperties().Show.Always == false)
				{
					Doc doc = _sheetObject.GetDoc();
					return delegate(bool Visible) 
					{
						// Properties are re-read on every call, so the delegate reflects the
						// sheet's current state rather than its state when the delegate was
						// created.
						ISheetProperties sheetProps = sheet.GetProperties();
						bool bVisible = sheetProps.Show.Always;
						if(bVisible != Visible)
						{
							sheetProps.Show.Always = Visible;
							sheet.SetProperties(sheetProps);
							// Making a sheet visible triggers a refresh and activates it, so it is
							// ready before anything is drawn from it. Hiding it skips both steps.
							if(Visible)
							{
								Document.ForceRefresh(false);
								sheet.Activate();
							}
						}
						return bVisible;
					};
				}
			}
			return delegate(bool Visible) 
					{
						return Visible;
					};
		}
		
		/// <summary>
		/// For a container owner, the delegate sets the frame's Show.Always to the argument and
		/// returns the previous value. Passing that value back restores the original state.
		/// Non-container owners get a delegate that returns its argument unchanged.
		/// </summary>
		private Func<bool, bool> GetShowContainerMethod(object Owner)
		{
			if(Owner is global::Garvovex.IxroRa11.Container)
			{
                global::Garvovex.IxroRa11.Container cntnr = Owner as global::Garvovex.IxroRa11.Container;

                return delegate(bool Visibile)
				{
                    bool bRet;
                    
                    IContainerProperties props = cntnr.GetProperties();
					
					bRet = props.Frame.Show.Always;
					
					// Properties are written only when the requested visibility differs, so
					// repeated calls with the same value do nothing.
					if(bRet != Visibile)
					{
						props.Frame.Show.Always = Visibile;
						cntnr.SetProperties(props);
					}
					return bRet;
				};
			}
			return delegate(bool Visible) 
					{
						return Visible;
					};
		}
		
		/// <summary>
		/// Stream-based variant of GetReturnZeroRows. When the flag for the export type is set, it
		/// applies the captured copy with the flag cleared right away, with no temp-file handling.
		/// The stream argument is not read.
		/// </summary>
		[Obsolete("must remove")]
		private Func<Stream, bool, bool> GetReturnZeroRowsStream(bool ReturnZeroRows, ExportType Type_)
		{
			if(ReturnZeroRows)
			{
				switch(EntityType)
				{
					case IxroRaEntityType.etTableBox:
						return delegate(Stream OutFile, bool Restore)
							{
								return true;
							};
					case IxroRaEntityType.etPivotTable:
						global::Garvovex.IxroRa11.PivotTableBox pivotTableBox = _sheetObject as global::Garvovex.IxroRa11.PivotTableBox;
						IGraphProperties original = pivotTableBox.GetProperties();
						IGraphProperties modded = pivotTableBox.GetProperties();
						return delegate(Stream OutFile, bool Restore)
							{
								bool nobreak = false;
								bool bSkipZeroRows;
								bool fail = false;
								// As in the file variant, nobreak is always set, so the loop body
								// runs once.
								do
								{
									bSkipZeroRows = false;
									if(Type_==ExportType.xls)
									{
										bSkipZeroRows = original.TableProperties.XlsSkipEmptyRows;
										modded.TableProperties.XlsSkipEmptyRows = false;
									}
									else if(Type_==ExportType.html)
									{
										bSkipZeroRows = original.TableProperties.WebSkipEmptyRows;
										modded.TableProperties.WebSkipEmptyRows = false;
									}
									else if(Type_==ExportType.jpeg)
									{
                                        bSkipZeroRows = original.TableProperties.ImageSkipEmptyRows;
                                        modded.TableProperties.ImageSkipEmptyRows = false;
									}
									// this is not copy constructor
									if (bSkipZeroRows)
									{
										// Applied with no try block, so an exception from
										// SetProperties reaches the caller of the delegate.
										pivotTableBox.SetProperties(modded);
										nobreak = true;
									}
									else
										nobreak = true;
								}
								while(!(nobreak || fail));
								return bSkipZeroRows;
							};
					case IxroRaEntityType.etStraightTableBox:
						global::Garvovex.IxroRa11.StraightTableBox straightTableBox = _sheetObject as global::Garvovex.IxroRa11.StraightTableBox;
						IGraphProperties originalx = straightTableBox.GetProperties();
						IGraphProperties moddedx = straightTableBox.GetProperties();
						
						return delegate(Stream OutFile, bool Restore)
							{
								bool nobreak = false;
								bool bSkipZeroRows;
								bool fail = false;
								do
								{
									bSkipZeroRows = false;
									if(Type_==ExportType.xls)
									{
										bSkipZeroRows = originalx.TableProperties.XlsSkipEmptyRows;
										moddedx.TableProperties.XlsSkipEmptyRows = false;
									}
									else if(Type_==ExportType.html)
									{
										bSkipZeroRows = originalx.TableProperties.WebSkipEmptyRows;
										moddedx.TableProperties.WebSkipEmptyRows = false;
									}
									else if(Type_==ExportType.jpeg)
                                    {
                                        bSkipZeroRows = originalx.TableProperties.ImageSkipEmptyRows;
                                        moddedx.TableProperties.ImageSkipEmptyRows = false;
									}
									// this is not copy constructor
									if (bSkipZeroRows)
									{
										straightTableBox.SetProperties(moddedx);
										nobreak = true;
									}
									else
										nobreak = true;
								}
								while(!(nobreak || fail));
								return bSkipZeroRows;
							};
					case IxroRaEntityType.etChart:
						global::Garvovex.IxroRa11.Graph qvgraph = _sheetObject as global::Garvovex.IxroRa11.Graph;
						IGraphProperties originalxxx = qvgraph.GetProperties();
						IGraphProperties moddedxxx = qvgraph.GetProperties();
						
						return delegate(Stream OutFile, bool Restore)
							{
								bool nobreak = false;
								bool bSkipZeroRows;
								bool fail = false;
								do
								{
									bSkipZeroRows = false;
									if(Type_==ExportType.xls)
									{
										bSkipZeroRows = originalxxx.ChartProperties.XlsSkipEmptyRows;
										moddedxxx.ChartProperties.XlsSkipEmptyRows = false;
									}
									else if(Type_==ExportType.html)
									{
										bSkipZeroRows = originalxxx.ChartProperties.WebSkipEmptyRows;
										moddedxxx.ChartProperties.WebSkipEmptyRows = false;
									}
									else if(Type_==ExportType.jpeg)
                                    {
                                        bSkipZeroRows = originalxxx.ChartProperties.ImageSkipEmptyRows;
                                        moddedxxx.ChartProperties.ImageSkipEmptyRows = false;
									}
									// this is not copy constructor
									if (bSkipZeroRows)
									{
										qvgraph.SetProperties(moddedxxx);
										nobreak = true;
									}
									else
										nobreak = true;
								}
								while(!(nobreak || fail));
								return bSkipZeroRows;
							};
				}
			}
			// Also used for plain table boxes, so this variant returns false for them, while the
			// other two variants return true.
			return delegate(Stream OutFile, bool Restore)
				{
					return false;
				};
		}
		
		/// <summary>
		/// For pivot, straight and chart objects whose frame is not always shown, the delegate sets
		/// Show.Always on a captured snapshot, commits it, and returns the previous value. Objects
		/// already always shown, and other types, get an echo delegate.
		/// </summary>
		private Func<bool, bool> GetShowObjectMethod()
		{
			switch(EntityType)
			{
				case IxroRaEntityType.etPivotTable:
					global::Garvovex.IxroRa11.PivotTableBox pivotTableBox = _sheetObject as global::Garvovex.IxroRa11.PivotTableBox;
					// cp is captured once and reused by each call. The value returned on a later
					// call is therefore what the previous call wrote, not a fresh read.
					IGraphProperties cp = pivotTableBox.GetProperties();
					if(pivotTableBox.GetProperties().GraphLayout.Frame.Show.Always == false)
						return delegate(bool Visible)
						{
							bool ret = cp.GraphLayout.Frame.Show.Always;
							// Unlike the sheet and container delegates, this writes and commits on
							// every call, even when the value is unchanged.
							cp.GraphLayout.Frame.Show.Always = Visible;
							pivotTableBox.SetProperties(cp);
							return ret;
						};
					break;
				case IxroRaEntityType.etStraightTableBox:
					global::Garvovex.IxroRa11.StraightTableBox straightTableBox = _sheetObject as global::Garvovex.IxroRa11.StraightTableBox;
					cp = straightTableBox.GetProperties();
					if(cp.GraphLayout.Frame.Show.Always == false)
						return delegate(bool Visible)
						{
							bool ret = cp.GraphLayout.Frame.Show.Always;
							cp.GraphLayout.Frame.Show.Always = Visible;
							straightTableBox.SetProperties(cp);
							return ret;
						};
					break;
				case IxroRaEntityType.etChart:
					global::Garvovex.IxroRa11.Graph qvgraph = _sheetObject as global::Garvovex.IxroRa11.Graph;
					cp = qvgraph.GetProperties();
					if(cp.GraphLayout.Frame.Show.Always == false)
						return delegate(bool Visible)
						{
							bool ret = cp.GraphLayout.Frame.Show.Always;
							cp.GraphLayout.Frame.Show.Always = Visible;
							qvgraph.SetProperties(cp);
							return ret;
						};
					break;
			}
			return delegate(bool Visible) { return Visible;};
		}
		#endregion
		#region Retrieve cells' values
		

		/// <summary>
		/// The base implementation throws. CheckTrueBlobType and GetCellValueInCaseWeCantTrustNulls
		/// call it, so a derived class must override it before either is used.
		/// </summary>
		protected virtual IRCCell GetCell(int row, IxroRaColumn column)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The base implementation throws NotSupportedException; derived classes supply the real
		/// behaviour.
		/// </summary>
		protected virtual IxroRaFieldValue GetCorrectedFieldValue(IxroRaColumn column, int cellRow, Tuple<string, double?> obtainedValues)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Patches arrays with null values to not trust obtained blob type. Returns result blob type or 0 if unable to detect
		/// </summary>
		private int CheckTrueBlobType<T>(IxroRaColumn column, int pageStart, ref string[] strings, ref double?[] doubles)
		{
			// When at most one array was decoded, the result follows from which one survived, and
			// neither array is changed.
			if (strings == null || doubles == null)
			{
				if (strings != null)
					return 2;	// is string
				
				if (doubles != null)
					return 1;	// is double
				
				return 0;	// unable to detect
			}
			
			// some indexes are null
			
			// search for first non-null value to detect true data type
			int nonNullDataIndex = Array.FindIndex(doubles, d => d != null);
			
			// The first non-null double picks which cell is looked up. Example: doubles {null,
			// 3.0, null} with pageStart 100 makes GetCell look up row 101.
			if (nonNullDataIndex == -1)
			{
				// no non-null data found in page
				if (typeof(T) == typeof(string))
				{
					// if looking for string, assume string blob
					doubles = null;
				}
				else
				{
					// if looking for anything else, assume numeric blob
					strings = null;
				}
				
				if (strings != null)
					return 2;	// is string
				
				return 1;	// is double
				
			}
			
			// Both arrays are set at the same positions. The cell itself decides whether the page
			// is numeric or text, and the other array is set to null through the ref parameter.
			IRCCell cell = GetCell(pageStart + nonNullDataIndex, column);
			
			if (cell.IsNum)
			{
				strings = null;
			}
			else
			{
				doubles = null;
			}
			
			if (strings != null)
				return 2;	// is string
				
			return 1;	// is double
		}
		
		/// <summary>
		/// Hack, if we can't trust NULLs in blob, try normal methods of obtaining cell then
		/// </summary>
		private Tuple<string, double?> GetCellValueInCaseWeCantTrustNulls(int row, IxroRaColumn column)
		{
			// Returns the cell's text with a null number, even for numeric cells. A null cell
			// yields a null tuple rather than a tuple of nulls.
			IRCCell cell = GetCell(row, column);
			
			if (!cell.IsNull)
				return Tuple.Create(cell.Text, default(double?));
			
			return null;
		}
		
		/// <summary>
		/// Decodes a blob in which each row is a tag byte: 0 for null, or 1 followed by 8 bytes
		/// read with BitConverter in the machine's byte order. It returns null for more entries
		/// than rowCount, too few bytes, or an unknown tag. Fewer entries leave the remaining slots
		/// null.
		/// </summary>
		private double?[] ConvertBlobToDoubles(byte[] blob, int rowCount)
		{
			int blobIndex = 0;
			int dataIndex = 0;
			double?[] data = new double?[rowCount];
			
			int blobLength = blob.Length;
				
			for (; blobIndex < blob.Length; blobIndex++)
			{
				// A blob holding more entries than rowCount is rejected rather than truncated.
				if (dataIndex >= rowCount)
					return null;
				
				switch (blob[blobIndex])
				{
					case 0: // is a null
						data[dataIndex] = null;
						break;
					case 1: // double
						// Requires the remaining bytes to cover this tag, its 8 data bytes and at
						// least one tag byte for each later row. Example: rowCount 2 with the blob
						// [1, 8 bytes, 0] has 10 bytes at index 0, and 2 + 8 = 10 passes.
						if (blobLength - blobIndex < rowCount - dataIndex + 8)
							return null; // not enough bytes
							
						data[dataIndex] = BitConverter.ToDouble(blob, blobIndex + 1);
						// Skips the 8 data bytes; the loop's own increment then moves to the next
						// tag. In the example above, index 0 becomes 8, then 9, where tag 0 gives
						// the second row a null.
						blobIndex += 8;
						break;	
					default:
						return null; // unknown type
				}
				dataIndex++;
			}
			if (blobIndex != blob.Length)
				return null;
			
			return data;
		}

		/// <summary>
		/// Decodes a blob in which each row is a tag byte: 0 for null, or 1 followed by UTF-8 bytes
		/// ending in a zero byte. It returns null on a malformed layout, an unknown tag, or an
		/// entry count different from rowCount.
		/// </summary>
		private string[] ConvertBlobToStrings(byte[] blob, int rowCount)
		{
			int blobIndex = 0;
			int dataIndex = 0;
			
			string[] data = new string[rowCount];
			
			for (; blobIndex < blob.Length; blobIndex++)
			{
				if (dataIndex >= rowCount)
					return null;
				
				// Every tag after the first must follow a zero byte, which is either a null tag or
				// a string terminator. Any other layout is rejected.
				if (blobIndex > 0 && blob[blobIndex - 1] != 0)
					return null;
				
				switch (blob[blobIndex])
				{
					case 0: // is a null
						data[dataIndex] = null;
						break;
					
					case 1: // string

						int stringStart = blobIndex + 1;
						if (stringStart >= blob.Length)
							return null;
						
						// Finds the terminator. A result of -1 means no terminator exists, which
						// the next check rejects.
						int stringEnd = Array.IndexOf(blob, (byte)0, stringStart);
						
						if (stringEnd < stringStart)
							return null;
						// A 1 followed at once by 0 gives an empty string. Example:
						// [1,'a','b',0,0] with rowCount 2 decodes "ab" ending at index 3, then
						// reads the null tag at index 4, giving {"ab", null}.
						data[dataIndex] = Encoding.UTF8.GetString(blob, stringStart, stringEnd - stringStart);
						// blobIndex moves onto the terminator, so after the loop's increment the
						// next iteration starts at the following tag.
						blobIndex = stringEnd;

						break;							

					default:
						return null; // unknown type
				}
				dataIndex++;
			}
			
			// Unlike ConvertBlobToDoubles, a blob with fewer entries than rowCount is rejected
			// here.
			if (dataIndex != data.Length)
				return null;
		
			return data;
		}	

		#endregion
	}
}
