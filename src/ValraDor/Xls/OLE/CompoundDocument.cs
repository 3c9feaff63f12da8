/*
 * Reads and writes OLE2 compound documents to and from an in-memory tree of StorageEntry and
 * StreamEntry objects. Load buffers the whole input and rebuilds the sector allocation table from
 * the header and its extension sectors. It then follows the directory, mini-stream and stream
 * chains, walking each storage's sibling tree to fill the tree. Save always uses 512-byte sectors
 * and 64-byte mini sectors: it sizes every region, gives each a fixed place in the file, then
 * writes the header, stream data, allocation tables and directory in that order. Siblings are
 * written as red-black trees ordered by name length and then ordinally.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace ValraDor.Xls.OLE
{
	internal class CompoundDocument: StorageEntry
	{
		/// <summary>
		/// Compared with the first eight bytes of the file read as a little-endian 64-bit integer,
		/// and written back the same way by Save.
		/// </summary>
		const UInt64 CompoundDocumentID = 0xE11AB1A1E011CFD0;

		internal CompoundDocument()
		{
		}

		/// <summary>
		/// Загружает OLE-документ в память
		/// </summary>
		/// <param name="data">Поток с хранимым документом</param>
		/// <returns>Экземпляр класса <see cref="CompoundDocument"/>, представляющий OLE-документ</returns>
		public static CompoundDocument Load(Stream data)
		{
			byte[] ole2;
			// The whole input is copied into one array so that sectors can be addressed by
			// absolute offset; the using block also disposes the caller's stream.
			using(data)
			{
				using(MemoryStream ms = new MemoryStream())
				{
					byte[] buffer = new byte[4092];
					int b = data.Read(buffer, 0, buffer.Length);
					while(b > 0)
					{
						ms.Write(buffer, 0, b);
						b = data.Read(buffer, 0, buffer.Length);
					}
					ole2 = ms.ToArray();
				}
			}

			// The header alone is 512 bytes, so anything shorter, or with another signature, is
			// rejected before any offset is read.
			if (ole2.Length < 512 || BitConverter.ToUInt64(ole2, 0) != CompoundDocumentID)
			{
				throw new IOException("This is not a valid OLE2 compound document.");
			}
			int sectorShift = BitConverter.ToInt16(ole2, 30);
			int miniSectorShift = BitConverter.ToInt16(ole2, 32);
			// These bounds keep 2^shift within int range and at least 128 bytes, so a sector holds
			// at least one whole 128-byte directory entry; a mini sector may not be larger than a
			// sector.
			if (sectorShift < 7 || sectorShift > 30 || miniSectorShift < 0 || miniSectorShift > sectorShift)
			{
				throw new IOException("Invalid sector size in OLE2 compound document.");
			}
			// размер сектора
			int sectorSize = (int)Math.Pow(2, sectorShift);
			// количество элементов во внешнем SAT секторе
			int sidsPerSector = sectorSize / 4;
			// размер малого сектора
			int miniSectorSize = (int)Math.Pow(2, miniSectorShift);
			// наибольшее возможное количество секторов в файле
			int maxsectors = (ole2.Length - 512) / sectorSize + 1;
			// SID первого элемента каталога
			int catalogsid = BitConverter.ToInt32(ole2, 48);
			// порог размера для малого сектора
			int miniStreamCutoff = BitConverter.ToInt32(ole2, 56);
			// SID первого элемента SSAT
			int firstSSATsid = BitConverter.ToInt32(ole2, 60);
			// SID первого элемента MSAT
			int firstXSATsid = BitConverter.ToInt32(ole2, 68);
			// получение массива SAT
			ArrayList csats = new ArrayList();
			// Header bytes 76–511 hold the first 109 SAT sector IDs, and the list stops at the
			// first free entry. Each SAT sector expands into sidsPerSector entries, so csats[n] is
			// the sector that follows sector n in its chain.
			for(int i = 0; i < 109; i++)
			{
				int c = BitConverter.ToInt32(ole2, 76 + i * 4);
				if (c == SIDMarkers.FreeSID)
				{
					break;
				}

				for(int j = 0; j < sidsPerSector; j++)
				{
					// Sector n starts at byte 512 + n × sectorSize, because the header occupies
					// the first 512 bytes; for example, with 512-byte sectors, sector 3 starts at
					// 2048.
					csats.Add(BitConverter.ToInt32(ole2, 512 + (c * sectorSize) + (j * 4)));
				}
			}
			int xsatcount = 0;
			// SAT sectors beyond the first 109 are listed in a chain of extension sectors.
			// Counting against the number of sectors the file can hold stops a chain that loops.
			while(firstXSATsid != SIDMarkers.FreeSID && firstXSATsid != SIDMarkers.EndOfChainSID)
			{
				if (++xsatcount > maxsectors)
				{
					throw new IOException("Invalid sector chain in OLE2 compound document.");
				}
				// Each extension sector holds sidsPerSector − 1 SAT sector IDs, because its last
				// four bytes link to the next extension sector, which is read after this loop.
				for(int i = 0; i < sidsPerSector - 1; i++)
				{
					int c = BitConverter.ToInt32(ole2, 512 + (firstXSATsid * sectorSize) + (i * 4));
					if (c != SIDMarkers.FreeSID)
					{
						for(int j = 0; j < sidsPerSector; j++)
						{
							csats.Add(BitConverter.ToInt32(ole2, 512 + (c * sectorSize) + j * 4));
						}
					}
				}
				// Получение следующего XSAT-сектора
				firstXSATsid = BitConverter.ToInt32(ole2, 512 + (firstXSATsid * sectorSize) + sectorSize - 4);
			}
			// получение главных секторов
			ArrayList sectors = new ArrayList();
			// sectors[k] becomes the sector holding directory entries k × entriesPerSector
			// onwards.
			sectors.Add(catalogsid);
			int sid = NextSID(csats, catalogsid);
			while(sid != SIDMarkers.EndOfChainSID)
			{
				// A chain cannot be longer than the table it is drawn from, so exceeding
				// csats.Count means the chain has a cycle.
				if (sectors.Count > csats.Count)
				{
					throw new IOException("Invalid sector chain in OLE2 compound document.");
				}
				sectors.Add(sid);
				sid = NextSID(csats, sid);
			}
			// получение SSAT
			ArrayList ssats = new ArrayList();
			int ssatcount = 0;
			// Each sector in this chain adds sidsPerSector entries to ssats, which is indexed by
			// mini sector number the way csats is indexed by sector.
			while(firstSSATsid != SIDMarkers.EndOfChainSID)
			{
				if (++ssatcount > csats.Count)
				{
					throw new IOException("Invalid sector chain in OLE2 compound document.");
				}
				for(int i = 0; i < sidsPerSector; i++)
				{
					ssats.Add(BitConverter.ToInt32(ole2, 512 + (firstSSATsid * sectorSize) + (i * 4)));
				}
				firstSSATsid = NextSID(csats, firstSSATsid);
			}
			//получение второстепенных секторов
			ArrayList short_sectors = new ArrayList();
			// Offset 116 of directory entry 0, the root, is the first sector of the mini stream;
			// its chain lists, in order, the sectors that hold all mini sectors.
			sid = BitConverter.ToInt32(ole2, 512 + (catalogsid * sectorSize) + 116);
			while(sid != SIDMarkers.FreeSID && sid != SIDMarkers.EndOfChainSID)
			{
				if (short_sectors.Count > csats.Count)
				{
					throw new IOException("Invalid sector chain in OLE2 compound document.");
				}
				short_sectors.Add(sid);
				sid = NextSID(csats, sid);
			}
			// создание корневого элемента
			CompoundDocument root = new CompoundDocument();
			// получение SID корневого шаблона
			int rootSID = BitConverter.ToInt32(ole2, 512 + (catalogsid * sectorSize) + 76);
			// заполнение корневого шаблона данными
			Stack stack = new Stack();
			// Offset 76 of the root entry is its child SID, the top of the tree of the root's
			// children; if it is free, the document loads empty.
			if (rootSID != SIDMarkers.FreeSID)
			{
				stack.Push(new object[] { rootSID, root });
			}
			// количество элементов каталога на сектор
			int entriesPerSector = sectorSize / 128;
			Hashtable visited = new Hashtable();
			// Depth-first walk in which each stack item pairs a directory entry index with the
			// storage that entry belongs to. Left and right siblings inherit that storage, while a
			// storage entry's child is paired with its new StorageEntry.
			while(stack.Count > 0)
			{
				// Удаление последнего node-элемента из стека
				object[] current_node = (object[])stack.Pop();
				int current_sid = (int)current_node[0];
				StorageEntry parent_entry = (StorageEntry)current_node[1];
				// Rejects negative indexes, entries past the directory chain, and any entry
				// reached a second time, which would otherwise let a cyclic tree loop forever.
				if (current_sid < 0 || current_sid / entriesPerSector >= sectors.Count || visited.ContainsKey(current_sid))
				{
					throw new IOException("Invalid directory entry in OLE2 compound document.");
				}
				// The entry is marked before it is read, so any later link back to it fails the
				// check above. Entry k sits in sectors[k / entriesPerSector] at 128-byte slot k %
				// entriesPerSector; for example, with 512-byte sectors, entry 9 is slot 1 of
				// sectors[2].
				visited[current_sid] = true;
				// считывание элемента из каталога
				int entryOffset = 512 + sectorSize * (int)sectors[current_sid / entriesPerSector] + (current_sid % entriesPerSector * 128);
				// The name length at +64 is in bytes and includes the two-byte terminator, which
				// is dropped from the decoded name; for example, 22 gives ten UTF-16 characters.
				int name_len = BitConverter.ToInt16(ole2, entryOffset + 64);
				string name = Encoding.Unicode.GetString(ole2, entryOffset, name_len - 2);
				// Siblings at +68 and +72 are pushed with the same parent, because they belong to
				// the same storage.
				int left = BitConverter.ToInt32(ole2, entryOffset + 68);
				if (left != SIDMarkers.FreeSID)
				{
					stack.Push(new object[] { left, parent_entry });
				}
				int right = BitConverter.ToInt32(ole2, entryOffset + 72);
				if (right != SIDMarkers.FreeSID)
				{
					stack.Push(new object[] { right, parent_entry });
				}
				// The type byte sits at +66. The root entry is already represented by root, and
				// types with no case in the switch add nothing.
				EntryType entry_type = (EntryType)ole2[entryOffset + 66];
				if (entry_type != EntryType.Empty)
				{
					switch(entry_type)
					{
						case EntryType.RootStorage:
							break;
						case EntryType.UserStorage:
							// A storage's child tree starts at +76. It is pushed with the new
							// StorageEntry so its entries land under that storage, even though the
							// storage is added to its parent first.
							int sid_child = BitConverter.ToInt32(ole2, entryOffset + 76);
							StorageEntry storage = new StorageEntry();
							if (sid_child != SIDMarkers.FreeSID)
							{
								stack.Push(new object[] { sid_child, storage });
							}
							parent_entry.Add(storage, name);
							break;
						case EntryType.UserStream:
							// Start sector is at +116 and byte size at +120; a stream whose start
							// is end-of-chain is not added to its parent.
							int start = BitConverter.ToInt32(ole2, entryOffset + 116);
							int size = BitConverter.ToInt32(ole2, entryOffset + 120);
							if (start != SIDMarkers.EndOfChainSID)
							{
								// Caps the size at the file length before allocating, so an
								// oversized value cannot request a huge buffer.
								if (size < 0 || size > ole2.Length)
								{
									throw new IOException("Invalid stream size in OLE2 compound document.");
								}
								byte[] streamData = new byte[size];
								// Streams smaller than the header's cutoff live in mini sectors
								// and follow ssats; larger ones use whole sectors and follow
								// csats.
								if (size < miniStreamCutoff)
								{
									int index = 0;
									while(start != SIDMarkers.EndOfChainSID)
									{
										int scopesize = 0;
										// At most size / miniSectorSize + 1 links are accepted.
										// The link at index size / miniSectorSize copies only the
										// remainder; for example, size 130 with 64-byte mini
										// sectors copies 64, 64, then 2 bytes.
										if (index > size / miniSectorSize)
										{
											throw new IOException("Invalid sector chain in OLE2 compound document.");
										}
										if (index == size / miniSectorSize)
										{
											scopesize = size % miniSectorSize;
										}
										else
										{
											scopesize = miniSectorSize;
										}

										// Mini sector m lies in short_sectors[m / (sectorSize /
										// miniSectorSize)] at offset (m % that ratio) ×
										// miniSectorSize. For example, with 8 per sector, m = 10
										// is the third 64-byte slot of short_sectors[1].
										Array.Copy(ole2, (512 + (int)short_sectors[start * miniSectorSize / sectorSize] * sectorSize) + (start % (sectorSize / miniSectorSize) * miniSectorSize), streamData, index * miniSectorSize, scopesize);
										start = NextSID(ssats, start);
										index++;
									}
								}
								else
								{
									int index = 0;
									while(start != SIDMarkers.EndOfChainSID)
									{
										int scopesize = 0;
										// Same chunking as above with whole sectors: every link
										// copies sectorSize bytes except the one at index size /
										// sectorSize, which copies the remainder.
										if (index > size / sectorSize)
										{
											throw new IOException("Invalid sector chain in OLE2 compound document.");
										}
										if (index == size / sectorSize)
										{
											scopesize = size % sectorSize;
										}
										else
										{
											scopesize = sectorSize;
										}

										Array.Copy(ole2, 512 + (start * sectorSize), streamData, index * sectorSize, scopesize);
										start = NextSID(csats, start);
										index++;
									}
								}
								// добавление объекта typeStream
								parent_entry.Add(new StreamEntry(streamData), name);
							}
							break;
					}
				}
			}
			ole2 = null;
			// возвращение возвращение результата
			return root;
		}

		/// <summary>
		/// Сохраняет Ole-документ в файл
		/// </summary>
		/// <param name="fileName">Путь к файлу</param>
		public void Save(string fileName)
		{
			// FileMode.Create replaces any existing file, and the file is closed whether Save
			// returns or throws.
			using(FileStream fs = new FileStream(fileName, FileMode.Create))
			{
				Save(fs);
			}
		}

		/// <summary>
		/// Сохраняет OLE-документ в указанный поток
		/// </summary>
		/// <param name="outputStream">Поток для сохранения документа</param>
		public void Save(Stream outputStream)
		{
			// размер сектора
			int sectorSize = (int)Math.Pow(2, 9);
			// количество элементов во внешнем SAT секторе
			int sidsPerSector = sectorSize / 4;
			// размер малого сектора
			int miniSectorSize = (int)Math.Pow(2, 6);
			// количество SAT-секторов
			int countsat = 0;
			// первый SID цепочки SSAT-секторов
			int firstssat = SIDMarkers.EndOfChainSID;
			// количество SSAT-секторов
			int countssat = 0;
			// порог размера для малого сектора
			int miniStreamCutoff = 4096;

			// Stays end-of-chain unless more than 109 SAT sectors are needed.
			int firstxsat = SIDMarkers.EndOfChainSID;
			// количество XSAT-секторов
			int countxsat = 0;
			// первый SID каталога
			int firstcatalog = SIDMarkers.EndOfChainSID;

			// количество больших секторов
			int countbss = 0;
			// количество малых секторов
			int countsss = 0;
			// SID первого малого сектора
			int firststoragesector = SIDMarkers.EndOfChainSID;
			// Counts directory entries: one for the root entry, plus one for each stream and
			// storage found below it.
			int sidcounter = 1;
			// Streams of 4096 bytes or more go into bigs and the rest into smalls, in traversal
			// order; later passes lay out data and chains in exactly this order.
			ArrayList bigs = new ArrayList();
			ArrayList smalls = new ArrayList();

			// Iterative depth-first walk in which a stack item is a storage plus the index of its
			// next child. Descending into a child storage saves (storage, i + 1) so the walk can
			// resume there.
			Stack stack = new Stack();

			if (Count > 0)
			{
				stack.Push(new object[]{ this, 0 });
			}

			while(stack.Count > 0)
			{
				object[] current_node = (object[])stack.Pop();
				StorageEntry storage = (StorageEntry)current_node[0];
				int i = (int)current_node[1];

				while(i < storage.Count)
				{
					DirectoryEntry entry = storage[i];
					if (entry.Type == DirectoryEntry.EntryType.Stream)
					{
						byte[] data = (entry as StreamEntry).Data;

						if (data.Length < miniStreamCutoff)
						{
							// Rounded up per stream; for example, a 100-byte stream takes 2 mini
							// sectors, a 4095-byte one takes 64, and an empty one takes none.
							countsss += (int)Math.Ceiling((double)data.Length / miniSectorSize);
							smalls.Add(data);
						}
						else
						{
							countbss += (int)Math.Ceiling((double)data.Length / sectorSize);
							bigs.Add(data);
						}
						sidcounter++;
						i++;
					}
					else if (entry.Type == DirectoryEntry.EntryType.Storage)
					{
						if (storage.Count > i)
						{
							// помещение текущего состояния в стек
							stack.Push(new object[]{ storage, i + 1 });
						}

						// получение вложенного storage-элемента; элемент помещается в контейнер
						storage = entry as StorageEntry;
						// сброс индекса вложенного элемента
						i = 0;
						sidcounter++;
					}
				}
			}

			// countmiddle totals every sector except SAT and extension sectors: big stream data,
			// directory, mini-stream container and short allocation table.
			int countmiddle = countbss;
			// Directory entries are 128 bytes, four per sector; for example, a sidcounter of 5
			// needs ceil(640 / 512) = 2 sectors.
			int countxdir = (int)Math.Ceiling((double)sidcounter * 128 / sectorSize);
			countmiddle += countxdir;

			// Eight mini sectors fit in one sector, so 20 mini sectors need ceil(20 / 8) = 3
			// container sectors. The short table holds 128 entries per sector.
			int miniSectorsPerSector = sectorSize / miniSectorSize;
			// количество секторов хранилища малых секторов
			int countstorage = (int)Math.Ceiling((double)countsss / miniSectorsPerSector);

			countmiddle += countstorage;

			countssat = (int)Math.Ceiling((double)countsss / sidsPerSector);
			countmiddle += countssat;

			// SAT sectors must also map themselves and the extension sectors, so their count is
			// recomputed until it stops growing. For example, countmiddle 200 gives countsat
			// ceil(200/128) = 2, and ceil(202/128) = 2 confirms it. Each extension sector lists
			// 127 more SAT sectors beyond the first 109.
			while(countsat < (int)Math.Ceiling((double)(countmiddle + countsat + countxsat) / sidsPerSector))
			{
				countsat = (int)Math.Ceiling((double)(countmiddle + countsat + countxsat) / sidsPerSector);
				countxsat = (int)Math.Ceiling((double)Math.Max(0, countsat - 109) / (sidsPerSector - 1));
			}

			countmiddle += countsat;
			countmiddle += countxsat;

			// Fixed layout from sector 0: big stream data, mini-stream container, extension
			// sectors, SAT, short table, then directory. The writes below must follow this same
			// sequence, because the sector numbers placed in the tables are derived from it.
			int num = 0;
			if (countbss > 0)
			{
				num += countbss;
			}

			if (countsss > 0)
			{
				firststoragesector = num;
				num += countstorage;
			}

			// countxsat is nonzero exactly when countsat exceeds 109.
			if (countsat > 109)
			{
				firstxsat = num;
				num += countxsat;
			}

			int firstsat = num;
			num += countsat;
			if (countssat > 0)
			{
				firstssat = num;
				num += countssat;
			}

			firstcatalog = num;

			Hashtable startSectors = new Hashtable();

			// Disposing the BinaryWriter also closes outputStream, so the caller's stream is not
			// usable after Save.
			using(BinaryWriter bw = new BinaryWriter(outputStream))
			{
				//
				// Header
				//
				bw.Write(CompoundDocumentID);
				// Two zero longs fill the 16-byte class ID. They are followed by the two version
				// fields, the byte order mark, sector shift 9 (512 bytes) and mini shift 6 (64
				// bytes).
				bw.Write((long)0);
				bw.Write((long)0);
				bw.Write((short)62);
				bw.Write((short)3);
				bw.Write((ushort)ByteOrder.LittleEndian);
				bw.Write((short)9);
				bw.Write((short)6);
				 // unused
				for(int i = 0; i < 5; i++)
				{
					bw.Write((short)0);
				}
				// число SAT-секторов
				bw.Write(countsat);
				// SID первого каталога
				bw.Write(firstcatalog);
				// unused (вероятно, это транзакционный сигнатур)
				bw.Write(0);
				// порог размера для больших секторов (4096 байт)
				bw.Write(miniStreamCutoff);
				// SID первого SSAT-сектора
				bw.Write(firstssat);
				// количество SSA-секторов
				bw.Write(countssat);
				// SID первого XSAT-сектора
				bw.Write(firstxsat);
				// количество XSAT-секторов
				bw.Write(countxsat);
				// 109 SID SAT-секторов, начиная с SID[000]
				for(int i = 0; i < 109; i++)
				{
					// SAT sectors are consecutive from firstsat, so the header slots hold
					// firstsat, firstsat + 1, and so on; unused slots are free.
					if (i < countsat)
					{
						bw.Write(firstsat + i);
					}
					else
					{
						bw.Write(SIDMarkers.FreeSID);
					}
				}

				//
				// Body
				//
				// запись больших секторов
				foreach(byte[] array in bigs)
				{
				    // Each big stream is zero-padded to a whole sector, so the next one starts on
				    // the boundary its SAT chain assumes.
				    bw.Write(array);
					if (array.Length % sectorSize > 0)
					{
						for(int i = array.Length % sectorSize; i < sectorSize; i++)
						{
							bw.Write((sbyte)0);
						}
					}
				}

                // запись малых секторов
				int miniSectorsWritten = 0;
				foreach(byte[] array in smalls)
				{
					// Small streams are packed back to back, each padded to 64 bytes, to form the
					// mini stream; the padding after the loop completes its last sector.
					bw.Write(array);
					if (array.Length % miniSectorSize > 0)
					{
						for(int i = array.Length % miniSectorSize; i < miniSectorSize; i++)
						{
							bw.Write((sbyte)0);
						}
					}
					miniSectorsWritten += (int)Math.Ceiling((double)array.Length / miniSectorSize);
				}
				if (miniSectorsWritten % miniSectorsPerSector > 0)
				{
					for(int i = (miniSectorsWritten % miniSectorsPerSector) * miniSectorSize; i < sectorSize; i++)
					{
						bw.Write((sbyte)0);
					}
				}

				//
				// End of body
				//
                // запись XSAT-секторов
				if (countxsat > 0)
				{
					for(int i = 0; i < countxsat; i++)
					{
						for(int j = 0; j < sidsPerSector - 1; j++)
						{
							// Extension sector i lists SAT sectors from 109 + i × 127 onwards.
							// Slots past countsat are free, and the last int links to the next
							// extension sector or ends the chain.
							if (i * (sidsPerSector - 1) + j < countsat - 109)
							{
								bw.Write(firstsat + (i * (sidsPerSector - 1)) + j + 109);
							}
							else
							{
								bw.Write(SIDMarkers.FreeSID);
							}
						}
						if (i == countxsat - 1)
						{
							bw.Write(SIDMarkers.EndOfChainSID);
						}
						else
						{
							bw.Write(firstxsat + i + 1);
						}
					}
				}

                // Запись SAT-секторов
				num = 1;
				// num is always one past the sector whose entry is being written, so writing num
				// links sector num − 1 to num. For example, streams of 1100 and 600 bytes give
				// entries 1, 2, EOC, 4, EOC, with starts 0 and 3.
				foreach(byte[] array in bigs)
				{
					// Keyed by the data array itself and read back when the stream's directory
					// entry is written.
					startSectors[array] = num - 1;
					for(int i = 0; i < (int)Math.Ceiling((double)array.Length / sectorSize) - 1; i++)
					{
						bw.Write(num);
						num++;
					}
					bw.Write(SIDMarkers.EndOfChainSID);
					num++;
				}

				for(int i = 0; i < countstorage - 1; i++)
				{
					bw.Write(num);
					num++;
				}

				if (countstorage > 0)
				{
					bw.Write(SIDMarkers.EndOfChainSID);
					num++;
				}
				// Extension and SAT sectors are marked with their special values instead of being
				// chained, in the same order as the layout.
				for(int i = 0; i < countxsat; i++)
				{
					bw.Write(SIDMarkers.MSATSID);
					num ++;
				}

				for(int i = 0; i < countsat; i++)
				{
					bw.Write(SIDMarkers.SATSID);
					num++;
				}

				for(int i = 0; i < countssat - 1; i++)
				{
					bw.Write(num);
					num++;
				}

				if (countssat > 0)
				{
					bw.Write(SIDMarkers.EndOfChainSID);
					num++;
				}

				// The directory always takes at least one sector for the root entry, so its
				// end-of-chain is written unconditionally.
				for(int i = 0; i < countxdir - 1; i++)
				{
					bw.Write(num);
					num++;
				}

				bw.Write(SIDMarkers.EndOfChainSID);

				// countmiddle now includes SAT and extension sectors, so it equals the number of
				// SAT entries written; the rest of the last SAT sector is marked free.
				if (countmiddle % sidsPerSector > 0)
				{
					for(int i = countmiddle % sidsPerSector; i < sidsPerSector; i++)
					{
						bw.Write(SIDMarkers.FreeSID);
					}
				}

				// Numbering restarts at mini sector 0, and these entries are mini sector numbers
				// within the mini stream.
				if (smalls.Count > 0)
				{
					num = 1;
					foreach(byte[] array in smalls)
					{
						if (array.Length == 0)
						{
							// пустой поток не занимает малых секторов и не имеет записей в SSAT
							startSectors[array] = SIDMarkers.EndOfChainSID;
							continue;
						}
						startSectors[array] = num - 1;
						for(int i = 0; i < (int)Math.Ceiling((double)array.Length / miniSectorSize) - 1; i++)
						{
							bw.Write(num);
							num++;
						}
						bw.Write(SIDMarkers.EndOfChainSID);
						num++;
					}

					// Pads the last short table sector to 128 entries. When every small stream is
					// empty, countsss is 0, no sector was reserved, and nothing is written.
					if (countsss % sidsPerSector > 0)
					{
						for(int i = countsss % sidsPerSector; i < sidsPerSector; i++)
						{
							bw.Write(SIDMarkers.FreeSID);
						}
					}
				}

                // Запись главного каталога
				RedBlackTree tree = GetTree(this);
				// Entries are written breadth-first. A node gets its SID when it is enqueued, and
				// because the queue is first-in first-out, SIDs match the order of writing, with
				// the root entry as SID 0.
				int lastEntrySID = 0;
                // очередь для обработки элементов каталога
				Queue items = new Queue();
				// запись элемента Root
				WriteEntryName(bw, "Root Entry");
				bw.Write((short)(("Root Entry".Length + 1) * 2));
				bw.Write((byte)EntryType.RootStorage);
				if (Count == 0)
				{
					bw.Write((byte)NodeColor.Red);
				}
				else
				{
					bw.Write((byte)NodeColor.Black);
				}
				// Left SID
				bw.Write(SIDMarkers.FreeSID);
				// Right SID
				bw.Write(SIDMarkers.FreeSID);
				// Dir SID
				if (tree.Root == RedBlackTree.Node.Nil)
				{
					bw.Write(SIDMarkers.FreeSID);
				}
				else
				{
					bw.Write(++lastEntrySID);
					items.Enqueue(tree.Root);
				}
				// Clsid
				bw.Write((long)0);
				bw.Write((long)0);
				// UserFlags
				bw.Write(0);
				// when created
				TimeSpan ts = DateTime.Now - new DateTime(1601, 01, 01);
				// Timestamps count 100-nanosecond units since 1 January 1601, taken from local
				// time, and the same value is used for every entry.
				bw.Write((long)(ts.TotalMilliseconds * 10000));
				// когда изменен последний раз
				bw.Write((long)(ts.TotalMilliseconds * 10000));
				// The root's start and size describe the mini stream: its first container sector
				// and countsss × 64 bytes, which Load reads back through offset 116.
				bw.Write(firststoragesector);
				bw.Write(countsss * miniSectorSize);
                // зарезервировано
				bw.Write(0);

                // запись элементов
				while(items.Count > 0)
				{
					RedBlackTree.Node node = items.Dequeue() as RedBlackTree.Node;

					// запись каждого последующего элемента
					WriteEntryName(bw, node.Name);
					// Длина имени элемента
					bw.Write((short)((node.Name.Length + 1) * 2));
					// тип элемента
					if (node.Entry.Type == DirectoryEntry.EntryType.Storage)
					{
						bw.Write((byte)EntryType.UserStorage);
					}
					else
					{
						bw.Write((byte)EntryType.UserStream);
					}
					// узловой цвет
					if (node.Color == RedBlackTree.Node.NodeColor.Black)
					{
						bw.Write((byte)NodeColor.Black);
					}
					else
					{
						bw.Write((byte)NodeColor.Red);
					}
					// левый SID
					if (node.Left == RedBlackTree.Node.Nil)
					{
						bw.Write(SIDMarkers.FreeSID);
					}
					else
					{
						bw.Write(++lastEntrySID);
						items.Enqueue(node.Left);
					}
					// правый SID
					if (node.Right == RedBlackTree.Node.Nil)
					{
						bw.Write(SIDMarkers.FreeSID);
					}
					else
					{
						bw.Write(++lastEntrySID);
						items.Enqueue(node.Right);
					}
					// Dir SID
					if (node.Entry.Type == DirectoryEntry.EntryType.Storage)
					{
						// A storage's own children form a separate tree, whose root is queued
						// behind the entries already waiting.
						RedBlackTree sub_tree = GetTree(node.Entry as StorageEntry);
						if (sub_tree.Root == RedBlackTree.Node.Nil)
						{
							bw.Write(SIDMarkers.FreeSID);
						}
						else
						{
							bw.Write(++lastEntrySID);
							items.Enqueue(sub_tree.Root);
						}
					}
					else
					{
						bw.Write(SIDMarkers.FreeSID);
					}
					// Clsid
					bw.Write((long)0);
					bw.Write((long)0);
					// UserFlags
					bw.Write(0);
					// когда создан
					bw.Write((long)(ts.TotalMilliseconds * 10000));
					// когда был изменен последний раз
					bw.Write((long)(ts.TotalMilliseconds * 10000));
					// StartingSectorLocation
					// Size
					if (node.Entry.Type == DirectoryEntry.EntryType.Stream)
					{
						StreamEntry se = node.Entry as StreamEntry;
						// The start is a mini sector number for streams under 4096 bytes and a
						// sector number otherwise, matching how Load chooses by size; empty
						// streams get end-of-chain.
						bw.Write((int)startSectors[se.Data]);
						bw.Write(se.Data.Length);
					}
					else
					{
						bw.Write(0);
						bw.Write(0);
					}
					// зарезервировано
					bw.Write(0);
				}

				// запись пустых сегментов
				if (sidcounter % (sectorSize / 128) > 0)
				{
					// sidcounter equals the number of entries written, so the last directory
					// sector is zero-filled after (sidcounter % 4) × 128 bytes; all-zero entries
					// have type Empty.
					for(int i = sidcounter % (sectorSize / 128) * 128; i < sectorSize; i += 4)
					{
						bw.Write(0);
					}
				}
			}
		}

        /// <summary>
        /// Возвращает следующий SID цепочки из указанной таблицы
        /// </summary>
        /// <param name="table">Таблица размещения секторов</param>
        /// <param name="sid">Текущий SID</param>
        private static int NextSID(ArrayList table, int sid)
        {
            // Marker values such as end-of-chain or free are negative, so they throw here, as do
            // indexes past the table; every chain walk therefore ends at an explicit check or
            // fails here.
            if (sid < 0 || sid >= table.Count)
            {
                throw new IOException("Invalid sector reference in OLE2 compound document.");
            }
            return (int)table[sid];
        }

        /// <summary>
        /// Записывает в выходной поток имя элемента каталога
        /// </summary>
        /// <param name="outputStream">Выходной поток</param>
        /// <param name="name">Имя элемента</param>
        private static void WriteEntryName (BinaryWriter outputStream, string name)
		{
			// Pads the UTF-16 name with zero characters up to 32, filling the 64-byte name field.
			// StorageEntry.Add limits names to 31 characters, so at least one terminator is always
			// written.
			outputStream.Write(Encoding.Unicode.GetBytes(name));
			for(int i = name.Length; i < 32; i++)
			{
				outputStream.Write((short)0);
			}
		}

        /// <summary>
        /// Строит дерево 'красное-чёрное' из дочерних элементов хранилища
        /// </summary>
        /// <param name="entry">Ссылка на хранилище</param>
        private static RedBlackTree GetTree(StorageEntry entry)
        {
            RedBlackTree result = new RedBlackTree();
            // Children arrive in StorageEntry's sorted order, which uses the same name comparer as
            // the tree.
            for (int i = 0; i < entry.Count; i++)
            {
                string name = entry.GetName(i);
                result.Add(name, entry[name]);
            }
            return result;
        }

        /// <summary>
        /// Содержит в себе реализацию дерева 'красное-чёрное'
        /// </summary>
        protected class RedBlackTree
        {
            /// <summary>
            /// Содержит в себе узел дерева 'красное-черное'
            /// </summary>
            public class Node
            {
                /// <summary>
                /// Указывает на цвет текущего узла
                /// </summary>
                public enum NodeColor
                {
                    /// <summary>
                    /// Красный
                    /// </summary>
                    Red,
                    /// <summary>
                    /// Чёрный
                    /// </summary>
                    Black
                }
                /// <summary>
                /// Содержит в себе цвет текущего узла
                /// </summary>
                private NodeColor color;

                /// <summary>
                /// Содержит в себе имя текущего узла
                /// </summary>
                private string name;

                /// <summary>
                /// Содержит в себе ссылку на документ, который будет получен при добавлении в документ OLE
                /// </summary>
                private DirectoryEntry entry;

                /// <summary>
                /// Содержит в себе ссылку на родительский узел
                /// </summary>
                private Node parent = Nil;

                /// <summary>
                /// Содержит в себе ссылку на левый дочерний узел
                /// </summary>
                private Node left = Nil;

                /// <summary>
                /// Содержит в себе ссылку на правый дочерний узел
                /// </summary>
                private Node right = Nil;

                /// <summary>
                /// Создает новый экземпляр класса
                /// </summary>
                private Node()
                {
                    // Only the Nil sentinel uses this constructor, so Nil is black and absent
                    // children count as black during balancing; nodes from the public constructor
                    // start red, the enum default.
                    this.color = NodeColor.Black;
                }
                
                /// <summary>
                /// Создает новый экзепляр класса
                /// </summary>
                /// <param name="name">Имя узла</param>
                /// <param name="entry">Ссылка на документ, который будет получен при добавлении</param>
                public Node(string name, DirectoryEntry entry)
                {
                    this.name = name;
                    this.entry = entry;
                }

                /// <summary>
                /// Левый дочерний узел
                /// </summary>
                public Node Left
                {
                    [System.Diagnostics.DebuggerStepThrough()]
                    get
                    {
                        return left;
                    }
                    set
                    {
                        left = value;
                    }
                }
                
                /// <summary>
                /// Правый дочерний узел
                /// </summary>
                public Node Right
                {
                    [System.Diagnostics.DebuggerStepThrough()]
                    get
                    {
                        return right;
                    }
                    set
                    {
                        right = value;
                    }
                }
                
                /// <summary>
                /// Родительский узел
                /// </summary>
                public Node Parent
                {
                    [System.Diagnostics.DebuggerStepThrough()]
                    get
                    {
                        return parent;
                    }
                    [System.Diagnostics.DebuggerStepThrough()]
                    set
                    {
                        parent = value;
                    }
                }

                /// <summary>
                /// Возвращает или задает цвет текущего узла
                /// </summary>
                public NodeColor Color
                {
                    [System.Diagnostics.DebuggerStepThrough()]
                    get
                    {
                        return color;
                    }
                    [System.Diagnostics.DebuggerStepThrough()]
                    set
                    {
                        color = value;
                    }
                }

                /// <summary>
                /// Возвращает имя этого узла
                /// </summary>
                public string Name
                {
                    [System.Diagnostics.DebuggerStepThrough()]
                    get
                    {
                        return name;
                    }
                }

                /// <summary>
                /// Возвращает документ, который будет получен при добавлении
                /// </summary>
                public DirectoryEntry Entry
                {
                    [System.Diagnostics.DebuggerStepThrough()]
                    get
                    {
                        return entry;
                    }
                }

                /// <summary>
                /// Возвращает ссылку на Nil-экземпляр узла
                /// </summary>
                public static Node Nil = new Node();
            }

            /// <summary>
            /// Содержит в себе корневой узел дерева
            /// </summary>
            Node root = Node.Nil;

            /// <summary>
            /// Использует класс для сравнения имен объектов
            /// </summary>
            IComparer comparer = new StorageEntry.OleRedBlackNameComparer();

            /// <summary>
            /// Возвращает корневой узел
            /// </summary>
            public Node Root
            {
                [System.Diagnostics.DebuggerStepThrough()]
                get { return root; }
            }

            /// <summary>
            /// Добавляет новый узел
            /// </summary>
            /// <param name="name">Имя узла</param>
            /// <param name="entry">Ссылка на документ, который будет получен при добавлении в OLE-документ</param>
            public void Add(string name, DirectoryEntry entry)
            {
                Node node = new Node(name, entry);

                // The first node becomes the root. Otherwise the loop walks down by name and
                // attaches the node at the first Nil child it meets, with equal names going right.
                if (root == Node.Nil)
                {
                    root = node;
                }
                else
                {
                    Node temp = root;
                    while(node.Parent == Node.Nil)
                    {
                        if (comparer.Compare(name, temp.Name) < 0)
                        {
                            if (temp.Left == Node.Nil)
                            {
                                node.Parent = temp;
                                temp.Left = node;
                            }
                            else
                            {
                                temp = temp.Left;
                            }
                        }
                        else
                        {
                            if (temp.Right == Node.Nil)
                            {
                                node.Parent = temp;
                                temp.Right = node;
                            }
                            else
                            {
                                temp = temp.Right;
                            }
                        }
                    }
                    FixAfterInsert(node);
                }
                root.Color = Node.NodeColor.Black;
            }

            /// <summary>
            /// Сбалансирует дерево
            /// </summary>
            /// <param name="node">Ссылка на текущий узел</param>
            private void FixAfterInsert(Node node)
            {
                Node temp = node;
                // Loops while the parent is red, which also means temp is red. A red parent is
                // never the root, because the root is kept black, so the grandparent is a real
                // node. A red uncle pushes the colors up and continues at the grandparent;
                // otherwise one or two rotations end the loop.
                while(temp.Parent.Color == Node.NodeColor.Red)
                {
                    Node parent = temp.Parent;
                    Node grandparent = parent.Parent;
                    if (parent == grandparent.Left)
                    {
                        Node uncle = grandparent.Right;
                        if (uncle.Color == Node.NodeColor.Red)
                        {
                            parent.Color = Node.NodeColor.Black;
                            uncle.Color = Node.NodeColor.Black;
                            grandparent.Color = Node.NodeColor.Red;
                            temp = grandparent;
                        }
                        else
                        {
                            if (temp == parent.Right)
                            {
                                temp = parent;
                                RotateLeft(temp);
                                parent = temp.Parent;
                                grandparent = parent.Parent;
                            }

                            parent.Color = Node.NodeColor.Black;
                            grandparent.Color = Node.NodeColor.Red;
                            RotateRight(grandparent);
                        }
                    }
                    else
                    {
                        Node uncle = grandparent.Left;
                        if (uncle.Color == Node.NodeColor.Red)
                        {
                            parent.Color = Node.NodeColor.Black;
                            uncle.Color = Node.NodeColor.Black;
                            grandparent.Color = Node.NodeColor.Red;
                            temp = grandparent;
                        }
                        else
                        {
                            if (temp == parent.Left)
                            {
                                temp = parent;
                                RotateRight(temp);
                                parent = temp.Parent;
                                grandparent = parent.Parent;
                            }

                            parent.Color = Node.NodeColor.Black;
                            grandparent.Color = Node.NodeColor.Red;
                            RotateLeft(grandparent);
                        }
                    }
                }
            }

            /// <summary>
            /// Выполняет поворот дерева налево
            /// </summary>
            /// <param name="node">Ссылка на текущий узел</param>
            private void RotateLeft(Node node)
            {
                // Lifts the right child into node's place: it takes node's parent, node becomes
                // its left child, and its old left subtree becomes node's right subtree.
                node.Right.Parent = node.Parent;
                node.Parent = node.Right;
                node.Right = node.Right.Left;
                if (node.Right != Node.Nil)
                {
                    node.Right.Parent = node;
                }
                node.Parent.Left = node;
                    
                // If the lifted child has no parent it becomes the new root; otherwise the
                // grandparent link that pointed at node is redirected to it.
                if (node.Parent.Parent == Node.Nil)
                {
                    root = node.Parent;
                }
                else
                {
                    if (node == node.Parent.Parent.Right)
                    {
                        node.Parent.Parent.Right = node.Parent;
                    }
                    else
                    {
                        node.Parent.Parent.Left = node.Parent;
                    }
                }
            }

            /// <summary>
            /// Выполняет поворот дерева направо
            /// </summary>
            /// <param name="node">Ссылка на текущий узел</param>
            private void RotateRight(Node node)
            {
                // Mirror of RotateLeft: the left child takes node's place, and its right subtree
                // moves to node's left.
                node.Left.Parent = node.Parent;
                node.Parent = node.Left;
                node.Left = node.Left.Right;
                if (node.Left != Node.Nil)
                {
                    node.Left.Parent = node;
                }
                node.Parent.Right = node;
                    
                if (node.Parent.Parent == Node.Nil)
                {
                    root = node.Parent;
                }
                else
                {
                    if (node == node.Parent.Parent.Right)
                    {
                        node.Parent.Parent.Right = node.Parent;
                    }
                    else
                    {
                        node.Parent.Parent.Left = node.Parent;
                    }
                }
            }
        }

        /// <summary>
        /// Указывает порядок байтов
        /// </summary>
        enum ByteOrder: ushort
        {
            BigEndian = 0xFEFF,
            LittleEndian = 0xFFFE
        }

        /// <summary>
        /// Указывает на тип элемента каталога
        /// </summary>
        enum EntryType: byte
        {
            /// <summary>
            /// Пустой
            /// </summary>
            Empty,
            /// <summary>
            /// Пользовательская папка
            /// </summary>
            UserStorage,
            /// <summary>
            /// Пользовательский поток
            /// </summary>
            UserStream,
            /// <summary>
            /// Защищенный поток
            /// </summary>
            LockBytes,
            /// <summary>
            /// Элемент свойств
            /// </summary>
            Property,
            /// <summary>
            /// Корневой каталог
            /// </summary>
            RootStorage
        }

        /// <summary>
        /// Содержит в себе указатели внутри OLE-документа
        /// </summary>
        struct SIDMarkers
        {
            /// <summary>
            /// Свободный сектор
            /// </summary>
            public const int FreeSID = -1;
            /// <summary>
            /// Конец цепочки
            /// </summary>
            public const int EndOfChainSID = -2;
            /// <summary>
            /// SAT-сектор
            /// </summary>
            public const int SATSID = -3;
            /// <summary>
            /// MSAT-сектор
            /// </summary>
            public const int MSATSID = -4;
        }

        /// <summary>
        /// Указывает на цвет узла
        /// </summary>
        enum NodeColor: byte
        {
            /// <summary>
            /// These byte values are written as the color flag at offset 67 of each directory
            /// entry.
            /// </summary>
            Red,
            Black
        }
    }
}
