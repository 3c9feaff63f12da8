/*
 * Decodes a BIFF string from its option byte and optional headers, counting in Size the bytes it
 * spans, and writes strings as 16-bit text.
 */
using System;
using System.IO;
using System.Text;

namespace ValraDor.Xls.Biff {
	internal class UnicodeString {
		private static readonly Encoding ANSI = Encoding.GetEncoding(1252);
		public string Value;
		public int Size;

		[Flags]
		private enum Option: byte {
			None = 0x00,
			HighByte = 0x01,
			ExtendedFormat = 0x04,
			RichText = 0x08
		}

		public UnicodeString(byte[] data, int offset, int length, WorkbookGlobals globals) {
			int start = offset;
			// unpack Option
			Option option = (Option) data[offset];
			offset++;
			// unpack the rich text formats
			int runs = 0;
			// Header order: option byte, RichText run count, ExtendedFormat Asian size, then the
			// characters.
			if((option & Option.RichText) == Option.RichText) {
				runs = BitConverter.ToUInt16(data, offset);
				offset += 2;
			}
			// unpack size of asian rich text info

			int asianSize = 0;
			if((option & Option.ExtendedFormat) == Option.ExtendedFormat) {
				asianSize = BitConverter.ToInt32(data, offset);
				offset += 4;
			}
			// unpack the value
			if((option & Option.HighByte) == Option.HighByte) {
				// 2 byte characters
				Value = Encoding.Unicode.GetString(data, offset, length * 2);
				offset += length * 2;
			}
			else {
				// 1 byte characters
				Value = ANSI.GetString(data, offset, length);
				offset += length;
			}
			// skip the rich text formatting information
			if(globals.Version == WorkbookGlobals.BiffVersion.Biff8) {
				// Runs take 4 bytes each in BIFF8 and 2 otherwise; they and the Asian block are
				// skipped, only counted into Size.
				offset += runs * 4;
			}
			else {
				offset += runs * 2;
			}
			offset += asianSize;
			// Example: five 2-byte characters and no flags give 1 + 10 = 11 bytes.
			Size = offset - start;
		}

		public UnicodeString(string value) {
			this.Value = value; 
		}

		public void Save(BinaryWriter output) {
			// The length is cast to one byte, so a string over 255 characters wraps the stored
			// count.
			output.Write((byte) Value.Length);
			output.Write((byte) Option.HighByte);
			output.Write(Encoding.Unicode.GetBytes( Value));
		}

	}
}
