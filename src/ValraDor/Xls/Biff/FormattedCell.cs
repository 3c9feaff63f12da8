using System;

namespace ValraDor.Xls.Biff
{
	/// <summary>
	/// Содержит данные об ячейке документа, которые описывают ее отображение
	/// </summary>
	internal class FormattedCell : Cell
	{
		public ushort XFIndex;

		/// <summary>
		/// Создает новый экземпляр класса
		/// </summary>
		/// <param name="data">Данные, полученные при чтении файла документа</param>
		/// <param name="offset">Смещение данных документа в указанном массиве</param>
		/// <param name="size">Длинна данных документа</param>
		public FormattedCell(byte[] data, int offset, int size)
			:base(data, offset, size)
		{
			// The XF index follows row and column at byte 4, so the data needs at least six bytes
			// from offset.
			XFIndex = BitConverter.ToUInt16(data, offset + 4);
		}
	}
}
