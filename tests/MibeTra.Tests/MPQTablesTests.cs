using System;
using System.IO;
using Xunit;

namespace MibeTra.Tests
{
	public class MPQTablesTests
	{
		[Fact]
		public void GetHashSizeRoundsUpToAPowerOfTwo()
		{
			Assert.Equal(1, MPQTables.GetHashSize(0));
			Assert.Equal(16, MPQTables.GetHashSize(16));
			Assert.Equal(32, MPQTables.GetHashSize(17));
		}

		[Fact]
		public void TablesWrittenEncryptedReadBack()
		{
			HashTable[] Hashes = new HashTable[4];
			Hashes[1] = new HashTable { NameA = 1, NameB = 2, Locale = Locale.Korean, BlockTable = 0 };
			Hashes[2].BlockTable = MPQTables.FileDeleted;
			BlockTable[] Blocks = { new BlockTable { FileOffset = 32, CompSize = 10, FileSize = 20, Flags = Flags.Exists | Flags.Imploded } };
			MemoryStream Stream = new MemoryStream();
			BinaryWriter Writer = new BinaryWriter(Stream);
			MPQTables.SetHashTable(Writer, Hashes);
			MPQTables.SetBlockTable(Writer, Blocks);
			Assert.Equal(80, Stream.Length);

			Stream.Position = 0;
			BinaryReader Reader = new BinaryReader(Stream);
			Assert.Equal(Hashes, MPQTables.GetHashTable(Reader, 4));
			Assert.Equal(Blocks, MPQTables.GetBlockTable(Reader, 1));
			Assert.Throws<EndOfStreamException>(() => MPQTables.GetBlockTable(Reader, 1));
			Assert.Throws<ArgumentOutOfRangeException>(() => MPQTables.GetHashTable(Reader, -1));
		}
	}
}
