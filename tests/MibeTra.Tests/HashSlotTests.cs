using Xunit;

namespace MibeTra.Tests
{
	// 해시 테이블의 빈칸과 지워진 칸
	public class HashSlotTests
	{
		[Fact]
		public void FilesCanBeAddedAfterExpendHash()
		{
			TkMPQ MPQ = new TkMPQ(16);
			for (int i = 0; i < 10; i++)
				MPQ.WriteFile("old" + i, Data.Text(i, "o"), Flags.Compressed);
			MPQ.ExpendHash(64);
			for (int i = 0; i < 50; i++)
				MPQ.WriteFile("new" + i, Data.Text(i, "n"), Flags.Exists);
			MPQ = Data.Reopen(MPQ);
			for (int i = 0; i < 10; i++)
				Assert.Equal(Data.Text(i, "o"), MPQ.GetFile("old" + i).ToArray());
			for (int i = 0; i < 50; i++)
				Assert.Equal(Data.Text(i, "n"), MPQ.GetFile("new" + i).ToArray());
			Assert.Equal(64, MPQ.FindFiles().Length + 4);
		}

		[Fact]
		public void RenameKeepsTheFilesThatProbePastTheOldSlot()
		{
			TkMPQ MPQ = new TkMPQ(16);
			Assert.Equal(13U, Encryption.HashString("f0", Encryption.HashType.Hash_TableOffset) % 16);
			Assert.Equal(13U, Encryption.HashString("f12", Encryption.HashType.Hash_TableOffset) % 16);
			MPQ.WriteFile("f0", Data.Text(10, "0"), Flags.Compressed);
			MPQ.WriteFile("f12", Data.Text(10, "12"), Flags.Compressed);
			MPQ.RenameFile(MPQ.FindFile("f0"), "renamed");
			MPQ = Data.Reopen(MPQ);
			Assert.Null(MPQ.GetFile("f0"));
			Assert.Equal(Data.Text(10, "0"), MPQ.GetFile("renamed").ToArray());
			Assert.Equal(Data.Text(10, "12"), MPQ.GetFile("f12").ToArray());
		}
	}
}
