using System.IO;
using System.Linq;
using Xunit;

namespace MibeTra.Tests
{
	// 압축되지 않은 파일
	public class PlainFileTests
	{
		[Theory]
		[InlineData(Flags.Exists)]
		[InlineData(Flags.Encrypted)]
		public void UncompressedFilesReadBack(Flags Flags)
		{
			byte[] Bytes = Data.Text(2000);
			TkMPQ MPQ = new TkMPQ(16);
			MPQ.WriteFile("plain.txt", System.Text.Encoding.ASCII.GetBytes("Plain text"), Flags);
			MPQWriter Writer = MPQ.CreateFile("dir\\parts.txt", Flags);
			Writer.Write(Bytes, 0, 5000);
			Writer.Write(Bytes, 5000, Bytes.Length - 5000);
			byte[] Part = new byte[10];
			Writer.Seek(4990, SeekOrigin.Begin);
			Assert.Equal(10, Writer.Read(Part, 0, 10));
			Assert.Equal(Bytes[4990..5000], Part);
			Assert.Equal(5000, Writer.Position);
			Assert.Equal(Bytes, Writer.ToArray());
			Writer.Close();
			MPQWriter Cut = MPQ.CreateFile("cut.txt", Flags);
			Cut.Write(new byte[5000], 0, 5000);
			Cut.SetLength(50);
			Cut.Close();

			MPQ = Data.Reopen(MPQ);
			Assert.Equal("Plain text", System.Text.Encoding.ASCII.GetString(MPQ.GetFile("plain.txt").ToArray()));
			Assert.Equal(Bytes, MPQ.GetFiles("dir\\parts.txt").Single().ToArray());
			Assert.Equal(Bytes.Length, MPQ.GetFile("dir\\parts.txt").CompSize);
			Assert.Equal(new byte[50], MPQ.GetFile("cut.txt").ToArray());
		}
	}
}
