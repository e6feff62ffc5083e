using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MibeTra.Tests
{
	// 파일 찾기와 읽기
	public class FindAndReadTests
	{
		private static readonly byte[] Neutral = Data.Text(2000, "n");
		private static readonly byte[] Korean = Data.Text(10, "k");
		private static readonly byte[] Secret = Data.Text(3000, "s");

		private static TkMPQ Archive()
		{
			TkMPQ MPQ = new TkMPQ(16);
			MPQ.WriteFile("a.txt", Neutral, Flags.Compressed);
			MPQ.WriteFile("a.txt", Korean, Flags.Imploded, Compression.Implode, Locale.Korean);
			MPQ.WriteFile("b.txt", Korean, Flags.Compressed, Compression.Implode, Locale.English);
			MPQ.WriteFile("dir\\secret.bin", Secret, Flags.Compressed | Flags.Encrypted);
			MPQ.WriteFile("(listfile)", System.Text.Encoding.ASCII.GetBytes("a.txt\r\n"), Flags.Compressed);
			MPQ.WriteFile("(listfile)", System.Text.Encoding.ASCII.GetBytes("b.txt"), Flags.Compressed, Compression.Implode, Locale.German);
			return Data.Reopen(MPQ);
		}

		[Fact]
		public void FindsFilesByNameLocaleAndListfile()
		{
			TkMPQ MPQ = Archive();
			Assert.Equal(Locale.Neutral, MPQ.GetFileLocale((uint)MPQ.FindFile("a.txt", Locale.French)));
			Assert.Equal(Locale.English, MPQ.GetFileLocale((uint)MPQ.FindFile("b.txt", Locale.English)));
			Assert.Equal(-1, MPQ.FindFile("b.txt", Locale.Neutral));
			Assert.Equal(-1, MPQ.FindFile("c.txt"));

			List<string> ListFile = new List<string>();
			MPQ.GetListfiles(ListFile);
			Assert.Equal(new[] { "a.txt", "b.txt" }, ListFile.OrderBy(Name => Name));

			int[] Indices = MPQ.FindFiles();
			Assert.Equal(6, Indices.Length);
			string[] Names = MPQ.FindName(Indices, ListFile.Concat(new[] { "(listfile)" }).ToArray());
			Assert.Equal(2, Names.Count(Name => Name == "a.txt"));
			Assert.Equal(2, Names.Count(Name => Name == "(listfile)"));
			int Unknown = System.Array.FindIndex(Names, Name => Name.StartsWith("Unkowns\\File "));
			Assert.Equal(MPQ.FindFile("dir\\secret.bin"), Indices[Unknown]);
			Assert.Equal(((MPQReader)MPQ.GetFileByIndex(Indices[Unknown])).FileName, Names[Unknown]);
			Assert.Contains(MPQ.GetFiles(ListFile.ToArray()), Reader => Reader.FileName == Names[Unknown]);
		}

		[Fact]
		public void GetFileFallsBackToNeutralAndReportsMissingFiles()
		{
			TkMPQ MPQ = Archive();
			Assert.Equal(Korean, MPQ.GetFile("a.txt", Locale.Korean).ToArray());
			Assert.Equal(Neutral, MPQ.GetFile("a.txt", Locale.French).ToArray());
			Assert.Null(MPQ.GetFile("b.txt", Locale.French));
			MPQ.ThrowError = true;
			Assert.Throws<FileNotFoundException>(() => MPQ.GetFile("c.txt"));
		}

		[Fact]
		public void GetFilesGivesEveryLocaleAndEveryEntry()
		{
			TkMPQ MPQ = Archive();
			Assert.Equal(new[] { Korean.Length, Neutral.Length }, MPQ.GetFiles("a.txt").Select(Reader => Reader.ToArray().Length).OrderBy(n => n));

			MPQReader[] All = MPQ.GetFiles(new[] { "a.txt", "b.txt", "(listfile)" });
			Assert.Equal(6, All.Length);
			// 이름을 모르는 암호화 파일은 첫 8바이트로 키를 찾는다
			MPQReader Unknown = All.Single(Reader => Reader.FileName.StartsWith("Unkowns\\"));
			Assert.Equal(Secret, Unknown.ToArray());
			Assert.Equal(Secret, ((MPQReader)MPQ.GetFileByIndex(MPQ.FindFile("dir\\secret.bin"), "wrong")).ToArray());
			Assert.Equal("dir\\secret.bin", ((MPQReader)MPQ.GetFileByIndex(MPQ.FindFile("dir\\secret.bin"), "dir\\secret.bin")).FileName);
			Assert.Null(MPQ.GetFileByIndex(System.Array.FindIndex(Enumerable.Range(0, 16).ToArray(), i => !MPQ.FindFiles().Contains(i))));
		}

		[Fact]
		public void ReaderStreamsReadSeekAndCopy()
		{
			MPQReader Reader = Archive().GetFile("a.txt");
			byte[] Part = new byte[100];
			Reader.Seek(4050, SeekOrigin.Begin);
			Assert.Equal(100, Reader.Read(Part, 0, 100));
			Assert.Equal(Neutral[4050..4150], Part);
			Assert.Equal(4150, Reader.Position);
			Reader.Seek(-10, SeekOrigin.End);
			Assert.Equal(10, Reader.Read(Part, 0, 100));
			Assert.Equal(0, Reader.Read(Part, 0, 100));

			MemoryStream Copy = new MemoryStream();
			Reader.WriteTo(Copy);
			Assert.Equal(Neutral, Copy.ToArray());
			Reader.Position = 0;
			Assert.Equal(System.Text.Encoding.ASCII.GetString(Neutral), new StreamReader(Reader.GetBufferedStream()).ReadToEnd());
			Reader.Close();
			Assert.Empty(Reader.ToArray());
		}

		[Fact]
		public void DeleteFileAndSetFileLocaleChangeWhatIsFound()
		{
			TkMPQ MPQ = Archive();
			MPQ.DeleteFile(MPQ.FindFiles().Single(Index => MPQ.GetFileLocale((uint)Index) == Locale.Korean));
			MPQ.SetFileLocale(MPQ.FindFile("b.txt"), Locale.German);
			MPQ = Data.Reopen(MPQ);
			Assert.Equal(Neutral, MPQ.GetFile("a.txt", Locale.Korean).ToArray());
			Assert.Equal(-1, MPQ.FindFile("b.txt", Locale.English));
			Assert.Equal(Korean, MPQ.GetFile("b.txt", Locale.German).ToArray());
		}
	}
}
