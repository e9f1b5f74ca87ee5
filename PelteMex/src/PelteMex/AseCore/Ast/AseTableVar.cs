/*
 * Stores a two-dimensional table of script values as a list of AseTableRow objects plus a
 * dictionary of named columns whose names compare without case. Callers address rows and columns
 * by 1-based number or by name: GetRowIndex and GetColumnIndex turn names into numbers, and
 * ValidateRowIndex turns a 1-based row number into a position in _rows. _maxUsed is the logical
 * row count, and _rows may hold extra empty padding rows after it, which GuaranteeRowIndex adds
 * whenever a write or reference reaches past the end. Reads never grow the table, while
 * SetElement, GetElementRef and InsertRow do. Load and Save move the columns and used rows to and
 * from XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using PelteMex.AseCore.Engine;
using PelteMex.Core;

namespace PelteMex.AseCore.Ast
{
    public class AseTableVar : AseVariable
    {
        /// <summary>
        /// Element name that Save wraps the table in.
        /// </summary>
        public const string XmlNode_Root = "table";

        /// <summary>
        /// Spare rows added beyond the requested one whenever GuaranteeRowIndex has to extend
        /// _rows.
        /// </summary>
        private  const int    _minCapacity = 100;
        /// <summary>
        /// Sentinel row number that ValidateRowIndex replaces with CurrentRow before converting, so
        /// any method that takes a row can address the context's current row.
        /// </summary>
        public  const int    CurrentRowDesignator = -2147483647;

        /// <summary>
        /// Public row numbers start at 1, and ValidateRowIndex subtracts one to reach the matching
        /// position here. Entries at and after _maxUsed are padding rows.
        /// </summary>
        protected List <AseTableRow>          _rows;     // INDEXED BASED = FIRST ELEMENT IS 1
        protected Dictionary<string, AseTableColumn> _columns;  //Tables will have a few number of columns, maybe 5 or less, Dictionary gets its O(1) when the element count is in the thousands
        /// <summary>
        /// Logical row count reported by Count; every loop that must skip padding rows stops here
        /// instead of at _rows.Count.
        /// </summary>
        protected int         _maxUsed;
        //ctx associated (current) row
        public    int        CurrentRow;
        public AseTableVar()
            : base(AseVarType.Table)
        {
            _rows = new List<AseTableRow>();
            // Column names compare without case, so "Price" and "price" are the same column.
            _columns = new Dictionary<string, AseTableColumn>(10, StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Builds a table from another variable: a single value lands at row 1, column 1; a list
        /// becomes the only row; a table has its used rows and all its columns copied. A null
        /// source or any other variable type yields an empty table.
        /// </summary>
        public AseTableVar(AseVariable srcVar, bool cloneData)
            : this()
        {
            if (srcVar == null)
            {
                return;
            }
            if (srcVar.Type == AseVarType.Single)
            {
                // SetElement grows the table, so this leaves Count at 1 and _rows padded to 0 + 1
                // + 100 = 101 rows.
                SetElement(1, 1, ((AseSingleVar)srcVar).Value);
                return;
            }
            //add list as a row element
            if (srcVar.Type == AseVarType.List)
            {
                _rows.Add(new AseTableRow(null, srcVar as AseListVar, cloneData));
                _maxUsed = _rows.Count;
                return;
            }
            if (srcVar.Type == AseVarType.Table)
            {
                AseTableVar srcTable = (AseTableVar)srcVar;
                // Presizes the list to the source's used row count, because padding rows of the
                // source are not copied.
                _rows.Capacity = srcTable.Count;
                for (int i = 0; i < srcTable.Count; i++)
                { //only used/temp elements
                    // Row names carry over, and cloneData is passed to each row's constructor.
                    _rows.Add(new AseTableRow(srcTable._rows[i].Name, srcTable._rows[i], cloneData));//HANDLES cloneData
                }
                _maxUsed = _rows.Count;
                //clone columns
                CloneColumns(srcTable);
            }
        }
        /// <summary>
        /// Each non-null argument becomes a Text column named by its ToString. Nulls are skipped,
        /// and a repeated name keeps the first column because AddColumn never replaces an existing
        /// one.
        /// </summary>
        public AseTableVar(params object[] colNames)
            : this()
        {
            for (int i = 0; i < colNames.Length; i++)
            {
                if (colNames[i] != null)
                {
                    AddColumn(colNames[i].ToString(), AseValueType.Text);
                }
            }
        }

        /// <summary>
        /// Getting returns the table itself. Setting from another table makes both share one row
        /// list and take its used count; columns stay as they were, and a value of any other type
        /// is ignored.
        /// </summary>
        public override object Value
        {
            get
            {   return this;
            }
            set
            {
                if (value is AseTableVar)
                {
                    _rows = ((AseTableVar)value)._rows;
                    _maxUsed = ((AseTableVar)value)._maxUsed;
                }
            }
        }
        public int Count
        {
            get
            {
                return _maxUsed;
            }
        }

        /// <summary>
        /// Removes the columns as well as every row, padding included.
        /// </summary>
        public void Clear()
        {
            _columns.Clear();
            _rows.Clear();
            _maxUsed = 0;
        }
        /// <summary>
        /// Deep copy made through the copying constructor with cloneData set.
        /// </summary>
        public override AseVariable Clone()
        {
            AseTableVar retVar = new AseTableVar(this, true);
            return retVar;
        }
        /// <summary>
        /// Gives the shape as Table[width][height]. Width is the larger of the widest row and the
        /// column count; height is _rows.Count, which includes padding rows. Example: 2 columns and
        /// rows of 3 and 1 elements over 103 stored rows give "Table[3][103]".
        /// </summary>
        public override string ToString()
        {
            //determine max list size
            if (_rows != null)
            {
                int maxSize = 0;
                foreach (AseTableRow row in _rows)
                {
                    int cnt = row.Count;
                    if (cnt > maxSize)
                    {
                        maxSize = cnt;
                    }//ends if
                }//ends for
                maxSize = Math.Max(maxSize, _columns.Count);
                return ("Table[" + maxSize + "][" + _rows.Count + "]");
            }//ends if _list
            return "Table[0][0]";
        }

        /// <summary>
        /// Yields columns in dictionary order, not by DisplayIndex; GetColumns does the sorting.
        /// </summary>
        public IEnumerable<AseTableColumn> EnumColumns()
        {
            if (_columns.Count <= 0)
            {
                yield break;
            }
            foreach (KeyValuePair<string, AseTableColumn> entry in _columns)
            {
                yield return entry.Value;
            }//ends for each column
        }

        /// <summary>
        /// Yields only the first _maxUsed rows, leaving padding rows out.
        /// </summary>
        public IEnumerable<AseTableRow> EnumRows()
        {
            if (_rows.Count <= 0)
            {
                yield break;
            }
            for (int i = 0; i < _maxUsed; i++)
            {
                yield return _rows[i];
            }
        }

        public bool HasColumn(string colName)
        {
            AseTableColumn column;
            bool ret = TryGetColumn(colName, out column);
            return ret;
        }
        public AseTableColumn GetColumn(string colName)
        {
            AseTableColumn column;
            if (TryGetColumn(colName, out column))
            {
                return column;
            }
            return null;
        }
        public int GetNumColumns()
        {
            return _columns.Count;
        }
        /// <summary>
        /// Copies the columns and sorts them by ascending DisplayIndex, with null entries placed
        /// first.
        /// </summary>
        public List<AseTableColumn> GetColumns()
        {
            List<AseTableColumn> cols = new List<AseTableColumn>();
            foreach (AseTableColumn col in EnumColumns())
            {
                cols.Add(col);
            }
            cols.Sort((AseTableColumn col1, AseTableColumn col2) =>
            {
                return col1 == null
                    ? col2 == null ? 0 : -1
                    : col2 == null
                        ? 1
                        : col1.DisplayIndex > col2.DisplayIndex
                            ? 1
                            : col1.DisplayIndex < col2.DisplayIndex
                                ? -1
                                : 0;
            });
            return cols;
        }
        /// <summary>
        /// Returns null rather than an empty array when the table has no columns.
        /// </summary>
        public string[] GetColumnNames()
        {
            List<AseTableColumn> cols = GetColumns();
            if ((cols == null) || (cols.Count <= 0))
            {
                return null;
            }
            string[] ret = new string[cols.Count];
            for (int i = 0; i < cols.Count; i++)
            {
                ret[i] = cols[i].Name;
            }
            return ret;
        }
        /// <summary>
        /// Builds a list whose element 1 is the first column name in display order. Returns null
        /// when there are no columns.
        /// </summary>
        public AseListVar GetColumnNamesList()
        {
            List<AseTableColumn> cols = GetColumns();
            if ((cols == null) || (cols.Count <= 0))
            {
                return null;
            }
            AseListVar ret = new AseListVar();
            for (int i = 0; i < cols.Count; i++)
            {
                ret.SetElement(i + 1, cols[i].Name);
            }
            return ret;
        }
        /// <summary>
        /// Replaces every column with a clone of the source's columns. A null source leaves the
        /// columns unchanged.
        /// </summary>
        public void CloneColumns(AseTableVar srcTable)
        {
            if (srcTable == null)
            {
                return;
            }
            _columns.Clear();
            foreach (KeyValuePair<string, AseTableColumn> entry in srcTable._columns)
            {
                AseTableColumn column = entry.Value.Clone();
                _columns[column.Name] = column;
            }
        }

        /// <summary>
        /// Replaces all columns with the given objects themselves and renumbers their DisplayIndex
        /// as 0, 1, 2 in list order. A later name that matches an earlier one without case replaces
        /// its dictionary entry. A null or empty list leaves the columns untouched.
        /// </summary>
        public void AddColumns(List<AseTableColumn> colList)
        {
            if ((colList == null) || (colList.Count <= 0))
            {
                return;
            }
            _columns.Clear();
            foreach (AseTableColumn column in colList)
            {
                column.DisplayIndex = _columns.Count;
                _columns[column.Name] = column;
            }
        }
        /// <summary>
        /// Adds a column of type Object; see the typed overload for the returned value.
        /// </summary>
        public int AddColumn(string colName)
        {
            return AddColumn(colName, AseValueType.Object);
        }
        /// <summary>
        /// Returns -1 for a null or empty name. An existing name, matched without case, keeps its
        /// type unchanged and returns its BasedDisplayIndex. A new column gets the next
        /// DisplayIndex, so the third column added gets 2.
        /// </summary>
        public int AddColumn(string colName, AseValueType colType)
        {
            if ((colName == null) || (colName.Length <= 0))
            {
                return -1;
            }
            AseTableColumn column;
            if (!TryGetColumn(colName, out column))
            {
                column = new AseTableColumn();
                column.Name = colName;
                column.DisplayIndex = _columns.Count;
                column.ValueType = colType;
                _columns[colName] = column;
            }
            return column.BasedDisplayIndex;
        }

        /// <summary>
        /// Inserts the new row directly after the used rows, ahead of any padding rows
        /// (_rows.Count &gt; _maxUsed), and grows _maxUsed by one so the new row lies inside Count.
        /// </summary>
        public void AddRow(string name, AseVariable values)
        {
            _rows.Insert(_maxUsed, new AseTableRow(name, values));
            _maxUsed++;
        }
        /// <summary>
        /// Same placement as the overload above, wrapping the sequence in a new AseListVar.
        /// </summary>
        public void AddRow(string name, IEnumerable values)
        {
            _rows.Insert(_maxUsed, new AseTableRow(name, new AseListVar(values)));
            _maxUsed++;
        }
        /// <summary>
        /// Same placement again, this time with an existing list.
        /// </summary>
        public void AddRow(string name, AseListVar list)
        {
            _rows.Insert(_maxUsed, new AseTableRow(name, list));
            _maxUsed++;
        }
        /// <summary>
        /// Accepts a row name or number. Returns null when it does not resolve to a used row, and
        /// never grows the table.
        /// </summary>
        public AseListVar GetRow(object row)
        {
            int index = GetRowIndex(row);
            if (!ValidateRowIndex(ref index, false))
            {
                return null;
            }
            return _rows[index];
        }
        /// <summary>
        /// rowIdx is 1-based; numbers outside the used rows are ignored.
        /// </summary>
        public void SetRowName(int rowIdx, string rowName)
        {
            if (!ValidateRowIndex(ref rowIdx, false))
            {
                return;
            }
            _rows[rowIdx].Name = rowName;
        }

        /// <summary>
        /// A pure read: row must be a used 1-based row, otherwise null is returned. col is handed
        /// to the row unchanged.
        /// </summary>
        public object GetElement(int row, int col)
        {
            if (!ValidateRowIndex(ref row, false))
            {
                return null;
            }
            AseListVar rowData = _rows[row];
            return rowData == null ? null : rowData.GetElement(col);
        }
        /// <summary>
        /// Both indexes null returns the table. Only a column returns that column's value in row 1.
        /// Only a row returns the whole row. Both together return a single element.
        /// </summary>
        public override object GetElement(object index1, object index2)
        {
            //return entire table if both indicies are null
            if (index1 == null)
            {
                if (index2 == null) return this;
                return GetElement(1, GetColumnIndex(index2));
            }
            else if (index2 == null)
            { //return entire row if only first idx
                return GetRow(index1);
            }
            else
            {
                return GetElement(GetRowIndex(index1), GetColumnIndex(index2));
            }
        }
        /// <summary>
        /// Unlike GetElement, this grows the table to reach the row, so asking for a reference past
        /// Count extends Count. It returns element 1 of that row.
        /// </summary>
        public AseVariable GetElementRef(int index)
        {
            if (!GuaranteeRowIndex(ref index))
            {
                return null;
            }
            return _rows[index].GetElementRef(1);
        }
        public AseVariable GetElementRef(int row, int col)
        {
            if (!GuaranteeRowIndex(ref row))
            {
                return null;
            }
            return _rows[row].GetElementRef(col);
        }



        /// <summary>
        /// Both null returns the table. With only index1, the value is resolved through
        /// GetColumnIndex and passed as the row to the single-index overload, which returns that
        /// row's element 1.
        /// </summary>
        public override AseVariable GetElementRef(object index1, object index2)
        {
            if (index2 == null)
            {
                if (index1 == null)
                {
                    return this;
                }
                return GetElementRef(GetColumnIndex(index1));
            }
            //return element if both idx defined
            return GetElementRef(GetRowIndex(index1), GetColumnIndex(index2));
        }
        /// <summary>
        /// Grows the table when needed. For example, SetElement(5, 2, x) on an empty table sets
        /// Count to 5 and pads _rows to 4 + 1 + 100 = 105 rows.
        /// </summary>
        public void SetElement(int row, int col, object value)
        {
            if (!GuaranteeRowIndex(ref row))
            {
                return;
            }
            _rows[row].SetElement(col, value);
        }
        /// <summary>
        /// Resolves names for both the row and the column before writing.
        /// </summary>
        public void SetElement(object row, object col, object value)
        {
            SetElement(GetRowIndex(row), GetColumnIndex(col), value);
        }

        /// <summary>
        /// Scans the used rows in order with the context's Compare and returns the first match as a
        /// 1-based row number, or -1 when nothing matches.
        /// </summary>
        public int FindRow(AseContext context, object searchColumn, object searchValue)
        {
            int col = GetColumnIndex(searchColumn);

            for (int i = 0; i < Count; i++)
            {
                object colValue = _rows[i].GetElement(col);
                if (context.Compare(colValue, searchValue) == 0)
                {
                    return i + 1;
                }
            }
            return -1;
        }
        public object FindValue(AseContext context, object searchColumn, object searchValue, object resultColumn)
        {
            int row = FindRow(context, searchColumn, searchValue);
            // FindRow never returns 0, so this only catches its -1 no-match result.
            if (row <= 0)
            {
                return null;
            }
            row--; //Make sure row is 0 based
            int col = GetColumnIndex(resultColumn);
            return _rows[row].GetElement(col);
        }
        /// <summary>
        /// Counts the non-empty used rows. With stopAtFirstEmpty it counts only the leading run:
        /// for rows A, empty, B the result is 2 without the flag and 1 with it.
        /// </summary>
        public int NumValidRows(bool stopAtFirstEmpty)
        {
            int validRows = 0;
            for (int i = 0; i < Count; i++)
            {
                if (!_rows[i].IsEmpty())
                {
                    validRows++;
                }
                else if (stopAtFirstEmpty)
                {
                    break;
                }
            }
            return validRows;
        }

        /// <summary>
        /// A null index, or one that does not resolve to a used row, counts as empty.
        /// </summary>
        public bool IsRowEmpty(object index)
        {
            if (index == null)
            {
                return true;
            }
            int idx;
            idx = GetRowIndex(index);
            if (!ValidateRowIndex(ref idx, false))
            {
                return true;
            }
            return _rows[idx].IsEmpty();
        }
        /// <summary>
        /// Removes one used row and shrinks Count by one; padding rows after it are kept. Null or
        /// unresolved indexes are ignored.
        /// </summary>
        public void DeleteRow(object index)
        {
            if (index == null)
            {
                return;
            }
            int ret = GetRowIndex(index);
            if (!ValidateRowIndex(ref ret, false))
            {
                return;
            }
            _rows.RemoveAt(ret);
            _maxUsed--;
        }
        /// <summary>
        /// Takes a plain number through ToInt, so row names are not resolved here. Returns the
        /// 0-based position of the new empty row, or -1 on failure.
        /// </summary>
        public int InsertRow(object index)
        {
            if (index == null)
            {
                return -1;
            }
            int ret = ToInt(index);
            int used = _maxUsed;
            if (!GuaranteeRowIndex(ref ret))
            {
                return -1;
            }
            _rows.Insert(ret, new AseTableRow(""));
            // Inside the used rows the insert pushes the later rows down, so Count grows by one.
            // At or past the end, GuaranteeRowIndex has already set Count to include the position.
            // Example: with 5 used rows, InsertRow(2) inserts at position 1 and Count becomes 6;
            // InsertRow(6) also leaves Count at 6, set by GuaranteeRowIndex.
            if (ret < used)
            {
                _maxUsed++;
            }
            return ret;
        }
        /// <summary>
        /// The position returned by InsertRow is 0-based and is used directly on _rows.
        /// </summary>
        public void InsertRow(object index, object[] values)
        {
            int ret = InsertRow(index);
            if (ret >= 0)
            {
                _rows[ret].SetValues(values);
            }
        }
        /// <summary>
        /// Replaces the newly inserted empty row with one built from list.
        /// </summary>
        public void InsertRow(object index, AseListVar list)
        {
            int ret = InsertRow(index);
            if (ret >= 0)
            {
                _rows[ret] = new AseTableRow("", list);
            }
        }
        /// <summary>
        /// Null, unresolved or equal indexes do nothing.
        /// </summary>
        public void SwapRows(object index1, object index2)
        {
            if ((index1 == null) || (index2 == null))
            {
                return;
            }
            int ret1 = GetRowIndex(index1);
            int ret2 = GetRowIndex(index2);
            if (!ValidateRowIndex(ref ret1, false) || !ValidateRowIndex(ref ret2, false))
            {
                return;
            }
            if (ret1 == ret2)
            {
                return;
            } //Sort idxs
            // Ordering the pair lets the higher position be removed first, so the lower position
            // stays valid. Swapping rows 2 and 4 of a, b, c, d, e gives a, d, c, b, e.
            if (ret1 > ret2)
            {
                int temp = ret1;
                ret1 = ret2;
                ret2 = temp;
            }
            AseTableRow tempRow = _rows[ret1];
            AseTableRow row = _rows[ret2];
            _rows.RemoveAt(ret2); //remove from end first
            _rows.RemoveAt(ret1);
            _rows.Insert(ret1, row); //store in opposite order
            _rows.Insert(ret2, tempRow);
        }
        /// <summary>
        /// The indices from ShuffleArray are used as 0-based positions in _rows. The new list holds
        /// only those rows, so padding rows are dropped until a later write grows the table again.
        /// </summary>
        public void ShuffleRows(AseContext context)
        {
            //build shuffled array of indicies
            int[] shuffleArray = AseListVar.ShuffleArray(context, _maxUsed, true);
            List<AseTableRow> dstList = new List<AseTableRow>(_maxUsed);
            foreach (int idx in shuffleArray)
            {
                dstList.Add(_rows[idx]);
            }
            //copy back to _list
            _rows = dstList;
        }

        /// <summary>
        /// Reads the children of node: column elements become columns keyed by their name, list
        /// elements become rows in order, and other elements are skipped. Element names match
        /// without case. Count is set to the number of rows read, with no padding.
        /// </summary>
        public override void Load(XPathNavigator node)
        {
            _rows.Clear();
            _columns.Clear();
            XPathNodeIterator children = node.SelectChildren(XPathNodeType.Element);
            while (children.MoveNext())
            {
                XPathNavigator child = children.Current;
                string xmlNode = child.Name;
                if (String.Equals(xmlNode, "column", StringComparison.OrdinalIgnoreCase))
                {
                    AseTableColumn column = new AseTableColumn();
                    column.Load(child);
                    _columns[column.Name] = column;
                }
                else if (String.Equals(xmlNode, "list", StringComparison.OrdinalIgnoreCase))
                {
                    AseTableRow row = new AseTableRow(null);
                    row.Load(child);
                    _rows.Add(row);
                }
            }
            _maxUsed = _rows.Count;
        }
        /// <summary>
        /// Writes a table element holding the columns in dictionary order, followed by the used
        /// rows only.
        /// </summary>
        public override void Save(XmlWriter writer)
        {
            writer.WriteStartElement(XmlNode_Root);
            //Save columns
            foreach (KeyValuePair<string, AseTableColumn> entry in _columns)
            {
                AseTableColumn column = entry.Value;
                column.Save(writer);
            }
            //save rows
            for (int i = 0; i < _maxUsed; i++)
            {
                _rows[i].Save(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Tables report no conversion to any other variable type.
        /// </summary>
        protected override bool CanConvertTo(AseVarType type)
        {
            //None except to itself if implemented
            return false;
        }
        /// <summary>
        /// A string that names a column resolves to that column's BasedDisplayIndex. Any other
        /// value, including a string that names no column, goes through ToInt. Null gives -1.
        /// </summary>
        protected int GetColumnIndex(object col)
        {
            int ret = -1;
            if (col != null)
            {
                string colStr = col as string;
                if (colStr == null || !TryGetColumn(colStr, out ret))
                {
                    ret = ToInt(col);
                }
            }
            return ret;
        }
        /// <summary>
        /// Null or empty names never match, and a miss sets column to null.
        /// </summary>
        protected bool TryGetColumn(string colName, out AseTableColumn column)
        {
            if (colName != null && colName.Length > 0 &&
                _columns.TryGetValue(colName, out column))
            {
                return true;
            }
            column = null;
            return false;
        }
        /// <summary>
        /// On a hit gives the column's BasedDisplayIndex, otherwise -1.
        /// </summary>
        protected bool TryGetColumn(string colName, out int idx)
        {
            idx = -1;
            AseTableColumn column;
            if (TryGetColumn(colName, out column))
            {
                idx = column.BasedDisplayIndex;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Rows follow the same scheme as columns: a string naming a used row gives its 1-based
        /// number, so "Totals" on row 3 gives 3, while "3" naming no row goes through ToInt. Null
        /// gives -1.
        /// </summary>
        protected int GetRowIndex(object row)
        {
            int ret = -1;
            if (row != null)
            {
                string rowStr = row as string;
                if (rowStr == null || !TryGetRow(rowStr, out ret))
                {
                    ret = ToInt(row);
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns the first used row whose non-empty name matches without case, as a 1-based
        /// number. Unnamed rows never match.
        /// </summary>
        protected bool TryGetRow(string rowName, out int rowIdx)
        {
            rowIdx = -1;
            if ((rowName == null) || (rowName.Length <= 0))
            {
                return false;
            }
            for (int i = 0; i < _maxUsed; i++)
            {
                AseTableRow row = _rows[i];
                if ((row.Name != null) && (row.Name.Length > 0) &&
                    String.Equals(row.Name, rowName, StringComparison.OrdinalIgnoreCase))
                {
                    rowIdx = i + 1; //make idx based
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Converts a 1-based row number, or the current-row sentinel, to a 0-based position and
        /// reports whether it is usable. A number below 1 fails, and so does one at or above
        /// MAX_LIST_SIZE; without allowGrow, anything past Count fails too. On failure index is
        /// left unchanged. Example: 3 on a 5-row table becomes 2, and 0 fails.
        /// </summary>
        private bool ValidateRowIndex(ref int index, bool allowGrow)
        {
            int retIndex = index;
            if (retIndex == CurrentRowDesignator)
            {
                retIndex = CurrentRow;
            }
            retIndex--;  //make index 0 based
            if (retIndex < 0)
            {
                return false;
            }
            if (retIndex >= MAX_LIST_SIZE)
            {
                return false;
            }
            if (!allowGrow && (retIndex >= _maxUsed))
            {
                return false;
            }
            index = retIndex;
            return true;
        }
        //expands list memory as necessary & returs result
        private bool GuaranteeRowIndex(ref int index)
        {
            // Validates with growth allowed and raises Count to cover the position. When the
            // position is past the end of _rows, it fills _rows with unnamed empty rows so
            // _rows[index] can be used right after. On success index comes back 0-based.
            int ret = index;
            if (!ValidateRowIndex(ref ret, true))
            {
                return false;
            }
            //grow
            if (ret >= _maxUsed)
            {
                _maxUsed = ret + 1;
            }
            if (ret >= _rows.Count)
            {
                // Adds headroom of _minCapacity spare rows. For example, a request for 1-based row
                // 5 on an empty table gives 0-based index 4 and a capacity of 4 + 1 + 100 = 105
                // rows. The capacity is capped at MAX_LIST_SIZE.
                int newCapacity = ret + 1 + _minCapacity;
                // ValidateRowIndex already keeps the position below MAX_LIST_SIZE, so the capped
                // capacity still reaches it.
                if (newCapacity >= MAX_LIST_SIZE)
                {
                    newCapacity = MAX_LIST_SIZE;
                }
                _rows.Capacity = newCapacity;
                // Fills every new slot with an empty row, so after this loop the list's Count
                // equals its Capacity.
                for (int i = _rows.Count; i < _rows.Capacity; i++)
                {
                    _rows.Add(new AseTableRow(null));
                }
            }//ends need expansion
            index = ret; //return 0 based index
            return true;
        }
    }
}
