using System;
using System.Collections;

namespace ValraDor.Xls.Biff.Cells {
	/// <summary>
	/// This class corresponds to the BIFF record type MulRK -- contiguous cells containing
	/// RK values within them.
	/// </summary>
	internal class MulRK : Cell {
		/// <summary>
		/// One formatted string per column, from the record's first column through its last.
		/// </summary>
		private ArrayList cellValues = new ArrayList();

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The byte array that contains the binary data.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="size">The size of the record.</param>
		/// <param name="globals">The WorkbookGlobals for the current workbook.</param>
		public MulRK(byte[] data, int offset, int size, WorkbookGlobals globals) : base(data, offset, size) {
			int recordEnd = offset+size;
			// Skips the row and first-column fields; each cell then takes 6 bytes, an XF index and
			// an RK value.
			offset += 4;
			// The last column sits in the record's final 2 bytes. Example: columns 2 to 4 give 3
			// cells and 18 bytes of cell data.
			for (int i=this.Column, last=BitConverter.ToInt16(data,recordEnd-2); i <= last; i++) {
				ushort formatIndex = BitConverter.ToUInt16(data, offset);
				uint encodedValue = BitConverter.ToUInt32(data, offset+2);

				// formatIndex is passed to Formatter as the XF index.
				cellValues.Add(Formatter.Format(RK.Decode(encodedValue).ToString(), formatIndex, globals));
				offset += 6;
			}
		}

		/// <summary>
		/// Property that returns the number of cells in this record.
		/// </summary>
		public int Count {
			get { return this.cellValues.Count; }
		}

		/// <summary>
		/// Allows for array access to the cell's values.
		/// </summary>
		public string this[int i] {
			get { return (string) this.cellValues[i]; }
		}
	}
}
