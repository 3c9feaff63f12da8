using System;
namespace ValraDor.Xls.Biff.Cells {
	/// <summary>
	/// This class corresponds to the BIFF record type LabelSST -- a cell containing a
	/// reference to a string within the SST record.
	/// </summary>
	internal class LabelSST : FormattedCell {
		public int SSTIndex;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The byte array that contains the binary data.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="size">The size of the record.</param>
		public LabelSST(byte[] data, int offset, int size) : base(data, offset, size) {
			// The four bytes are read unsigned and then cast, so values above int.MaxValue become
			// negative indices into the SST strings.
			this.SSTIndex = (int) BitConverter.ToUInt32(data, offset+6);
		}
	}
}
