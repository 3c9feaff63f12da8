using System;

namespace ValraDor.Xls.Biff.PTGs {
	/// <summary>
	/// This class corresponds to a PTG of type Area3d (range reference with worksheet).
	/// </summary>
	internal class PTGArea3d : PTG {
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The byte array that contains the binary data.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="globals">The WorkbookGlobals for the current workbook.</param>
		public PTGArea3d(byte[] data, int offset, WorkbookGlobals globals) {
			// BIFF8 stores five 16-bit words in order: sheet, first row, last row, first column,
			// last column.
			if (globals.Version == WorkbookGlobals.BiffVersion.Biff8) {
				ushort sheetIndex = BitConverter.ToUInt16(data, offset);
				ushort firstRow = BitConverter.ToUInt16(data, offset+2);
				ushort lastRow = BitConverter.ToUInt16(data, offset+4);
				ushort firstColumn = BitConverter.ToUInt16(data, offset+6);
				ushort lastColumn = BitConverter.ToUInt16(data, offset+8);
			}
			else {
				// The older layout puts the first column at 2 and the last column at 10, with two
				// unnamed words at 6 and 8.
				ushort sheetIndex = BitConverter.ToUInt16(data, offset);
				ushort lastColumn = BitConverter.ToUInt16(data, offset+10);
				ushort firstRow = BitConverter.ToUInt16(data, offset+12);
				ushort firstColumn = BitConverter.ToUInt16(data, offset+2);
				ushort lastRow = BitConverter.ToUInt16(data, offset+4);
				ushort unknown = BitConverter.ToUInt16(data, offset+6);
				ushort unknown2 = BitConverter.ToUInt16(data, offset+8);
			}
		}
	}
}
