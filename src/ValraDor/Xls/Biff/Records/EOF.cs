/*
 * Writes an empty EOF record, closing the saved globals substream.
 */
using System.IO;

namespace ValraDor.Xls.Biff.Records {
	internal class EOF: Record {

		public EOF() {
		}

		public void Save(BinaryWriter output) {
			Save(output, Record.RecordType.EOF, 0);
		}
	}
}
