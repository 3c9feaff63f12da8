/*
 * Reads a cell record's position: Row from the two bytes at offset, Column from the next two.
 */
using System;

namespace ValraDor.Xls.Biff
{
	internal class Cell : Record
	{
		public int Row;
		public int Column;

		public Cell(byte[] data, int offset, int size)
			:base(data, offset, size)
		{
			Row = BitConverter.ToUInt16(data, offset);
			Column = BitConverter.ToUInt16(data, offset + 2);
		}
	}
}
