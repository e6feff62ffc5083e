using System.IO;
using Xunit;

namespace MibeTra.Tests
{
	// 새 MPQ 만들기, 저장, 열기
	public class ArchiveTests
	{
		[Fact]
		public void CompressedAndEncryptedFilesReadBackAfterSaveAndOpen()
		{
			string Path = System.IO.Path.GetTempFileName();
			File.Delete(Path);
			TkMPQ MPQ = new TkMPQ(64);
			MPQ.WriteFile("a.txt", Data.Text(3000, "a"), Flags.Compressed);
			MPQ.WriteFile("dir\\b.txt", Data.Text(3000, "b"), Flags.Imploded | Flags.Encrypted);
			// 이 이름의 키와 파일 옵셋의 합은 32비트를 넘는다
			MPQ.WriteFile("37951717.txt", Data.Text(50, "c"), Flags.Compressed | Flags.Encrypted | Flags.ModKey, Compression.Huffman, Locale.Korean);
			MPQ.WriteFile("empty.txt", new byte[0], Flags.Compressed);
			MPQ.SaveMPQ(Path);

			TkMPQ Opened = new TkMPQ(Path);
			Assert.Equal(4, Opened.FileCount);
			Assert.Equal(new FileInfo(Path).Length, Opened.ArchiveSize);
			Assert.Equal(Data.Text(3000, "a"), Opened.GetFile("a.txt").ToArray());
			Assert.Equal(Data.Text(3000, "b"), Opened.GetFile("dir\\b.txt").ToArray());
			Assert.Equal(Data.Text(50, "c"), Opened.GetFile("37951717.txt", Locale.Korean).ToArray());
			Assert.Empty(Opened.GetFile("empty.txt").ToArray());
			Assert.InRange(Opened.GetFile("a.txt").CompSize, 1, Data.Text(3000, "a").Length - 1);
			File.Delete(Path);
		}

		[Fact]
		public void SavingAgainIntoAPrefixedFileKeepsThePrefix()
		{
			string Path = System.IO.Path.GetTempFileName();
			byte[] Prefix = new byte[512];
			System.Text.Encoding.ASCII.GetBytes("HM3W").CopyTo(Prefix, 0);
			File.WriteAllBytes(Path, Prefix);
			TkMPQ MPQ = new TkMPQ(16);
			MPQ.WriteFile("a.txt", Data.Text(500), Flags.Compressed);
			MPQ.SaveMPQ(Path);
			MPQ = new TkMPQ(Path);
			MPQ.WriteFile("b.txt", Data.Text(50), Flags.Exists);
			MPQ.SaveMPQ(Path);

			byte[] Saved = File.ReadAllBytes(Path);
			Assert.Equal(Prefix, Saved[..512]);
			Assert.Equal("MPQ\x1a", System.Text.Encoding.ASCII.GetString(Saved, 512, 4));
			MPQ = new TkMPQ(Path);
			Assert.Equal(Data.Text(500), MPQ.GetFile("a.txt").ToArray());
			Assert.Equal(Data.Text(50), MPQ.GetFile("b.txt").ToArray());
			File.Delete(Path);
		}

		[Fact]
		public void OpenRejectsAStreamWithoutAnArchive()
		{
			Assert.Throws<IOException>(() => new TkMPQ(new MemoryStream(new byte[100])));
		}

		[Fact]
		public void WriterStreamWritesSeeksAndReads()
		{
			TkMPQ MPQ = new TkMPQ(16);
			byte[] Bytes = Data.Text(2000);
			MPQWriter Writer = MPQ.CreateFile("w.txt", Flags.Compressed);
			Writer.Write(Bytes, 0, 5000);
			Writer.Write(Bytes, 5000, Bytes.Length - 5000);
			Assert.Equal(Bytes.Length, Writer.Length);
			Writer.Seek(4090, SeekOrigin.Begin);
			Writer.Write(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, 0, 10);
			System.Array.Copy(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, 0, Bytes, 4090, 10);
			Assert.Equal(Bytes, Writer.ToArray());

			byte[] Part = new byte[20];
			Writer.Seek(4085 - Bytes.Length, SeekOrigin.End);
			Assert.Equal(20, Writer.Read(Part, 0, 20));
			Assert.Equal(Bytes[4085..4105], Part);

			Writer.SetLength(6000);
			MemoryStream Copy = new MemoryStream();
			Writer.WriteTo(Copy);
			Assert.Equal(Bytes[..6000], Copy.ToArray());
			Writer.Close();
			Assert.Equal(Bytes[..6000], Data.Reopen(MPQ).GetFile("w.txt").ToArray());

			// 섹션 크기의 배수인 파일의 끝에서 읽기, 크기 0으로 자르기
			Writer = MPQ.CreateFile("x.txt", Flags.Compressed);
			Writer.Write(Bytes, 0, 8192);
			Assert.Equal(0, Writer.Read(Part, 0, 20));
			Writer.SetLength(0);
			Assert.Empty(Writer.ToArray());
			Writer.Position = 0;
			Writer.Write(Bytes, 0, 100);
			Assert.Equal(Bytes[..100], Writer.ToArray());
		}
	}
}
