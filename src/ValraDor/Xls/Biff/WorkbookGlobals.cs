/*
 * Parses the globals substream record by record through EOF, keeping the version, encoding,
 * sheets, shared strings, XF and Format records and the 1904 flag, and writes a minimal globals
 * substream.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using ValraDor.Xls.Biff.Records;

namespace ValraDor.Xls.Biff {
	internal class WorkbookGlobals {
		/// <summary>
		/// Total bytes of the substream read, headers included; Workbook reads it after
		/// construction.
		/// </summary>
		public int Size = 0;
		/// <summary>
		/// Gets or sets the shared string table (SST).
		/// </summary>
		public SST SST = null;
		/// <summary>
		/// Biff5 to BIFF8
		/// </summary>
		public BiffVersion Version = BiffVersion.Biff8;
		/// <summary>
		/// A list of all the sheets
		/// </summary>
		public ArrayList Sheets = new ArrayList();
		/// <summary>
		/// System.Text.Encoding used for all Biff data which is not Unicode encoded.
		/// </summary>
		public Encoding Encoding = Encoding.GetEncoding(1252);
		/// <summary>
		/// List of cell formatting descriptors
		/// </summary>
		public ArrayList XF = new ArrayList();
		/// <summary>
		/// Format records keyed by FormatIndex; a repeated index keeps the last one read.
		/// </summary>
		public Hashtable Formats = new Hashtable();
		public bool Use1904;

		public enum BiffVersion {
			Biff5,
			Biff7,
			Biff8
		}

		public WorkbookGlobals() {
		}

		public WorkbookGlobals(byte[] data) {
			int pos = 0;
			Record.RecordType type;
			do {
				type = (Record.RecordType) BitConverter.ToUInt16(data, pos);
				pos += 2;
				int length = BitConverter.ToUInt16(data, pos);
				pos += 2;
				// Each record is a 2-byte type, a 2-byte length and its body; Size counts all
				// three, so a 16-byte BOF adds 20.
				Size += length + 4;
				switch(type) {
				case Record.RecordType.BOF:
					// detect the Biff version
					var bof = new BOF(data, pos, length);
					// Any version other than Biff8 is taken as Biff5; Biff7 is never set here.
					if(bof.Version == BOF.BiffVersion.Biff8) {
						Version = BiffVersion.Biff8;
					} else {
						Version = BiffVersion.Biff5;
					}
					break;
				case Record.RecordType.BoundSheet:
					// BoundSheet and Format read Version and Encoding at construction, so only BOF
					// and CodePage records before them apply.
					var sheet = new BoundSheet(data, pos, length, this);
					Sheets.Add(sheet);
					break;
				case Record.RecordType.CodePage:
					var codePage = new CodePage(data, pos, length);
					Encoding = codePage.Encoding;
					break;
				case Record.RecordType.SST:
					SST = new SST(data, pos, length);
					// Continue records following the SST hold the rest of its string data.
					type = (Record.RecordType) BitConverter.ToUInt16(data, pos + length);
					while(type == Record.RecordType.Continue) {
						pos += length;
						pos += 2;
						length = BitConverter.ToUInt16(data, pos);
						pos += 2;
						Size += length + 4;

						var cont = new Continue(data, pos, length);
						SST.Append(cont);
						type = (Record.RecordType) BitConverter.ToUInt16(data, pos + length);
					}
					// Strings are read only after every Continue body has been appended.
					SST.ReadStrings(this);
					break;
				case Record.RecordType.Use1904:
					Use1904 rec = new Use1904(data, pos, length);
					Use1904 = rec.Value;
					break;
				case Record.RecordType.XF:
					var xf = new XF(data, pos, length);
					XF.Add(xf);
					break;
				case Record.RecordType.Format:
					var format = new Format(data, pos, length, this);
					Formats[format.FormatIndex] = format;
					break;
				}
				pos += length;
			} while(type != Record.RecordType.EOF);
		}

		public void Save(Stream output) {
			var writer = new BinaryWriter(output);
			var bof = new BOF();
			bof.Type = BOF.SubstreamType.WorkbookGlobals;
			// Write order: BOF, Window1, four fonts, default XFs, Style, the BoundSheets, then
			// EOF.
			bof.Save(writer);
			var window = new Window1();
			window.Save(writer);
			Font.SaveDefaults(writer);
			Records.XF.SaveDefaults(writer);
			Style style = new Style();
			style.Save(writer);
			foreach(object obj in Sheets) {
				((BoundSheet) obj).Save(writer);
			}
			var eof = new EOF();
			eof.Save(writer);
		}
	}
}
