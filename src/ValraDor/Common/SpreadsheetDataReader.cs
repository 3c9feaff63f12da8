using System;
using System.Data;
using System.Globalization;

namespace ValraDor.Common {
	/// <summary>
	/// This class provides an ADO.NET compliant interface (IDataReader and IDataRecord) to a workbook:
	/// each worksheet is a result set, each row a record, and each cell a field holding the cell's text.
	/// </summary>
	public class SpreadsheetDataReader : IDataReader {
		/// <summary>
		/// The read position lives in reader.sheetIndex and reader.rowIndex; a rowIndex of -1 means
		/// before the first row of the sheet.
		/// </summary>
		private SpreadsheetReader reader;
		private bool closed = false;

		#region Constructors
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="reader">The workbook to read, from its current position.</param>
		public SpreadsheetDataReader(SpreadsheetReader reader) {
			this.reader = reader;
		}
		#endregion

		/// <summary>
		/// The cell text of the current worksheet.
		/// </summary>
		private string[,] Sheet {
			get { return reader.wkBook.Sheets[reader.sheetIndex]; }
		}

		/// <summary>
		/// Moves to the next worksheet, before its first row.
		/// </summary>
		/// <returns>false after the last worksheet.</returns>
		public bool NextResult() {
			// At the last sheet the position stays put, so repeated calls keep returning false.
			if (reader.sheetIndex + 1 >= reader.wkBook.Count) {
				return false;
			}
			reader.sheetIndex++;
			// Read must be called again before any cell of the new sheet can be read.
			reader.rowIndex = -1;
			return true;
		}

		/// <summary>
		/// Moves to the next row of the current worksheet.
		/// </summary>
		/// <returns>false after the last row.</returns>
		public bool Read() {
			// GetLength(0) is the row count; on a sheet with zero rows the first Read returns
			// false.
			if (reader.rowIndex + 1 >= Sheet.GetLength(0)) {
				return false;
			}
			reader.rowIndex++;
			return true;
		}

		/// <summary>
		/// The number of columns of the current worksheet.
		/// </summary>
		public int FieldCount {
			get { return Sheet.GetLength(1); }
		}

		/// <summary>
		/// Returns the letters of a column: A to Z, then AA and on.
		/// </summary>
		public string GetName(int i) {
			string name = string.Empty;
			// Bijective base 26 with no zero digit, hence the -1 before each % and /. Example: 0
			// gives A, 25 gives Z, 26 gives AA, 701 gives ZZ. A negative i gives an empty string.
			for (int column = i + 1; column > 0; column = (column - 1) / 26) {
				name = (char) ('A' + (column - 1) % 26) + name;
			}
			return name;
		}

		/// <summary>
		/// Returns the index of the column with the given letters.
		/// </summary>
		public int GetOrdinal(string name) {
			// Linear scan with a case-sensitive match, so "aa" is not found.
			for (int i = 0; i < FieldCount; i++) {
				if (GetName(i) == name) {
					return i;
				}
			}
			throw new IndexOutOfRangeException("No column named " + name + ".");
		}

		/// <summary>
		/// Returns the text of a cell of the current row.
		/// </summary>
		public string GetString(int i) {
			// Before the first Read rowIndex is -1 and the array access throws
			// IndexOutOfRangeException, as it does for a column outside 0 to FieldCount-1.
			return Sheet[reader.rowIndex, i];
		}

		/// <summary>
		/// Returns the text of a cell of the current row.
		/// </summary>
		public object GetValue(int i) {
			return GetString(i);
		}

		/// <summary>
		/// Returns the text of a cell of the current row.
		/// </summary>
		public object this[int i] {
			get { return GetString(i); }
		}

		/// <summary>
		/// Returns the text of the cell of the current row in the named column.
		/// </summary>
		public object this[string name] {
			get { return GetString(GetOrdinal(name)); }
		}

		/// <summary>
		/// Copies the text of the current row's cells into values.
		/// </summary>
		/// <returns>The number of cells copied.</returns>
		public int GetValues(object[] values) {
			// A shorter array gets only the leading cells; a longer one keeps its extra slots
			// unchanged.
			int count = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < count; i++) {
				values[i] = GetString(i);
			}
			return count;
		}

		/// <summary>
		/// Tells whether a cell of the current row is empty.
		/// </summary>
		public bool IsDBNull(int i) {
			// A null cell and an empty one both count as DBNull.
			return string.IsNullOrEmpty(GetString(i));
		}

		/// <summary>
		/// Converts the text of a cell to a bool.
		/// </summary>
		public bool GetBoolean(int i) {
			return Convert.ToBoolean(GetString(i), CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Converts the text of a cell to a byte.
		/// </summary>
		public byte GetByte(int i) {
			return Convert.ToByte(GetString(i), CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Converts the text of a cell to a char.
		/// </summary>
		public char GetChar(int i) {
			// The text must be exactly one character long, otherwise Convert throws.
			return Convert.ToChar(GetString(i), CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Converts the text of a cell to a short.
		/// </summary>
		public short GetInt16(int i) {
			return Convert.ToInt16(GetString(i), CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Converts the text of a cell to an int.
		/// </summary>
		public int GetInt32(int i) {
			// Convert returns 0 for a null cell but throws FormatException for empty text, so
			// check IsDBNull first when blanks are expected.
			return Convert.ToInt32(GetString(i), CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Converts the text of a cell to a long.
		/// </summary>
		public long GetInt64(int i) {
			return Convert.ToInt64(GetString(i), CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Converts the text of a cell to a float.
		/// </summary>
		public float GetFloat(int i) {
			return Convert.ToSingle(GetString(i), CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Converts the text of a cell to a double.
		/// </summary>
		public double GetDouble(int i) {
			// Parsing follows the current thread culture: "1,5" is one and a half under a
			// comma-decimal culture but 15 under en-US.
			return Convert.ToDouble(GetString(i), CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Converts the text of a cell to a decimal.
		/// </summary>
		public decimal GetDecimal(int i) {
			return Convert.ToDecimal(GetString(i), CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Converts the text of a cell to a DateTime.
		/// </summary>
		public DateTime GetDateTime(int i) {
			return Convert.ToDateTime(GetString(i), CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Converts the text of a cell to a Guid.
		/// </summary>
		public Guid GetGuid(int i) {
			return new Guid(GetString(i));
		}

		/// <summary>
		/// Copies characters of the text of a cell into buffer.
		/// </summary>
		/// <returns>The number of characters copied.</returns>
		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) {
			string text = GetString(i);
			// Example: text "hello", fieldoffset 2, length 10 copies 3 characters, "llo". An
			// offset past the end makes count negative and CopyTo throws.
			int count = Math.Min(length, text.Length - (int) fieldoffset);
			text.CopyTo((int) fieldoffset, buffer, bufferoffset, count);
			return count;
		}

		/// <summary>
		/// Not supported: a worksheet holds no binary fields.
		/// </summary>
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Not supported: a worksheet holds no nested tables.
		/// </summary>
		public IDataReader GetData(int i) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Every cell is read as a string.
		/// </summary>
		public Type GetFieldType(int i) {
			return typeof(string);
		}

		/// <summary>
		/// Every cell is read as a string.
		/// </summary>
		public string GetDataTypeName(int i) {
			return "String";
		}

		/// <summary>
		/// Returns a table named after the current worksheet, describing its columns.
		/// </summary>
		public DataTable GetSchemaTable() {
			// ColumnName holds the same letters that GetOrdinal matches.
			DataTable schema = new DataTable(reader.wkBook.SheetNames[reader.sheetIndex]);
			schema.Columns.Add("ColumnName", typeof(string));
			schema.Columns.Add("ColumnOrdinal", typeof(int));
			schema.Columns.Add("DataType", typeof(Type));
			// DataTable.Load reads the size too: -1, text of any length
			schema.Columns.Add("ColumnSize", typeof(int));
			for (int i = 0; i < FieldCount; i++) {
				schema.Rows.Add(GetName(i), i, GetFieldType(i), -1);
			}
			return schema;
		}

		/// <summary>
		/// Worksheets are not nested: always 0.
		/// </summary>
		public int Depth {
			get { return 0; }
		}

		/// <summary>
		/// Reading changes no records: always -1.
		/// </summary>
		public int RecordsAffected {
			get { return -1; }
		}

		/// <summary>
		/// Tells whether the reader is closed.
		/// </summary>
		public bool IsClosed {
			get { return closed; }
		}

		/// <summary>
		/// Closes the reader.
		/// </summary>
		public void Close() {
			// Only the flag changes; the position is left as it is.
			closed = true;
		}

		/// <summary>
		/// Closes the reader.
		/// </summary>
		public void Dispose() {
			Close();
		}
	}
}
