using System;
using System.IO;
using ValraDor.Xls.Biff;

namespace ValraDor.Xls.Biff.Records {
	internal class Font: Record {

		[Flags]
		public enum Option: ushort {
			Bold = 0x01,
			Italic = 0x02,
			Underline = 0x04,
			Strikethrough = 0x08
		}

		public enum Family: byte {
			None = 0x00,
			Roman = 0x01,
			Swiss = 0x02,
			Modern = 0x03,
			Script = 0x04,
			Decorative = 0x05
		}

		public enum CharSet: byte {
			Latin = 0x00,
			SystemDefault = 0x01,
			Symbol = 0x02,
			AppleRoman = 0x4D,
			Japanese = 0x80,
			KoreanHangul = 0x81,
			KoreanJohab = 0x82,
			ChineseSimp = 0x86,
			ChineseTrad = 0x88,
			Greek = 0xA1,
			Turkish = 0xA2,
			Vietnamese = 0xA3,
			Hebrew = 0xB1,
			Arabic = 0xB2,
			Baltic = 0xBA,
			Cyrillic = 0xCC,
			Thai = 0xDE,
			LatinII = 0xEE,
			OEMLatin = 0xFF
		}

		public enum Underline: byte {
			None = 0x00,
			Single = 0x01,
			Double = 0x02,
			SingleAcct = 0x21,
			DoubleAcct = 0x22
		}

		public enum Escapement: ushort {
			None = 0x00,
			Superscript = 0x01,
			Subscript = 0x02
		}

		public Font() {
		}
		/// <summary>
		/// The declared length of 26 is 14 bytes of fixed fields (five ushorts and four bytes) plus
		/// 12 for the name. Changing the name or any field means recomputing it, or the header
		/// length and the bytes written will disagree.
		/// </summary>
		public void Save(BinaryWriter output) {
			Save(output, Record.RecordType.Font, 2*13);
			// Height is in twentieths of a point, so 10*20 = 200 is a 10-point font. The weight of
			// 400 written below is normal, not bold.
			output.Write((ushort) ( 10*20)); // height
			output.Write((ushort) 0x00); // option
			output.Write((ushort) 0x7FFF); // color index
			output.Write((ushort) 400); // bold weight
			output.Write((ushort) 0x00); // escapement
			output.Write((byte) 0x00); // underline
			output.Write((byte) 0x00); // family
			output.Write((byte) 0x00); // charset
			output.Write((byte) 0x00); // reserved
			UnicodeString unicode = new UnicodeString("Arial");
			unicode.Save(output);
		}

		/// <summary>
		/// For Font Indexes 0-3 ValraDor saves the Font
		/// information.  Excel reserves Font Index 4 and
		/// ValraDor skips Index 4 (Font Index 0-3 are use
		/// by cell XFs, but we only need one Font, thus the 
		/// other Font indexes are skipped.)
		/// </summary>
		public static void SaveDefaults(BinaryWriter output) {
			// Each call appends four identical records, so calling it twice writes eight.
			for(int i = 0; i < 4; i++) {
				Font font = new Font();
				font.Save(output);
			}
		}

	}
}
