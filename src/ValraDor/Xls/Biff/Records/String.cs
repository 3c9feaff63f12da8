using System;
namespace ValraDor.Xls.Biff.Records {
	/// <summary>
	/// This class corresponds to BIFF record type String in the documentation for the XLS file format.
	/// </summary>
	internal class String : Record {
		public string Value;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The byte array that contains the binary data.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="size">The size of the record.</param>
		/// <param name="globals">The WorkbookGlobals for the current workbook.</param>
		public String(byte[] data, int offset, int size, WorkbookGlobals globals) : base(data, offset, size) {
			if (globals.Version == WorkbookGlobals.BiffVersion.Biff8) {
				// The 2-byte length counts characters; in Biff8 an option byte comes before the
				// text.
				int length = BitConverter.ToInt16(data, offset);

				UnicodeString str = new UnicodeString(data, offset+2, length, globals);
				this.Value = str.Value;
			}
			else {
				int length = BitConverter.ToInt16(data, offset);
				this.Value = globals.Encoding.GetString(data, offset+2, length);			
			}

			// Line breaks become CRLF: "a\nb" turns into "a\r\nb".
			if (this.Value.IndexOf('\n') > -1) {
				this.Value = this.Value.Replace("\n", "\r\n");
			}
		}
	}
}
