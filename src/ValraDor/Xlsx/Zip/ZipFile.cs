using System;
using System.Collections;
using System.IO;
using System.Text;

namespace ValraDor.Xlsx.Zip
{
	/// <summary>
	/// Encapsulates all requirements for ZipFile archives in Open Xml. Primarily the openOffice format and the OpenXml formats reside there. PKZip format assumed.
	/// </summary>
	internal class ZipFile
	{
		#region Signature Handling
		private enum Signature : uint
		{
			LocalFile = 0x04034b50,
			CentralDir = 0x02014b50,
			DataDescriptor = 0x08074b50,
			DigitalSignature = 0x05054b50,
			Zip64DirRecord = 0x06064b50,
			Zip64DirLocator = 0x07064b50,
			CentralDirEnd = 0x06054b50
		}
		#endregion
		#region Huffman Handling
		private static readonly int[] BlOrder = new int[] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };
		private static readonly int[] CopyLengths = new int[] { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
		private static readonly int[] CopyExtra = new int[] { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };
		private static readonly int[] DistanceCodes = new int[] { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };
		private static readonly int[] DistanceExtra = new int[] { 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13 };

		/// <summary>
		/// Deflate block types
		/// </summary>
		private enum HuffmanMode : byte
		{
			NoCompression = 0,
			StaticTree = 1,
			DynTree = 2,
		}
		#endregion
		/// <summary>
		///  NameLookup is the translation from entry names to indices.
		/// </summary>
		private Hashtable nameLookup = new Hashtable();
		/// <summary>
		/// Reads every local file entry of the archive and keeps its uncompressed data.
		/// </summary>
		public ZipFile(Stream data)
		{
			// the archive in memory, where the central directory can be read for an entry with a data descriptor
			MemoryStream archive = new MemoryStream();
			// The constructor takes ownership of the stream and disposes it after copying; the
			// in-memory copy lets the central directory be read ahead of the entries.
			using (data)
			{
				data.CopyTo(archive);
			}
			archive.Position = 0;
			using (var reader = new BinaryReader(archive))
			{
				// local file       
				Signature signature = (Signature)reader.ReadUInt32();
				while (signature == Signature.LocalFile)
				{
					// The 4 signature bytes are already read, so this is the header's own offset,
					// the value matched against central directory records.
					uint header = (uint)archive.Position - 4;
					// Skipped here are the version needed, and after the method the time, date and
					// CRC. With flag bit 3 set the two sizes read next are replaced.
					reader.ReadUInt16();
					ushort flags = reader.ReadUInt16();
					ushort method = reader.ReadUInt16();
					reader.ReadUInt16();
					reader.ReadUInt16();
					reader.ReadUInt32();
					uint compSize = reader.ReadUInt32();
					uint uncompSize = reader.ReadUInt32();

					ushort nameLength = reader.ReadUInt16();
					ushort extraLen = reader.ReadUInt16();

					string name = Encoding.Default.GetString(reader.ReadBytes(nameLength));
					reader.ReadBytes(extraLen);
					if ((flags & 8) != 0)
					{
						// the sizes follow the data, in a data descriptor: take them from the entry's record in the central directory
						byte[] bytes = archive.GetBuffer();
						// The end-of-central-directory record is at least 22 bytes; scanning back
						// from there steps over a trailing archive comment. Offset 16 in it holds
						// the central directory's start.
						int record = (int)archive.Length - 22;
						while (BitConverter.ToUInt32(bytes, record) != (uint)Signature.CentralDirEnd)
						{
							record--;
						}
						record = BitConverter.ToInt32(bytes, record + 16);
						while (BitConverter.ToUInt32(bytes, record + 42) != header)
						{
							// Central directory records are 46 bytes plus the name, extra and
							// comment lengths at offsets 28, 30 and 32; offset 42 is the local
							// header offset, 20 and 24 the compressed and uncompressed sizes.
							record += 46 + BitConverter.ToUInt16(bytes, record + 28) + BitConverter.ToUInt16(bytes, record + 30) + BitConverter.ToUInt16(bytes, record + 32);
						}
						compSize = BitConverter.ToUInt32(bytes, record + 20);
						uncompSize = BitConverter.ToUInt32(bytes, record + 24);
					}
					byte[] compData = reader.ReadBytes((int)compSize);
					byte[] content = null;
					// Method 8 is deflate; data for any other method is kept exactly as read.
					if (method == 8)
					{
						content = Inflate(compData, (int)uncompSize);
					}
					else
					{
						content = compData;
					}
					// A repeated name maps to the later entry, while both entries stay in files.
					nameLookup[name] = files.Count;
					files.Add(content);
					if ((flags & 8) != 0)
					{
						// skip the data descriptor: its signature, where it has one, the CRC and the two sizes
						reader.ReadBytes((Signature)reader.ReadUInt32() == Signature.DataDescriptor ? 12 : 8);
					}
					signature = (Signature)reader.ReadUInt32();
				}

				// The central directory and end records are read only to step over them; nothing
				// in them is kept.
				while (signature == Signature.CentralDir)
				{
					// Central Directory
					reader.ReadUInt16();
					reader.ReadUInt16();
					reader.ReadUInt16();
					reader.ReadUInt16();
					reader.ReadUInt16();
					reader.ReadUInt16();
					reader.ReadUInt32();
					reader.ReadUInt32();
					reader.ReadUInt32();
					ushort nameLength = reader.ReadUInt16();
					ushort extraLength = reader.ReadUInt16();
					ushort commentLength = reader.ReadUInt16();
					reader.ReadUInt16();
					reader.ReadUInt16();
					reader.ReadUInt32();
					reader.ReadUInt32();
					Encoding.Default.GetString(reader.ReadBytes(nameLength));
					reader.ReadBytes(extraLength);
					Encoding.Default.GetString(reader.ReadBytes(commentLength));

					signature = (Signature)reader.ReadUInt32();
				}

				reader.ReadUInt16();
				reader.ReadUInt16();
				reader.ReadUInt16();
				reader.ReadUInt16();
				reader.ReadUInt32();
				reader.ReadUInt32();
				ushort commentLen = reader.ReadUInt16();
				Encoding.Default.GetString(reader.ReadBytes(commentLen));
			}
		}
		/// <summary>
		/// Get function to return a named file
		/// </summary>
		public byte[] this[string name]
		{
			get
			{
				if (nameLookup.ContainsKey(name))
				{
					return files[(int)nameLookup[name]] as byte[];
				}
				return null;
			}
		}
		/// <summary>
		/// Get function to return an indexed file
		/// </summary>
		public byte[] this[int index]
		{
			get
			{
				return files[index] as byte[];
			}
		}
		private ArrayList files = new ArrayList();
		/// <summary>
		/// The names of the files in the zip file
		/// </summary>
		public string[] Names
		{
			get
			{
				string[] names = new string[files.Count];
				// Hashtable key order is unspecified, so names do not follow archive order.
				nameLookup.Keys.CopyTo(names, 0);
				return names;
			}
		}

		/// <summary>
		/// Inflate decompresses a deflated byte stream.
		/// </summary>
		/// <param name="compData">A byte array with encoded data.</param>
		/// <param name="uncompLength">The expected uncompressed length.</param>
		/// <returns>A byte array with the uncompressed data.</returns>
		private static byte[] Inflate(byte[] compData, int uncompLength)
		{
			// Output size comes from the header's uncompressed size; every literal and copy writes
			// into this array.
			byte[] result = new byte[uncompLength];
			int copyResultPosition = 0;
			BitReader reader = new BitReader(compData);
			bool finalBlock = false;
			do
			{
				// The final-block bit comes before the 2-bit block type; blocks are decoded until
				// the one carrying it ends.
				if (reader.ReadBits(1) == 1 /* True */)
				{
					finalBlock = true;
				}
				HuffmanMode mode = (HuffmanMode)reader.ReadBits(2);
				// works as a switch, we don't want to muddle it up with the unpacking
				if (mode == HuffmanMode.NoCompression)
				{
					// This will swallow a few bytes in the stream, but since we don't need them..
					reader.JumpToNextByte();
					// spec is little-endian, word order
					int length = reader.ReadBits(16);
					reader.ReadBits(16);
					// After JumpToNextByte and two 16-bit reads, bufferBits is 0 and Pos sits just
					// past LEN and its complement, so the stored bytes are copied straight from
					// compData and Pos is moved over them.
					Array.Copy(compData, reader.Pos, result, copyResultPosition, length);
					reader.Pos += length;
					copyResultPosition += length;
				}
				else
				{
					InflaterHuffman lencode = null;
					InflaterHuffman distcode = null;
					if (mode == HuffmanMode.DynTree)
					{
						// Dynamic block header: HLIT + 257, HDIST + 1, HCLEN + 4. Code-length
						// lengths arrive in BlOrder order; those not sent stay 0.
						int numberOfLiteralLengthCodes = reader.ReadBits(5) + 257;
						int numberOfDistanceCodes = reader.ReadBits(5) + 1;
						int blCodes = reader.ReadBits(4) + 4;
						int[] codeLengths = new int[19];
						for (int i = 0; i < blCodes; i++)
						{
							codeLengths[BlOrder[i]] = reader.ReadBits(3);
						}
						InflaterHuffman huffman = new InflaterHuffman(codeLengths);
						codeLengths = null; // not needed anymore
						// one sequence of code lengths, as a repeat may run on from the literal/length codes into the distance codes
						int[] lengths = ReadLens(reader, huffman, numberOfLiteralLengthCodes + numberOfDistanceCodes);
						lencode = new InflaterHuffman(lengths[..numberOfLiteralLengthCodes]);
						distcode = new InflaterHuffman(lengths[numberOfLiteralLengthCodes..]);
					}
					else
					{
						lencode = InflaterHuffman.FixedLiteral;
						distcode = InflaterHuffman.FixedDist;
					}
					int symbol = 0;
					do
					{
						symbol = lencode.GetSymbol(reader);
						if (symbol < 256)
						{
							result[copyResultPosition++] = unchecked((byte)symbol);
						}
						else if (symbol > 256 && symbol < 286)
						{
							// Example: symbol 265 gives base 11 with 1 extra bit, so length 11 or
							// 12; distance symbol 4 gives base 5 with 1 extra bit, so distance 5
							// or 6.
							int length = CopyLengths[symbol - 257];
							int extra = CopyExtra[symbol - 257];
							if (extra > 0)
							{
								length += reader.ReadBits(extra);
							}
							symbol = distcode.GetSymbol(reader);
							int distance = DistanceCodes[symbol];
							extra = DistanceExtra[symbol];
							if (extra > 0)
							{
								distance += reader.ReadBits(extra);
							}
							int copyPosition = copyResultPosition - distance;
							do
							{
								// A back-reference may overlap its own output. Each chunk is
								// capped at the bytes already written behind the write position, a
								// span that grows every pass, so distance 1, length 5 copies 1, 2,
								// then 2 bytes, repeating one byte.
								int copy = Math.Min(length, copyResultPosition - copyPosition);
								Array.Copy(result, copyPosition, result, copyResultPosition, copy);
								copyResultPosition += copy;
								length -= copy;
							} while (length > 0);
						}
					} while (symbol != 256); // end of block
				}
			} while (!finalBlock);
			return result;
		}

		/// <summary>
		/// Method to read the huffman lengths.
		/// </summary>
		/// <param name="reader">The bit reader positioned at the code lengths</param>
		/// <param name="huffman">The tree used to decode the code lengths</param>
		/// <param name="count">The number of code lengths to read</param>
		/// <returns>The code lengths read</returns>
		private static int[] ReadLens(BitReader reader, InflaterHuffman huffman, int count)
		{
			int[] result = new int[count];
			int lastValue = 0;
			int resultCounter = 0;
			do
			{
				// Symbols 0-15 are lengths themselves; 16 repeats the last such length 3-6 times,
				// 17 writes 3-10 zeros and 18 writes 11-138 zeros, e.g. 18 with extra bits 127
				// gives 138.
				int value = huffman.GetSymbol(reader);
				if (value < 16)
				{
					result[resultCounter++] = value;
					lastValue = value;
				}
				else if (value == 16)
				{
					int length = reader.ReadBits(2) + 3;
					for (int i = 0; i < length; i++)
					{
						result[resultCounter++] = lastValue;
					}
				}
				else if (value == 17)
				{
					int length = reader.ReadBits(3) + 3;
					for (int i = 0; i < length; i++)
					{
						result[resultCounter++] = 0;
					}
				}
				else if (value == 18)
				{
					int length = reader.ReadBits(7) + 11;
					for (int i = 0; i < length; i++)
					{
						result[resultCounter++] = 0;
					}
				}
			} while (resultCounter < count);
			return result;
		}
	}
}
