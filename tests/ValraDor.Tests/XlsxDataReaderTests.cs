using System;
using System.IO;
using System.Linq;
using ValraDor.Xlsx;
using Xunit;

namespace ValraDor.Tests {
	public class XlsxDataReaderTests {
		[Fact]
		public void ReadsTheSameTextAsTheXlsByFileName() {
			using (var reader = new XlsxDataReader(Workbooks.Path("book.xlsx"))) {
				Workbooks.AssertBook(reader);
			}
		}

		[Fact]
		public void ReadsAStream() {
			using (var stream = File.OpenRead(Workbooks.Path("book.xlsx")))
			using (var reader = new XlsxDataReader(stream)) {
				Workbooks.AssertBook(reader);
			}
		}

		[Fact]
		public void ReadsDatesOfThe1904DateSystem() {
			using (var reader = new XlsxDataReader(Workbooks.Path("dates1904.xlsx"))) {
				reader.Read();
				Assert.Equal(new DateTime(2024, 3, 15).ToShortDateString(), reader.GetString(1));
				Assert.Equal(new DateTime(1999, 12, 31, 18, 30, 0).ToString(), reader.GetString(3));
			}
		}

		[Fact]
		public void PlacesCellsByReferenceOrAfterTheOneBefore() {
			// rules.xlsx: a veryHidden sheet and a chart sheet around the one worksheet read, which an absolute
			// target names; rich text with a phonetic run, an inline string, a row and cells without r,
			// a built-in date format and a custom time format in the 1904 date system, an empty styled cell
			using (var reader = new XlsxDataReader(Workbooks.Path("rules.xlsx"))) {
				var sheets = Workbooks.ReadAll(reader);
				// The veryHidden sheet and the chart sheet yield no result set.
				Assert.Equal(new[] { "Rules" }, sheets.Select(s => s.Name));
				Assert.Equal(new[] {
					new[] { "", "", "", "", "", "" },
					new[] { "", "rich text", "inline", "", "a\r\nb", "" },
					new[] { "True", "#N/A", new DateTime(1905, 1, 1).ToShortDateString(), new DateTime(1904, 1, 1, 18, 0, 0).ToLongTimeString(), "x\r\ny", "" },
				}, sheets[0].Rows);
			}
		}

		[Fact]
		public void ReadsAPartWhoseCodeLengthRepeatRunsIntoTheDistanceCodes() {
			// runs.xlsx, written with Go's archive/zip and compress/flate at its default level: in its worksheet's
			// dynamic block, a repeat of the last literal/length code length runs on into the distance code lengths
			using (var reader = new XlsxDataReader(Workbooks.Path("runs.xlsx"))) {
				// For example, r = 5 gives 35 % 31 = 4 dashes, "ababababab" and "25".
				Assert.Equal(Enumerable.Range(1, 10).Select(r => new[] { new string('-', r * 7 % 31), string.Concat(Enumerable.Repeat("ab", r)), (r * r).ToString() }),
					Workbooks.ReadAll(reader)[0].Rows);
			}
		}

		[Fact]
		public void RefusesAFileThatIsNotAWorkbook() {
			var error = Assert.Throws<IOException>(() => new XlsxDataReader(Workbooks.Path("notabook.txt")));
			Assert.Equal("This is not a valid Excel 2007+ (XLSX) document.", error.Message);
			// An XLS file is refused here too; only the exception type is checked.
			Assert.Throws<IOException>(() => new XlsxDataReader(Workbooks.Path("book.xls")));
		}
	}
}
