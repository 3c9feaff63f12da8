namespace ValraDor.Xls.OLE
{
	/// <summary>
	/// Представляет документ, который можно хранить в экземпляре документа OLE
	/// </summary>
	internal class StreamEntry : DirectoryEntry
	{
		/// <summary>
		/// Содержит в себе данные OLE-документа
		/// </summary>
		byte[] data;

		/// <summary>
		/// Создает новый экземпляр класса
		/// </summary>
		/// <param name="data">Данные документа OLE</param>
		public StreamEntry(byte[] data)
			: base(EntryType.Stream)
		{
			// The array is kept by reference, not copied, so later changes by the caller show
			// through Data.
			this.data = data;
		}

		/// <summary>
		/// Данные OLE-документа
		/// </summary>
		public byte[] Data
		{
			get { return data; }
		}
	}
}
