/*
 * Reads a sheet's used range; the two Unused values are exclusive bounds, so Worksheet sizes its
 * cell grid with them directly.
 */
using System;

namespace ValraDor.Xls.Biff.Records {
	internal class Dimensions: Record {
		private int firstUsedColumn;
		private int firstUnusedColumn;
		private int firstUsedRow;
		private int firstUnusedRow;

		public Dimensions(byte[] data, int offset, int size, WorkbookGlobals globals):base(data, offset, size) {
			// BIFF8 stores rows as 32-bit values, giving a 12-byte body; earlier versions use
			// 16-bit rows and an 8-byte body.
			if(globals.Version == WorkbookGlobals.BiffVersion.Biff8) {
				firstUsedRow = (int) BitConverter.ToUInt32(data, offset);
				firstUnusedRow = (int) BitConverter.ToUInt32(data, offset + 4);
				firstUsedColumn = BitConverter.ToUInt16(data, offset + 8);
				firstUnusedColumn = BitConverter.ToUInt16(data, offset + 10);
			} else {
				// Example: used rows 0 to 9 give FirstUsedRow 0 and FirstUnusedRow 10, so
				// Worksheet allocates a 10-row grid.
				firstUsedRow = BitConverter.ToUInt16(data, offset);
				firstUnusedRow = BitConverter.ToUInt16(data, offset + 2);
				firstUsedColumn = BitConverter.ToUInt16(data, offset + 4);
				firstUnusedColumn = BitConverter.ToUInt16(data, offset + 6);
			}
		}

		public int FirstUsedRow {
			get{ return firstUsedRow; }
		}
		public int FirstUnusedRow {
			get {return firstUnusedRow;}
		}
		public int FirstUsedColumn {
			get {return firstUsedColumn;}
		}
		public int FirstUnusedColumn {
			get{ return firstUnusedColumn; }
		}
	}
}
