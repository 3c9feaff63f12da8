using System;
using System.Text;

namespace ValraDor.Xls.Biff.Records {
	internal class CodePage: Record {
		/// <summary>
		/// Code page describes the text encoding used for all Biff data which is not Unicode encoded.
		/// </summary>
		private Encoding encoding;

		public CodePage(byte[] data, int offset, int size) : base(data, offset, size) {
			// GetEncoding throws for a code page the runtime does not provide, which stops the
			// globals from loading.
			encoding=Encoding.GetEncoding(BitConverter.ToUInt16(data,offset));
		}

		public Encoding Encoding {
			get{return encoding;}
		}
	}
}
