/*
 * Reads one sheet entry of the workbook globals: where the sheet's substream starts, its
 * visibility, its kind and its name.
 */
using System;
using System.IO;
using System.Text;
using ValraDor.Common;
using ValraDor.Xls.Biff;

namespace ValraDor.Xls.Biff.Records {
	internal class BoundSheet: Record {
		private int streamPos;
		private SheetType type;
		private VisibilitySetting visibility;
		private string name;

		public BoundSheet(byte[] data, int offset, int size, WorkbookGlobals globals) : base(data, offset, size) {
			// Body layout: 4-byte stream offset at 0, visibility at 4, sheet type at 5, name
			// character count at 6, name from 7.
			streamPos = BitConverter.ToInt32(data, offset);
			visibility = (VisibilitySetting) data[offset + 4];
			type = (SheetType) data[offset + 5];
			int length = data[offset + 6];
			//Biff5 uses an ANSI name, Biff8 uses a unicode name.
			if(globals.Version == WorkbookGlobals.BiffVersion.Biff8) {
				// In BIFF8 the name starts with an option byte that UnicodeString reads, and
				// length counts characters, not bytes.
				var unicodeName = new UnicodeString(data, offset + 7, length, globals);
				name = unicodeName.Value;
			} else {
				name = globals.Encoding.GetString(data, offset + 7, length);
			}
		}

		/// <summary>
		/// Other fields keep their defaults: stream position 0, Worksheet and Visible.
		/// </summary>
		public BoundSheet(string name) {
			this.name=name;
		}

		public void Save(BinaryWriter output) {
			Save(output, Record.RecordType.BoundSheet, 0);
		}

		public enum SheetType: byte {
			Worksheet = 0x00,
			Chart = 0x02,
			VBModule = 0x06
		}

		public enum VisibilitySetting: byte {
			Visible = 0x00,
			Hidden = 0x01,
			VeryHidden = 0x02
		}

		public int StreamPos {
			get{return streamPos;}
		}
		public SheetType Type {
			get{return type;}
		}
		public VisibilitySetting Visibility {
			get{return visibility;}
		}
		public string Name {
			get{return name;}
		}


	}
}
