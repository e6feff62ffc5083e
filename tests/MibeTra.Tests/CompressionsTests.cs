using System.IO;
using System.Runtime.Loader;
using Xunit;

namespace MibeTra.Tests
{
	public class CompressionsTests
	{
		[Fact]
		public void CompressAndDecompressGiveTheBufferBack()
		{
			byte[] Src = Data.Text(1000);
			byte[] Packed = new byte[Src.Length];
			int PackedSize = Compressions.Compress(ref Packed, ref Src, Compression.Implode, WaveLevel.High);
			Assert.InRange(PackedSize, 1, Src.Length - 1);

			System.Array.Resize(ref Packed, PackedSize);
			byte[] Dest = new byte[Src.Length];
			Assert.Equal(Src.Length, Compressions.Decompress(ref Dest, ref Packed));
			Assert.Equal(Src, Dest);
		}

		[Fact]
		public void AStormDllThatCannotBeLoadedFallsBackToSComp()
		{
			byte[] Src = Data.Text(1000);
			byte[] Packed = new byte[Src.Length];
			System.Array.Resize(ref Packed, Compressions.Compress(ref Packed, ref Src, Compression.Implode, WaveLevel.High));
			// 새로 불러온 어셈블리의 정적 생성자가 옆의 Storm.dll을 검사한다
			string Storm = Path.Combine(System.AppContext.BaseDirectory, "Storm.dll");
			File.WriteAllBytes(Storm, new byte[100]);
			try
			{
				System.Type Fresh = new AssemblyLoadContext(null, true).LoadFromAssemblyPath(typeof(Compressions).Assembly.Location).GetType(typeof(Compressions).FullName);
				object[] Args = { new byte[Src.Length], Packed };
				Assert.Equal(Src.Length, Fresh.GetMethod("Decompress").Invoke(null, Args));
				Assert.Equal(Src, Args[0]);
			}
			finally
			{
				File.Delete(Storm);
			}
		}

		[Fact]
		public void WaveHelpersReadTheRiffHeader()
		{
			byte[] Mono = Data.Wave(1, 100, 20);
			byte[] Stereo = Data.Wave(2, 100);
			byte[] NotPcm = Data.Wave(2, 100);
			NotPcm[20] = 2;
			byte[] NotRiff = Data.Text(20);
			byte[] Short = new byte[10];

			Assert.Equal(Compression.WaveMono, Compressions.GetWaveCompression(ref Mono));
			Assert.Equal(Compression.WaveStreo, Compressions.GetWaveCompression(ref Stereo));
			Assert.Equal(Compression.Implode, Compressions.GetWaveCompression(ref NotPcm));
			Assert.Equal(Compression.Implode, Compressions.GetWaveCompression(ref NotRiff));
			Assert.Equal(Compression.Implode, Compressions.GetWaveCompression(ref Short));

			Assert.Equal(144, Compressions.GetWaveSize(ref Mono));
			Assert.Equal(-1, Compressions.GetWaveSize(ref NotRiff));
			Assert.Equal(-1, Compressions.GetWaveSize(ref Short));

			Assert.True(Compressions.CheckWave(Compression.WaveMono));
			Assert.True(Compressions.CheckWave(Compression.WaveStreo));
			Assert.False(Compressions.CheckWave(Compression.Implode));
			Assert.True(Compressions.CheckCompress(Flags.Imploded | Flags.Exists));
			Assert.False(Compressions.CheckCompress(Flags.Encrypted | Flags.Exists));
		}
	}
}
