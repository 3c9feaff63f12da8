using System;
namespace ValraDor.Xlsx.Zip
{
	/// <summary>
	/// InflaterHuffman is used specifically to build a huffman tree from a set of codelengths that can then be used to decode the expected bit widths of the value or symbol being encoded.
	/// </summary>
	internal class InflaterHuffman
	{
		private const int MaxBitLength = 15;
		/// <summary>
		/// Builds the lookup table for decoding symbols from the given code lengths.
		/// </summary>
		/// <param name="codeLengths">The lengths of the codes to initialize to</param>
		public InflaterHuffman(int[] codeLengths)
		{
			// the longest is 15 bits 
			int[] bitLengthCounts = new int[MaxBitLength + 1];
			// for each code length, mark the number of bit lengths present
			// by incremented every time an actual length is matched in bitLengthCounts
			for (var index = 0; index < codeLengths.Length; index++)
			{
				int codeLength = codeLengths[index];
				if (codeLength > 0)
				{
					bitLengthCounts[codeLength]++;
				}
			}
			// walk down the array to find the longest code length in use
			while (bitLengthCounts[longest] == 0)
			{
				longest--;
			}
			int code = 0;
			int[] nextCode = new int[MaxBitLength + 1];
			for (int bits = 1; bits <= MaxBitLength; bits++)
			{
				// Canonical codes: the first code of each length follows on from all codes one bit
				// shorter. bitLengthCounts[0] always stays 0, so length 1 starts at code 0.
				code = (code + bitLengthCounts[bits - 1]) << 1;
				nextCode[bits] = code;
			}
			// the tree is persisted as an int array
			tree = new int[1 << longest];
			for (int value = 0; value < codeLengths.Length; value++)
			{
				int codeLength = codeLengths[value];
				if (codeLength > 0)
				{
					int i = nextCode[codeLength]++;
					// Each slot packs the symbol above a 4-bit code length; lengths never exceed
					// 15, so GetSymbol splits it with & 15 and >> 4.
					int lookup = (value << 4) + codeLength;
					if (codeLength < longest)
					{
						// Deflate sends Huffman code bits most significant first, but BitReader
						// returns the first bit in the lowest position, so slots are indexed by
						// the reversed code. A code shorter than longest fills every slot whose
						// low bits match it. Example: longest 3, code 01 fills 010 and 011, stored
						// reversed at slots 2 and 6.
						int start = i << (longest - codeLength);
						int end = (i + 1) << (longest - codeLength);
						while (start < end)
						{
							tree[BitReverse(start++, longest)] = lookup;
						}
					}
					else if (codeLength == longest)
					{
						tree[BitReverse(i, longest)] = lookup;
					}
				}
			}
		}
		/// <summary>
		/// Reverses the order of the lowest 'length' bits of a value.
		/// </summary>
		/// <param name="original">Original shifted value</param>
		/// <param name="length">The bit length expected to reverse</param>
		/// <returns>The bit-reversed value</returns>
		private static int BitReverse(int original, int length)
		{
			int i, value;

			value = 0;
			for (i = 0; i < length; i++)
			{
				if ((original & (1 << i)) > 0)
				{
					value += (1 << (length - i - 1));
				}
			}
			return value;
		}
		/// <summary>
		/// Symbol represents all the values that are used in the deflated format. It is a literal that needs mapping by the InflaterHuffman class.
		/// </summary>
		/// <param name="reader">The bit reader containing the Huffman encoded stream</param>
		/// <returns>An integer value that representts a final value in the final decompressed byte array</returns>
		public int  GetSymbol(BitReader reader)
		{
			// Near the end of the data fewer than longest bits may remain; the peek is capped at
			// Available so it never indexes past the array, and only the matched code length is
			// dropped.
			int lookahead = reader.PeekBits(System.Math.Min(longest, reader.Available));
			int code = tree[lookahead];
			int length = code & 15;
			reader.DropBits(length);
			return code >> 4;
		}
		static InflaterHuffman fixedLiteral = null;
		static InflaterHuffman fixedDist = null;
		int[] tree;
		int longest = MaxBitLength;
		/// <summary>
		/// Property to get the static Fixed Literjal Huffman tree
		/// </summary>
		public static InflaterHuffman FixedLiteral
		{
			get 
			{ 
				// Built on first access and then shared; lengths 8, 9, 7, 8 over symbols 0-143,
				// 144-255, 256-279 and 280-287 form the fixed deflate literal/length code.
				if (fixedLiteral == null)
				{
					int[] codeLengths = new int[288];
					int i = 0;
					while (i < 144)
					{
						codeLengths[i++] = 8;
					}
					while (i < 256)
					{
						codeLengths[i++] = 9;
					}
					while (i < 280)
					{
						codeLengths[i++] = 7;
					}
					while (i < 288)
					{
						codeLengths[i++] = 8;
					}
					fixedLiteral = new InflaterHuffman(codeLengths);
				}
				return fixedLiteral;
			}
		}
		/// <summary>
		/// Static distance Huffman tree
		/// </summary>
		public static InflaterHuffman FixedDist
		{
			get 
			{
				if (fixedDist == null)
				{
					int[] codeLengths = new int[32];
					int i = 0;
					while (i < 32)
					{
						codeLengths[i++] = 5;
					}
					fixedDist = new InflaterHuffman(codeLengths);
				}
				return fixedDist;
			}
		}
	}
}
