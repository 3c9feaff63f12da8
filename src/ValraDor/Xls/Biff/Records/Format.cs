using System;
using System.Globalization;
using System.Text;

namespace ValraDor.Xls.Biff.Records {
	internal class Format: Record {
		public int FormatIndex = -1;
		public bool IsDate = false;
		public bool IsTime = false;

		public Format(byte[] data, int offset, int size, WorkbookGlobals globals):base(data, offset, size) {
			// XF records refer to the format by this index, and WorkbookGlobals keys Formats by
			// it.
			FormatIndex = BitConverter.ToUInt16(data, offset);
			string formatString;
			//Biff5 uses an ANSI name, Biff8 uses a unicode name.
			if(globals.Version == WorkbookGlobals.BiffVersion.Biff8) {
				// Biff8 has a 2-byte character count and then an option byte; older versions have
				// a 1-byte count and code-page text.
				int length = BitConverter.ToInt16(data, offset + 2);
				var unicodeString = new UnicodeString(data, offset + 4, length, globals);
				formatString = unicodeString.Value;
			} else {
				int length = data[offset + 2];
				formatString = globals.Encoding.GetString(data, offset + 3, length);
			} 
			ReadFormatString(formatString);
		}

		/// <summary>
		/// Constructor for a format that is not read from BIFF data, such as an XLSX numFmt.
		/// </summary>
		/// <param name="formatIndex">The index by which cell formats refer to this format.</param>
		/// <param name="formatString">The format code.</param>
		public Format(int formatIndex, string formatString) {
			FormatIndex = formatIndex;
			ReadFormatString(formatString);
		}

		/// <summary>
		/// Tells from the format code whether the format shows a date or a time.
		/// </summary>
		private void ReadFormatString(string formatString) {
			//MA/PM is ambiguous, remove ambiguity
			formatString = formatString.Replace("AM/PM", "", StringComparison.OrdinalIgnoreCase);
			// Lower case lets "MM" and "mm" match alike.
			formatString = formatString.ToLower(CultureInfo.InvariantCulture);
			//For the most part, the lexing of the format is not our responsiblity,
			//we only worry about dates/times, and those formats are unambiguous,
			//as long as we account for AM/PM.
			if(formatString.IndexOf("ss") > -1 || formatString.IndexOf("mm:") > -1 || formatString.IndexOf(":mm") > -1) {
				IsTime = true;
			}
			// Example: "h:mm AM/PM" becomes "h:mm " and sets only IsTime, while "d/m/yy h:mm" sets
			// both. Left in place, "am/pm" would match "m/" as a date.
			if(formatString.IndexOf("-mm") > -1 || formatString.IndexOf("mm-") > -1 || formatString.IndexOf("mmm") > -1 || formatString.IndexOf("m/") > -1 || formatString.IndexOf("/m") > -1 || formatString.IndexOf("yy") > -1) {
				IsDate = true;
			}
		}
	}
}
