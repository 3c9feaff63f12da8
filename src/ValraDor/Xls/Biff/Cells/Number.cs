using System;

namespace ValraDor.Xls.Biff.Cells {
	/// <summary>
	/// This class corresponds to the BIFF record type Number -- a cell containing
	/// a floating-point number.
	/// </summary>
	internal class Number : FormattedCell {
		public string Value;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The byte array that contains the binary data.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="size">The size of the record.</param>
		/// <param name="globals">The WorkbookGlobals for the current workbook.</param>
		public Number(byte[] data, int offset, int size, WorkbookGlobals globals) : base(data, offset, size) {
			// The eight bytes at offset 6 are an IEEE double, and its ToString text in the current
			// culture is what Formatter receives.
			this.Value = BitConverter.ToDouble(data, offset+6).ToString();
			this.Value = Formatter.Format(this.Value, this.XFIndex, globals);
		}
	}
}
