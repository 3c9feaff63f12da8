using System;

namespace ValraDor.Xls.Biff.Cells {
	/// <summary>
	/// This class corresponds to the BIFF record type RK -- a cell containing
	/// a number in the RK encoding.
	/// </summary>
	internal class RK : FormattedCell {
		[Flags]
		private enum RKType : byte {
			Multiplied = 0x01,
			Integer	= 0x02
		}

		public string Value;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The byte array that contains the binary data.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="size">The size of the record.</param>
		/// <param name="globals">The WorkbookGlobals for the current workbook.</param>
		public RK(byte[] data, int offset, int size, WorkbookGlobals globals) : base(data, offset, size) {
			// The RK value follows the row, column and XF index fields, 6 bytes in.
			this.Value = Decode(BitConverter.ToUInt32(data, offset+6)).ToString();
			this.Value = Formatter.Format(this.Value, this.XFIndex, globals);
		}

		/// <summary>
		/// Decodes an RK number: a 30-bit integer or the high bits of a double, either optionally divided by 100.
		/// </summary>
		/// <param name="encodedValue">The 4 bytes of the RK number.</param>
		/// <returns>The number.</returns>
		public static double Decode(uint encodedValue) {
			double val;
			// Bit 0 means divided by 100, bit 1 a 30-bit integer rather than a double. Example:
			// 402 decodes to 100, and 403 to 1.
			RKType type = (RKType) (encodedValue & 0x00000003);
			if ((type & RKType.Integer) == RKType.Integer) {
				// The cast back to int before the shift keeps the sign: 0xFFFFFFFE decodes to -1.
				val = (int) (((int) encodedValue) & 0xFFFFFFFC) >> 2;
			}
			else {
				// The 30 high bits become the top of the double; its low 34 bits are zero.
				val = BitConverter.Int64BitsToDouble(((long) (encodedValue & 0xFFFFFFFC)) << 32);
			}
			if ((type & RKType.Multiplied) == RKType.Multiplied) {
				val /= 100;
			}
			return val;
		}
	}
}
