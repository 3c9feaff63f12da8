using System;

using ValraDor.Xls.Biff.Records;

namespace ValraDor.Xls.Biff.Cells {
	/// <summary>
	/// This class corresponds to the BIFF record type Formula -- a cell with a formula within it.
	/// </summary>
	internal class Formula : FormattedCell {
		public enum ValueType : byte {
			String = 0x00,
			Boolean = 0x01,
			Error = 0x02,
			Empty = 0x03,
			Numeric = 0x04
		}
		public string Value;
		public ValueType Type;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The byte array that contains the binary data.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="size">The size of the record.</param>
		/// <param name="globals">The WorkbookGlobals for the current workbook.</param>
		public Formula(byte[] data, int offset, int size, WorkbookGlobals globals) : base(data, offset, size) {
			// When bytes 12 and 13 are both 0xFF the result is not a double, and byte 6 tags it as
			// string, boolean, error or empty.
			if (data[offset+6] == 0 && data[offset+12] == 0xFF && data[offset+13] == 0xFF) {
				this.Type = ValueType.String;
			}
			else if (data[offset+6] == 1 && data[offset+12] == 0xFF && data[offset+13] == 0xFF) {
				this.Type = ValueType.Boolean;
				if (data[offset+8] == 1) {
					this.Value = bool.TrueString;
				}
				else {
					this.Value = bool.FalseString;
				}
			}
			else if (data[offset+6] == 2 && data[offset+12] == 0xFF && data[offset+13] == 0xFF) {
				this.Type = ValueType.Error;
				this.Value = ErrorCode.Lookup(data[offset+8]);
			}
			else if (data[offset+6] == 3 && data[offset+12] == 0xFF && data[offset+13] == 0xFF) {
				this.Type = ValueType.Empty;
				this.Value = "";
			}
			else {
				// Any other pattern, including a 0xFF pair with an unknown tag, is read as the
				// eight-byte double starting at byte 6.
				this.Type = ValueType.Numeric;
				// The double becomes text in the current culture before Formatter applies the
				// cell's XF index to it.
				this.Value = BitConverter.ToDouble(data, offset+6).ToString();
				this.Value = Formatter.Format(this.Value, this.XFIndex, globals);
			}
		}
	}
}
