using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace MibeTra
{
	public class MPQWriter : Stream
	{
		public bool AutoFlush;

		public Compression CompType;

		public WaveLevel WaveLevel;

		public string FileName;

		public Locale Locale;

		public Flags Flags;

		protected internal List<MemoryStream> Sections;

		protected internal MPQWriter(TkMPQ MPQ, string FilePath, Flags _Flags, int _SectionSize, Locale _Locale = Locale.Neutral, Compression _CompType = Compression.Implode, WaveLevel _WaveLevel = WaveLevel.High)
		{
			this.AutoFlush = true;
			this.Parent = MPQ;
			this.Flushed = false;
			this.Locale = _Locale;
			this.FileName = FilePath;
			this.CompType = _CompType;
			this.WaveLevel = _WaveLevel;
			this.SectionSize = checked(512 << _SectionSize);
			this.Sections = new List<MemoryStream>();
			this.Flags = (_Flags | Flags.Exists);
			this.Sections.Add(new MemoryStream());
		}

		protected internal virtual void FlushData(Stream Stream, int FileOffset)
		{
			if (this.FileSize != 0)
			{
				uint fileKey = this.GetFileKey(FileOffset);
				int[] sectionOffsets = new int[checked(this.Sections.Count + 1)];
				int offset = Compressions.CheckCompress(this.Flags) ? checked(sectionOffsets.Length * 4) : 0;
				Stream.Position = checked(FileOffset + offset);
				for (int i = 0; i <= this.Sections.Count - 1; i++)
				{
					sectionOffsets[i] = offset;
					byte[] data = this.Sections[i].ToArray();
					if (this.Closed)
					{
						this.Sections[i].Close();
					}
					if ((this.Flags & Flags.Encrypted) != 0)
					{
						Encryption.EncryptData(ref data, checked(fileKey + (uint)i));
					}
					Stream.Write(data, 0, data.Length);
					offset += data.Length;
				}
				GC.Collect();
				if (!Compressions.CheckCompress(this.Flags))
				{
					return;
				}
				Stream.Position = FileOffset;
				sectionOffsets[this.Sections.Count] = offset;
				byte[] offsetData = new byte[sectionOffsets.Length * 4];
				Buffer.BlockCopy(sectionOffsets, 0, offsetData, 0, offsetData.Length);
				if ((this.Flags & Flags.Encrypted) != 0)
				{
					Encryption.EncryptData(ref offsetData, checked(fileKey - 1U));
				}
				Stream.Write(offsetData, 0, offsetData.Length);
				Stream.Position = Stream.Length;
				offsetData = null;
				GC.Collect();
			}
		}

		protected virtual uint GetFileKey(int FileOffset)
		{
			string fileName = Path.GetFileName(this.FileName?.Replace('\\', '/'));
			uint key = Encryption.HashString(fileName, Encryption.HashType.Hash_FileKey);
			if ((this.Flags & Flags.ModKey) != 0)
			{
				key = unchecked((uint)((key + FileOffset) ^ this.FileSize));
			}
			return key;
		}

		protected int OffsetLength(int Value)
		{
			return checked((Value + this.SectionSize - 1) / this.SectionSize);
		}

		protected int OffsetLast(int Vaule)
		{
			int value = checked(Vaule % this.SectionSize);
			int result;
			if (value != 0)
			{
				result = value;
			}
			else
			{
				result = this.SectionSize;
			}
			return result;
		}

		private void ReadSection(int Index, IntPtr Ptr, int Size)
		{
			GCHandle gCHandle = GCHandle.Alloc(this.Sections[Index].GetBuffer(), GCHandleType.Pinned);
			if (Compressions.SCompDecompress(Ptr, ref Size, gCHandle.AddrOfPinnedObject(), checked((int)this.Sections[Index].Length)) == 0)
			{
				Marshal.Copy(this.Sections[Index].GetBuffer(), 0, Ptr, checked((int)this.Sections[Index].Length));
			}
			gCHandle.Free();
		}

		private void WriteSection(int Index, IntPtr Ptr, int Size)
		{
			Compression compType = Compressions.CheckWave(this.CompType) & Index == 0 ? Compression.Implode : this.CompType;
			int compSize = this.SectionSize;
			this.Sections[Index].SetLength((long)this.SectionSize);
			GCHandle gCHandle = GCHandle.Alloc(this.Sections[Index].GetBuffer(), GCHandleType.Pinned);
			Compressions.SCompCompress(gCHandle.AddrOfPinnedObject(), ref compSize, Ptr, Size, checked((uint)compType), 0, checked((int)this.WaveLevel));
			gCHandle.Free();
			this.Sections[Index].SetLength(compSize);
		}

		private void ResizeSection(int Index, int Size)
		{
			byte[] array = (byte[])Array.CreateInstance(typeof(byte), this.SectionSize);
			GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
			this.ReadSection(Index, gCHandle.AddrOfPinnedObject(), this.SectionSize);
			gCHandle.Free();
			Array.Resize<byte>(ref array, Size);
			gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
			this.WriteSection(Index, gCHandle.AddrOfPinnedObject(), Size);
			gCHandle.Free();
			GC.Collect();
		}

		public virtual int CompSize
		{
			get
			{
				int result;
				if (this.FileSize == 0)
				{
					result = 0;
				}
				else
				{
					int size = Compressions.CheckCompress(this.Flags) ? checked((this.Sections.Count + 1) * 4) : 0;
					for (int i = 0; i <= this.Sections.Count - 1; i++)
					{
						size = checked((int)(size + this.Sections[i].Length));
					}
					result = size;
				}
				return result;
			}
		}

		public int FileSize
		{
			get
			{
				return checked((this.Sections.Count - 1) * this.SectionSize + this.FileLast);
			}
		}

		public override void Close()
		{
			if (!this.Closed)
			{
				this.Closed = true;
				if (this.AutoFlush & !this.Flushed)
				{
					this.Flush();
				}
				else
				{
					foreach (MemoryStream ms in this.Sections)
					{
						ms.Close();
					}
				}
				this.Sections.Clear();
				GC.Collect();
				base.Close();
			}
		}

		public byte[] ToArray()
		{
			byte[] result;
			if (this.Closed)
			{
				result = new byte[0];
			}
			else
			{
				if (Compressions.CheckCompress(this.Flags))
				{
					byte[] array = new byte[this.FileSize - 1 + 1];
					GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
					IntPtr intPtr = gCHandle.AddrOfPinnedObject();
					for (int i = 0; i <= this.Sections.Count - 2; i++)
					{
						this.ReadSection(i, intPtr, this.SectionSize);
						checked
						{
							intPtr += this.SectionSize;
						}
					}
					this.ReadSection(checked(this.Sections.Count - 1), intPtr, this.OffsetLast(this.FileSize));
					gCHandle.Free();
					result = array;
				}
				else
				{
					result = this.Sections[0].ToArray();
				}
			}
			return result;
		}

		public void WriteTo(Stream Stream)
		{
			if (!this.Closed)
			{
				if (Compressions.CheckCompress(this.Flags))
				{
					byte[] array = new byte[this.SectionSize - 1 + 1];
					GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
					IntPtr intPtr = gCHandle.AddrOfPinnedObject();
					Stream.SetLength(checked(Stream.Length + (long)this.FileSize));
					for (int i = 0; i <= this.Sections.Count - 2; i++)
					{
						this.ReadSection(i, intPtr, this.SectionSize);
						Stream.Write(array, 0, this.SectionSize);
					}
					int length = this.OffsetLast(this.FileSize);
					this.ReadSection(checked(this.Sections.Count - 1), intPtr, length);
					Stream.Write(array, 0, length);
					gCHandle.Free();
					array = null;
					GC.Collect();
				}
				else
				{
					this.Sections[0].WriteTo(Stream);
				}
			}
		}

		public byte[] GetWaveArray()
		{
			byte[] result;
			if (this.Closed)
			{
				result = new byte[0];
			}
			else
			{
				if (Compressions.CheckCompress(this.Flags) & this.FileSize > this.SectionSize)
				{
					byte[] array = new byte[this.FileSize - 1 + 1];
					GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
					IntPtr intPtr = gCHandle.AddrOfPinnedObject();
					this.ReadSection(0, intPtr, this.SectionSize);
					int size = Compressions.GetWaveSize(ref array);
					if (size == -1)
					{
						size = this.FileSize;
					}
					checked
					{
						intPtr += this.SectionSize;
						int i;
						for (i = 1; i <= this.OffsetLength(size) - 2; i++)
						{
							this.ReadSection(i, intPtr, this.SectionSize);
							intPtr += this.SectionSize;
						}
						this.ReadSection(i, intPtr, (this.Sections.Count - 1 == i) ? this.OffsetLast(this.FileSize) : this.SectionSize);
						gCHandle.Free();
						if (size != this.FileSize)
						{
							Array.Resize<byte>(ref array, size);
						}
					}
					GC.Collect();
					result = array;
				}
				else
				{
					byte[] data = this.ToArray();
					int waveSize = Compressions.GetWaveSize(ref data);
					if (waveSize != -1)
					{
						Array.Resize<byte>(ref data, waveSize);
					}
					GC.Collect();
					result = data;
				}
			}
			return result;
		}

		public BufferedStream GetBufferedStream()
		{
			return new BufferedStream(this, this.SectionSize);
		}

		public override bool CanRead
		{
			get
			{
				return !this.Closed;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return !this.Closed;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return !this.Closed;
			}
		}

		public override void Flush()
		{
			if (!this.Flushed)
			{
				this.Flushed = true;
				BlockTable blockTable = default(BlockTable);
				HashTable hashTable = default(HashTable);
				hashTable.NameA = Encryption.HashString(this.FileName, Encryption.HashType.Hash_Name_A);
				hashTable.NameB = Encryption.HashString(this.FileName, Encryption.HashType.Hash_Name_B);
				hashTable.Locale = this.Locale;
				hashTable.Platform = 0;
				blockTable.FileSize = checked((uint)this.FileSize);
				blockTable.CompSize = checked((uint)this.CompSize);
				blockTable.Flags = this.Flags;
				this.Parent.FlushFile(this, hashTable, blockTable);
			}
		}

		public override long Length
		{
			get
			{
				return (long)this.FileSize;
			}
		}

		public override long Position
		{
			get
			{
				return this._Position;
			}
			set
			{
				this._Position = value;
			}
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			switch (origin)
			{
			case SeekOrigin.Begin:
				this.Position = Math.Min(offset, this.Length);
				break;
			case SeekOrigin.Current:
				this.Position = Math.Min(unchecked(this.Position + offset), this.Length);
				break;
			case SeekOrigin.End:
				this.Position = Math.Max(unchecked(this.Length + offset), 0L);
				break;
			}
			return this.Position;
		}

		public override void SetLength(long value)
		{
			if (!this.Closed && !Compressions.CheckCompress(this.Flags))
			{
				this.Sections[0].SetLength(value);
				this.FileLast = checked((int)value);
			}
			else if (!this.Closed)
			{
				int sectionCount = Math.Max(this.OffsetLength(checked((int)value)), 1);
				checked
				{
					if (sectionCount > this.Sections.Count)
					{
						for (int i = this.Sections.Count; i <= sectionCount - 1; i++)
						{
							this.Sections.Add(new MemoryStream());
						}
					}
					else
					{
						if (sectionCount < this.Sections.Count)
						{
							int lastIndex = this.Sections.Count - 1;
							for (int j = sectionCount; j <= lastIndex; j++)
							{
								this.Sections[sectionCount].Close();
								this.Sections.RemoveAt(sectionCount);
							}
							GC.Collect();
						}
					}
					this.FileLast = value == 0L ? 0 : this.OffsetLast(checked((int)value));
					this.ResizeSection(sectionCount - 1, this.FileLast);
				}
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			checked
			{
				int result;
				if (this.Closed)
				{
					result = 0;
				}
				else
				{
					if (count == 0 | this.Position >= this.FileSize)
					{
						result = 0;
					}
					else
					{
						if (!Compressions.CheckCompress(this.Flags))
						{
							this.Sections[0].Position = this.Position;
							result = this.Sections[0].Read(buffer, offset, count);
							this.Position += result;
						}
						else
						{
							int size = (int)((this.Position + count > this.FileSize) ? (this.FileSize - this.Position) : count);
							int lastIndex = this.OffsetLength((int)(this.Position + size)) - 1;
							int firstIndex = (int)(this.Position / this.SectionSize);
							byte[] array = new byte[(lastIndex - firstIndex + 1) * this.SectionSize];
							GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
							IntPtr intPtr = gCHandle.AddrOfPinnedObject();
							for (int i = firstIndex; i <= lastIndex - 1; i++)
							{
								this.ReadSection(i, intPtr, this.SectionSize);
								intPtr += this.SectionSize;
							}
							this.ReadSection(lastIndex, intPtr, (this.Sections.Count - 1 == lastIndex) ? this.OffsetLast(this.FileSize) : this.SectionSize);
							gCHandle.Free();
							Array.Copy(array, this.Position % this.SectionSize, buffer, offset, size);
							this.Position += size;
							array = null;
							GC.Collect();
							result = size;
						}
					}
				}
				return result;
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (!this.Closed)
			{
				checked
				{
					if (count != 0)
					{
						if (!Compressions.CheckCompress(this.Flags))
						{
							this.Sections[0].Position = this.Position;
							this.Sections[0].Write(buffer, offset, count);
							this.Position += count;
							this.FileLast = (int)this.Sections[0].Length;
						}
						else
						{
							int firstIndex = (int)(this.Position / this.SectionSize);
							int lastIndex = this.OffsetLength((int)(this.Position + count)) - 1;
							if (this.Position + count > this.FileSize)
							{
								this.SetLength(this.Position + count);
							}
							byte[] array = new byte[(lastIndex - firstIndex + 1) * this.SectionSize];
							GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
							IntPtr start = gCHandle.AddrOfPinnedObject();
							IntPtr ptr = start;
							this.ReadSection(firstIndex, start, this.SectionSize);
							if (firstIndex < lastIndex)
							{
								this.ReadSection(lastIndex, ptr + (lastIndex - firstIndex) * this.SectionSize, this.SectionSize);
							}
							Array.Copy(buffer, offset, array, this.Position % this.SectionSize, count);
							for (int i = firstIndex; i <= lastIndex - 1; i++)
							{
								this.WriteSection(i, ptr, this.SectionSize);
								ptr += this.SectionSize;
							}
							this.WriteSection(lastIndex, ptr, (lastIndex == this.Sections.Count - 1) ? this.OffsetLast(this.FileSize) : this.SectionSize);
							gCHandle.Free();
							this.Position += count;
							array = null;
							GC.Collect();
						}
					}
				}
			}
		}

		protected bool Flushed;

		protected bool Closed;

		protected TkMPQ Parent;

		protected int SectionSize;

		protected internal int FileLast;

		private long _Position;
	}
}
