using System.Collections.Generic;

namespace ValraDor.Common {
	/// <summary>
	/// The cell text of a workbook's visible worksheets, as a workbook parser fills it.
	/// </summary>
	internal abstract class WorkbookBase {
		/// <summary>
		/// The number of visible worksheets.
		/// </summary>
		public int Count;
		/// <summary>
		/// Each worksheet's cell text by [row, column].
		/// </summary>
		public string[][,] Sheets;
		/// <summary>
		/// Each worksheet's name.
		/// </summary>
		public string[] SheetNames;
		/// <summary>
		/// The index of each worksheet by its name.
		/// </summary>
		public Dictionary<string, int> SheetLookup = new Dictionary<string, int>();
	}
}
