using System;
using System.Data;
using System.IO;
using ValraDor.Xls;
using ValraDor.Xlsx;

namespace ReadSheet {
	/// <summary>
	/// Prints every worksheet of an .xls or .xlsx file: a line with the sheet's name, then each row, its cells separated by tabs.
	/// </summary>
	public static class Program {
		/// <summary>
		/// Reads the workbook named by the first argument.
		/// </summary>
		public static int Main(string[] args) {
			if (args.Length != 1) {
				Console.Error.WriteLine("usage: ReadSheet book.xls|book.xlsx");
				return 1;
			}
			try {
				bool xlsx = Path.GetExtension(args[0]).Equals(".xlsx", StringComparison.OrdinalIgnoreCase);
				using (IDataReader reader = xlsx ? new XlsxDataReader(args[0]) : new XlsDataReader(args[0])) {
					do {
						Console.WriteLine(reader.GetSchemaTable().TableName);
						object[] values = new object[reader.FieldCount];
						while (reader.Read()) {
							reader.GetValues(values);
							Console.WriteLine(string.Join("\t", values));
						}
					} while (reader.NextResult());
				}
			} catch (IOException e) {
				Console.Error.WriteLine(e.Message);
				return 1;
			}
			return 0;
		}
	}
}
