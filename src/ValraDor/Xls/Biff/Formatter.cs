/*
 * Turns a cell's numeric serial into date or time text when its XF record points at a built-in or
 * custom date or time format, otherwise returning the text unchanged. Serials in the 1900 system
 * are first rebased, so that every branch can add days to 1 January 1904. Any exception, such as
 * unparsable text or a missing XF entry, is swallowed, and the value as it stood at that moment is
 * returned.
 */
using System;

namespace ValraDor.Xls.Biff
{
	internal class Formatter {
		/// <summary>
		/// Days from 30 December 1899 to 1 January 1904, which is 1462; subtracting it moves a
		/// 1900-system serial onto the 1904 epoch.
		/// </summary>
		private static readonly int dayDiff = (int)(new DateTime(1904, 1, 1) - new DateTime(1899, 12, 30)).TotalDays;
		private static readonly DateTime Date1904 = new DateTime(1904, 1, 1);

		public static string Format(string cellValue, int xfIndex, WorkbookGlobals globals) {
			try {
				int formatIndex = (globals.XF[xfIndex] as Records.XF).FormatIndex;
				Records.Format format = globals.Formats[formatIndex] as Records.Format;

				if (!globals.Use1904) {
					if (formatIndex == 14 ||
						formatIndex == 15 ||
						formatIndex == 16 ||
						formatIndex == 17 ||
						formatIndex == 22 ||
						formatIndex == 27 ||
						formatIndex == 28 ||
						formatIndex == 29 ||
						formatIndex == 30 ||
						formatIndex == 31 ||
						formatIndex == 34 ||
						formatIndex == 35 ||
						formatIndex == 36 ||
						formatIndex == 50 ||
						formatIndex == 51 ||
						formatIndex == 52 ||
						formatIndex == 53 ||
						formatIndex == 54 ||
						formatIndex == 55 ||
						formatIndex == 56 ||
						formatIndex == 57 ||
						formatIndex == 58 ||
						(format != null && format.IsDate)
					) {
						double val = double.Parse(cellValue);
						// Serials below 61 get one extra day before rebasing. For example, 45000
						// becomes 45000 − 1462 = 43538, and adding that to 1904-01-01 gives the
						// same day as 45000 added to 1899-12-30.
						if (val < 61) {
							val += 1.0;
						}
						val -= dayDiff;
						cellValue = val.ToString();
					}
				}

				// This test must come before the date-only branch, because that branch's IsDate
				// check would also match custom formats that carry a time.
				if (formatIndex == 22 || (format != null && format.IsDate && format.IsTime)) {
					double val = double.Parse(cellValue);
					DateTime date = Date1904;
					date = date.AddMilliseconds(Math.Round(val * 86400000));
					cellValue = date.ToString();
				} else if (
					formatIndex == 14 ||
					formatIndex == 15 ||
					formatIndex == 16 ||
					formatIndex == 17 ||
					formatIndex == 27 ||
					formatIndex == 28 ||
					formatIndex == 29 ||
					formatIndex == 30 ||
					formatIndex == 31 ||
					formatIndex == 34 ||
					formatIndex == 35 ||
					formatIndex == 36 ||
					formatIndex == 50 ||
					formatIndex == 51 ||
					formatIndex == 52 ||
					formatIndex == 53 ||
					formatIndex == 54 ||
					formatIndex == 55 ||
					formatIndex == 56 ||
					formatIndex == 57 ||
					formatIndex == 58 ||
					(format != null && format.IsDate)
				) {
					double val = double.Parse(cellValue);
					DateTime date = Date1904;
					date = date.AddMilliseconds(Math.Round(val * 86400000));
					cellValue = date.ToShortDateString();
				} else if (
					formatIndex == 18 ||
					formatIndex == 19 ||
					formatIndex == 20 ||
					formatIndex == 21 ||
					formatIndex == 32 ||
					formatIndex == 33 ||
					formatIndex == 45 ||
					formatIndex == 46 ||
					formatIndex == 47 ||
					(format != null && format.IsTime)
				) {
					// Time-only formats skip rebasing, since shifting by whole days leaves the
					// time of day unchanged.
					double val = double.Parse(cellValue);
					DateTime date = Date1904;
					date = date.AddMilliseconds(Math.Round(val * 86400000));
					cellValue = date.ToLongTimeString();
				}
			} catch {
				// swallow
			}
			return cellValue;
		}
	}
}
