namespace ValraDor.Xlsx.Zip
{
	/// <summary>
	/// BitReader is used mostly as a plumbing tool for building the Huffman tree.
	/// The InflaterHuffman class needs it to decode values from a byte stream.
	/// </summary>
	internal class BitReader
	{
		// <summary>
		// Accessor for the number of uncompressed bits available in the stream.
		// </summary>
		public int Available { get { return (data.Length - Pos) * 8 + bufferBits; } }

		/// <summary>
		/// The bit reader requires a managed array of bytes
		/// </summary>
		private byte[] data;
		/// <summary>
		/// Pos is the index of the next byte to fetch, so while bufferBits &gt; 0 it already points
		/// past the byte in buffer. Inflate moves Pos directly, which only lines up when bufferBits
		/// is 0.
		/// </summary>
		public int Pos;
		// both buffer and bufferBits are used to track
		// a given bit position through out the data array
		private byte buffer;
		/// <summary>
		/// buffer holds the last byte fetched; its top bufferBits bits are still unread and its low
		/// 8 - bufferBits bits are already consumed. Bits come out least significant first, so
		/// results are assembled from the low end up.
		/// </summary>
		private int bufferBits;

		/// <summary>
		/// The array is kept by reference, not copied; bufferBits 0 makes the first read fetch
		/// data[0].
		/// </summary>
		public BitReader(byte[] data)
		{
			this.data = data;
			Pos = 0;
			buffer = 0;
			bufferBits = 0;
		}

		/// <summary>
		/// Peek an integer value using only using 'count' number of bits
		/// </summary>
		/// <param name="count">Number of bits to use in the peek</param>
		/// <returns>An integer value of the bits 'peeked'</returns>
		public int PeekBits(int count)
		{
			// the value to return
			int value = 0;
			// bitsHad and buffer are used to build
			// a multi-byte set of buffered bits
			int bitsHad = 0;
			int buffer = 0;
			// the position before we make any changes
			// if a peek needs to extend past one byte, then this is updated
			// so we can continue individual drop bit calls from the in memory data
			int startPos = Pos;
			// the temporary buffer moves the current buffer to a local variable
			byte tempBuffer = this.buffer;
			// the temporary bufferBits track the number of bits in the temporary buffer
			// this is the number of bits available in the bitRead
			int tempBufferBits = bufferBits;
			// the bits left to peek until the count is statisfied
			int bitsLeftToPeek = count;
			// Works on copies of buffer, bufferBits and Pos, so the reader state is left
			// unchanged. Fetching past the end of data throws, which is why GetSymbol caps count
			// at Available.
			while (bitsLeftToPeek > tempBufferBits)
			{
				if (tempBufferBits > 0)
				{
					// (8- tempBufferBits) aligns the bits we currently have in the data-stream byte
					// into the low bits of the local buffer
					// an example where bitsHad would be 2
					// (00000000 xxxxxxii  >> (8 - 2)) == (00000000 xxxxxxii  >>  6) == 00000000 000000ii
					buffer = (tempBuffer >> (8 - tempBufferBits));
					// value = value + buffer << bitsHad
					// this has the effect of moving the 'relative local tempBuffer position' into the 'value' position
					// combining all necessary bytes to build the value to return
					value = value + (buffer << bitsHad);
					// decrement the bits left to peek
					// it becomes the bits to peek LESS the number of bits we currently have
					bitsLeftToPeek -= tempBufferBits;
					// we had tempBufferBits before checking the current tempBuffer
					// this  will increment the bitsHad to the current state
					bitsHad += tempBufferBits;
				}
				// move to next byte in the data array
				// up till now, we have not changed to Pos value
				// that occurs in the DropBits method only
				tempBuffer = data[startPos++];
				// we previously had ZERO bits from the last tempBuffer
				// by definition, this byte/tempBuffer should have those 8 bits in them
				tempBufferBits = 8;
			}
			// keep only the bits up to the last one still needed
			buffer = tempBuffer & ((1 << 8 - tempBufferBits + bitsLeftToPeek) - 1);
			// drop the bits that were already consumed from this byte
			buffer >>= 8 - tempBufferBits;
			// move the remaining bits into place above the bits already collected
			value = value + (buffer << bitsHad);
			// since we are peeking, drop nothing from the stored buffer
			return value;
		}
		/// <summary>
		/// Advances exactly as ReadBits does without building a value. After a peek of n bits,
		/// dropping the matched code length (at most n) leaves the reader just after that code.
		/// </summary>
		public void DropBits(int count)
		{
			// determine if we need to decrement the internal position tracker
			// to hit the beginning bit of the data array
			while (count > bufferBits)
			{
				if (bufferBits > 0)
				{
					// the count marks the total number of bits we need to drop
					// we currently have X bits in stock to drop
					// so how many do we have left to drop?
					// count - bufferBits === bitsToDrop
					count = count - bufferBits;
				}
			// we are limited in how many bits we can get in each byte
			// and we can only move the stored buffer to the next byte
			// so let's move the position ahead
			buffer = data[Pos++];
			// we just moved to the next tempBuffer and so then we have
			// 8 unaccounted bits
			bufferBits = 8;
			}
			// to drop means that we decrement our internal tracker of the current
			// amount of bits existing in the working tempBuffer
			// see PeekBits to see how the current tempBuffer impacts the internal Pos value
			bufferBits = bufferBits - count;
		}
		/// <summary>
		/// Read bits into an integer value
		/// </summary>
		/// <param name="count">Number of bits to read for the integer</param>
		/// <returns>Integer of the 'count' number of bits read</returns>
		public int ReadBits(int count)
		{
			// Shifts bind looser than +, so the final mask is 1 << (8 - bufferBits + count).
			// Example: bufferBits 5, count 3: the mask keeps the low 6 bits, >> 3 leaves the 3
			// unread ones, and 2 bits remain. count 0 returns 0 and changes nothing.
			int value = 0;
			int bitsRead = 0;
			int buffer = 0;
			while (count > bufferBits) {
				if (bufferBits > 0)
				{
					// move the current buffer to the local namespace
					buffer = this.buffer >> 8 - bufferBits;
					// move the bits read to the position set in bitsRead
					value = value + (buffer << bitsRead);
					// adjust the count to the number of remaining bits to read
					count = count - bufferBits;
					// adjust the bits read to the last size of the bufferBits
					bitsRead = bitsRead + bufferBits;
				}
				// get the data from the byte at the available Pos
				this.buffer = data[Pos++];
				// all the bits are available now
				bufferBits = 8;
			}
			// keep only the bits up to the last one still needed
			buffer = this.buffer & ((1 << 8 - bufferBits + count) - 1);
			// drop the bits that were already consumed from this byte
			buffer >>= 8 - bufferBits;
			// move the remaining bits into place above the bits already read
			value = value + (buffer << bitsRead);
			// adjust the bufferBits available now that the count of bits has been read
			bufferBits = bufferBits - count;
			return value;
		}
		/// <summary>
		/// Bit reader version of a seek. Resets the immediate bit stream buffer.
		/// </summary>
		public void JumpToNextByte()
		{
			// Discards the unread rest of the current byte. Pos already points at the following
			// byte, so the next read starts byte-aligned; with bufferBits already 0 nothing is
			// skipped.
			bufferBits = 0;
		}
	}
}
