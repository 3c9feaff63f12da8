using System.IO;


namespace ValraDor.Xlsx {
	/// <summary>
	/// This class provides an ADO.NET compliant interface (IDataReader and IDataRecord) to a Microsoft(r) Excel 2007+ (XLSX) file.
	/// </summary>
	public sealed class XlsxDataReader : ValraDor.Common.SpreadsheetDataReader {
		#region Constructors
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="fileName">A string that contains the file name to open.</param>
		public XlsxDataReader(string fileName) : base(new XlsxReader(fileName)) { }
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="inputStream">A Stream object that contains the file content.</param>
		public XlsxDataReader(Stream inputStream) : base(new XlsxReader(inputStream)) { }
		#endregion
	}
}
