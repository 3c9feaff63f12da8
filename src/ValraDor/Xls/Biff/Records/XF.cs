using System;
using System.IO;

namespace ValraDor.Xls.Biff.Records {
	/// <summary>
	/// This class corresponds to BIFF record type XF in the documentation for the XLS file format.
	/// </summary>
	internal class XF : Record {
		public ushort FormatIndex;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public XF() : base() {
			
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The byte array that contains the binary data.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="size">The size of the record.</param>
		public XF(byte[] data, int offset, int size) : base(data, offset, size) {
			// Only the 16-bit format index at offset 2 is kept, and the rest of the record is not
			// read.
			this.FormatIndex = BitConverter.ToUInt16(data, offset+2);
		}

		/// <summary>
		/// Saves this record to a BIFF file.
		/// </summary>
		/// <param name="output">The output stream to which to write.</param>
		public void Save(BinaryWriter output) {
			// The length passed is zero, so no XF body follows from this method.
			Save(output, RecordType.XF, 0);
		}

		/// <summary>
		/// Writes the default XF values out to the specified BIFF stream.
		/// </summary>
		/// <param name="output">The output stream to which the XFs should be written.</param>
		public static void SaveDefaults(BinaryWriter output) {
			// Exactly one XF is written, built by the default constructor, so its FormatIndex
			// stays zero.
			XF xf = new XF();
			xf.Save(output);
		}
	}
}
