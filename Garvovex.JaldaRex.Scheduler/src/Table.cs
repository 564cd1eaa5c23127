using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Garvovex.JaldaRex.Scheduler
{
    /// <summary>
    /// This class represents a table/matrix with columns and rows.
    /// </summary>
    /// <remarks>Please pay attention that this implementation does not support Thread-Safety</remarks>
    public class Table<R, C, V>
    {
        #region Fields

        /// <summary>
        /// The default value of a table entry
        /// </summary>
        private readonly Func<R, C, V> _defaultValue;

        /// <summary>
        /// Map<Column,Map<Row, Value>>
        /// </summary>
        private readonly Dictionary<C, Dictionary<R, V>> _cr = new Dictionary<C, Dictionary<R, V>>();

        /// <summary>
        /// Map<Row,Map<Column, Value>>
        /// </summary>
        private readonly Dictionary<R, Dictionary<C, V>> _rc = new Dictionary<R, Dictionary<C, V>>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize a new Table
        /// </summary>
        public Table()
            : this(defaultValue: (R r, C c) => default(V))
        {
        }

        /// <summary>
        /// Initialize a new Table
        /// </summary>
        /// <param name="defaultValue">The default value to use when a key is missing</param>
        /// <exception cref="ArgumentNullException">If the specified value is null</exception>
        public Table(Func<R, C, V> defaultValue)
        {
            // A null factory is rejected here, because every lookup of a missing cell and every
            // new row or column calls it.
            if (defaultValue == null)
            {
                throw new ArgumentNullException(
                    paramName: nameof(defaultValue),
                    message: $"{nameof(defaultValue)} cannot be null while initializing a Table"
                    );
            }

            _defaultValue = defaultValue;
        }


        #endregion

        #region Public Methods




        /// <summary>
        /// Get or Set the value at the specified position
        /// </summary>
        /// <param name="row">The row to get/set</param>
        /// <param name="col">The column to get/set</param>
        /// <returns>The value at the specified position</returns>
        public V this[R row, C col]
        {

            // Reading never changes the table: a missing row or column gives the default value but
            // adds nothing to either map.
            get
            {
                V v;
                Dictionary<C, V> d;
                // the table is sparse: we want to except and return default value only if row not present in the map
                if (_rc.TryGetValue(row, out d))
                {
                    // in this case, we can safely return default value (column not present in row)
                    return d.TryGetValue(col, out v) ? v : _defaultValue.Invoke(row, col);
                }
                // row not present
                return _defaultValue.Invoke(row, col);
            }

            // AddRow and AddColumn come first so that both maps hold the row and the column before
            // the two writes below.
            set
            {
                // this creates a new row if row doesn't exist
                AddRow(row);
                // this creates a new col if col doesn't exist
                AddColumn(col);

                // Both maps must be updated together; reads use the row map and Column reads the
                // column map, so writing only one would make them disagree.
                _rc[row][col] = value;
                _cr[col][row] = value;
            }

        }

        /// <summary>
        /// Check if the table does not have neither rows nor columns
        /// </summary>
        public bool IsEmpty => _rc.Count == 0 && _cr.Count == 0;

        /// <summary>
        /// Get the specified cell value, if exists, 'orElseValue' otherwise
        /// </summary>
        /// <param name="row">The row key</param>
        /// <param name="col">The column key</param>
        /// <param name="orElseValue">The value to be return if the specified cell does not exist</param>
        /// <returns></returns>
        public V GetOrElse(R row, C col, V orElseValue)
        {
            // Unlike the indexer, this returns the given value and never calls the default-value
            // factory.
            V r;
            Dictionary<C, V> d;
            return _rc.TryGetValue(row, out d) && d.TryGetValue(col, out r) ? r : orElseValue;
        }

        /// <summary>
        /// Try to get a value
        /// </summary>
        /// <param name="row">The key of the row</param>
        /// <param name="col">The key of the column</param>
        /// <param name="value">The retrieved value</param>
        /// <returns>
        /// true if the specified cell exists, false otherwise.
        /// </returns>
        /// <remarks>If false, this method will set value with the default one</remarks>
        public bool TryGetValue(R row, C col, out V value)
        {
            Dictionary<C, V> d;
            if (_rc.TryGetValue(row, out d) && d.TryGetValue(col, out value))
            {
                return true;
            }

            // On a miss the out value is the factory's result for this cell, not default(V).
            value = _defaultValue.Invoke(row, col);
            return false;
        }

        /// <summary>
        /// Return the list of rows stored in the underlining structure.
        /// </summary>
        /// <remarks>This method does not generate rows lazily</remarks>
        public ICollection<R> RowsKey => _rc.Keys;

        /// <summary>
        /// Return the list of columns stored in the underlining structure.
        /// </summary>
        /// <remarks>This method does not generate columns lazily</remarks>
        public ICollection<C> ColumnsKey => _cr.Keys;

        /// <summary>
        /// How many rows does the table have?
        /// </summary>
        public int RowCount => _rc.Count;

        /// <summary>
        /// How many columns does the table have?
        /// </summary>
        public int ColumnCount => _cr.Count;

        /// <summary>
        /// Adds a new row in the table.
        /// The new row will be empty (no column value), thus it will contain only default values.
        /// </summary>
        /// <param name="row"></param>
        /// <remarks>If row already present, nothing changes</remarks>
        public void AddRow(R row)
        {
            // if row is present, nothing changes
            if (_rc.ContainsKey(row))
            {
                // Adding an existing row leaves its values untouched, so the setter can call this
                // on every write.
                return;
            }

            // new columns for row, each column point to a default value for this row
            var cols = new Dictionary<C, V>();

            // get each column and put into the row 
            foreach (var column in _cr.Keys)
            {
                // Rows are filled out densely: a new row gets a stored default for every existing
                // column. With 3 columns, adding a row stores 3 values in each of the two maps.
                var defValue = _defaultValue.Invoke(row, column);

                cols.Add(column, defValue);
                // put the row also in the specified columns
                _cr[column].Add(row, defValue);
            }

            // Added only after the loop, so the loop does not fill the new row with itself.
            _rc.Add(row, cols);
        }

        /// <summary>
        /// Adds a new column in the table.
        /// The new column will be empty (no row value), thus it will contain only default values.
        /// </summary>
        /// <param name="col"></param>
        /// <remarks>If column already present, nothing changes</remarks>
        public void AddColumn(C col)
        {
            // if column is present, nothing changes
            if (_cr.ContainsKey(col))
            {
                // Adding an existing column leaves its values untouched.
                return;
            }

            // new rows for column, each row point to a default value for this column
            var rowsMap = new Dictionary<R, V>();

            //get each row and put the column
            foreach (var row in _rc.Keys)
            {
                // Each existing row gets a stored default for the new column. With 4 rows, 4
                // values go into each map.
                var defValue = _defaultValue.Invoke(row, col);

                rowsMap.Add(row, defValue);
                // put the column also in the specified rows
                _rc[row].Add(col, defValue);

            }

            // Added only after the loop, which reads the row keys as they were before this column.
            _cr.Add(col, rowsMap);

        }

        /// <summary>
        /// Check if the specified row is present in the table
        /// </summary>
        /// <param name="row">The key of the row</param>
        public bool ContainsRow(R row)
        {
            return _rc.ContainsKey(row);
        }

        /// <summary>
        /// Check if the specified column is present in the table
        /// </summary>
        /// <param name="col">The key of the column to check</param>
        public bool ContainsColumn(C col)
        {
            return _cr.ContainsKey(col);
        }

        /// <summary>
        /// Check if the table contains the specified position (row, column)
        /// </summary>
        /// <param name="row">The key of the row</param>
        /// <param name="col">The key of the column</param>
        public bool ContainsCell(R row, C col)
        {
            // Checks only that both keys exist; since rows and columns are stored densely, the
            // cell then has a stored value.
            return ContainsRow(row) && ContainsColumn(col);
        }

        /// <summary>
        /// Remove the specified row, if present.
        /// </summary>
        /// <param name="row">The row key to remove</param>
        /// <returns>
        /// True if the row has been removed, false otherwise.
        /// It will return false also when the row does not exist, danger
        /// </returns>
        public bool RemoveRow(R row)
        {
            // try to remove row from table. If row not present, return false
            if (!_rc.Remove(row))
            {
                // A missing row and a failed removal both return false here.
                return false; //Requested row not present. You want to personally check this at runtime if you rely on this function return result
            }

            // foreach column, removes the specified row
            foreach (var colDict in _cr.Values)
            {
                // The row is removed from every column's map, so the two maps never disagree.
                colDict.Remove(row);
            }

            return true;
        }

        /// <summary>
        /// Removes the specified column, if present
        /// </summary>
        /// <param name="col">The column to remove</param>
        /// <returns>True if the removal was successfully, false otherwise.
        /// It will return false also if the columns is not present. Watch out!
        /// </returns>
        public bool RemoveColumn(C col)
        {
            //Try to remove column from table. If column not present return false
            if (!_cr.Remove(col))
            {
                // A missing column and a failed removal both return false here.
                return false;  //Requested column not present. You rely on this function return result for checking this on runtime
            }

            // foreach row, removes the specified column
            foreach (var rowDict in _rc.Values)
            {
                // The column is removed from every row's map, so the two maps never disagree.
                rowDict.Remove(col);
            }
            return true;
        }

        /// <summary>
        /// Retrieves a complete row inside a table
        /// </summary>
        /// <param name="row">The name of the row </param>
        /// <param name="value">The value retrieved or null if the row does not exist</param>
        /// <returns>True if the row exists, false otherwise.
        /// It will return false also if the row does not exist
        /// </returns>
        public bool TryGetRow(R row, out IReadOnlyDictionary<C, V> value)
        {
            Dictionary<C, V> res;
            if (_rc.TryGetValue(row, out res))
            {
                // The read-only wrapper sits on top of the live dictionary, so later changes to
                // the table show through it.
                value = new ReadOnlyDictionary<C, V>(res);
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Retrieves a complete column inside a table
        /// </summary>
        /// <param name="column">The name of the column</param>
        /// <param name="value">The value retrieved or null if the column does not exist</param>
        /// <returns>True if the column exists, false otherwise.
        /// It will return false also if the column does not exist
        /// </returns>
        public bool TryGetColumn(C column, out IReadOnlyDictionary<R, V> value)
        {
            Dictionary<R, V> res;
            if (_cr.TryGetValue(column, out res))
            {
                value = new ReadOnlyDictionary<R, V>(res);
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Retrieves a complete row
        /// </summary>
        /// <param name="row">The row to retrieve</param>
        /// <returns>
        /// The specified row
        /// </returns>
        /// <remarks>Use this only it you are sure that the row exists. Refer to <see cref="TryGetRow"/> for generic cases</remarks>
        public IReadOnlyDictionary<C, V> Row(R row)
        {
            // Throws KeyNotFoundException when the row is absent.
            return new ReadOnlyDictionary<C, V>(_rc[row]);
        }

        /// <summary>
        /// Retrieves a complete column
        /// </summary>
        /// <param name="col">The column to retrieve</param>
        /// <returns>
        /// The specified column
        /// </returns>
        /// <remarks>Use this only it you are sure that the column exists. Refer to <see cref="TryGetColumn"/> for generic cases</remarks>
        public IReadOnlyDictionary<R, V> Column(C col)
        {
            // Throws KeyNotFoundException when the column is absent.
            return new ReadOnlyDictionary<R, V>(_cr[col]);
        }

        #endregion
    }
}
