using System.IO;
using System.Text;

namespace ValraDor.Common {
	/// <summary>
	/// This class represents a parsed workbook and the position in it from which a SpreadsheetDataReader reads.
	/// </summary>
	public abstract class SpreadsheetReader {
		/// <summary>
		/// The workbook parsed by the subclass.
		/// </summary>
		internal WorkbookBase wkBook;
		/// <summary>
		/// The index of the current worksheet.
		/// </summary>
		internal int sheetIndex;
		/// <summary>
		/// The index of the current row, -1 before the first.
		/// </summary>
		internal int rowIndex;

		/// <summary>
		/// Registers the code page encodings that BIFF data is written in, before any workbook is parsed.
		/// </summary>
		static SpreadsheetReader() {
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		#region Constructors
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="fileName">A string that contains the name of the file to load.</param>
		internal SpreadsheetReader(string fileName) { }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="inputStream">A Stream object that contains the file content.</param>
		internal SpreadsheetReader(Stream inputStream) { }
		#endregion

		/// <summary>
		/// Moves back to the first worksheet, before its first row.
		/// </summary>
		public void Reset() {
			sheetIndex = 0;
			rowIndex = -1;
		}
	}
}
