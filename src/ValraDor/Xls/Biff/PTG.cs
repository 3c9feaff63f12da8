using System;

namespace ValraDor.Xls.Biff {
	internal abstract class PTG {
		/// <summary>
		/// Value is number of bytes in the structure.
		/// </summary>
		public int Size = 0;

		/// <summary>
		/// Protected, so only a derived token builds one. It assigns nothing, so Size stays 0 until
		/// a derived class or its caller sets the byte count.
		/// </summary>
		protected PTG() {
		}

		/// <summary>
		/// Only present in BIFF8.
		/// </summary>
		public enum ExtPTGType: byte {
			/// <summary>
			/// Table-valued error field (alike to eptgElfRw and eptgElfCol) and optional literal.           
			/// </summary>
			eptgElfLel = 0x01,
			/// <summary>
			/// Row reference within a data table.              
			/// </summary>
			eptgElfRw = 0x02,
			/// <summary>
			/// Column reference within a data table.              
			/// </summary>
			eptgElfCol = 0x03,
			/// <summary>
			/// Row reference within a data table.           
			/// </summary>
			eptgElfRwV = 0x06,
			/// <summary>
			/// Column reference within a data table.              
			/// </summary>
			eptgElfColV = 0x07,
			/// <summary>
			/// Three-dimensional reference in a table definition.            
			/// </summary>
			eptgElfRadical = 0x0A,
			/// <summary>
			/// Simple relative reference in a table definition (like eptgElfRadical).          
			/// </summary>
			eptgElfRadicalS = 0x0B,
			/// <summary>
			/// Reserved to support in the future            
			/// </summary>
			eptgElfRwS = 0x0C,
			/// <summary>
			/// Reserved to support in the future         
			/// </summary>
			eptgElfColS = 0x0D,
			/// <summary>
			/// Reserved to support in the future         
			/// </summary>
			eptgElfRwSV = 0x0E,
			/// <summary>
			/// Reserved to support in the future         
			/// </summary>
			eptgElfColSV = 0x0F,
			/// <summary>
			/// Table-valued error field (alike to eptgElfRw and eptgElfCol) and optional literal.           
			/// </summary>
			eptgElfRadicalLel = 0x10,
			/// <summary>
			/// Indexed name in a scenario table defined in the eptgSxName record.           
			/// </summary>
			eptgSxName = 0X1D
		}

		/// <summary>
		/// Indicates what operation is performed, the number of operands required to 
		/// perform the operation, and what type of value is returned. The most 
		/// significant bit of ptg (bit 7) indicates the type of operand required.
		/// </summary>
		public enum PTGType: byte {
			/// <summary>
			/// This PTG occurs when a formular stores or shared formula record. It stores a reference to the
			/// base cell of the record.
			/// </summary>
			ptgExp = 0x01,
			/// <summary>
			/// ptgTbl occurs when a formula needs to use multiple calculations.  for example if you take the ?cell value
			/// of something for fuzzy matching.
			/// </summary>
			ptgTbl = 0x02,
			/// <summary>
			/// Returns the sum of two defined values.
			/// </summary>
			ptgAdd = 0x03,
			/// <summary>
			/// Returns the difference of two defined values.
			/// </summary>
			ptgSub = 0x04,
			/// <summary>
			/// Returns the product of two defined values.
			/// </summary>
			ptgMul = 0x05,
			/// <summary>
			/// Returns the quotient of two defined values.
			/// </summary>
			ptgDiv = 0x06,
			/// <summary>
			/// Integer exponentiation
			/// </summary>
			ptgPower = 0x07,
			/// <summary>
			/// Concatenation of two string operands
			/// </summary>
			ptgConcat = 0x08,
			/// <summary>
			/// Tests if the first operand is less than the second operand
			/// </summary>
			ptgLT = 0x09,
			/// <summary>
			/// Tests if the first operand is less than or equal to the second operand
			/// </summary>
			ptgLE = 0x0A,
			/// <summary>
			/// Tests if the first operand is equal to the second operand
			/// </summary>
			ptgEQ = 0x0B,
			/// <summary>
			/// Tests if the first operand is greater than or equal to the second operand
			/// </summary>
			ptgGE = 0x0C,
			/// <summary>
			/// Tests if the first operand is greater than the second operand
			/// </summary>
			ptgGT = 0x0D,
			/// <summary>
			/// Tests if the first operand does not equal the second operand
			/// </summary>
			ptgNE = 0x0E,
			/// <summary>
			/// Returns the intersection of two defined values (area)
			/// </summary>
			ptgIsect = 0x0F,
			/// <summary>
			/// Returns the union of two defined values (area)
			/// </summary>
			ptgUnion = 0x10,
			/// <summary>
			/// Defines a range.
			/// </summary>
			ptgRange = 0x11,
			/// <summary>
			/// Unary plus 
			/// </summary>
			ptgUplus = 0x12,
			/// <summary>
			/// Unary minus
			/// </summary>
			ptgUminus = 0x13,
			/// <summary>
			/// Percent Sign (1 operand, postfix unary operator)
			/// </summary>
			ptgPercent = 0x14,
			/// <summary>
			/// Represents the parenthesis from a formula (zero operands)
			/// </summary>
			ptgParen = 0x15,
			/// <summary>
			/// Suppresses optional argument in function
			/// </summary>
			ptgMissArg = 0x16,
			/// <summary>
			/// Represents a string constant (zero operands)
			/// </summary>
			ptgStr = 0x17,
			/// <summary>
			/// ptgAttr holds some attriubtes of the formula.  Such as if the formula was a volitile function,
			/// if the formula was araay entered a SUM with a single argument, etc.
			/// </summary>
			/// <remarks>
			/// The below description applies to BIFF8 only.
			/// 
			/// 0 1 2+ 
			///-----------------------------------------------------
			/// ptgAttr, 2 bytes subtype, data
			/// 
			/// This ptg describes the following attributes of a formula:
			/// 1. If a volatile function is used.
			/// 2. If the formula is array entered.
			///    Mathematical operators as well as the SUM function assume array entered.
			/// 3. If the formula contains PtgSpace tokens.
			///    PtgSpace is generated by white chracters between tokens.
			/// 4. If the optimized sum function is used that calculates cells
			///    greater than another value.
			/// 5. A jump table for choose functions.
			/// </remarks>
			ptgAttr = 0x19,
			/// <summary>
			/// Gives the index of the sheet in the current file that is referenced by an external
			/// reference formula (for example Sheet1!A1)
			/// </summary>
			ptgSheet = 0x1A,
			/// <summary>
			/// Reserved
			/// </summary>
			ptgEndSheet = 0x1B,
			/// <summary>
			/// Represents an error value
			/// </summary>
			ptgErr = 0x1C,
			/// <summary>
			/// Represents a boolean constant (zero operands)
			/// </summary>
			ptgBool = 0x1D,
			/// <summary>
			/// Integer Constant (code is followed by 2 byte constant, zero operands)
			/// </summary>
			ptgInt = 0x1E,
			/// <summary>
			/// Number Constant (code is followed by a 8 byte number, zero operands)
			/// </summary>
			ptgNum = 0x1F,
			/// <summary>
			/// An array constant follows the current token
			/// </summary>
			ptgArray = 0x20,
			/// <summary>
			/// Function call without any arguments (fixed number, zero operands)
			/// </summary>
			ptgFunc = 0x21,
			/// <summary>
			/// Function call with a variable number of arguments (1 byte with number of args,
			/// 2 bytes with function index, at least 1 operand - the number of arguments)
			/// </summary>
			ptgFuncVar = 0x22,
			/// <summary>
			/// Gives the name of a constant, formula or defined name (4 bytes, zero args)
			/// </summary>
			ptgName = 0x23,
			/// <summary>
			/// Single cell reference (4 bytes Relative and Absolute row/column references. Used 
			/// to indicate a single cell reference.                                   
			///                                                                        
			/// &lt;W&gt;16-bits window for rows, Used only in BIFF2-BIFF5 files.     
			/// &lt;Y&gt;15-bit window for rows, max row 16384. Used only in Biff8 files.
			/// &lt;Z&gt;8-bit window for columns, currently not used.                    
			/// &lt;I&gt;16-bit window for columns. Used only in Biff8 files.             
			/// </summary>
			ptgRef = 0x24,
			/// <summary>
			/// Reference to a rectangular area (8 byte)
			/// </summary>
			ptgArea = 0x25,
			/// <summary>
			/// Defines a cell subexpression which results in an array of selected
			/// references for calculation. (6 bytes + variable length)
			/// </summary>
			ptgMemArea = 0x26,
			/// <summary>
			/// Takes one value and returns #Value! Error a number is expected and a string is entered.
			/// </summary>
			ptgMemErr = 0x27,
			/// <summary>
			/// No memory token. Takes one value and returns 0 if a number is expected and a string is entered.
			/// </summary>
			ptgMemNoMem = 0x28,
			/// <summary>
			/// If the functions execute in a volatile manner, each cell in the array is re-evaluated
			/// despite the array reference is the same. Comparable to the to the ptgArea.
			/// </summary>
			ptgMemFunc = 0x29,
			/// <summary>
			/// Single cell reference that results in #Ref Error (for example refers to deleted row)
			/// </summary>
			ptgRefErr = 0x2A,
			/// <summary>
			/// Area reference that results in #Ref Error (for example refers to deleted row/column)
			/// </summary>
			ptgAreaErr = 0x2B,
			/// <summary>
			/// Single cell reference to a different row and column.
			/// </summary>
			ptgRefN = 0x2C,
			/// <summary>
			/// Reference to a rectangular area of cell sin a selected range.
			/// </summary>
			ptgAreaN = 0x2D,
			/// <summary>
			/// A ptg for converting character strings to 2 byte strings.
			/// </summary>
			ptgMemAreaN = 0x2E,      
			/// <summary>
			/// No memory token. (only ptg in BIFF5)
			/// </summary>
			ptgMemNoMemN = 0x2F,     
			/// <summary>
			/// References a defined name in an external workbook or add-in (BIFF8 only).
			/// Prefixed with external link index, which is link to SUPBOOK record.
			/// 
			/// 0 1 2-5
			///------------------------------
			/// ptgNameX, 2 bytes, data
			/// </summary>
			ptgNameX = 0x39,
			/// <summary>
			/// Reference to a cell on another sheet (not Excel 5), 4 relative/absolute row/col references.
			/// </summary>
			ptgRef3d = 0x3A,
			/// <summary>
			/// Reference to a rectangular area in another sheet (not Excel 5).  
			/// </summary>
			ptgArea3d = 0x3B,
			/// <summary>
			/// See following note.
			/// </summary>
			ptgRefErr3d = 0x3C,
			/// <summary>
			/// This ptg is created when an area formula references a region on a nonexistant
			/// worksheet.  This is similar to the ptgRefErr3d, except it occurs with area
			/// ptgs.
			/// </summary>
			ptgAreaErr3d = 0x3D,
			/// <summary>
			/// This ptg requires 31 bytes of its subsequent. The additional data depends upon the
			/// number of operands needed by the super-ptg name in array fornula.  For each operand,
			/// there are 8 bytes following the first thirty-one.
			/// 
			/// This differs from the standard ptgArrayV/ptgArray string which only requires 7 bytes.
			/// </summary>
			ptgArrayV = 0x40,
			/// <summary>
			/// Function call without any arguments (fixed number, zero operands)
			/// </summary>
			ptgFuncV = 0x41,
			/// <summary>
			/// Function call with a variable number of arguments (1 byte with number of args,
			/// 2 bytes with function index, at least 1 operand - the number of arguments)
			/// </summary>
			ptgFuncVarV = 0x42,
			/// <summary>
			/// Gives the name of a constant, formula or defined name (4 bytes, zero args)
			/// </summary>
			ptgNameV = 0x43,
			/// <summary>
			/// Single cell reference (4 bytes Relative and Absolute row/column references. Used 
			/// to indicate a single cell reference.
			/// </summary>
			ptgRefV = 0x44,
			/// <summary>
			/// Reference to a rectangular area (8 byte)
			/// </summary>
			ptgAreaV = 0x45,
			/// <summary>
			/// Same as ptgMemArea
			/// </summary>
			ptgMemAreaV = 0x46,
			/// <summary>
			/// Same as ptgMemErr
			/// </summary>
			ptgMemErrV = 0x47,
			/// <summary>
			/// Same as ptgMemNoMem
			/// </summary>
			ptgMemNoMemV = 0x48,
			/// <summary>
			/// Same as ptgMemFunc
			/// </summary>
			ptgMemFuncV = 0x49,
			/// <summary>
			/// Single cell reference that results in #Ref Error (for example refers to deleted row)
			/// </summary>
			ptgRefErrV = 0x4A,
			/// <summary>
			/// Area reference that results in #Ref Error (for example refers to deleted row/column)
			/// </summary>
			ptgAreaErrV = 0x4B,
			/// <summary>
			/// Single cell reference to a different row and column.
			/// </summary>
			ptgRefNV = 0x4C,
			/// <summary>
			/// Reference to a rectangular area of cell sin a selected range.
			/// </summary>
			ptgAreaNV = 0x4D,
			/// <summary> 
			/// Token used when a formula being converted from 2 byte Unicode to 1 byte string. 
			/// </summary>
			ptgMemAreaNV = 0x4E,
			/// <summary>
			/// Same as ptgMemNoMemN
			/// </summary>
			ptgMemNoMemNV = 0x4F,
			/// <summary>
			/// This ptg is the same as a ptgFuncVarV token, but must be used with user defined
			/// functions built with the new macro language.
			/// </summary>
			ptgFuncCEV = 0x58,
			/// <summary>
			/// Same as ptgNameX, except that 
			/// -its class is value/VALUE
			/// </summary>
			ptgNameXV = 0x59,
			/// <summary>
			/// Reference to a cell on another sheet (not Excel 5), 4 relative/absolute row/col references.
			/// </summary>
			ptgRef3dV = 0x5A,
			/// <summary>
			/// Reference to a rectangular area in another sheet (not Excel 5)   
			/// </summary>
			ptgArea3dV = 0x5B,
			/// <summary>
			/// Reference on another sheet
			/// </summary>
			ptgRefErr3dV = 0x5C,
			/// <summary>
			/// Reference on another sheet
			/// </summary>
			ptgAreaErr3dV = 0x5D,
			/// <summary>
			/// This ptg requires 31 bytes of its subsequent. The additional data depends upon the
			/// number of operands needed by the super-ptg name in array fornula.  For each operand,
			/// there are 8 bytes following the first thirty-one.
			/// 
			/// This can be the first token in any formula, including formulas in names, charts
			/// conditional formatting, and data validation.  This is stored in the same order
			/// as all of the other tokens.
			/// </summary>
			ptgArrayA = 0x60,
			/// <summary>
			/// Function call without any arguments (fixed number, zero operands)
			/// </summary>
			ptgFuncA = 0x61,
			/// <summary>
			/// Function call with a variable number of arguments (1 byte with number of args,
			/// 2 bytes with function index, at least 1 operand - the number of arguments)
			/// </summary>
			ptgFuncVarA = 0x62,
			/// <summary>
			/// Gives the name of a constant, formula or defined name (4 bytes, zero args)
			/// </summary>
			ptgNameA = 0x63,
			/// <summary>
			/// Single cell reference (4 bytes Relative and Absolute row/column references. Used 
			/// to indicate a single cell reference.
			/// </summary>
			ptgRefA = 0x64,
			/// <summary>
			/// Reference to a rectangular area (8 byte)
			/// </summary>
			ptgAreaA = 0x65,
			/// <summary>
			/// Same as ptgMemArea
			/// </summary>
			ptgMemAreaA = 0x66,
			/// <summary>
			/// Same as ptgMemErr, except the class of the token is array.
			/// </summary>
			ptgMemErrA = 0x67,
			/// <summary>
			/// Same as ptgMemNoMem, except the class of the token is array.
			/// </summary>
			ptgMemNoMemA = 0x68,
			/// <summary>
			/// Same as ptgMemFunc, except the class of the token is array.
			/// </summary>
			ptgMemFuncA = 0x69,
			/// <summary>
			/// Single cell reference that results in #Ref Error (for example refers to deleted row)
			/// This ptg can contain one of two formulae.
			/// 
			/// PtgRefErrA
			/// ---------------
			/// 
			/// PtgAttrVolatile
			/// ---------------
			/// PtgRefErrA
			/// ---------------
			/// PtgExpA
			/// ---------------
			/// </summary>
			ptgRefErrA = 0x6A,
			/// <summary>
			/// Area reference that results in #Ref Error (for example refers to deleted row/column)
			/// </summary>
			ptgAreaErrA = 0x6B,
			/// <summary>
			/// Single cell reference to a different row and column.
			/// </summary>
			ptgRefNA = 0x6C,
			/// <summary>
			/// Reference to a rectangular area of cell sin a selected range.
			/// </summary>
			ptgAreaNA = 0x6D,
			/// <summary>
			/// Same as ptgMemAreaNA
			/// </summary>
			ptgMemAreaNA = 0x6E,
			/// <summary>
			/// Same as ptgMemNoMemN, except the class of the token is array.
			/// </summary>
			ptgMemNoMemNA = 0x6F,
			/// <summary>
			/// This ptg is the same as a ptgFuncVarA token, but must be used with user defined
			/// functions built with the new macro language.
			/// </summary>
			ptgFuncCEA = 0x78,
			/// <summary>
			/// Same as ptgNameX, except that its class is array/ARRAY.
			/// </summary>
			ptgNameXA = 0x79,
			/// <summary>
			/// Same as ptgRef3dV, except that the token is followed by the other PTGs.
			/// If the item the reference refers to is a macro function, the token is
			/// always preceed by a ptgNameX token with the class array.
			/// </summary>
			ptgRef3dA = 0x7A,
			/// <summary>
			/// Reference to a rectangular area in another sheet (not Excel 5)   
			/// </summary>
			ptgArea3dA = 0x7B,
			/// <summary>
			/// This ptg is the same as ptgRef3dA, except the cell in question no longer exists in the workbook.
			/// </summary>
			ptgRefErr3dA = 0x7C,
			/// <summary>
			/// This ptg is the same as ptgArea3dA, except the cell in question no longer exists in the workbook.
			/// </summary>
			ptgAreaErr3dA = 0x7D,
		}
	}
}
