using System.IO;


namespace ValraDor.Xls {
	/// <summary>
	/// This class provides an ADO.NET compliant interface (IDataReader and IDataRecord) to a Microsoft(r) Excel 95 - Excel 2003 (XLS) file.
	/// </summary>
	public sealed class XlsDataReader : ValraDor.Common.SpreadsheetDataReader {
		#region Constructors
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="fileName">A string that contains the file name to open.</param>
		public XlsDataReader(string fileName) : base(new XlsReader(fileName)) { }
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="inputStream">A Stream object that contains the file content.</param>
		public XlsDataReader(Stream inputStream) : base(new XlsReader(inputStream)) { }
		#endregion
	}
}
