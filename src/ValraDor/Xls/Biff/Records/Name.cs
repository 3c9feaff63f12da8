using System;
using System.Text;
using ValraDor.Xls.Biff.PTGs;
namespace ValraDor.Xls.Biff.Records {
	/// <summary>
	/// This class corresponds to BIFF record type Name in the documentation for the XLS file format.
	/// </summary>
	internal class Name : Record {
		[Flags]
		private enum NameOption : ushort {
			Hidden  = 0x0001,
			Func    = 0x0002,
			VBasic  = 0x0004,
			Macro   = 0x0008,
			Complex = 0x0010,
			Binary  = 0x1000
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The byte array that contains the binary data.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="size">The size of the record.</param>
		/// <param name="globals">The WorkbookGlobals for the current workbook.</param>
		public Name(byte[] data, int offset, int size, WorkbookGlobals globals) : base(data, offset, size) {
			NameOption flags = (NameOption) BitConverter.ToUInt16(data, offset);
			byte stringLength = data[offset+3];
			ushort binaryDataLength = BitConverter.ToUInt16(data, offset+4);
			// The index is 1-based; 0 is kept, so 0 and 1 both yield 0.
			ushort sheetNameIndex = BitConverter.ToUInt16(data, offset+8);
			if (sheetNameIndex != 0) {
				sheetNameIndex--;
			}

			// Skips the fixed 14-byte header to reach the name string.
			offset += 14;
			string nameString = "";
			// In Biff8 the name carries an option byte, so Size, not stringLength, gives the
			// number of bytes to skip.
			if (globals.Version == WorkbookGlobals.BiffVersion.Biff8) {
				UnicodeString name = new UnicodeString(data, offset, stringLength, globals);
				nameString = name.Value;
				offset += name.Size;
			}
			else {
				nameString = Encoding.ASCII.GetString(data, offset, stringLength);
				offset += stringLength;
			}

			// The formula follows the name; only one that starts with a 3D area reference is
			// parsed.
			if (data[offset] == (byte) PTG.PTGType.ptgArea3d) {
				new PTGArea3d(data, offset+1, globals);
			}
		}
	}
}
