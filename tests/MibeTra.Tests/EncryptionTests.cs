using Xunit;

namespace MibeTra.Tests
{
	public class EncryptionTests
	{
		[Fact]
		public void EncryptDataIsUndoneByDecryptData()
		{
			byte[] Plain = Data.Text(100);
			byte[] Bytes = (byte[])Plain.Clone();
			Encryption.EncryptData(ref Bytes, 0x1234567);
			Assert.NotEqual(Plain, Bytes);
			Encryption.DecryptData(ref Bytes, 0x1234567);
			Assert.Equal(Plain, Bytes);
		}

		[Fact]
		public void FileKeyComesFromTheNameAfterTheLastBackslash()
		{
			TkMPQ MPQ = new TkMPQ(16);
			MPQ.WriteFile("dir\\x.txt", Data.Text(100), Flags.Encrypted);
			System.IO.MemoryStream Stream = new System.IO.MemoryStream();
			MPQ.SaveMPQ(Stream);
			byte[] Stored = Stream.ToArray()[32..(32 + Data.Text(100).Length)];
			Encryption.DecryptData(ref Stored, Encryption.HashString("x.txt", Encryption.HashType.Hash_FileKey));
			Assert.Equal(Data.Text(100), Stored);
		}

		[Fact]
		public void HashStringGivesTheFormatsValues()
		{
			Assert.Equal(0x5F3DE859U, Encryption.HashString("(listfile)", Encryption.HashType.Hash_TableOffset));
			Assert.Equal(0xFD657910U, Encryption.HashString("(listfile)", Encryption.HashType.Hash_Name_A));
			Assert.Equal(MPQTables.HashTableKey, Encryption.HashString("(hash table)", Encryption.HashType.Hash_FileKey));
			Assert.Equal(MPQTables.BlockTableKey, Encryption.HashString("(block table)", Encryption.HashType.Hash_FileKey));
			// 대소문자 구분 없음
			Assert.Equal(Encryption.HashString("(LISTFILE)", Encryption.HashType.Hash_Name_B), Encryption.HashString("(listfile)", Encryption.HashType.Hash_Name_B));
		}
	}
}
