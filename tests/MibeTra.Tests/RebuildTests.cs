using Xunit;

namespace MibeTra.Tests
{
	// 파일 데이터를 다시 쓰는 작업
	public class RebuildTests
	{
		private static readonly string[] Names = { "p.txt", "c.txt", "dir\\e.txt", "gone.txt", "last.txt" };

		private static TkMPQ Archive()
		{
			TkMPQ MPQ = new TkMPQ(16);
			MPQ.WriteFile("p.txt", Data.Text(100, "p"), Flags.Encrypted);
			MPQ.WriteFile("c.txt", Data.Text(2000, "c"), Flags.Compressed);
			MPQ.WriteFile("dir\\e.txt", Data.Text(200, "e"), Flags.Compressed | Flags.Encrypted | Flags.ModKey);
			MPQ.WriteFile("gone.txt", Data.Text(900, "g"), Flags.Compressed);
			MPQ.WriteFile("last.txt", Data.Text(30, "l"), Flags.Exists);
			return MPQ;
		}

		private static void AssertReadBack(TkMPQ MPQ)
		{
			Assert.Equal(Data.Text(100, "p"), MPQ.GetFile("p.txt").ToArray());
			Assert.Equal(Data.Text(2000, "c"), MPQ.GetFile("c.txt").ToArray());
			Assert.Equal(Data.Text(200, "e"), MPQ.GetFile("dir\\e.txt").ToArray());
			Assert.Equal(Data.Text(30, "l"), MPQ.GetFile("last.txt").ToArray());
		}

		[Fact]
		public void CompactMPQDropsDeletedFilesAndKeepsTheOthers()
		{
			TkMPQ MPQ = Archive();
			MPQ.DeleteFile(MPQ.FindFile("gone.txt"));
			MPQ.ExpendHash(64);
			int Size = MPQ.ArchiveSize;
			MPQ.CompactMPQ(Names);
			Assert.True(MPQ.ArchiveSize < Size);
			Assert.Equal(4, MPQ.FileCount);
			Assert.Null(MPQ.GetFile("gone.txt"));
			AssertReadBack(MPQ);
			AssertReadBack(Data.Reopen(MPQ));
		}

		[Fact]
		public void DecryptFileStoresThePlainDataInPlace()
		{
			TkMPQ MPQ = Archive();
			MPQ.DecryptFile(MPQ.GetFile("p.txt"));
			MPQ.DecryptFile(MPQ.GetFile("dir\\e.txt"));
			Assert.Equal(Flags.Exists, MPQ.GetFile("p.txt").Flags);
			Assert.Equal(Flags.Exists | Flags.Compressed, MPQ.GetFile("dir\\e.txt").Flags);
			AssertReadBack(MPQ);
			AssertReadBack(Data.Reopen(MPQ));
		}
	}
}
