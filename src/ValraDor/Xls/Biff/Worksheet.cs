using System;
using ValraDor.Xls.Biff.Cells;
using ValraDor.Xls.Biff.Records;

namespace ValraDor.Xls.Biff {
	/// <summary>
	/// Builds a grid of cell text from one worksheet substream, starting at offset and stopping
	/// after the first EOF record that is not inside a skipped substream.
	/// </summary>
	internal class Worksheet {
		int size = 0;
		public string[,] Cells;
		public Worksheet(byte[] data, int offset, BoundSheet sheet, WorkbookGlobals globals) {
			Record.RecordType type;
			bool readMore = true;
			do {
				// Each record is a two-byte type and a two-byte body length, followed by the body.
				// Size counts header and body together so the caller can step past the whole
				// substream.
				type = (Record.RecordType) BitConverter.ToUInt16(data, offset);
				offset += 2;
				int length = BitConverter.ToUInt16(data, offset);
				offset += 2;
				size += length + 4;
				switch(type) {
				case Record.RecordType.Dimensions:
					var dim = new Dimensions(data, offset, length, globals);
					// The grid is sized from the Dimensions record. Cell records outside it grow
					// the grid through VerifySize.
					Cells = new string[dim.FirstUnusedRow, dim.FirstUnusedColumn];
					int rows = dim.FirstUnusedRow;
					int cols = dim.FirstUnusedColumn;
					//I'm not sure that the cells spaces in the Excel file that weren't saved
					//with a specific record are guaranteed to be empty.  So I went
					//and initialized all cells.
					for(int row = 0; row < rows; row++) {
						for(int col = 0; col < cols; col++) {
							Cells[row, col] = string.Empty;
						}
					}
					break;
				case Record.RecordType.Number:
					var number = new Number(data, offset, length, globals);
					VerifySize(number.Row, number.Column);
					Cells[number.Row, number.Column] = number.Value;
					break;
				case Record.RecordType.Label:
					var label = new Label(data, offset, length, globals);
					VerifySize(label.Row, label.Column);
					Cells[label.Row, label.Column] = label.Value;
					break;
				case Record.RecordType.RString:
					var rstring = new RString(data, offset, length, globals);
					VerifySize(rstring.Row, rstring.Column);
					Cells[rstring.Row, rstring.Column] = rstring.Value;
					break;
				case Record.RecordType.LabelSST:
					var labelSST = new LabelSST(data, offset, length);
					VerifySize(labelSST.Row, labelSST.Column);
					Cells[labelSST.Row, labelSST.Column] = globals.SST.Strings[labelSST.SSTIndex];
					break;
				case Record.RecordType.RK:
					var rk = new RK(data, offset, length, globals);
					VerifySize(rk.Row, rk.Column);
					Cells[rk.Row, rk.Column] = rk.Value;
					break;
				case Record.RecordType.MulRK:
					var mulrk = new MulRK(data, offset, length, globals);
					// A MulRK record fills Count adjacent cells of one row, so only its last
					// column needs checking before the loop.
					VerifySize(mulrk.Row, mulrk.Column + mulrk.Count - 1);
					for(int i = 0; i < mulrk.Count; i++) {
						Cells[mulrk.Row, mulrk.Column + i] = mulrk[i];
					}
					break;
				case Record.RecordType.Formula:
					var formula = new Formula(data, offset, length, globals);
					VerifySize(formula.Row, formula.Column);
					if(formula.Type == Formula.ValueType.String) {
						/* If the formular has a string output then the next recrod will be a 
						   Record.RecordType.String record, but ALSO the record may be preceded
						   by a Record.RecordType.Shrfmla or an Record.RecordType.Array
						*/
						offset += length;
						// Records between the formula and its String record are skipped but still
						// added to size. After the loop, length holds the String body length,
						// which the step after the switch skips.
						type = (Record.RecordType) BitConverter.ToUInt16(data, offset);
						/* this loop deals with the situation of having both an array or shared formula and a string. */
						while(type!=Record.RecordType.String) {
							offset += 2;
							length = BitConverter.ToUInt16(data, offset);
							offset += 2;
							size += length + 4;
							offset += length;
							type = (Record.RecordType)BitConverter.ToUInt16(data, offset);
						}
						offset += 2;
						length = BitConverter.ToUInt16(data, offset);
						offset += 2;
						size += length + 4;
						var str = new Records.String(data, offset, length, globals);
						Cells[formula.Row, formula.Column] = str.Value;
					}
					else {
						Cells[formula.Row, formula.Column] = formula.Value;
					}
					break;
				case Record.RecordType.BoolErr:
					var boolErr = new BoolErr(data, offset, length);
					VerifySize(boolErr.Row, boolErr.Column);
					Cells[boolErr.Row, boolErr.Column] = boolErr.Value;
					break;
				case Record.RecordType.BOF:
					var bof = new BOF(data, offset, length);
					// we ignore any substreams that are not worksheets (like charts)
					if(bof.Type != BOF.SubstreamType.Worksheet) {
						// these are all the records we don't want to read on the substream
						do {
							// Every record of a non-worksheet substream is skipped, up to and
							// including its EOF. Because that EOF is consumed here, readMore stays
							// true and reading continues after the substream.
							offset += length;
							type = (Record.RecordType) BitConverter.ToUInt16(data, offset);
							offset += 2;
							length = BitConverter.ToUInt16(data, offset);
							offset += 2;
							size += length+4;
						} while (type != Record.RecordType.EOF);
					}
					break;
				case Record.RecordType.EOF:
					readMore = false;
					break;
				}
				// Skips the body of the last record whose header was read, which is not always the
				// record that opened this pass.
				offset += length;
			} while(readMore);
		}

		/// <summary>
		/// Grows the grid so (row, column) fits, keeping existing values and filling every new cell
		/// with an empty string. It never shrinks.
		/// </summary>
		private void VerifySize(int row, int column) {
			int oldRows = Cells.GetLength(0);
			int oldCols = Cells.GetLength(1);

			if(row > oldRows - 1 || column > oldCols - 1) {

				int newRows = Math.Max(row + 1, oldRows);
				int newCols = Math.Max(column + 1, oldCols);

				string[,] oldCells = Cells;
				Cells = new string[newRows, newCols];

				for(int i = 0; i < oldRows; i++) {
					// Array.Copy treats the 2-D array as flat row-major storage, so each old row
					// is copied to where that row starts in the wider array. For example, when a
					// 2x3 grid grows to 2x5, row 1 moves from flat index 3 to flat index 5.
					Array.Copy(oldCells, i * oldCols, Cells, i * newCols, oldCols);
					for(int j = oldCols; j < newCols; j++) {
						Cells[i, j] = string.Empty;
					}
				}
				for(int i = oldRows; i < newRows; i++) {
					for(int j = 0; j < newCols; j++) {
						Cells[i, j] = string.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Bytes consumed, including the 4-byte header of every record read or skipped.
		/// </summary>
		public int Size {
			get {
				return size;
			}
		}
	}
}
