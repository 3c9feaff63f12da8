/*
 * Holds one Continue record body, which WorkbookGlobals appends to the preceding SST.
 */
using ValraDor.Xls.Biff;

namespace ValraDor.Xls.Biff.Records {
	internal class Continue: Record {

		public Continue(byte[] data, int offset, int size) : base(data, offset, size) {
		}
	}
}
