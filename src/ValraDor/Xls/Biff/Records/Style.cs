using System.IO;

namespace ValraDor.Xls.Biff.Records {
	/// <summary>
	/// This class corresponds to BIFF record type Style in the documentation for the XLS file format.
	/// </summary>
	internal class Style : Record {
		/// <summary>
		/// Constructor.
		/// </summary>
		public Style() : base() { }

		/// <summary>
		/// Saves this record to a BIFF file.
		/// </summary>
		/// <param name="output">The output stream to which to write.</param>
		public void Save(BinaryWriter output) {
			// The length passed is zero, and this method writes nothing after the call.
			Save(output, RecordType.Style, 0);
		}
	}
}
