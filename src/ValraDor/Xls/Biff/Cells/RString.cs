using System;
using ValraDor.Xls.Biff.Records;

namespace ValraDor.Xls.Biff.Cells {
	/// <summary>
	/// This class corresponds to the BIFF record type RString -- a cell containing a
	/// string value.
	/// </summary>
	internal class RString : FormattedCell {
		public string Value;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The byte array that contains the binary data.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="size">The size of the record.</param>
		/// <param name="globals">The WorkbookGlobals for the current workbook.</param>
		public RString(byte[] data, int offset, int size, WorkbookGlobals globals) : base(data, offset, size) {
			// The character count at byte 6 is read as a signed 16-bit value, and the text starts
			// at byte 8.
			int length = BitConverter.ToInt16(data, offset+6);
			// BIFF8 text goes through UnicodeString; older versions decode length bytes with the
			// workbook's encoding.
			if (globals.Version == WorkbookGlobals.BiffVersion.Biff8) {
				UnicodeString str = new UnicodeString(data, offset+8, length, globals);
				this.Value = str.Value;
			} else {
				this.Value = globals.Encoding.GetString(data, offset+8, length);
			}

			// Every bare line feed becomes CRLF, so a CRLF already present gains a second carriage
			// return.
			if (this.Value.IndexOf('\n') > -1) {
				this.Value = this.Value.Replace("\n", "\r\n");
			}
		}
	}
}
