/*
 * Checks SpreadsheetDataReader on book.xls, whose Data sheet is the one Workbooks.BookData lists:
 * typed getters parse the cell text in the current culture, columns take letter names,
 * DataTable.Load builds a table from the schema, and Read and NextResult move a position held in
 * the XlsReader, so its Reset rewinds the data reader too.
 */
using System;
using System.Data;
using System.Linq;
using ValraDor.Common;
using ValraDor.Xls;
using Xunit;

namespace ValraDor.Tests {
	public class SpreadsheetDataReaderTests {
		[Fact]
		public void TypedGettersConvertTheCellText() {
			using (var reader = new XlsDataReader(Workbooks.Path("book.xls"))) {
				reader.Read();
				// The first Read lands on the header row and the second on the Café row.
				reader.Read();
				Assert.Equal(1234.5678, reader.GetDouble(1));
				Assert.Equal(1234.5678m, reader.GetDecimal(1));
				Assert.Equal(new DateTime(2024, 3, 15), reader.GetDateTime(2));
				Assert.True(reader.GetBoolean(3));
				reader.Read();
				Assert.Equal(6, reader.GetInt32(1));
				Assert.Equal(new DateTime(1999, 12, 31, 18, 30, 0), reader.GetDateTime(2));
				reader.Read();
				Assert.True(reader.IsDBNull(1));
				Assert.False(reader.IsDBNull(3));
				// Column A of the last row holds abcd, which Convert.ToInt32 cannot parse.
				Assert.Throws<FormatException>(() => reader.GetInt32(0));
			}
		}

		[Fact]
		public void ColumnsAreNamedByTheirLetters() {
			using (var reader = new XlsDataReader(Workbooks.Path("book.xls"))) {
				// For 702 the loop works through column 703, then 27, then 1, and each gives A, so
				// the name is AAA.
				Assert.Equal(new[] { "A", "Z", "AA", "AZ", "ZZ", "AAA" }, Array.ConvertAll(new[] { 0, 25, 26, 51, 701, 702 }, reader.GetName));
				reader.Read();
				Assert.Equal(3, reader.GetOrdinal("D"));
				Assert.Equal("Amount", reader["B"]);
				Assert.Throws<IndexOutOfRangeException>(() => reader.GetOrdinal("E"));
			}
		}

		[Fact]
		public void DataTableLoadFillsATableFromTheSheet() {
			using (var reader = new XlsDataReader(Workbooks.Path("book.xls"))) {
				var table = new DataTable();
				table.Load(reader);
				Assert.Equal(new[] { "A", "B", "C", "D" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
				Assert.Equal(4, table.Rows.Count);
				Assert.Equal("Café Zoë Ørsted", table.Rows[1]["A"]);
			}
		}

		[Fact]
		public void StepsSheetsAndRowsAndResetStartsOver() {
			var book = new XlsReader(Workbooks.Path("book.xls"));
			using (var reader = new SpreadsheetDataReader(book)) {
				Assert.True(reader.NextResult());
				// Two moves reach Second, the third sheet, with its 600 rows.
				Assert.True(reader.NextResult());
				for (int i = 0; i < 600; i++) {
					Assert.True(reader.Read());
				}
				Assert.False(reader.Read());
				Assert.False(reader.NextResult());
				book.Reset();
				// Reset puts the book back on its first sheet before the header row, so one Read
				// reaches Name.
				Assert.True(reader.Read());
				Assert.Equal("Data", reader.GetSchemaTable().TableName);
				Assert.Equal("Name", reader.GetString(0));
			}
		}
	}
}
