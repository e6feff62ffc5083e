using Xunit;

namespace MibeTra.Tests
{
	public class WaveTests
	{
		[Fact]
		public void WaveFilesReadBackCutToTheRiffSize()
		{
			byte[] Stereo = Data.Wave(2, 20000, 100);
			byte[] Mono = Data.Wave(1, 9000, 100);
			TkMPQ MPQ = new TkMPQ(16);
			MPQ.WriteWaveFile("s.wav", Stereo, Flags.Compressed, WaveLevel.Medium);
			MPQ.WriteWaveFile("m.wav", Mono, Flags.Compressed, WaveLevel.High);
			MPQ.WriteWaveFile("l.wav", Mono, Flags.Compressed, WaveLevel.Low);
			MPQ = Data.Reopen(MPQ);

			byte[] S = MPQ.GetFile("s.wav").GetWaveArray();
			byte[] M = MPQ.GetFile("m.wav").GetWaveArray();
			Assert.Equal(20044, S.Length);
			Assert.Equal(9044, M.Length);
			// 첫 섹션(헤더)은 내부 압축, 나머지는 손실 압축
			Assert.Equal(Stereo[..4096], S[..4096]);
			Assert.Equal(Mono[..4096], M[..4096]);
			for (int i = 4096; i < 9044; i += 2)
				Assert.InRange(System.BitConverter.ToInt16(M, i) - System.BitConverter.ToInt16(Mono, i), -600, 600);
			Assert.Equal(Mono[..9044], MPQ.GetFile("l.wav").GetWaveArray());
			Assert.InRange(MPQ.GetFile("s.wav").CompSize, 1, 12000);

			// RIFF 크기가 마지막이 아닌 섹션에서 끝나는 파일
			MPQWriter Writer = MPQ.CreateFile("t.wav", Flags.Compressed, Compression.WaveMono);
			Writer.Write(Data.Wave(1, 9000, 3344), 0, 12388);
			M = Writer.GetWaveArray();
			Assert.Equal(9044, M.Length);
			for (int i = 8192; i < 9044; i += 2)
				Assert.InRange(System.BitConverter.ToInt16(M, i) - System.BitConverter.ToInt16(Mono, i), -600, 600);
		}
	}
}
