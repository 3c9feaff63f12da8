using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using ValraDor.Common;
using ValraDor.Xls.Biff;
using ValraDor.Xls.Biff.Records;
using ValraDor.Xlsx.Zip;

namespace ValraDor.Xlsx.OOXml.Read {
	/// <summary>
	/// Reads the visible worksheets of an Office Open XML (XLSX) package into their cell text.
	/// </summary>
	internal class Workbook : WorkbookBase {
		private const string MainNamespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
		private const string RelationshipNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
		private const string PackageNamespace = "http://schemas.openxmlformats.org/package/2006/relationships";
		private const string WorksheetType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet";
		private const string NotXlsx = "This is not a valid Excel 2007+ (XLSX) document.";

		private ZipFile package;
		/// <summary>
		/// The cell formats and date system, in the form that Formatter reads.
		/// </summary>
		private WorkbookGlobals globals = new WorkbookGlobals();
		private List<string> sharedStrings = new List<string>();

		public Workbook(Stream data) {
			try {
				package = new ZipFile(data);
			} catch(EndOfStreamException e) {
				throw new IOException(NotXlsx, e);
			}
			XmlDocument workbook = Load("xl/workbook.xml");
			if(workbook == null) {
				throw new IOException(NotXlsx);
			}
			XmlElement properties = workbook.DocumentElement["workbookPr", MainNamespace];
			if(properties != null) {
				string date1904 = properties.GetAttribute("date1904");
				globals.Use1904 = date1904 == "1" || date1904 == "true";
			}
			ReadStyles();
			XmlDocument strings = Load("xl/sharedStrings.xml");
			if(strings != null) {
				foreach(XmlElement item in strings.GetElementsByTagName("si", MainNamespace)) {
					sharedStrings.Add(StringText(item));
				}
			}

			// the worksheets' parts, by relationship id
			Dictionary<string, string> parts = new Dictionary<string, string>();
			foreach(XmlElement relationship in Load("xl/_rels/workbook.xml.rels").GetElementsByTagName("Relationship", PackageNamespace)) {
				if(relationship.GetAttribute("Type") == WorksheetType) {
					string target = relationship.GetAttribute("Target");
					parts[relationship.GetAttribute("Id")] = target.StartsWith("/") ? target.Substring(1) : "xl/" + target;
				}
			}
			// only read the visible sheets, which are worksheets
			List<XmlElement> visible = new List<XmlElement>();
			foreach(XmlElement sheet in workbook.GetElementsByTagName("sheet", MainNamespace)) {
				string state = sheet.GetAttribute("state");
				if(state != "hidden" && state != "veryHidden" && parts.ContainsKey(sheet.GetAttribute("id", RelationshipNamespace))) {
					visible.Add(sheet);
				}
			}
			Count = visible.Count;
			Sheets = new string[Count][,];
			SheetNames = new string[Count];
			for(int t = 0; t < Count; t++) {
				string name = visible[t].GetAttribute("name");
				SheetLookup[name] = t;
				SheetNames[t] = name;
				Sheets[t] = ReadSheet(Load(parts[visible[t].GetAttribute("id", RelationshipNamespace)]));
			}
		}

		/// <summary>
		/// Reads the number formats and the cell formats of xl/styles.xml into globals, as the BIFF Format and XF records are.
		/// </summary>
		private void ReadStyles() {
			XmlDocument styles = Load("xl/styles.xml");
			if(styles == null) {
				return;
			}
			foreach(XmlElement numFmt in styles.GetElementsByTagName("numFmt", MainNamespace)) {
				var format = new Format(int.Parse(numFmt.GetAttribute("numFmtId")), numFmt.GetAttribute("formatCode"));
				globals.Formats[format.FormatIndex] = format;
			}
			XmlElement cellXfs = styles.DocumentElement["cellXfs", MainNamespace];
			if(cellXfs != null) {
				foreach(XmlElement element in cellXfs.GetElementsByTagName("xf", MainNamespace)) {
					var xf = new XF();
					ushort.TryParse(element.GetAttribute("numFmtId"), out xf.FormatIndex);
					globals.XF.Add(xf);
				}
			}
		}

		/// <summary>
		/// Reads a worksheet's cells into their text by [row, column], every other cell string.Empty.
		/// </summary>
		private string[,] ReadSheet(XmlDocument sheet) {
			List<(int Row, int Column, string Text)> cells = new List<(int, int, string)>();
			int rows = 0;
			int columns = 0;
			int row = -1;
			foreach(XmlElement rowElement in sheet.GetElementsByTagName("row", MainNamespace)) {
				row = rowElement.HasAttribute("r") ? int.Parse(rowElement.GetAttribute("r")) - 1 : row + 1;
				int column = -1;
				foreach(XmlElement cell in rowElement.GetElementsByTagName("c", MainNamespace)) {
					column++;
					if(cell.HasAttribute("r")) {
						ReadReference(cell.GetAttribute("r"), ref row, ref column);
					}
					rows = Math.Max(rows, row + 1);
					columns = Math.Max(columns, column + 1);
					cells.Add((row, column, CellText(cell)));
				}
			}
			string[,] result = new string[rows, columns];
			for(int i = 0; i < rows; i++) {
				for(int j = 0; j < columns; j++) {
					result[i, j] = string.Empty;
				}
			}
			foreach(var cell in cells) {
				result[cell.Row, cell.Column] = cell.Text;
			}
			return result;
		}

		/// <summary>
		/// Reads the zero-based row and column of a cell reference such as "AB12".
		/// </summary>
		private static void ReadReference(string reference, ref int row, ref int column) {
			int i = 0;
			column = 0;
			for(; i < reference.Length && char.IsLetter(reference[i]); i++) {
				column = column * 26 + char.ToUpperInvariant(reference[i]) - 'A' + 1;
			}
			column--;
			row = int.Parse(reference.Substring(i)) - 1;
		}

		/// <summary>
		/// Returns a cell's text as the BIFF reader gives it for the same cell.
		/// </summary>
		private string CellText(XmlElement cell) {
			string type = cell.GetAttribute("t");
			if(type == "inlineStr") {
				return StringText(cell["is", MainNamespace]);
			}
			XmlElement value = cell["v", MainNamespace];
			if(value == null) {
				return string.Empty;
			}
			switch(type) {
			case "s":
				return sharedStrings[int.Parse(value.InnerText)];
			case "str":
				return value.InnerText.Replace("\n", "\r\n");
			case "b":
				return value.InnerText == "1" ? bool.TrueString : bool.FalseString;
			case "e":
				return value.InnerText;
			default:
				int xfIndex;
				int.TryParse(cell.GetAttribute("s"), out xfIndex);
				return Formatter.Format(double.Parse(value.InnerText, CultureInfo.InvariantCulture).ToString(), xfIndex, globals);
			}
		}

		/// <summary>
		/// Returns the text of a shared or inline string, its rich-text runs joined.
		/// </summary>
		private static string StringText(XmlElement item) {
			StringBuilder text = new StringBuilder();
			foreach(XmlNode node in item.ChildNodes) {
				if(node.LocalName == "t") {
					text.Append(node.InnerText);
				} else if(node.LocalName == "r") {
					text.Append(node["t", MainNamespace].InnerText);
				}
			}
			return text.ToString().Replace("\n", "\r\n");
		}

		/// <summary>
		/// Parses a part of the package, or returns null where the package has no such part.
		/// </summary>
		private XmlDocument Load(string name) {
			byte[] part = package[name];
			if(part == null) {
				return null;
			}
			XmlDocument document = new XmlDocument();
			document.Load(new MemoryStream(part));
			return document;
		}
	}
}
