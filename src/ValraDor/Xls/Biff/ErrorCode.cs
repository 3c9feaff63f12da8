/*
 * Maps a one-byte cell error code to Excel's error text, for example 0x07 to "#DIV/0!"; any code
 * not listed yields null.
 */
namespace ValraDor.Xls.Biff
{
	/// <summary>
	/// Summary description for ErrorCode.
	/// </summary>
	internal class ErrorCode
	{
		public static string Lookup(byte errorCode)
		{
			switch(errorCode)
			{
				case 0x00: return "#NULL!";
				case 0x07: return "#DIV/0!";
				case 0x0F: return "#VALUE!";
				case 0x17: return "#REF!";
				case 0x1D: return "#NAME?";
				case 0x24: return "#NUM!";
				case 0x2A: return "#N/A";
				default:   return null;
			}
		}
	}
}
