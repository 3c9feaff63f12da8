using System;
using System.Collections;
using System.Text;
namespace ValraDor.Xls.Biff.Records {
	/// <summary>
	/// This class corresponds to BIFF record type SST in the documentation of the XLS file format.
	/// </summary>
	internal class SST : Record {
		private ArrayList continues = new ArrayList();
		private static readonly Encoding ANSI = Encoding.GetEncoding(1252);
		private int count;
		public string[] Strings;

		[Flags]
		private enum Option : byte {
			None    = 0,
			HighByte   = 0x01,
			ExtendedFormat = 0x04,
			RichText    = 0x08
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The byte array that contains the binary data.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="size">The size of the record.</param>
		public SST(byte[] data, int offset, int size) : base(data, offset, size) {
			// This count sizes Strings, and ReadStrings fills exactly that many entries in order.
			this.count = BitConverter.ToInt32(data, offset+4);
			this.Strings = new string[count];
		}

		/// <summary>
		/// This method appends another record to this one. This is used for SST records when Continue records exist.
		/// </summary>
		/// <param name="cont">The record to add to the end of this record.</param>
		public void Append(Continue cont) {
			// Continue records must be appended in file order, because ReadStrings consumes them
			// by increasing index.
			continues.Add(cont);
		}	

		/// <summary>
		/// This method reads the strings out of the SST record.
		/// </summary>
		/// <param name="globals">The WorkbookGlobals for the current workbook.</param>
		public void ReadStrings(WorkbookGlobals globals) {
			// Strings start eight bytes past the record start and end at Offset+Size; for example,
			// Offset 100 and Size 50 give 108 to 150.
			int offset = this.Offset+8;
			int recordEnd = offset + this.Size-8;
			int contIndex = -1;
			Continue cont;
			string nextString = null;
			int next = 0;

			for (int i=0; i<count; i++) {
				// A string header is never split: reaching recordEnd exactly moves to the next
				// Continue before the header is read.
				if (offset == recordEnd) {
					cont = continues[++contIndex] as Continue;
					recordEnd = cont.Offset + cont.Size;
					offset = cont.Offset;
				}
				int stringLength = BitConverter.ToInt16(data, offset);
				Option options = (Option) data[offset+2];
				offset += 3;

				int stringFormattingRuns = 0;
				if ((options & Option.RichText) == Option.RichText) {
					stringFormattingRuns = BitConverter.ToUInt16(data, offset);
					offset += 2;
				}

				int extendedRichData = 0;
				if ((options & Option.ExtendedFormat) == Option.ExtendedFormat) {
					extendedRichData = BitConverter.ToInt32(data, offset);
					offset += 4;
				}

				nextString = "";

				while (stringLength > 0) {
					if ((options & Option.HighByte) == Option.HighByte) {
						// Characters and bytes differ for 16-bit text: 5 characters need 10 bytes,
						// so if 6 remain, 3 are read and 2 carry over.
						int dataToUse = Math.Min(stringLength*2, recordEnd-offset);
						nextString += Encoding.Unicode.GetString(data, offset, dataToUse);
						offset += dataToUse;
						stringLength -= dataToUse/2;
					}
					else {
						int dataToUse = Math.Min(stringLength, recordEnd-offset);
						nextString += ANSI.GetString(data, offset, dataToUse);
						offset += dataToUse;
						stringLength -= dataToUse;
					}
					if (stringLength > 0) {
						cont = continues[++contIndex] as Continue;
						recordEnd = cont.Offset + cont.Size;
						offset = cont.Offset;

						// Each Continue begins with its own option byte; HighByte is cleared and
						// then the whole new byte is ORed in.
						options = (Option) (((byte) options) & 0xFE | data[offset++]);
					}
				}
				Strings[next++] = nextString;

				// Formatting runs are skipped at 4 bytes each in BIFF8 and 2 otherwise, and a
				// switch to the next Continue happens only between runs.
				if (stringFormattingRuns > 0) {
					if (globals.Version == WorkbookGlobals.BiffVersion.Biff8) {
						for (int j=0; j<stringFormattingRuns; j++) {
							if (offset == recordEnd) {
								cont = continues[++contIndex] as Continue;
								recordEnd = cont.Offset + cont.Size;
								offset = cont.Offset;
							}
							offset += 4;
						}
					}
					else {
						for (int j=0; j<stringFormattingRuns; j++) {
							if (offset == recordEnd) {
								cont = continues[++contIndex] as Continue;
								recordEnd = cont.Offset + cont.Size;
								offset = cont.Offset;
							}
							offset += 2;
						}						
					}
				}

				// Extended data may cross into one Continue, so the part left in the current
				// record is subtracted before the jump.
				if (offset+extendedRichData > recordEnd) {
					extendedRichData -= (recordEnd-offset);
					cont = continues[++contIndex] as Continue;
					recordEnd = cont.Offset + cont.Size;
					offset = cont.Offset;
				}
				offset += extendedRichData;
			}

			// Line feeds become CRLF only after all count slots are filled.
			for (int i=0; i<Strings.Length; i++) {
				string nextstring = Strings[i];
				if (nextstring.IndexOf('\n') > -1) {
					Strings[i] = nextstring.Replace("\n", "\r\n");
				}
			}
		}
	}
}
