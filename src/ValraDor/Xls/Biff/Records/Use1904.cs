namespace ValraDor.Xls.Biff.Records {
	/// <summary>
	/// This class corresponds to BIFF record type 1904 in the documentation for the XLS file format.
	/// </summary>
	internal class Use1904 : Record {
		/// <summary>
		/// This is false unless the record's first byte is exactly 1.
		/// </summary>
		private bool use1904;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="data">The byte array that contains the binary data.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="size">The size of the record.</param>
		public Use1904(byte[] data, int offset, int size) : base(data, offset, size) {
			// Only a byte of exactly 1 turns on the 1904 date system; zero and any other value
			// leave it off.
			if (data[offset] == 1) {
				this.use1904 = true;
			}
			else {
				this.use1904 = false;
			}
		}

		/// <summary>
		/// Property that returns whether to use the 1904 time system.
		/// </summary>
		public bool Value{
			get { return this.use1904; }
		}
	}
}
