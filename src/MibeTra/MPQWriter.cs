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
			bool flag = this.FileSize == 0;
			if (!flag)
			{
				uint fileKey = this.GetFileKey(FileOffset);
				int[] array = new int[checked(this.Sections.Count + 1)];
				int num = Compressions.CheckCompress(this.Flags) ? checked(array.Length * 4) : 0;
				Stream.Position = (long)checked(FileOffset + num);
				int num2 = checked(this.Sections.Count - 1);
				for (int i = 0; i <= num2; i++)
				{
					array[i] = num;
					byte[] array2 = this.Sections[i].ToArray();
					bool closed = this.Closed;
					if (closed)
					{
						this.Sections[i].Close();
					}
					bool flag2 = (this.Flags & Flags.Encrypted) > (Flags)0U;
					if (flag2)
					{
						Encryption.EncryptData(ref array2, checked(fileKey + (uint)((ulong)i)));
					}
					Stream.Write(array2, 0, array2.Length);
					num += array2.Length;
				}
				GC.Collect();
				if (!Compressions.CheckCompress(this.Flags))
				{
					return;
				}
				Stream.Position = (long)checked(FileOffset);
				array[this.Sections.Count] = num;
				byte[] array3 = (byte[])Array.CreateInstance(typeof(byte), array.Length * 4);
				Buffer.BlockCopy(array, 0, array3, 0, array3.Length);
				bool flag3 = (this.Flags & Flags.Encrypted) > (Flags)0U;
				if (flag3)
				{
					Encryption.EncryptData(ref array3, checked(fileKey - 1U));
				}
				Stream.Write(array3, 0, array3.Length);
				Stream.Position = Stream.Length;
				array3 = null;
				GC.Collect();
			}
		}

		protected virtual uint GetFileKey(int FileOffset)
		{
			string fileName = Path.GetFileName(this.FileName?.Replace('\\', '/'));
			uint num = Encryption.HashString(fileName, Encryption.HashType.Hash_FileKey);
			bool flag = (this.Flags & Flags.ModKey) > (Flags)0U;
			if (flag)
			{
				num = unchecked((uint)((long)this.FileSize ^ (long)((ulong)num + (ulong)((long)FileOffset))));
			}
			return num;
		}

		protected int OffsetLength(int Value)
		{
			return checked((Value + this.SectionSize - 1) / this.SectionSize);
		}

		protected int OffsetLast(int Vaule)
		{
			int num = checked(Vaule % this.SectionSize);
			bool flag = num != 0;
			int result;
			if (flag)
			{
				result = num;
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
			bool flag = Compressions.SCompDecompress(Ptr, ref Size, gCHandle.AddrOfPinnedObject(), checked((int)this.Sections[Index].Length)) == 0;
			if (flag)
			{
				Marshal.Copy(this.Sections[Index].GetBuffer(), 0, Ptr, checked((int)this.Sections[Index].Length));
			}
			gCHandle.Free();
		}

		private void WriteSection(int Index, IntPtr Ptr, int Size)
		{
			Compression compType = Compressions.CheckWave(this.CompType) & Index == 0 ? Compression.Implode : this.CompType;
			int num = this.SectionSize;
			this.Sections[Index].SetLength((long)this.SectionSize);
			GCHandle gCHandle = GCHandle.Alloc(this.Sections[Index].GetBuffer(), GCHandleType.Pinned);
			Compressions.SCompCompress(gCHandle.AddrOfPinnedObject(), ref num, Ptr, Size, checked((uint)compType), 0, checked((int)this.WaveLevel));
			gCHandle.Free();
			this.Sections[Index].SetLength((long)num);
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
				bool flag = this.FileSize == 0;
				int result;
				if (flag)
				{
					result = 0;
				}
				else
				{
					int num = Compressions.CheckCompress(this.Flags) ? checked((this.Sections.Count + 1) * 4) : 0;
					int num2 = checked(this.Sections.Count - 1);
					for (int i = 0; i <= num2; i++)
					{
						num = checked((int)unchecked((long)num + this.Sections[i].Length));
					}
					result = num;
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
			bool closed = this.Closed;
			if (!closed)
			{
				this.Closed = true;
				bool flag = this.AutoFlush & !this.Flushed;
				if (flag)
				{
					this.Flush();
				}
				else
				{
					List<MemoryStream>.Enumerator enumerator = this.Sections.GetEnumerator();
					while (enumerator.MoveNext())
					{
						MemoryStream current = enumerator.Current;
						current.Close();
					}
				}
				this.Sections.Clear();
				GC.Collect();
				base.Close();
			}
		}

		public byte[] ToArray()
		{
			bool closed = this.Closed;
			byte[] result;
			if (closed)
			{
				result = new byte[0];
			}
			else
			{
				bool flag = Compressions.CheckCompress(this.Flags);
				if (flag)
				{
					byte[] array = new byte[this.FileSize - 1 + 1];
					GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
					IntPtr intPtr = gCHandle.AddrOfPinnedObject();
					int num = checked(this.Sections.Count - 2);
					for (int i = 0; i <= num; i++)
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
			bool closed = this.Closed;
			if (!closed)
			{
				bool flag = Compressions.CheckCompress(this.Flags);
				if (flag)
				{
					byte[] array = new byte[this.SectionSize - 1 + 1];
					GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
					IntPtr intPtr = gCHandle.AddrOfPinnedObject();
					Stream.SetLength(checked(Stream.Length + (long)this.FileSize));
					int num = checked(this.Sections.Count - 2);
					int num2;
					for (int i = 0; i <= num; i++)
					{
						this.ReadSection(i, intPtr, this.SectionSize);
						Stream.Write(array, 0, this.SectionSize);
					}
					num2 = this.OffsetLast(this.FileSize);
					this.ReadSection(checked(this.Sections.Count - 1), intPtr, num2);
					Stream.Write(array, 0, num2);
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
			bool closed = this.Closed;
			byte[] result;
			if (closed)
			{
				result = new byte[0];
			}
			else
			{
				bool flag = Compressions.CheckCompress(this.Flags) & this.FileSize > this.SectionSize;
				if (flag)
				{
					byte[] array = new byte[this.FileSize - 1 + 1];
					GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
					IntPtr intPtr = gCHandle.AddrOfPinnedObject();
					int index = 0;
					this.ReadSection(index, intPtr, this.SectionSize);
					int num = Compressions.GetWaveSize(ref array);
					bool flag2 = num == -1;
					if (flag2)
					{
						num = this.FileSize;
					}
					checked
					{
						intPtr += this.SectionSize;
						int num2 = this.OffsetLength(num) - 2;
						int i;
						for (i = 1; i <= num2; i++)
						{
							this.ReadSection(i, intPtr, this.SectionSize);
							intPtr += this.SectionSize;
						}
						this.ReadSection(i, intPtr, (this.Sections.Count - 1 == i) ? this.OffsetLast(this.FileSize) : this.SectionSize);
						gCHandle.Free();
						bool flag3 = num != this.FileSize;
						if (flag3)
						{
							Array.Resize<byte>(ref array, num);
						}
					}
					GC.Collect();
					result = array;
				}
				else
				{
					byte[] array2 = this.ToArray();
					int waveSize = Compressions.GetWaveSize(ref array2);
					bool flag4 = waveSize != -1;
					if (flag4)
					{
						Array.Resize<byte>(ref array2, waveSize);
					}
					GC.Collect();
					result = array2;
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
			bool flag = this.Flushed;
			if (!flag)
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
			bool closed = this.Closed;
			if (!closed && !Compressions.CheckCompress(this.Flags))
			{
				this.Sections[0].SetLength(value);
				this.FileLast = checked((int)value);
			}
			else if (!closed)
			{
				int num = Math.Max(this.OffsetLength(checked((int)value)), 1);
				checked
				{
					bool flag = num > this.Sections.Count;
					if (flag)
					{
						int num2 = this.Sections.Count;
						int num4 = num - 1;
						for (int i = num2; i <= num4; i++)
						{
							this.Sections.Add(new MemoryStream());
						}
					}
					else
					{
						bool flag2 = num < this.Sections.Count;
						if (flag2)
						{
							int num5 = num;
							int num6 = this.Sections.Count - 1;
							for (int j = num5; j <= num6; j++)
							{
								this.Sections[num].Close();
								this.Sections.RemoveAt(num);
							}
							GC.Collect();
						}
					}
					this.FileLast = value == 0L ? 0 : this.OffsetLast(checked((int)value));
					this.ResizeSection(num - 1, this.FileLast);
				}
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			bool closed = this.Closed;
			checked
			{
				int result;
				if (closed)
				{
					result = 0;
				}
				else
				{
					bool flag = count == 0 | this.Position >= (long)this.FileSize;
					if (flag)
					{
						result = 0;
					}
					else
					{
						bool flag2 = !Compressions.CheckCompress(this.Flags);
						if (flag2)
						{
							this.Sections[0].Position = this.Position;
							result = this.Sections[0].Read(buffer, offset, count);
							this.Position += (long)result;
						}
						else
						{
							int num = (int)((this.Position + (long)count > (long)this.FileSize) ? ((long)this.FileSize - this.Position) : ((long)count));
							int num2 = this.OffsetLength((int)(this.Position + (long)num)) - 1;
							int num3 = (int)(this.Position / (long)this.SectionSize);
							byte[] array = (byte[])Array.CreateInstance(typeof(byte), (num2 - num3 + 1) * this.SectionSize);
							GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
							IntPtr intPtr = gCHandle.AddrOfPinnedObject();
							int num4 = num3;
							int num5 = num2 - 1;
							for (int i = num4; i <= num5; i++)
							{
								this.ReadSection(i, intPtr, this.SectionSize);
								intPtr += this.SectionSize;
							}
							this.ReadSection(num2, intPtr, (this.Sections.Count - 1 == num2) ? this.OffsetLast(this.FileSize) : this.SectionSize);
							gCHandle.Free();
							Array.Copy(array, this.Position % (long)this.SectionSize, buffer, (long)offset, (long)num);
							this.Position += (long)num;
							array = null;
							GC.Collect();
							result = num;
						}
					}
				}
				return result;
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			bool closed = this.Closed;
			if (!closed)
			{
				bool flag = count == 0;
				checked
				{
					if (!flag)
					{
						bool flag2 = !Compressions.CheckCompress(this.Flags);
						if (flag2)
						{
							this.Sections[0].Position = this.Position;
							this.Sections[0].Write(buffer, offset, count);
							this.Position += (long)count;
							this.FileLast = (int)this.Sections[0].Length;
						}
						else
						{
							int num = (int)(this.Position / (long)this.SectionSize);
							int num2 = this.OffsetLength((int)(this.Position + (long)count)) - 1;
							bool flag3 = this.Position + (long)count > (long)this.FileSize;
							if (flag3)
							{
								this.SetLength(this.Position + (long)count);
							}
							byte[] array = (byte[])Array.CreateInstance(typeof(byte), (num2 - num + 1) * this.SectionSize);
							GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
							IntPtr value = gCHandle.AddrOfPinnedObject();
							IntPtr ptr = value;
							this.ReadSection(num, value, this.SectionSize);
							bool flag4 = num < num2;
							if (flag4)
							{
								this.ReadSection(num2, ptr + (num2 - num) * this.SectionSize, this.SectionSize);
							}
							Array.Copy(buffer, (long)offset, array, this.Position % (long)this.SectionSize, (long)count);
							int num3 = num;
							int num4 = num2 - 1;
							for (int i = num3; i <= num4; i++)
							{
								this.WriteSection(i, ptr, this.SectionSize);
								ptr += this.SectionSize;
							}
							this.WriteSection(num2, ptr, (num2 == this.Sections.Count - 1) ? this.OffsetLast(this.FileSize) : this.SectionSize);
							gCHandle.Free();
							this.Position += (long)count;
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
