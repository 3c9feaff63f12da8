using System;

namespace ValraDor.Xls.OLE
{
	/// <summary>
	/// Базовый класс для документов OLE
	/// </summary>
	internal abstract class DirectoryEntry
	{
		/// <summary>
		/// Тип записи
		/// </summary>
		public enum EntryType
		{
			Stream,
			Storage
		}
		EntryType type;

		/// <summary>
		/// Subclasses fix the type at construction, and it never changes afterward.
		/// </summary>
		protected DirectoryEntry(EntryType type)
		{
			this.type = type;
		}

		/// <summary>
		/// Возвращает тип записи
		/// </summary>
		public EntryType Type
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get
			{
				return type;
			}
		}
	}
}
