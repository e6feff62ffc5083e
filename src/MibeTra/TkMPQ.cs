using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualBasic;

namespace MibeTra {
    /// <summary>
    /// MPQ 파일 압축 형식
    /// </summary>
	public enum Compression : int {
        /// <summary>
        /// 압축되지 않음
        /// </summary>
		None = 0,
        /// <summary>
        /// 허프만 압축
        /// </summary>
		Huffman = 0x1,
        /// <summary>
        /// 내부 압축
        /// </summary>
		Implode = 0x8,
        /// <summary>
        /// 모노 오디오 압축
        /// </summary>
		WaveMono = 0x41,
        /// <summary>
        /// 스테레오 오디오 압축
        /// </summary>
		WaveStreo = 0x81
	}
    /// <summary>
    /// MPQ 파일 설정
    /// </summary>
	public enum Flags : uint {
        /// <summary>
        /// 내부압축
        /// </summary>
		Imploded = 0x100,
        /// <summary>
        /// 그 외의 압축
        /// </summary>
		Compressed = 0x200,
        /// <summary>
        /// 암호화되어 있음
        /// </summary>
		Encrypted = 0x10000,
        /// <summary>
        /// 암호화 키를 조작함
        /// </summary>
		ModKey = 0x20000,
        /// <summary>
        /// 지워진 파일
        /// </summary>
		Deleted = 0x02000000,
        /// <summary>
        /// 파일 존재함
        /// </summary>
		Exists = 0x80000000
	}
    /// <summary>
    /// 특정 파일의 언어
    /// </summary>
	public enum Locale : ushort {
        /// <summary>
        /// 중립
        /// </summary>
		Neutral = 0x0,
        /// <summary>
        /// 중국어
        /// </summary>
		Chinese = 0x404,
        /// <summary>
        /// 체코어
        /// </summary>
		Czech = 0x405,
        /// <summary>
        /// 독일어
        /// </summary>
		German = 0x407,
        /// <summary>
        /// 영어
        /// </summary>
		English = 0x409,
        /// <summary>
        /// 영국식 영어
        /// </summary>
		EnglishUK = 0x809,
        /// <summary>
        /// 스페인어
        /// </summary>
		Spanish = 0x40A,
        /// <summary>
        /// 프랑스어
        /// </summary>
		French = 0x40c,
        /// <summary>
        /// 이탈리아어
        /// </summary>
		Italian = 0x410,
        /// <summary>
        /// 일본어
        /// </summary>
		Japanese = 0x411,
        /// <summary>
        /// 한국어
        /// </summary>
		Korean = 0x412,
        /// <summary>
        /// 폴란드어
        /// </summary>
		Polish = 0x415,
        /// <summary>
        /// 포르투갈어
        /// </summary>
		Portuguese = 0x416,
        /// <summary>
        /// 러시아어
        /// </summary>
		Russsuan = 0x419
	}
    /// <summary>
    /// 오디오 압축 레벨
    /// </summary>
	public enum WaveLevel : int {
		Low = 0x0,
		Medium = 0x3,
		High = 0x1
	}

    /// <summary>
    /// MPQ 파일을 읽는다
    /// </summary>
	public class TkMPQ : IDisposable {
        /// <summary>
        /// 현재 MPQ의 버젼
        /// </summary>
		protected ushort MPQVersion;
        /// <summary>
        /// 현재 MPQ 파일의 섹션 크기
        /// 이 값은 반드시 3 이상이어야 함
        /// </summary>
		protected ushort SectionSize;
        /// <summary>
        /// 해시 테이블
        /// </summary>
		protected HashTable[] HashTables;
        /// <summary>
        /// 파일 테이블
        /// </summary>
		protected BlockTable[] BlockTables;
        /// <summary>
        /// 실제 파일의 내용이 포함된 묶음
        /// </summary>
		protected MemoryStream FileData;

        /// <summary>
        /// MPQ 에러 처리 여부
        /// 이게 False일경우 오류가 생겨도 오류를 무시하고 계속 진행함
        /// 비추천. 보안 프로그램이나 상용 프로그램에는 최대한 빈공간을 남기지 않기 위하여 사용함.
        /// </summary>
		public bool ThrowError;
        /// <summary>
        /// 목록파일이 없을 경우 파일 이름을 지정해주는 함수
        /// int를 매개변수로 받아 string을 반환함
        /// 매개변수는 파일의 인덱스이며, 해당 인덱스가 파일의 목록파일에 존재하지 않을 경우 사용됨
        /// </summary>
		public Func<int, string> FileNamer;

        /// <summary>
        /// 신규 MPQ파일을 생성해서 엽니다
        /// </summary>
        /// <param name="HashSize">해시 테이블의 크기, 실제 크기는 이 값보다 작음</param>
        /// <param name="_SectorSize">섹션의 크기, 작을수록 파일의 크기가 감소하나 에러 문이 빈번하게 발생함, 3 이상이어야 함</param>
		public TkMPQ(int HashSize = 1024, ushort _SectorSize = 3) {
			ThrowError = false;
			FileNamer = DefaultNamer;
			HashTables = new HashTable[MPQTables.GetHashSize(HashSize) - 1 + 1];
			FileData = new MemoryStream();
			SectionSize = _SectorSize;

			FileData.SetLength(32L);

			BlockTables = new BlockTable[0];

			{
				int tempLoopVar_I = 0;
				int tempLoopVar_To = HashTables.Length - 1;
				for (int i = tempLoopVar_I; i <= tempLoopVar_To; i++) {
					HashTables[i].BlockTable = -1;
				}
			}
		}

        /// <summary>
        /// Stream에서 MPQ파일을 읽어옵니다
        /// </summary>
        /// <param name="Stream">MPQ파일로 부터 읽어들인 스트림</param>
		public TkMPQ(Stream Stream) {
			ThrowError = false;
			FileNamer = DefaultNamer;

			OpenMPQ(Stream);
		}

        /// <summary>
        /// 파일이름에서 MPQ파일을 읽어옵니다
        /// </summary>
        /// <param name="FileName">읽어들일 MPQ파일의 이름</param>
		public TkMPQ(string FileName) {
			ThrowError = false;
			FileNamer = DefaultNamer;

			var Stream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
			try {
				OpenMPQ(Stream);
			} finally {
				Stream.Close();
			}
		}

        /// <summary>
        /// MPQ 파일을 닫습니다
        /// </summary>
		public void Close() {
			FileData.Close();
			HashTables = null;
			BlockTables = null;
		}

        /// <summary>
        /// MPQ 파일을 닫습니다
        /// </summary>
		public void Dispose() {
			Close();

			GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Stream에서 MPQ파일을 읽어옵니다
        /// </summary>
        /// <param name="Stream">MPQ파일로 부터 읽어들인 스트림</param>
		public virtual void OpenMPQ(Stream Stream) {
			long BlockOffset;
			long HashOffset;
			long Offset;

			int SectionOffset;
			int BlockPos;
			int HashPos;

			SectionOffset = GetHeader(Stream);
			var Reader = new BinaryReader(Stream);
			if (Stream.Length <= SectionOffset)
				throw new IOException("올바른 MPQ 파일이 아닙니다");
			if (FileData != null)
				FileData.Close();
            //아카이브 크기 생략
			Reader.ReadUInt32();

            //MPQ 헤더 데이터 읽기
			MPQVersion = Reader.ReadUInt16();
			SectionSize = Reader.ReadUInt16();
			HashOffset = Reader.ReadInt32();
			BlockOffset = Reader.ReadInt32();

			HashPos = Reader.ReadInt32() & 0xfffffff;
			BlockPos = Reader.ReadInt32() & 0xfffffff;

			FileData = new MemoryStream();

			Offset = Stream.Length - SectionOffset;
			if (HashOffset > 0)
				Offset = Math.Min(Offset, HashOffset);
			if (BlockOffset > 0)
				Offset = Math.Min(Offset, BlockOffset);
			FileData.Position = 32;
			FileData.Write(Reader.ReadBytes((int)Offset), 0, (int)Offset - 32);

            //해시 테이블 읽기
			Stream.Position = SectionOffset + HashOffset;
			HashTables = MPQTables.GetHashTable(Reader, HashPos);

            //파일 테이블 읽기
			Stream.Position = SectionOffset + BlockOffset;
			BlockTables = MPQTables.GetBlockTable(Reader, BlockPos);
		}

        /// <summary>
        /// MPQ 파일을 저장합니다
        /// </summary>
        /// <param name="FileName">저장할 MPQ의 이름. 이 파일이 이미 존재하는 경우 덮어쓰기 함</param>
		public void SaveMPQ(string FileName) {
			var Stream = new FileStream(FileName, FileMode.OpenOrCreate);
			SaveMPQ(Stream);
			Stream.SetLength(GetHeader(Stream) + ArchiveSize);

			Stream.Flush();
			Stream.Close();
		}
		public virtual void SaveMPQ(Stream Stream) {
			int BlockPos;
			int HashPos;
			int SectionOffset;

			BinaryWriter Writer = new BinaryWriter(Stream);
			SectionOffset = GetHeader(Stream);

			Stream.Position = SectionOffset;
			FileData.WriteTo(Stream);
			HashPos = (int)Stream.Position - SectionOffset;
			MPQTables.SetHashTable(Writer, HashTables);
			BlockPos = (int)Stream.Position - SectionOffset;
			MPQTables.SetBlockTable(Writer, BlockTables);

			Stream.Position = SectionOffset;
			Writer.Write("MPQ".ToCharArray());
			Stream.WriteByte(0x1a);

			Writer.Write(32);
			Writer.Write(ArchiveSize);
			Writer.Write(MPQVersion);
			Writer.Write(SectionSize);
			Writer.Write(HashPos);
			Writer.Write(BlockPos);
			Writer.Write(HashTables.Length);
			Writer.Write(BlockTables.Length);
		}

		protected int GetHeader(Stream Stream) {
            //MPQ 표식을 찾으면 즉시 옵셋 반환
			byte[] Buffer = new byte[8];
			Stream.Position = 0;
			while (Stream.Length >= Stream.Position + 8) {
				Stream.Read(Buffer, 0, 8);
				if ((BitConverter.ToInt32(Buffer, 0) == 0x1a51504d) & 16L < BitConverter.ToUInt32(Buffer, 4)) {
					return (int)(Stream.Position - 8L);
				}
				Stream.Position += 504L;
			}
			return (int)Stream.Position;
		}

        /// <summary>
        /// 현재 읽는 MPQ파일의 버젼을 읽습니다
        /// </summary>
		public int Version {
			get {
				return MPQVersion;
			}
		}

		public int ArchiveSize {
			get {
				int TableSize = (HashTables.Length + BlockTables.Length) * 0x10;
				return (int)(FileData.Length + TableSize);
			}
		}

        /// <summary>
        /// 파일 테이블 배열의 갯수
        /// </summary>
		public int FileCount {
			get {
				return BlockTables.Length;
			}
		}

		protected virtual string DefaultNamer(int Index) {
			return "Unkowns\\File " + Strings.Right("00" + Conversion.Hex(Index), Math.Max(Conversion.Hex(Index).Length, 2));
		}

        /// <summary>
        /// 파일이름을 이용해 파일을 찾고 성공할 경우 해시 인덱스를 반환합니다.
        /// </summary>
        /// <param name="FileName">찾을 파일이름</param>
        /// <param name="Locale">파일의 로케일</param>
		public int FindFile(string FileName, Locale Locale = MibeTra.Locale.English) {
			HashTable HashData;
			uint HashA;
			uint HashB;

			uint SearchIndex = (uint)(Encryption.HashString(FileName, Encryption.HashType.Hash_TableOffset) % (ulong)HashTables.Length);
			HashA = Encryption.HashString(FileName, Encryption.HashType.Hash_Name_A);
			HashB = Encryption.HashString(FileName, Encryption.HashType.Hash_Name_B);
			{
				int tempLoopVar_I = 0;
				int tempLoopVar_To = HashTables.Length - 1;
				for (int i = tempLoopVar_I; i <= tempLoopVar_To; i++) {
					HashData = HashTables[(int)unchecked((SearchIndex + i) % HashTables.Length)];
					if (HashData.BlockTable == -1)
						break;
					if (HashData.BlockTable != -2) {
                        if (!(HashData.Locale == Locale | HashData.Locale == MibeTra.Locale.Neutral)) continue;
						if ((BlockTables[HashData.BlockIndex].Flags & Flags.Exists) == 0)
							continue;
						if ((HashData.NameA == HashA) & (HashData.NameB == HashB)) {
							return (int)unchecked((SearchIndex + i) % HashTables.Length);
						}
					}
				}
			}
			return -1;
		}

        /// <summary>
        /// 파일이 존재하는 모든 해시 인덱스의 배열을 반환합니다.
        /// </summary>
		public int[] FindFiles() {
			List<int> Indices = new List<int>();
			{
				int tempLoopVar_I = 0;
				int tempLoopVar_To = HashTables.Length - 1;
				for (int i = tempLoopVar_I; i <= tempLoopVar_To; i++) {
					if (HashTables[i].BlockTable != -1 && HashTables[i].BlockTable != -2 && BlockTables.Length > HashTables[i].BlockIndex)
						Indices.Add(i);
				}
			}
			return Indices.ToArray();
		}

        /// <summary>
        /// FindFiles에 의해 찾은 해시 인덱스의 배열을 파일이름의 배열로 변환합니다
        /// </summary>
        /// <param name="HashIndex">파일이름으로 변환할 해시 인덱스 배열</param>
        /// <param name="FileList">한개 이상의 파일이름 배열, 이 값을 입력하지 않을 경우 외부 목록파일이 없을 경우 사용하는 파일이름을 사용합니다</param>
		public string[] FindName(int[] HashIndex, string[] FileList) {
			string[] FileNames;
			uint[] HashARay;
			uint[] HashBRay;
			int Offset;

			if (FileList == null)
				FileList = new string[0];
			HashARay = new uint[FileList.Length - 1 + 1];
			HashBRay = new uint[FileList.Length - 1 + 1];
			FileNames = new string[HashIndex.Length - 1 + 1];
			{
				int tempLoopVar_I = 0;
				int tempLoopVar_To = FileList.Length - 1;
				for (int i = tempLoopVar_I; i <= tempLoopVar_To; i++) {
					HashARay[i] = Encryption.HashString(FileList[i], Encryption.HashType.Hash_Name_A);
					HashBRay[i] = Encryption.HashString(FileList[i], Encryption.HashType.Hash_Name_B);
				}
			}
			{
				int tempLoopVar_I = 0;
				int tempLoopVar_To = HashIndex.Length - 1;
				for (int i = tempLoopVar_I; i <= tempLoopVar_To; i++) {
					if (HashTables.Length > HashIndex[i] && HashTables[HashIndex[i]].BlockTable != -1 && HashTables[HashIndex[i]].BlockTable != -2 && BlockTables.Length > HashTables[HashIndex[i]].BlockIndex) {
						Offset = HashIndexOf(HashTables[HashIndex[i]], HashARay, HashBRay);
						FileNames[i] = Offset == -1 ? FileNamer(HashIndex[i]) : FileList[Offset];
					}
				}
			}
			return FileNames;
		}

		public void GetListfiles(List<string> FileList) {
			MPQReader[] FileProvider = GetFiles("(listfile)");
			for (int A = 0; A <= FileProvider.Length - 1; A++) {
				if (FileProvider[A].CanRead) {
					var Reader = new StreamReader(FileProvider[A], System.Text.Encoding.Default);
					while (!Reader.EndOfStream)
						FileList.Add(Reader.ReadLine());
					FileProvider[A].Close();
					Reader.Close();
				}
			}
		}

		public Locale GetFileLocale(uint HashIndex) {
			return HashTables[(int)HashIndex].Locale;
		}

		protected int HashIndexOf(HashTable FileHash, uint[] HashA, uint[] HashB) {
			int MaxIndex = HashA.Length - 1;
			{
				int tempLoopVar_I = 0;
				int tempLoopVar_To = MaxIndex;
				for (int i = tempLoopVar_I; i <= tempLoopVar_To; i++) {
					if ((FileHash.NameA == HashA[i]) & (FileHash.NameB == HashB[i]))
						return i;
				}
			}
			return -1;
		}

		public virtual MPQReader GetFile(string FileName, Locale Locale = MibeTra.Locale.English) {
			HashTable HashData;
			int FileIndex;
			uint HashA;
			uint HashB;

			uint SearchIndex = (uint)(Encryption.HashString(FileName, Encryption.HashType.Hash_TableOffset) % (ulong)HashTables.Length);
			FileIndex = -1;
			HashA = Encryption.HashString(FileName, Encryption.HashType.Hash_Name_A);
			HashB = Encryption.HashString(FileName, Encryption.HashType.Hash_Name_B);
			{
				int tempLoopVar_I = 0;
				int tempLoopVar_To = HashTables.Length - 1;
				for (int i = tempLoopVar_I; i <= tempLoopVar_To; i++) {
					HashData = HashTables[(int)unchecked((SearchIndex + i) % HashTables.Length)];
					if (HashData.BlockTable == -1)
						break;
					if (HashData.BlockTable != -2 && HashData.Locale == Locale) {
						if ((BlockTables[HashData.BlockIndex].Flags & Flags.Exists) == 0) {
							continue;
                        }
                        if ((HashData.NameA == HashA) & (HashData.NameB == HashB)) {
                            FileIndex = (int)unchecked((SearchIndex + i) % HashTables.Length);
                        }
                    }
				}
			}
            //파일 찾기 실패 시 Neutral Locale 다시 찾기
			if (FileIndex == -1) {
				if (Locale != MibeTra.Locale.Neutral) {
					return GetFile(FileName, MibeTra.Locale.Neutral);
				} else if (ThrowError)
					throw new FileNotFoundException("File not found : " + FileName, FileName);
				return null;
			}
            //파일 반환
			return new MPQReader(FileData, FileName, BlockTables[HashTables[FileIndex].BlockIndex], SectionSize, FileIndex, true);
		}

		public virtual MPQReader[] GetFiles(string[] FileList = null) {
			List<MPQReader> Results;
			uint[] HashARay;
			uint[] HashBRay;
			int Offset;
			Results = new List<MPQReader>();
			if (FileList == null)
				FileList = new string[0];
			HashARay = new uint[FileList.Length - 1 + 1];
			HashBRay = new uint[FileList.Length - 1 + 1];
			{
				int tempLoopVar_I = 0;
				int tempLoopVar_To = FileList.Length - 1;
				for (int i = tempLoopVar_I; i <= tempLoopVar_To; i++) {
					HashARay[i] = Encryption.HashString(FileList[i], Encryption.HashType.Hash_Name_A);
					HashBRay[i] = Encryption.HashString(FileList[i], Encryption.HashType.Hash_Name_B);
				}
			}
			{
				int tempLoopVar_I = 0;
				int tempLoopVar_To = HashTables.Length - 1;
				for (int i = tempLoopVar_I; i <= tempLoopVar_To; i++) {
					if (HashTables[i].BlockTable != -1 && HashTables[i].BlockTable != -2 && BlockTables.Length > HashTables[i].BlockIndex) {
						Offset = HashIndexOf(HashTables[i], HashARay, HashBRay);
						if (Offset == -1) {
							Results.Add(new MPQReader(FileData, FileNamer(i), BlockTables[HashTables[i].BlockIndex], SectionSize, i, false));
						} else {
							Results.Add(new MPQReader(FileData, FileList[Offset], BlockTables[HashTables[i].BlockIndex], SectionSize, i, true));
						}
					}
				}
			}
			return Results.ToArray();
		}

		public virtual MPQReader[] GetFiles(string FileName) {
			List<MPQReader> Results;
			HashTable HashData;
			uint HashA;
			uint HashB;

			uint SearchIndex = (uint)(Encryption.HashString(FileName, Encryption.HashType.Hash_TableOffset) % (ulong)HashTables.Length);
			Results = new List<MPQReader>();
			HashA = Encryption.HashString(FileName, Encryption.HashType.Hash_Name_A);
			HashB = Encryption.HashString(FileName, Encryption.HashType.Hash_Name_B);
			{
				int tempLoopVar_I = 0;
				int tempLoopVar_To = HashTables.Length - 1;
				for (int i = tempLoopVar_I; i <= tempLoopVar_To; i++) {
					HashData = HashTables[(int)unchecked((SearchIndex + i) % HashTables.Length)];
					if (HashData.BlockTable == -1)
						break;
					if (HashData.BlockTable != -2 && BlockTables.Length > HashData.BlockIndex) {
						if ((HashData.NameA == HashA) & (HashData.NameB == HashB)) {
							Results.Add(new MPQReader(FileData, FileName, BlockTables[HashData.BlockIndex], SectionSize, (int)unchecked((SearchIndex + i) % HashTables.Length), true));
                        }
                    }
				}
            }
			return Results.ToArray();
		}

		public virtual object GetFileByIndex(int HashIndex, string FileName = null) {
			HashTable HashData = HashTables[HashIndex];
			if (HashData.BlockTable == -1) return null;
			if (HashData.BlockTable == -2) return null;
			if (BlockTables.Length <= HashData.BlockIndex) return null;
			string Filename2;
			bool IsFilename;
			if (FileName != null) {
				uint tempHashA = Encryption.HashString(FileName, Encryption.HashType.Hash_Name_A);
				uint tempHashB = Encryption.HashString(FileName, Encryption.HashType.Hash_Name_B);
				IsFilename = (HashData.NameA == tempHashA) & (HashData.NameB == tempHashB);
            } else {
                IsFilename = false;
            }
            Filename2 = IsFilename ? FileName : FileNamer(HashIndex);
			return new MPQReader(FileData, Filename2, BlockTables[HashData.BlockIndex], SectionSize, HashIndex, IsFilename);
		}

		public virtual MPQWriter CreateFile(string FileName, Flags Flags, Compression Comp = MibeTra.Compression.Implode, WaveLevel CLevel = MibeTra.WaveLevel.High, Locale Locale = MibeTra.Locale.Neutral) {
			return new MPQWriter(this, FileName, Flags, SectionSize, Locale, Comp, CLevel);
		}
		public virtual void WriteFile(string FileName, byte[] ByteData, Flags Flags, Compression Comp = MibeTra.Compression.Implode, Locale Locale = MibeTra.Locale.Neutral) {
			var Stream = CreateFile(FileName, Flags, Comp, WaveLevel.High, Locale);
			Stream.Write(ByteData, 0, ByteData.Length);
			Stream.Close();
		}
		public virtual void WriteWaveFile(string FileName, byte[] ByteData, Flags Flags, WaveLevel CLevel, Locale Locale = MibeTra.Locale.Neutral) {
			var Stream = CreateFile(FileName, Flags, CLevel == WaveLevel.Low ? Compression.Implode : Compressions.GetWaveCompression(ref ByteData), CLevel, Locale);
			Stream.Write(ByteData, 0, ByteData.Length);
			Stream.Close();
		}

		protected internal virtual void FlushFile(MPQWriter Stream, HashTable HashData, BlockTable BlockData) {
			int Pos;
			int HBIndex;
			int Offset = (int)unchecked((long)Encryption.HashString(Stream.FileName, Encryption.HashType.Hash_TableOffset) % HashTables.Length);
			{
				int tempLoopVar_To = HashTables.Length - 1;
				for (HBIndex = 0; HBIndex <= tempLoopVar_To; HBIndex++) {
					if (HashTables[unchecked(((Offset + HBIndex) % HashTables.Length))].BlockTable is -1 or -2)
						break;
				}
			}
			if (HBIndex == HashTables.Length) {
				throw new ArgumentOutOfRangeException("해시 테이블의 크기가 부족합니다");
			}
			HBIndex = (Offset + HBIndex) % HashTables.Length;

			//파일 옵셋 설정
			BlockData.FileOffset = (int)FileData.Length;
			
			//파일 데이터 설정
			Pos = BlockTables.Length;
			Array.Resize(ref BlockTables, Pos + 1);
			BlockTables[Pos] = BlockData;

            //해시 데이터 설정
			HashData.BlockTable = Pos;
			HashTables[HBIndex] = HashData;

			Stream.FlushData(FileData, (int)FileData.Length);
		}

		public void DeleteFile(int HashIndex) {
			var BlockIndex = HashTables[HashIndex].BlockIndex;
			if ((BlockTables[BlockIndex].Flags & Flags.Exists) != 0) {
				BlockTables[BlockIndex].Flags -= (uint)Flags.Exists;
			}
		}
		public void RenameFile(int HashIndex, string NewName) {
			HashTable HashData;
			int i;
			int Offset = (int)((long)Encryption.HashString(NewName, Encryption.HashType.Hash_TableOffset) % HashTables.Length);
			HashData = HashTables[HashIndex];
			HashData.NameA = Encryption.HashString(NewName, Encryption.HashType.Hash_Name_A);
			HashData.NameB = Encryption.HashString(NewName, Encryption.HashType.Hash_Name_B);
			HashTables[HashIndex].BlockTable = -2;
			{
				int tempLoopVar_To = HashTables.Length - 1;
				for (i = 0; i <= tempLoopVar_To; i++) {
					if (HashTables[unchecked(((Offset + i) % HashTables.Length))].BlockTable is -1 or -2)
						break;
				}
			}
			HashTables[(Offset + i) % HashTables.Length] = HashData;
		}

		public void SetFileLocale(int HashIndex, Locale NewLocale) {
			HashTables[HashIndex].Locale = NewLocale;
		}

		public void DecryptFile(MPQReader Stream) {
			int StreamOffset = BlockTables[HashTables[Stream.HashIndex].BlockIndex].FileOffset;
			Flags NewFlags = Stream.Flags;
            if ((NewFlags & Flags.Encrypted) != 0) NewFlags -= (uint)Flags.Encrypted;
            if ((NewFlags & Flags.ModKey) != 0) NewFlags -= (uint)Flags.ModKey;
			MPQWriter output = new MPQWriter(this, null, NewFlags, SectionSize, Locale.Neutral, MibeTra.Compression.Implode, WaveLevel.High);
			output.AutoFlush = false;
			output.Sections.Clear();
			output.Sections.AddRange(Stream.Sections);
			output.FileLast = Stream.FileSize - (Stream.Sections.Count - 1) * (512 << SectionSize);
			output.FlushData(FileData, StreamOffset);
			BlockTables[HashTables[Stream.HashIndex].BlockIndex].Flags = NewFlags;
			output.Close();
			GC.Collect();
		}

		public void ExpendHash(int Size) {
			int y = MPQTables.GetHashSize(Size);
			int x = HashTables.Length;
			Array.Resize(ref HashTables, y);
			{
				int tempLoopVar_I = 0;
				int tempLoopVar_To = x - 1;
				for (int i = tempLoopVar_I; i <= tempLoopVar_To; i++) {
					if (HashTables[i].BlockTable == -1)
						HashTables[i].BlockTable = -2;
				}
			}
			{
				int tempLoopVar_I = x;
				int tempLoopVar_To = y - 1;
				for (int i = tempLoopVar_I; i <= tempLoopVar_To; i++) {
					HashTables[i].BlockTable = -2;
				}
			}
		}

        /// <summary>
        /// 모든 빈공간을 제거한 새로운 MPQ파일을 생성해서 해당 파일로 교체합니다
        /// </summary>
        /// <param name="Listfiles">목록파일. 지정하지 않을 경우 FileNamer에서 이름을 찾습니다</param>
        public void CompactMPQ(string[] Listfiles = null) {
			MPQReader[] Files;
			BlockTable BlockData;
			List<BlockTable> BlockList = new List<BlockTable>();
			MPQWriter Stream;

			Files = GetFiles(Listfiles);

			HashTable[] OHashTable = HashTables;
			HashTables = new HashTable[OHashTable.Length];

			{
				int tempLoopVar_I = 0;
				int tempLoopVar_To = HashTables.Length - 1;
				for (int i = tempLoopVar_I; i <= tempLoopVar_To; i++) {
					HashTables[i].BlockTable = OHashTable[i].BlockTable == -1 ? -1 : -2;
				}
			}

			FileData.SetLength(32L);

            int hashIndex;

			foreach (MPQReader Each in Files) {
				hashIndex = Each.HashIndex;
				if ((Each.Flags & Flags.Exists) != 0) {
					Stream = new MPQWriter(this, Each.FileName, Each.Flags, SectionSize, Locale.Neutral, Compression.Implode, WaveLevel.High);
					HashTables[hashIndex] = OHashTable[hashIndex];
					HashTables[hashIndex].BlockTable = BlockList.Count;
					BlockData.FileOffset = (int)FileData.Length;
					BlockData.FileSize = (uint)Each.FileSize;
					BlockData.CompSize = (uint)Each.RealSize;
					BlockData.Flags = Each.Flags;
					Stream.AutoFlush = false;
					Stream.Sections.Clear();
					Stream.Sections.AddRange(Each.Sections);
					Stream.FileLast = Each.FileSize - (Each.Sections.Count - 1) * (512 << SectionSize);
					Stream.FlushData(FileData, (int)FileData.Length);
					BlockList.Add(BlockData);
					Stream.Close();
					Each.Close();
				} else {
					HashTables[hashIndex].BlockTable = -2;
				}
			}
			BlockTables = BlockList.ToArray();
			GC.Collect();
		}
	}

    /// <summary>
    /// 블록 테이블의 실제 구조체
    /// </summary>
	public struct BlockTable {
        /// <summary>
        /// 파일 옵셋
        /// </summary>
		public int FileOffset;
        /// <summary>
        /// 압축된 파일 크기
        /// </summary>
		public uint CompSize;
        /// <summary>
        /// 실제 파일 크기
        /// </summary>
		public uint FileSize;
        /// <summary>
        /// 블록 테이블의 플래그. <see cref="Flags"/>를 참조하세요.
        /// </summary>
		public Flags Flags;
    }
}
