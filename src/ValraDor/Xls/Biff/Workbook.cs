/*
 * Opens an OLE compound document, finds its workbook stream, parses the globals substream, then
 * parses each visible worksheet at the offset its BoundSheet gives, collecting cell text by sheet
 * name and index. Saving builds a globals substream listing the sheet names and stores it as the
 * Workbook stream.
 */
using System;
using System.IO;
using ValraDor.Common;
using ValraDor.Xls.Biff.Records;
using ValraDor.Xls.OLE;

namespace ValraDor.Xls.Biff {
	internal class Workbook: WorkbookBase {
		/// <summary>
		/// Cached en-US culture used for the case-insensitive stream name comparison.
		/// </summary>
		private static readonly System.Globalization.CultureInfo enUS = new System.Globalization.CultureInfo("en-US", false);

		public Workbook() {
		}

		public Workbook(Stream data) {
			// the book is stored as an OLE
			CompoundDocument excelFile = null;
			try {
				excelFile = CompoundDocument.Load(data);
			} catch(IOException e) {
				// Only the not-OLE2 message from the compound-document loader is rewrapped with an
				// Excel-specific one; other IOExceptions are rethrown unchanged.
				if(e.Message == "This is not a valid OLE2 compound document.") {
					throw new IOException("This is not a valid Excel 95 - Excel 2003 document.", e);
				} else {
					throw;
				}
			}
			// get the Book stream
			string bookStreamName = null;
			// Lookup order: the exact name Workbook, then Book, then any entry matching Workbook
			// ignoring case.
			if(excelFile.Contains("Workbook")) {
				bookStreamName = "Workbook";
			} else if(excelFile.Contains("Book")) {
				bookStreamName = "Book";
			} else {
				for(int i = 0; i < excelFile.Count; i++) {
					if(string.Compare(excelFile.GetName(i), "Workbook", true, enUS) == 0) {
						bookStreamName = excelFile.GetName(i);
						break;
					}
				}
			}
			if(bookStreamName == null) {
				throw new IOException("This is not a valid Excel file.");
			}
			byte[] bytes = ((StreamEntry) excelFile[bookStreamName]).Data;

			int pos = 0;
			var workbookGlobals = new WorkbookGlobals(bytes);
			pos += workbookGlobals.Size;

			// Counting first sizes the arrays, which hold visible worksheets only; charts, modules
			// and hidden sheets are left out.
			foreach(BoundSheet sheet in workbookGlobals.Sheets) {
				if(sheet.Visibility == BoundSheet.VisibilitySetting.Visible && sheet.Type == BoundSheet.SheetType.Worksheet) {
					Count++;
				}
			}

			// get the worksheets
			int sheetCount = workbookGlobals.Sheets.Count;
			Sheets = new string[Count][,];
			SheetNames = new string[Count];

			// t is the compacted index into Sheets and SheetNames, while sheetIndex runs over
			// every BoundSheet.
			int t = 0;
			for(int sheetIndex = 0; sheetIndex < sheetCount; sheetIndex++) {
				var boundSheet = workbookGlobals.Sheets[sheetIndex] as BoundSheet;
				// only read the visible sheets,
				// which are worksheets, no chart sheets, VBA modules or Excel 4 macrosheets
				if(boundSheet.Visibility == BoundSheet.VisibilitySetting.Visible && boundSheet.Type == BoundSheet.SheetType.Worksheet) {
					// StreamPos is used as an absolute offset into the stream, so the pos derived
					// from the globals size is replaced here.
					pos = boundSheet.StreamPos;
					var currentSheet = new Worksheet(bytes, pos, boundSheet, workbookGlobals);
					SheetLookup[boundSheet.Name] = t;
					SheetNames[t] = boundSheet.Name;
					Sheets[t] = currentSheet.Cells;
					t++;
				}
			}
		}

		public void Save(Stream output) {
			var excelGlobals = new WorkbookGlobals();
			byte[] fileBytes;
			using(MemoryStream fileData = new MemoryStream()) {
				// One BoundSheet per stored name, in index order, so the saved sheet order matches
				// SheetNames.
				for(int i = 0; i < Count; i++) {
					excelGlobals.Sheets.Add(new BoundSheet(SheetNames[i]));
				}

				excelGlobals.Save(fileData);

				fileBytes = fileData.ToArray();
			}

			StreamEntry bookStream = new StreamEntry(fileBytes);
			CompoundDocument fileCollection = new CompoundDocument();
			fileCollection["Workbook"] = bookStream;
			fileCollection.Save(output);
		}
	}
}
