using System;

namespace ValraDor.Xls.Biff.Cells {
	/// <summary>
	/// This class corresponds to the BIFF record type BoolErr -- a boolean or error cell entry.
	/// </summary>
	internal class BoolErr : FormattedCell {
		public string Value;

		private enum Type : byte {
			Boolean = 0x00,
			Error = 0x01
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The byte array that contains the binary data.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="size">The size of the record.</param>
		public BoolErr(byte[] data, int offset, int size) : base(data, offset, size) {
			// Byte 7 picks the kind: zero means byte 6 holds a boolean, any other value means byte
			// 6 is an error code.
			if (data[offset+7] == 0) {
				// Only exactly 1 reads as true; every other byte gives false.
				if (data[offset+6] == 1) {
					this.Value = bool.TrueString;
				}
				else {
					this.Value = bool.FalseString;
				}
			}
			else {
				this.Value = ErrorCode.Lookup(data[offset+6]);
			}
		}
	}
}
