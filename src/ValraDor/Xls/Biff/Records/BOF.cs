/*
 * Reads the BIFF version and substream type from a BOF record body, and writes a fixed BIFF8 BOF
 * when saving.
 */
using System;
using System.IO;
using ValraDor.Common;

namespace ValraDor.Xls.Biff.Records {
	internal class BOF: Record {
		private BiffVersion biffVersion;
		private SubstreamType type;

		public BOF():base() {}
		public BOF(byte[] data, int offset, int size):base(data, offset, size){
			// Both fields are little-endian 16-bit values; WorkbookGlobals treats any version
			// other than Biff8 as BIFF5.
			biffVersion=(BiffVersion)BitConverter.ToUInt16(data,offset);
			type=(SubstreamType)BitConverter.ToUInt16(data,offset+2);
		}

		public void Save(BinaryWriter output) {
			// The six writes below total 2+2+2+2+4+4 = 16 bytes, matching the 0x10 length given
			// here; the version written is always Biff8, whatever was read.
			Save(output, Record.RecordType.BOF, 0x10);
			output.Write((UInt16) BiffVersion.Biff8);
			output.Write( (UInt16)type);
			output.Write((ushort) 0x0D54);
			output.Write((ushort) 0x7CC);
			output.Write((uint) 0x81);
			output.Write((uint) 0);			
		}

		public enum BiffVersion: ushort {
			Biff5OrBiff7 = 0x500,
			Biff8 = 0x600
		}
		public enum SubstreamType: ushort {
			WorkbookGlobals = 0x5,
			VBModule = 0x6,
			Worksheet = 0x10,
			Chart = 0x20,
			MacroSheet = 0x40,
			WorkspaceFile = 0x100
		}

		public SubstreamType Type {
			get{return type;}
			set{type=value;}
		}

		public BiffVersion Version {
			get {return biffVersion;}
		}
	}
}
