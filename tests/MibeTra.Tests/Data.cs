using System;
using System.IO;
using System.Linq;
using System.Text;

namespace MibeTra.Tests
{
	// 테스트 데이터와 저장 후 다시 여는 도우미
	internal static class Data
	{
		public static byte[] Text(int Count, string Seed = "")
		{
			return Encoding.ASCII.GetBytes(Seed + string.Join(",", Enumerable.Range(0, Count)));
		}

		public static byte[] Wave(short Channels, int DataSize, int Extra = 0)
		{
			byte[] Bytes = new byte[44 + DataSize + Extra];
			Encoding.ASCII.GetBytes("RIFF").CopyTo(Bytes, 0);
			BitConverter.GetBytes(36 + DataSize).CopyTo(Bytes, 4);
			Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(Bytes, 8);
			BitConverter.GetBytes(16).CopyTo(Bytes, 16);
			BitConverter.GetBytes((short)1).CopyTo(Bytes, 20);
			BitConverter.GetBytes(Channels).CopyTo(Bytes, 22);
			BitConverter.GetBytes(22050).CopyTo(Bytes, 24);
			BitConverter.GetBytes(22050 * 2 * Channels).CopyTo(Bytes, 28);
			BitConverter.GetBytes((short)(2 * Channels)).CopyTo(Bytes, 32);
			BitConverter.GetBytes((short)16).CopyTo(Bytes, 34);
			Encoding.ASCII.GetBytes("data").CopyTo(Bytes, 36);
			BitConverter.GetBytes(DataSize).CopyTo(Bytes, 40);
			for (int i = 44; i + 1 < 44 + DataSize; i += 2)
				BitConverter.GetBytes((short)(Math.Sin(i / 40.0) * 8000)).CopyTo(Bytes, i);
			return Bytes;
		}

		public static TkMPQ Reopen(TkMPQ MPQ)
		{
			MemoryStream Stream = new MemoryStream();
			MPQ.SaveMPQ(Stream);
			Stream.Position = 0;
			return new TkMPQ(Stream);
		}
	}
}
