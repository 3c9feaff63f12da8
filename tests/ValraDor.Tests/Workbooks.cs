using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace ValraDor.Tests {
	/// <summary>
	/// The test workbooks in Data/ and what they read as.
	/// </summary>
	internal static class Workbooks {
		/// <summary>
		/// The path of a file in Data/.
		/// </summary>
		public static string Path(string name) {
			return System.IO.Path.Combine(AppContext.BaseDirectory, "Data", name);
		}

		/// <summary>
		/// Reads every result set: the sheet's name, then its rows.
		/// </summary>
		public static List<(string Name, List<string[]> Rows)> ReadAll(IDataReader reader) {
			var sheets = new List<(string, List<string[]>)>();
			// do-while reads the first result set before NextResult is ever called.
			do {
				var rows = new List<string[]>();
				while (reader.Read()) {
					object[] values = new object[reader.FieldCount];
					reader.GetValues(values);
					// Cast<string> requires GetValues to return strings, empty cells included; any
					// other value type throws InvalidCastException.
					rows.Add(values.Cast<string>().ToArray());
				}
				// The name is taken after the rows, so it belongs to the sheet just read.
				sheets.Add((reader.GetSchemaTable().TableName, rows));
			} while (reader.NextResult());
			return sheets;
		}

		/// <summary>
		/// The visible sheets of book.xls and book.xlsx, as LibreOffice saved them from one workbook.
		/// </summary>
		public static readonly string[] BookSheetNames = { "Data", "Numbers", "Second" };

		/// <summary>
		/// The Data sheet of book.xls and book.xlsx: strings, numbers, dates and formula results.
		/// </summary>
		public static string[][] BookData() {
			// Expected texts use the current culture's formatting, so these rows follow the
			// culture the tests run under.
			return new[] {
				new[] { "Name", "Amount", "When", "Flag" },
				new[] { "Café Zoë Ørsted", 1234.5678.ToString(), new DateTime(2024, 3, 15).ToShortDateString(), "True" },
				new[] { "two\r\nlines", "6", new DateTime(1999, 12, 31, 18, 30, 0).ToString(), "#DIV/0!" },
				new[] { "abcd", "", "", "False" },
			};
		}

		/// <summary>
		/// The Second sheet of book.xls and book.xlsx: enough strings that the SST runs on into Continue records.
		/// </summary>
		public static string[][] BookSecond() {
			// For example, i = 9 gives "Item 0009 ü pad pad ", since 9 % 7 = 2.
			return Enumerable.Range(0, 600).Select(i => new[] { $"Item {i:0000} ü " + string.Concat(Enumerable.Repeat("pad ", i % 7)) }).ToArray();
		}

		/// <summary>
		/// Checks all that book.xls and book.xlsx read as.
		/// </summary>
		public static void AssertBook(IDataReader reader) {
			var sheets = ReadAll(reader);
			Xunit.Assert.Equal(BookSheetNames, sheets.Select(s => s.Name));
			Xunit.Assert.Equal(BookData(), sheets[0].Rows);
			// sheets[1], Numbers, is only checked for its name here.
			Xunit.Assert.Equal(BookSecond(), sheets[2].Rows);
		}
	}
}
