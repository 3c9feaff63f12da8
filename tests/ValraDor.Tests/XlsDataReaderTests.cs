/*
 * Checks XlsDataReader on BIFF files: book.xls by path and by stream against Workbooks.AssertBook,
 * an Excel 95 workbook, an error result, RK numbers, the 1904 date system, and the IOException for
 * a file that is not a workbook.
 */
using System;
using System.IO;
using System.Linq;
using ValraDor.Xls;
using Xunit;

namespace ValraDor.Tests {
	public class XlsDataReaderTests {
		[Fact]
		public void ReadsEveryVisibleSheetByFileName() {
			using (var reader = new XlsDataReader(Workbooks.Path("book.xls"))) {
				Workbooks.AssertBook(reader);
			}
		}

		[Fact]
		public void ReadsAStream() {
			// The stream constructor parses the stream without disposing it, so the test's own
			// using closes it.
			using (var stream = File.OpenRead(Workbooks.Path("book.xls")))
			using (var reader = new XlsDataReader(stream)) {
				Workbooks.AssertBook(reader);
			}
		}

		[Fact]
		public void ReadsAnExcel95Workbook() {
			using (var reader = new XlsDataReader(Workbooks.Path("excel95.xls"))) {
				var sheets = Workbooks.ReadAll(reader);
				Assert.Equal(new[] { "Data", "Second" }, sheets.Select(s => s.Name));
				Assert.Equal(new[] {
					new[] { "Name", "Amount", "When", "Flag" },
					new[] { "Café Zoë", 1234.5678.ToString(), new DateTime(2024, 3, 15).ToShortDateString(), "True" },
					new[] { "two\r\nlines", "42", new DateTime(1999, 12, 31, 18, 30, 0).ToString(), "False" },
					new[] { "", "", "", "#DIV/0!" },
				}, sheets[0].Rows);
				// D1 is the formula ="formula"&" text", its result in a String record
				Assert.Equal(new[] { new[] { "Second", "-7", "3.25", "formula text" } }, sheets[1].Rows);
			}
		}

		[Fact]
		public void ReadsAnNAResultAsExcelWritesIt() {
			using (var reader = new XlsDataReader(Workbooks.Path("na.xls"))) {
				reader.Read();
				Assert.Equal("#N/A", reader.GetString(1));
			}
		}

		[Fact]
		public void LoneRKNumbersReadAsTheirMulRKTwins() {
			using (var reader = new XlsDataReader(Workbooks.Path("book.xls"))) {
				// NextResult moves to the Numbers sheet: its first row has four lone cells in
				// columns A, C, E and G, and its second row holds the same numbers side by side.
				reader.NextResult();
				reader.Read();
				string[] lone = { reader.GetString(0), reader.GetString(2), reader.GetString(4), reader.GetString(6) };
				reader.Read();
				// RK.Decode rebuilds each number; for instance 0x517 has both flag bits set, so
				// its top 30 bits give 325, and dividing by 100 gives 3.25.
				Assert.Equal(new[] { "42", "-7", 3.25.ToString(), new DateTime(2024, 3, 15).ToShortDateString() }, lone);
				Assert.Equal(lone, Enumerable.Range(0, 4).Select(reader.GetString));
			}
		}

		[Fact]
		public void ReadsDatesOfThe1904DateSystem() {
			using (var reader = new XlsDataReader(Workbooks.Path("dates1904.xls"))) {
				reader.Read();
				// This file counts its serial numbers from 1904, yet the cells must read as the
				// same dates as book.xls.
				Assert.Equal(new DateTime(2024, 3, 15).ToShortDateString(), reader.GetString(1));
				Assert.Equal(new DateTime(1999, 12, 31, 18, 30, 0).ToString(), reader.GetString(3));
			}
		}

		[Fact]
		public void RefusesAFileThatIsNotAWorkbook() {
			// The message names the XLS format, unlike the XLSX reader's.
			var error = Assert.Throws<IOException>(() => new XlsDataReader(Workbooks.Path("notabook.txt")));
			Assert.Equal("This is not a valid Excel 95 - Excel 2003 document.", error.Message);
		}
	}
}
