using System.IO;

using ValraDor.Xls.Biff;


namespace ValraDor.Xls {
	/// <summary>
	/// This class represents a Microsoft(r) Excel 95 - Excel 2003 (XLS) workbook, and handles parsing the file contents
	/// into things that can be accessed by the rest of the library.
	/// </summary>
	public sealed class XlsReader : ValraDor.Common.SpreadsheetReader {
		#region Constructors
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="fileName">A string that contains the name of the file to load.</param>
		public XlsReader(string fileName) : base(fileName) {
			// FileShare.ReadWrite lets the file open while another process still has it open for
			// writing. fs is closed when this block ends, so Workbook must read all it needs from
			// it first.
			using (FileStream fs = new System.IO.FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				this.wkBook = new Workbook(fs);
				this.Reset();
			}
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="inputStream">A Stream object that contains the file content.</param>
		public XlsReader(Stream inputStream) : base(inputStream) {
			// The caller keeps inputStream; it is never disposed here.
			this.wkBook = new Workbook(inputStream);
			this.Reset();
		}
		#endregion
	}
}
