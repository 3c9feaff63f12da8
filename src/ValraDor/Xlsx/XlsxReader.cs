using System.IO;

using ValraDor.Xlsx.OOXml.Read;


namespace ValraDor.Xlsx {
	/// <summary>
	/// This class represents a Microsoft(r) Excel 2007+ (XLSX) workbook, and handles parsing the file contents
	/// into things that can be accessed by the rest of the library.
	/// </summary>
	public sealed class XlsxReader : ValraDor.Common.SpreadsheetReader {
		#region Constructors
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="fileName">A string that contains the name of the file to load.</param>
		public XlsxReader(string fileName) : base(fileName) {
			// FileShare.ReadWrite lets the file open even while another process holds it open for
			// writing.
			using (FileStream fs = new System.IO.FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				this.wkBook = new Workbook(fs);
				// Workbook and Reset both run before the using block disposes the file stream.
				this.Reset();
			}
		}
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="inputStream">A Stream object that contains the file content.</param>
		public XlsxReader(Stream inputStream) : base(inputStream) {
			// The caller keeps ownership of inputStream, since this constructor never disposes it.
			this.wkBook = new Workbook(inputStream);
			this.Reset();
		}
		#endregion
	}
}
