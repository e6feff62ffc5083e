using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.CompilerServices;
// Visual Basic 호환성을 위해 추가된 코드
using Microsoft.VisualBasic;

namespace MibeTra
{
	public class MPQReader : Stream
	{
		protected internal List<MemoryStream> Sections;
		public readonly int FileSize;
		public readonly int CompSize;
		public readonly int RealSize;
		public readonly string FileName;
		protected internal int FileOffset;
		protected internal int HashIndex;
		protected internal uint Key;
		protected int SectionSize;
		public readonly Flags Flags;
		
		protected bool Closed;
		private long _Position;
		
		protected internal MPQReader(Stream Stream, string FilePath, BlockTable Block, int _SectionSize, int _HashIndex, [Optional, DefaultParameterValue(true)] bool RealPath)
		{
			Flags = Block.Flags;
			FileName = FilePath;
			HashIndex = _HashIndex;
			FileSize = Convert.ToInt32(Block.FileSize);
			SectionSize = 512 << _SectionSize;
			FileOffset = Block.FileOffset;
			CompSize = Convert.ToInt32(Block.CompSize);
			Sections = new List<MemoryStream>();
			if ((Flags & MibeTra.Flags.Encrypted) != 0)
			{
				GetFileKey(Stream, RealPath);
			}
			
			if (GetSections(Stream, ref RealSize) == false)
			{
				Close();
			}
			
		}

		protected virtual void GetFileKey(Stream Stream, bool FKey)
		{
			if (FKey)
			{
				//파일 이름으로 키 설정
				Key = Encryption.HashString(Path.GetFileName(FileName.Replace('\\', '/')), Encryption.HashType.Hash_FileKey);
				if ((Flags & MibeTra.Flags.ModKey) != 0)
				{
					Key = (uint) ((unchecked((long) Key) + FileOffset) ^ FileSize);
				}
			}
			else
			{
				//첫 8바이트로 키 찾기
				byte[] Buffer = new byte[8];
				Stream.Position = FileOffset;
				Stream.Read(Buffer, 0, 8);
				Key = unchecked((uint) Encryption.FindFileKey(ref Buffer, FileSize, SectionSize));
				if (Buffer == null)
				{
					Close();
				}
				Buffer = null;
			}
		}

		protected virtual bool GetSections(Stream Stream, ref int CSize)
		{
			
			if (FileSize == 0)
			{
				return true;
			}
			
			
			BinaryReader Reader = new BinaryReader(Stream);
			
			if (FileOffset < 0 | FileOffset > Stream.Length)
			{
				return false;
			}
			Stream.Position = FileOffset;
			byte[] ByteData;
			int SectionCount;
			int[] SectionOffset;
			int i, j;
			MemoryStream SectionStream;
			int SectionOffsetSize;
			
			if (MibeTra.Compressions.CheckCompress(Flags))
			{
				//데이터 압축됨
				SectionCount = OffsetLength(FileSize);
				//실제 데이터의 섹션개수
				SectionOffset = new int[SectionCount + 1];
				//섹션 포인터
				
				ByteData = Reader.ReadBytes((SectionCount + 1) * 4);
				//섹션 포인터 데이터
				if ((Flags & MibeTra.Flags.Encrypted) != 0)
				{
					Encryption.DecryptData(ref ByteData, Convert.ToUInt32(Key - 1));
				}
				Buffer.BlockCopy(ByteData, 0, SectionOffset, 0, ByteData.Length);
				//포인터를 배열화
				
				ByteData = new byte[SectionSize];
				//배열 초기화
				
				i = FileOffset + SectionOffset[0];
				if (i < 0 | i > Stream.Length)
				{
					return false;
				}
				Stream.Position = i;
				for (j = 0; j <= SectionCount - 1; ++j)
				{
					SectionOffsetSize = SectionOffset[j + 1] - SectionOffset[j];
					//섹션 크기
					if (SectionOffsetSize < 0 | SectionOffsetSize > SectionSize)
					{
						break;
					}
					SectionStream = new MemoryStream();
					ByteData = Reader.ReadBytes(SectionOffsetSize);
					if ((Flags & MibeTra.Flags.Encrypted) != 0)
					{
						Encryption.DecryptData(ref ByteData, unchecked((uint) (Key + j)));
					}
					//암호화 조회
					SectionStream.Write(ByteData, 0, SectionOffsetSize);
					Sections.Add(SectionStream);
				}
				CSize = SectionOffset[SectionCount];
				//압축된 크기를 전역 변수에 리턴
				System.GC.Collect();
				return true;
			}
			
			//데이터 압축 되지 않음
			byte[] FileByte = Reader.ReadBytes(FileSize);
			MemoryStream FileStream = new MemoryStream();
			if ((Flags & MibeTra.Flags.Encrypted) != 0)
			{
				Encryption.DecryptData(ref FileByte, Convert.ToUInt32(Key));
			}
			FileStream.Write(FileByte, 0, FileSize);
			Sections.Add(FileStream);
			CSize = FileSize;
			FileByte = null;
			System.GC.Collect();
			return true;
		}

		protected int OffsetLength(int Value)
		{
			return (Value + SectionSize - 1) / SectionSize;
		}

		protected int OffsetLast(int Vaule)
		{
			int Value = Vaule % SectionSize;
			if (Value != 0)
			{
				return Value;
			}
			return SectionSize;
		}

		private void ReadSection(int Index, IntPtr Ptr, int Size)
		{
			GCHandle ByteHnd = GCHandle.Alloc(Sections[Index].GetBuffer(), System.Runtime.InteropServices.GCHandleType.Pinned);
			Compressions.SCompDecompress(Ptr, ref Size, ByteHnd.AddrOfPinnedObject(), Convert.ToInt32(Sections[Index].Length));
			ByteHnd.Free();
		}

		public override void Close()
		{
			if (Closed)
			{
				return;
			}
			Closed = true;
			foreach (MemoryStream ms in Sections)
			{
				ms.Close();
			}
			Sections.Clear();
			System.GC.Collect();
			base.Close();
		}
		
		public byte[] ToArray()
		{
			checked
			{
				if (Closed | FileSize == 0)
				{
					return new byte[0];
				}
				if (MibeTra.Compressions.CheckCompress(Flags))
				{
					//압축됨
					//즉 단일 섹션은 아님
					byte[] Byte = new byte[FileSize];
					//원본 데이터 배열
					
					GCHandle DestP = System.Runtime.InteropServices.GCHandle.Alloc(Byte, System.Runtime.InteropServices.GCHandleType.Pinned);
					IntPtr DestPtr = DestP.AddrOfPinnedObject();
					//원본 데이터 포인터
					int i;
					for (i = 0; i <= Sections.Count - 2; ++i)
					{
						ReadSection(i, DestPtr, SectionSize);
						DestPtr += SectionSize;
					}
					
					ReadSection(i, DestPtr, this.OffsetLast(FileSize));
					
					DestP.Free();
					return Byte;
				}
				else
				{
					return Sections[0].ToArray();
				}
			}
		}
		
		public void WriteTo(Stream Stream)
		{
			checked
			{
				if (Closed | FileSize == 0)
				{
					return;
				}
				if (MibeTra.Compressions.CheckCompress(Flags))
				{
					//압축됨
					//즉 단일 섹션은 아님
					byte[] Byte = new byte[SectionSize];
					//원본 데이터 배열
					
					GCHandle DestP = System.Runtime.InteropServices.GCHandle.Alloc(Byte, System.Runtime.InteropServices.GCHandleType.Pinned);
					IntPtr DestPtr = DestP.AddrOfPinnedObject();
					//원본 데이터 포인터
					
					Stream.SetLength(Stream.Length + FileSize);
					int i;
					for (i = 0; i <= Sections.Count - 2; ++i)
					{
						ReadSection(i, DestPtr, SectionSize);
						Stream.Write(Byte, 0, SectionSize);
					}
					
					int Length = this.OffsetLast(FileSize);
					ReadSection(i, DestPtr, Length);
					Stream.Write(Byte, 0, Length);
					
					DestP.Free();
					Byte = null;
					System.GC.Collect();
				}
				else
				{
					Sections[0].WriteTo(Stream);
				}
			}
		}

		public byte[] GetWaveArray()
		{
			checked
			{
				if (Closed)
				{
					return new byte[0];
				}
				if (MibeTra.Compressions.CheckCompress(Flags) & FileSize > SectionSize)
				{
					//여러개의 섹션으로 이루어짐
					byte[] Byte = new byte[FileSize];
					//원본 데이터 배열
					
					GCHandle DestP = System.Runtime.InteropServices.GCHandle.Alloc(Byte, System.Runtime.InteropServices.GCHandleType.Pinned);
					IntPtr DestPtr = DestP.AddrOfPinnedObject();
					//원본 데이터 포인터
					
					ReadSection(0, DestPtr, SectionSize);
					//첫 섹션의 데이터로 Wave헤더 검사
					int Size = Compressions.GetWaveSize(ref Byte);
					
					if (Size == -1)
					{
						Size = FileSize;
						//Wave가 아니면 Unsafe로 판단한다
					}
					
					DestPtr = DestPtr + SectionSize;
					//포인터를 증가시킨다 (이미 Wave헤더로 사용한 첫 섹션 +1)
					int i;
					for (i = 1; i <= OffsetLength(Size) - 2; ++i)
					{
						ReadSection(i, DestPtr, SectionSize);
						DestPtr += SectionSize;
					}
					ReadSection(i, DestPtr, (Sections.Count - 1 == i) ? this.OffsetLast(FileSize) : SectionSize);
					
					DestP.Free();
					//Wave헤더로 받은 실제 파일크기만큼 배열을 조정
					if (Size != FileSize)
					{
						Array.Resize(ref Byte, Size);
					}
					System.GC.Collect();
					return Byte;
				}
				else
				{
					//단일섹션으로 하나의 섹션만 검사하면 된다. 또한 첫 섹션 데이터가 결국 헤더 정보이므로 통째로 읽는다
					byte[] Data = ToArray();
					//Wave헤더 검사
					int Size = Compressions.GetWaveSize(ref Data);
					//Wave검사 가능
					if (Size != -1)
					{
						Array.Resize(ref Data, Size);
					}
					System.GC.Collect();
					return Data;
				}
			}
		}
		
		public BufferedStream GetBufferedStream()
		{
			return new BufferedStream(this, SectionSize);
		}
		#region Stream Implementation
		
		public override bool CanRead
		{
			get
			{
				return Closed == false;
			}
		}
		
		public override bool CanSeek
		{
			get
			{
				return Closed == false;
			}
		}
		
		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}
		
		public override void Flush()
		{
		}
		
		public override long Length
		{
			get
			{
				return FileSize;
			}
		}
		
		public override long Position
		{
			get
			{
				return _Position;
			}
			set
			{
				_Position = value;
			}
		}
		
		public override long Seek(long offset, SeekOrigin origin)
		{
			switch (origin)
			{
				case SeekOrigin.Begin:
					Position = Math.Min(offset, Length);
					break;
				case SeekOrigin.Current:
					Position = Math.Min(Position + offset, Length);
					break;
				case SeekOrigin.End:
					Position = Math.Max(Length + offset, 0L);
					break;
			}
			return Position;
		}
		
		public override void SetLength(long value)
		{
			throw new NotSupportedException("해당 MPQ 스트림에서는 크기를 변경할수 없습니다");
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			checked
			{
				if (Closed)
				{
					return 0;
				}
				if (count == 0)
				{
					return 0;
				}
				if (Position >= FileSize)
				{
					return 0;
				}
				
				if (Compressions.CheckCompress(Flags) == false)
				{
					Sections[0].Position = Position;
					int read = Sections[0].Read(buffer, offset, count);
					Position += read;
					return read;
				}
				
				int size = Convert.ToInt32(((Position + count) > FileSize ? FileSize - Position : count));
				int lastIndex = OffsetLength((int)(Position + size)) - 1;
				int firstIndex = (int)(Position / SectionSize);
				byte[] data = new byte[(lastIndex - firstIndex + 1) * SectionSize];
				GCHandle g = GCHandle.Alloc(data, GCHandleType.Pinned);
				IntPtr d = g.AddrOfPinnedObject();
				for (int i = firstIndex; i <= lastIndex - 1; i++)
				{
					ReadSection(i, d, SectionSize);
					d += SectionSize;
				}
				
				ReadSection(lastIndex, d, (Sections.Count - 1 == lastIndex) ? OffsetLast(FileSize) : SectionSize);
				
				g.Free();
				System.Array.Copy(data, Position % SectionSize, buffer, offset, size);
				
				Position += size;
				data = null;
				System.GC.Collect();
				return size;
			}
		}
		
		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new NotSupportedException("해당 MPQ 스트림에서는 크기를 변경할수 없습니다");
		}
		#endregion
	}
}
