using System;
using System.IO;

namespace ValraDor.Xls.Biff.Records {
	/// <summary>
	/// This class corresponds to BIFF record type Window1 in the documentation for the XLS file format.
	/// </summary>
	internal class Window1 : Record {
		[Flags]
		private enum DisplayOption : ushort {
			Hidden      = 0x0001,
			Iconic      = 0x0002,
			HorizScroll = 0x0008,
			VertScroll  = 0x0010,
			DispTabs    = 0x0020
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Window1() : base() { }

		/// <summary>
		/// Saves this record to a BIFF file.
		/// </summary>
		/// <param name="output">The output stream to which to write.</param>
		public void Save(BinaryWriter output) {
			// The 18 must match the nine 16-bit values written below, so adding or removing a
			// field means changing it.
			Save(output, RecordType.Window1, 18);
	
			output.Write((ushort) 0x0078);	// XPos
			output.Write((ushort) 0x0078);	// YPos
			output.Write((ushort) 0x3B1F);	// Width
			output.Write((ushort) 0x2454);	// Height
			// Hidden and Iconic are left out, so the window shows normally with both scroll bars
			// and sheet tabs.
			output.Write((ushort) (DisplayOption.HorizScroll | DisplayOption.VertScroll | DisplayOption.DispTabs));
			output.Write((ushort) 0x0000);	// Active Sheet
			output.Write((ushort) 0x0000);	// First Visible Tab
			output.Write((ushort) 0x0001);	// Tabs Selected
			output.Write((ushort) 0x0258);	// Ratio of tabs to horiz scroll bar * 1000
		}
	}
}
