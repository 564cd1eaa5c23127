/*
 * Turns the tag text found in a worksheet's cells into a tree of tag objects. GetSheetTags drives
 * the work. GetSheetEntities scans the sheet with the cursor from CreateFindOptions and parses
 * each match with TryGetEntityName; it pairs opening and closing tags of dataset entities into
 * rectangular areas and makes one-cell areas for the rest. GetSubTags then repeatedly takes the
 * outermost remaining area, groups areas that start on the same row under a CreateRow group, and
 * recurses into each group's interior. The abstract Create methods let a derived class supply the
 * concrete tag types; the three-parameter subclass adds the workbook object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Excel.Commons
{
    public abstract class ExcelWorkbook<S, R> : ExcelWorkbook
	{

		#region thecomparrer

		/// <summary>
		/// Orders tags by row, then column, then the position of the match inside the cell text.
		/// Each step returns the plain difference, so a negative result means x comes first.
		/// </summary>
		private class Comparer : System.Collections.Generic.Comparer<Tag> 
		{
			public override int Compare(Tag x, Tag y)
			{
				int difference = x.Coordinate.Row - y.Coordinate.Row;
				if (difference != 0)
					return difference;

				difference = x.Coordinate.Column - y.Coordinate.Column;
				if (difference != 0)
					return difference;

				return x.MatchedIndex - y.MatchedIndex;
			}
		}

		#endregion thecomparrer

		#region helpers

        /// <summary>
        /// Names accepted as tags even when the template has no entity of that name;
        /// GetEntitiyByName maps each one to its ExcelSheetEntityKind.
        /// </summary>
        private static readonly IDictionary<ExcelSheetEntityKind, string> CustomTemplateEntities = 
            new Dictionary<ExcelSheetEntityKind, string>
        {
            {ExcelSheetEntityKind.kDeleteRow,"deleterow"}
        };

		/// <summary>
		/// Records one tag occurrence: its cell, the matched text, and the index where the match
		/// starts within the cell text.
		/// </summary>
		private struct Tag
		{
			public ExcelCellCoordinate Coordinate;
			public string MatchedText;
			public int MatchedIndex;

			public Tag(int row, int column, string MatchedText, int MatchedIndex)
			{
				Coordinate = new ExcelCellCoordinate(row, column);
				this.MatchedText = MatchedText;
				this.MatchedIndex = MatchedIndex;
			}
		}

        // A list of tags
        private class TagList : List<Tag>
        {
            private Comparer<Tag> internalComparer;

            public TagList(Comparer<Tag> comp)
            {
                this.internalComparer = comp;
            }
        }

        // A list of lists of tags for the same report entity
        private class TagsList : Dictionary<string, TagList>
        {
        }

        /// <summary>
        /// Looks up Name in the template list. When the lookup gives null, a custom name such as
        /// deleterow returns true, with Entity left null and Kind taken from the dictionary; any
        /// other unknown name returns false. A found entity returns true with Kind kTemplateEntity,
        /// unless it is a data-object entity whose DataObj is null.
        /// </summary>
        private static bool GetEntitiyByName(ITemplateEntityList TemplateEntities, string Name, out ITemplateEntity Entity, out ExcelSheetEntityKind Kind)
		{
            Kind = ExcelSheetEntityKind.kTemplateEntity;
            Entity = TemplateEntities[Name];
            if (Entity == null)
            {
                foreach (var i in CustomTemplateEntities)
                {
                    if (i.Value == Name)
                    {
                        Kind = i.Key;
                        return true;
                    }
                }
            }

            
            return (Entity != null) && (!(Entity is ITemplateDataObjEntity) || ((ITemplateDataObjEntity)Entity).DataObj != null);
		}

		/// <summary>
		/// Groups tag occurrences by entity name and creates the name's list on first use;
		/// occurrences keep the order in which they are added.
		/// </summary>
		private void AddCoordinateToList(TagsList List, string EntityName, ExcelCell Cell)
		{
			TagList tList = new TagList(new Comparer());
			if (!List.TryGetValue(EntityName, out tList))
			{
				tList = new TagList(new Comparer());
				List.Add(EntityName, tList);
			}

			tList.Add(new Tag(Cell.Row, Cell.Column, Cell.MatchText, Cell.MatchIndex));
		}

		/// <summary>
		/// Only dataset entities take an opening and closing tag pair. Every other name, including
		/// custom names with no template entity, is handled as a single-cell tag.
		/// </summary>
		private bool SupportsOpeningAndClosing(ITemplateEntityList TemplateEntities, string EntityName)
		{
			return TemplateEntities[EntityName] is ITemplateDataset;
		}

		/// <summary>
		/// Builds nested tags from SheetEntities and consumes each entity it places. It takes only
		/// entities whose rows lie strictly between MinRow and MaxRow and whose columns lie within
		/// MinColumn..MaxColumn inclusive; the defaults leave every row and column open. The method
		/// returns once no remaining entity fits the current bounds.
		/// </summary>
		private void GetSubTags(S Sheet, InnerSheetEntityList SheetEntities, ListOfExcelEntity Tags, int MinRow = -1, int MaxRow = int.MaxValue, int MinColumn = -1, int MaxColumn = int.MaxValue)
		{
			ExcelEntityRange<S, R> entityTag = null;
			ListOfExcelEntity parentTags = Tags;
			InnerSheetEntity entityDefinition = new InnerSheetEntity(),
				otherEntity = new InnerSheetEntity();
			ExcelEntityRangeGroup<S, R> rangeTagGroup;

			int RemoveIndex = 0;
			// Mientras existan definiciones de entidades en la hoja
			while (SheetEntities.Count > 0)
			{
				rangeTagGroup = null;
				bool optimalIsNew = true;
				/* Buscamos la definición de entidad potencialmente más externa que 
				aún no haya sido incrustada en otra. Esta será la que más a la izquierda
				y más arriba encontremos.*/
				for (int i = 0; i < SheetEntities.Count; i++)
				{
					otherEntity = SheetEntities[i];
                    // The row test is strict on both ends, so the rows holding a parent's own
                    // opening and closing tags are never taken again inside it.
                    if (otherEntity.Entity.Area.StartColumn >= MinColumn && otherEntity.Entity.Area.EndColumn <= MaxColumn
                                            && (otherEntity.Entity.Area.StartRow > MinRow && otherEntity.Entity.Area.EndRow < MaxRow))
					{
						// The first qualifying entity is taken, then replaced by any entity that
						// starts on an earlier row or, on the same start row, ends later; columns
						// play no part. For candidates on rows 3..5, 2..4 and 2..7, in that order,
						// the last one wins.
						if ((optimalIsNew || entityDefinition.Entity.Area.StartRow > otherEntity.Entity.Area.StartRow) 
                                    || ((entityDefinition.Entity.Area.StartRow == otherEntity.Entity.Area.StartRow) 
                                    && (entityDefinition.Entity.Area.EndRow < otherEntity.Entity.Area.EndRow)))
						{
							entityDefinition = otherEntity;
							RemoveIndex = i;
							optimalIsNew = false;
						}
					}
				}

                // No entity fits these bounds, so any that remain are left in the list for the
                // caller.
                if (optimalIsNew)
				{
					return;
				}

				// The chosen entity is removed before the sibling scan below so that it is not
				// matched against itself.
				SheetEntities.RemoveAt(RemoveIndex);

				/* Creamos el Tag */
				entityTag = CreateTag(Sheet, entityDefinition.Entity);

				// Every other entity that starts on the same row and fits the column bounds joins
				// the chosen one in a row group, whatever its end row.
				for (int i = 0; i < SheetEntities.Count; i++)
				{
					otherEntity = SheetEntities[i];
					// Miramos los contenidos de esta definición y los añadimos
                    if (otherEntity.Entity.Area.StartRow == entityDefinition.Entity.Area.StartRow
                        && (otherEntity.Entity.Area.StartColumn >= MinColumn
                        && otherEntity.Entity.Area.EndColumn <= MaxColumn))
					{
						// The first sibling found wraps the chosen tag in a new row group, placed
						// first. Tags then points into that group so later siblings land beside
						// it, and the group replaces the single tag as the item added to the
						// parent.
						if (rangeTagGroup == null)
						{
							rangeTagGroup = CreateRow(Sheet);
							Tags = rangeTagGroup.Tags;
							Tags.Add(entityTag);
							entityTag = rangeTagGroup;
						}
						SheetEntities.RemoveAt(i);
						Tags.Add(CreateTag(Sheet, otherEntity.Entity));
						// Steps back because RemoveAt shifted the next entity into index i.
						i--;
					}
				}

				// A null from CreateTag is not added to the parent.
				if (entityTag != null)
					parentTags.Add(entityTag);

				/* Añadimos el resto de tags recursivamente */
				if (SheetEntities.Count > 0)
				{
					// Recursion goes only into tags that are both range groups and IExcelTag
					// instances, and only when their area has at least one row between its start
					// and end rows. For an area on rows 2..6, the child call takes entities lying
					// within rows 3..5.
					if (rangeTagGroup != null)
					{
						for (int i = 0; i < rangeTagGroup.Tags.Count; i++)
						{
							var tag = rangeTagGroup.Tags.ElementAt(i);
							if (tag is ExcelEntityRangeGroup<S, R> && tag is IExcelTag)
							{
								// Si nos queda algo por mirar, miramos para abajo y
								// para los lados la parte que queda por cubrir
								IExcelTag exTag = (IExcelTag) tag;
                                if (exTag.SheetEntity.Area.StartRow < exTag.SheetEntity.Area.EndRow - 1)
								{
									// Row members other than the last are limited to their own
									// column span, while the last may extend to the parent's right
									// bound. A row with tags at columns 1..2 and 4..5 under a
									// MaxColumn of 9 searches 1..2 and 4..9.
									if (i < rangeTagGroup.Tags.Count - 1)
									{
										GetSubTags(Sheet, SheetEntities,
											((ExcelEntityRangeGroup<S, R>)tag).Tags,
                                            exTag.SheetEntity.Area.StartRow, exTag.SheetEntity.Area.EndRow,
                                            exTag.SheetEntity.Area.StartColumn, exTag.SheetEntity.Area.EndColumn);
									}
									else
									{
										GetSubTags(Sheet, SheetEntities, 
                                            ((ExcelEntityRangeGroup<S, R>)tag).Tags,
                                            exTag.SheetEntity.Area.StartRow, exTag.SheetEntity.Area.EndRow, 
                                            exTag.SheetEntity.Area.StartColumn, MaxColumn);
									}
								}
							}
						}
					}
					else if (entityTag is ExcelEntityRangeGroup<S, R> && entityTag is IExcelTag)
					{
						IExcelTag exTag = (IExcelTag)entityTag;
						// A lone group tag is searched from its first column out to the parent's
						// right bound.
						if (exTag.SheetEntity.Area.StartRow < exTag.SheetEntity.Area.EndRow - 1)
						{
							GetSubTags(Sheet, SheetEntities,
                                ((ExcelEntityRangeGroup<S, R>)entityTag).Tags,
                                exTag.SheetEntity.Area.StartRow, exTag.SheetEntity.Area.EndRow, 
                                exTag.SheetEntity.Area.StartColumn, MaxColumn);
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects every tag area on the sheet into SheetEntities. Found cells are first sorted
		/// into opening, closing and single lists per entity name. Afterwards, openings are paired
		/// with closings and single tags become one-cell areas. Names whose entity lookup fails are
		/// dropped, as are openings left without a closing.
		/// </summary>
		private void GetSheetEntities(ITemplateEntityList TemplateEntities, S Sheet, InnerSheetEntityList SheetEntities)
		{
			var StartingTags = new TagsList();
			var EndingTags = new TagsList();
            var SingleTags = new TagsList();
			bool StartsRange;
            bool IsEntitySingle;
			string EntityName = null;

			try
			{
				// Call FindFirst before reading EOF or Cell, and call FindNext after each cell.
				ExcelFindOptions<S> FindOptions = CreateFindOptions(Sheet);

				FindOptions.FindFirst();
				while (!FindOptions.EOF())
				{
					ExcelCell Cell = FindOptions.Cell;
					// StartsRange receives the second overload's IsRangeEnd flag, so true here
					// means a closing tag.
					if (TryGetEntityName(Cell.MatchText, out EntityName, out StartsRange, out IsEntitySingle))
					{
						var hasOpeningTag = SupportsOpeningAndClosing(TemplateEntities, EntityName);
                        if (StartsRange)
						{
							// A closing tag counts only when its cell is a tag cell and the entity
							// is a dataset.
							if (Cell.CellIsTag)
							{
								if (hasOpeningTag)
								{
									AddCoordinateToList(EndingTags, EntityName, Cell);
								}
							}
						}
						else
						{
							// An opening for a dataset goes to the opening list only if it is not
							// in single-tag form and sits in a tag cell. A dataset tag failing
							// either test is dropped, because the else branch keeps only
							// non-dataset names.
							if (hasOpeningTag && !IsEntitySingle && Cell.CellIsTag)
							{
								AddCoordinateToList(StartingTags, EntityName, Cell);
							}
							else
							{
                                if(!hasOpeningTag)
								    AddCoordinateToList(SingleTags, EntityName, Cell);
							}
						};
					}
					FindOptions.FindNext();
				};

				ITemplateEntity Entity;
                ExcelSheetEntityKind Kind;

				// Pairing works per entity name and needs both a usable entity and at least one
				// closing tag of the same name.
				foreach (KeyValuePair<string, TagList> pair in StartingTags)
				{
					if (GetEntitiyByName(TemplateEntities, pair.Key, out Entity, out Kind) && EndingTags.TryGetValue(pair.Key, out TagList cTags))
					{
						// Extraemos los entornos que forman las etiquetas
						// Para cada etiqueta de apertura, miramos si tiene
						// su correspondiente de cierre... y la añadimos de la
						// lista.
						for (int i = pair.Value.Count - 1; i > -1; i--)
						{
							// Openings are taken from last to first. Each takes the first
							// remaining closing, in list order, that lies on a greater row and at
							// the same or a later column. With openings at (2,1) and (5,1) and
							// closings listed as (4,3), (8,3), the opening at (5,1) gets (8,3) and
							// the one at (2,1) gets (4,3).
							Tag oTag = pair.Value[i];
							bool FoundTheMatch = false;
							for (int j = 0; j < cTags.Count; j++)
							{
								if ((cTags[j].Coordinate.Row > oTag.Coordinate.Row) &&
									(cTags[j].Coordinate.Column >= oTag.Coordinate.Column))
								{
									FoundTheMatch = true;
                                    // The area runs from the opening cell to the closing cell, and
                                    // the entity keeps the opening's matched text and index.
                                    ExcelSheetEntity FoundEntity = new ExcelSheetEntity(
										new ExcelCellArea(oTag.Coordinate.Row, oTag.Coordinate.Column, cTags[j].Coordinate.Row, cTags[j].Coordinate.Column), 
										Kind, Entity);
									FoundEntity.MatchedText = oTag.MatchedText;
									FoundEntity.MatchedIndex = oTag.MatchedIndex;
									SheetEntities.Add(new InnerSheetEntity(Sheet, FoundEntity));
									// Both tags are removed so neither can be paired again;
									// removing index i is sound because this loop runs downward.
									pair.Value.RemoveAt(i);
									cTags.RemoveAt(j);
									break;
								}
							}
						}
					}
				}

				StartingTags = null;
				EndingTags = null;

                // Each single tag of a known name becomes a one-cell area. For a custom name such
                // as deleterow, the entity carries the custom Kind and a null template entity.
                foreach (var pair in SingleTags)
                {
                    if (GetEntitiyByName(TemplateEntities, pair.Key, out Entity, out Kind))
                    {
                        for (var i = pair.Value.Count - 1; i > -1; i--)
                        {
                            var oTag = pair.Value[i];
                            var FoundEntity = new ExcelSheetEntity(new ExcelCellArea(oTag.Coordinate.Row, oTag.Coordinate.Column, oTag.Coordinate.Row, oTag.Coordinate.Column), Kind, Entity);
                            FoundEntity.MatchedText = oTag.MatchedText;
                            FoundEntity.MatchedIndex = oTag.MatchedIndex;
                            SheetEntities.Add(new InnerSheetEntity(Sheet, FoundEntity));
                        }
                    }
                }
                SingleTags = null;
			}
			finally
			{
				StartingTags = null;
				EndingTags = null;
			}
		}

		#endregion helpers

		#region AbstracMethods

		/// <summary>
		/// Factories supplied by the concrete workbook: the find cursor, a tag for one sheet
		/// entity, an empty row group, and the sheet-level group that receives the top-level tags.
		/// </summary>
		protected abstract ExcelFindOptions<S> CreateFindOptions(S Sheet);
		protected abstract ExcelEntityRange<S, R> CreateTag(S Sheet, ExcelSheetEntity SheetEntity);
		protected abstract ExcelEntityRangeGroup<S, R> CreateRow(S Sheet);
		protected abstract ExcelEntityRangeGroup<S, R> CreateSheet(ITemplateEntityList TemplateEntities, S Sheet, int SheetEntitiesCount);

		#endregion AbstracMethods

		#region helpers

		/// <summary>
		/// Extracts the tag between the first TAG_LT and the last TAG_GT of a string cell value.
		/// MatchedText spans both markers, MatchedIndex is the position of TAG_LT, and EntityName
		/// is the inner text with one leading or trailing TAG_END_FORWARDSLASH removed and trailing
		/// whitespace trimmed. Returns false when there is no TAG_LT, when the last TAG_GT does not
		/// follow it with at least one character between, or when the name ends up empty.
		/// </summary>
		protected static bool TryGetEntityName(object CellValue, out string EntityName, out string MatchedText, out int MatchedIndex)
		{
			EntityName = null;
			MatchedText = null;
			MatchedIndex = 0;
			// Non-string values keep this placeholder instead of any text of their own.
			const string cEmptyCell = "{FD26C39D-9645-4167-A015-9045B69E65B1}";
			string Value = cEmptyCell;

			if (CellValue is string)
			{
				Value = CellValue.ToString();
			}

			bool result = !((Value == cEmptyCell) && (Value.Length < 3));
			if (!result)
				return false;

			var startTag = Value.IndexOf(Constants.TAG_LT);
			// No tag found
			if (startTag == -1)
				return false;
			var endTag = Value.LastIndexOf(Constants.TAG_GT);
			result = startTag < endTag - 1;
			if (!result)
				return false;

			// Example: TAG_LT at index 2 and the last TAG_GT at index 9 in a 12-character value.
			// endTag becomes 7, and MatchedText is the 8 characters from index 2 to 9. The first
			// Remove leaves 9 characters with TAG_GT at index 6, and the second Remove deletes
			// from index 6 to the end, leaving the 6 inner characters.
			endTag -= startTag;
			MatchedText = Value.Substring(startTag, endTag + 1);
			MatchedIndex = startTag;
			Value = Value.Remove(0, startTag + 1);
			Value = Value.Remove(endTag - 1, Value.Length - endTag + 1);

			// A leading TAG_END_FORWARDSLASH marks a closing tag and a trailing one marks a single
			// tag. Either is stripped, so both forms yield the same entity name.
			if (Value[0] == Constants.TAG_END_FORWARDSLASH)
			{
				Value = Value.Remove(0, 1);
				EntityName = Value.TrimEnd();
			}
			else if (Value[Value.Length - 1] == Constants.TAG_END_FORWARDSLASH)
			{
				EntityName = Value.Substring(0, Value.Length - 1).TrimEnd();
			}
			else
			{
				EntityName = Value.TrimEnd();
			}
            EntityName = EntityName.Replace(">>", ">");
			return EntityName.Length > 0;
		}

        /// <summary>
        /// returns if current tag is a standard NP range or not
        /// </summary>
        /// <param name="CellValue">The cell</param>
        /// <param name="EntityName">the tag name</param>
        /// <param name="IsRangeEnd">true if it is a closing tag</param>
        /// <param name="IsEntitySingleTag">true if it is a NP compatible single tag</param>
        /// <returns>true if it is an np ntity or not</returns>
        protected static bool TryGetEntityName(object CellValue, out string EntityName, out bool IsRangeEnd, out bool IsEntitySingleTag)
		{
			IsRangeEnd = false;
		    IsEntitySingleTag = false;
			string MatchedText = null;
			int MatchedIndex = 0;

			bool result = TryGetEntityName(CellValue, out EntityName, out MatchedText, out MatchedIndex);
			if (result)
			{
				// The character right after TAG_LT decides whether the tag is a closing tag, and
				// the one right before TAG_GT decides single form; a closing tag is never also
				// reported as single.
				IsRangeEnd = MatchedText[1] == Constants.TAG_END_FORWARDSLASH;
			    if (IsRangeEnd == false)
			    {
                    IsEntitySingleTag = MatchedText[MatchedText.Length-2] == Constants.TAG_END_FORWARDSLASH;    
			    }
			}
			return result;
		}

        /// <summary>
        /// Entry point for one sheet: it gathers the entities, asks CreateSheet for the sheet group
        /// given the entity count, adds that group to Tags and nests every placeable entity beneath
        /// it. The caller's Tags list receives only the sheet group.
        /// </summary>
        protected void GetSheetTags(ITemplateEntityList TemplateEntities, S Sheet, ListOfExcelEntity Tags)
		{
			InnerSheetEntityList SheetEntities = new InnerSheetEntityList();
			try
			{
				GetSheetEntities(TemplateEntities, Sheet, SheetEntities);
				ExcelEntityRangeGroup<S, R> RangeSheetTag = CreateSheet(TemplateEntities, Sheet, SheetEntities.Count);
				// With a null sheet group nothing is added, and the collected entities are
				// discarded.
				if (RangeSheetTag != null)
				{
					Tags.Add(RangeSheetTag);
					if (SheetEntities.Count > 0)
					{
						Tags = RangeSheetTag.Tags;
						GetSubTags(Sheet, SheetEntities, Tags);
					}
				}
			}
			finally
			{
				SheetEntities = null;
			}
		}

		#endregion helpers

		#region helpers
		/// <summary>
		/// Pairs a found entity with the sheet it came from.
		/// </summary>
		private struct InnerSheetEntity
        {
            public S Sheet;
            public ExcelSheetEntity Entity;

            public InnerSheetEntity(S sheet, ExcelSheetEntity entity)
            {
                this.Sheet = sheet;
                this.Entity = entity;
            }
        }

        // A list of template entities
        private class InnerSheetEntityList : List<InnerSheetEntity>
        {
        }

        #endregion helpers
    }

    /// <summary>
    /// Adds the workbook object of type W, either created new or loaded from a file, along with
    /// dataset checks for sheets whose names carry a tag.
    /// </summary>
    public abstract class ExcelWorkbook<W, S, R> : ExcelWorkbook<S, R>
    {
        #region minimals

        /// <summary>
        /// CreateWorkbook runs before any derived constructor body, so an override cannot rely on
        /// fields that body sets.
        /// </summary>
        public ExcelWorkbook()
        {
            this.Workbook = this.CreateWorkbook();
        }

        /// <summary>
        /// The private setter leaves AssignWorkbook as the only way for LoadFromFile to give
        /// Workbook a value; otherwise Workbook stays at its default.
        /// </summary>
        public ExcelWorkbook(string Filename)
        {
            this.LoadFromFile(Filename);
        }
        #endregion minimals
        #region helpers

        /// <summary>
        /// Treats the sheet name as tag text. Returns true only when the name parses, names a
        /// template entity, and that entity is a dataset whose data passes HasFields(1). Entity is
        /// always assigned: a fresh ExcelSheetEntity, with the template entity and match data
        /// filled in when the name parses.
        /// </summary>
        protected virtual bool ShouldBeSheetDataset(string SheetName, ITemplateEntityList TemplateEntities, out ExcelSheetEntity Entity)
        {
            Entity = new ExcelSheetEntity();
            string EntityName = null;
            string MatchedText;
            if (TryGetEntityName(SheetName, out EntityName, out MatchedText, out Entity.MatchedIndex))
            {
                Entity.TemplateEntity = TemplateEntities[EntityName];
                Entity.MatchedText = MatchedText;
                return Entity.TemplateEntity != null && CanBeSheetDataset(Entity.TemplateEntity, true);

            }
            return false;
        }

        /// <summary>
        /// Runs the same check but returns only the template entity, which stays null when the
        /// check fails.
        /// </summary>
        protected virtual bool ShouldBeSheetDataset(string SheetName, ITemplateEntityList TemplateEntities, out ITemplateEntity Entity)
        {
            Entity = null;
            ExcelSheetEntity MEntity;
            bool Result = this.ShouldBeSheetDataset(SheetName, TemplateEntities, out MEntity);
            if (Result)
                Entity = MEntity.TemplateEntity;
            return Result;
        }

        /// <summary>
        /// When CheckFieldsCount is false, only a non-null dataset is required.
        /// </summary>
        protected virtual bool CanBeSheetDataset(IDataDataset DataDataset, bool CheckFieldsCount)
        {
            return (DataDataset != null && (!CheckFieldsCount || DataDataset.HasFields(1)));
        }

        /// <summary>
        /// Only data objects that are datasets qualify.
        /// </summary>
        protected virtual bool CanBeSheetDataset(IDataObj DataObj, bool CheckFieldsCount)
        {
            if (DataObj is IDataDataset)
            {
                IDataDataset DataDataset = DataObj as IDataDataset;
                return this.CanBeSheetDataset(DataDataset, CheckFieldsCount);
            }
            return false;
        }

        /// <summary>
        /// Follows a dataset template entity to its DataDataset; any other entity kind fails.
        /// </summary>
        protected virtual bool CanBeSheetDataset(ITemplateEntity Entity, bool CheckFieldsCount)
        {
            if (Entity is ITemplateDataset)
            {
                ITemplateDataset DataDataset = Entity as ITemplateDataset;
                return this.CanBeSheetDataset(DataDataset.DataDataset, CheckFieldsCount);
            }
            return false;
        }

        #endregion helpers

        #region Properties

        // Gettters Setters
        internal W Workbook { get; private set; }

        #endregion Properties

        #region helpers

        /// <summary>
        /// Gives derived classes a way to set Workbook, whose setter is private.
        /// </summary>
        protected void AssignWorkbook(W Workbook)
        {
            this.Workbook = Workbook;
        }

        #endregion helpers

        #region AbstracMethods

        /// <summary>
        /// CreateWorkbook supplies the workbook for the parameterless constructor, and LoadFromFile
        /// runs from the filename constructor. FreeWorkbook takes the workbook by ref, so it can
        /// reset the caller's variable.
        /// </summary>
        protected abstract W CreateWorkbook();
        protected abstract void FreeWorkbook(ref W Workbook);
        protected abstract void LoadFromFile(string Filename);

        #endregion AbstracMethods

    }
}
