using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualBasic;
// Visual Basic 호환성을 위해 추가된 코드
using Microsoft.VisualBasic.CompilerServices;

namespace MibeTra
{
	[StandardModule]
	public sealed class Compressions
	{
		internal delegate int FuncCompress(IntPtr pbOutBuffer, ref int pcbOutBuffer, IntPtr pbInBuffer, int cbInBuffer, uint uCompressionMask, int nCmpType, int nCompLevel);
		internal delegate int FuncDecompress(IntPtr pbOutBuffer, ref int pcbOutBuffer, IntPtr pbInBuffer, int cbInBuffer);
		
		internal static FuncCompress SCompCompress;
		internal static FuncDecompress SCompDecompress;

		[DllImport("Storm.dll", EntryPoint = "#551", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern int StComp(IntPtr pbOutBuffer, ref int pcbOutBuffer, IntPtr pbInBuffer, int cbInBuffer, uint uCompressionMask, int nCmpType, int nCompLevel);
		[DllImport("Storm.dll", EntryPoint = "#552", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern int StDecomp(IntPtr pbOutBuffer, ref int pcbOutBuffer, IntPtr pbInBuffer, int cbInBuffer);

		[DllImport("SComp.dll", EntryPoint = "SCompCompress", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern int SfComp(IntPtr pbOutBuffer, ref int pcbOutBuffer, IntPtr pbInBuffer, int cbInBuffer, uint uCompressionMask, int nCmpType, int nCompLevel);
		[DllImport("SComp.dll", EntryPoint = "SCompDecompress", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern int SfDecomp(IntPtr pbOutBuffer, ref int pcbOutBuffer, IntPtr pbInBuffer, int cbInBuffer);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		static Compressions()
		{
			// Storm의 존재를 검사하고 호출 메소드 작성
			string MPQPath = My.MyProject.Application.Info.DirectoryPath + Path.DirectorySeparatorChar;
			bool tStorm = false; 
			if (File.Exists(MPQPath + "Storm.dll")){
				try
				{
					IntPtr NullPtr = System.IntPtr.Zero;
					int RetVal = 0;
					StDecomp(NullPtr, ref RetVal, System.IntPtr.Zero, 0);
					tStorm = true;
				}
				catch (Exception)
				{
				}
				
			}

			if (tStorm){
				SCompCompress = new FuncCompress(StComp);
				SCompDecompress = new FuncDecompress(StDecomp);
			} else {
				if(File.Exists(MPQPath + "SComp.dll") == false){
					File.WriteAllBytes(MPQPath + "SComp.dll", My.Resources.Resources.SComp);
				}
				SCompCompress = new FuncCompress(SfComp);
				SCompDecompress = new FuncDecompress(SfDecomp);
			}
		}
		
		public static int Compress(ref byte[] Dest, ref byte[] Src, Compression CmpType, WaveLevel WaveLevel)
		{
			System.Runtime.InteropServices.GCHandle CompressPtr = System.Runtime.InteropServices.GCHandle.Alloc(Dest, GCHandleType.Pinned);
			bool Rtn;
			int RetVal;
			System.Runtime.InteropServices.GCHandle CompressSrcPtr = System.Runtime.InteropServices.GCHandle.Alloc(Src, GCHandleType.Pinned);
			RetVal = Dest.Length;
			Rtn = //DLL호출
			SCompCompress(CompressPtr.AddrOfPinnedObject(), ref RetVal, CompressSrcPtr.AddrOfPinnedObject(), Src.Length, Convert.ToUInt32(CmpType), 0, (int) WaveLevel) != 0;
			CompressPtr.Free();
			CompressSrcPtr.Free();
			if (!Rtn)
			{
				return -1;
			} else {
				return RetVal;
			}
		}
		
		public static int Decompress(ref byte[] Dest, ref byte[] Src)
		{
			System.Runtime.InteropServices.GCHandle CompressPtr = System.Runtime.InteropServices.GCHandle.Alloc(Dest, System.Runtime.InteropServices.GCHandleType.Pinned);
			bool Rtn;
			int RetVal;
			System.Runtime.InteropServices.GCHandle CompressSrcPtr = System.Runtime.InteropServices.GCHandle.Alloc(Src, System.Runtime.InteropServices.GCHandleType.Pinned);
			RetVal = Dest.Length;
			Rtn = //DLL호출
			SCompDecompress(CompressPtr.AddrOfPinnedObject(), ref RetVal, CompressSrcPtr.AddrOfPinnedObject(), Src.Length) != 0;
			CompressPtr.Free();
			CompressSrcPtr.Free();
			if (!Rtn)
			{
				return -1;
			} else {
				return RetVal;
			}
		}
		
		public static Compression GetWaveCompression(ref byte[] ByteData)
		{
			
			if (ByteData.Length < 36)
			{
				return Compression.Implode;
			}
			if (!Operators.CompareString(Encoding.ASCII.GetString(ByteData, 0, 4), "RIFF", false).Equals(0))
			{
				return Compression.Implode;
			}
			if (!Operators.CompareString(Encoding.ASCII.GetString(ByteData, 8, 8), "WAVEfmt ", false).Equals(0))
			{
				return Compression.Implode;
			}
			if (BitConverter.ToInt16(ByteData, 20) != 1)
			{
				return Compression.Implode;
			}
			if (BitConverter.ToInt16(ByteData, 34) != 16)
			{
				return Compression.Implode;
			}
			switch (BitConverter.ToInt16(ByteData, 22))
			{
				case 1:
					return Compression.WaveMono;
				case 2:
					return Compression.WaveStreo;
				default:
					return Compression.Implode;
			}
			
		}
		
		public static int GetWaveSize(ref byte[] ByteData)
		{
			
			if (ByteData.Length < 24)
			{
				return -1;
			}
			if (!Operators.CompareString(Encoding.ASCII.GetString(ByteData, 0, 4), "RIFF", false).Equals(0))
			{
				return -1;
			}
			if (!Operators.CompareString(Encoding.ASCII.GetString(ByteData, 8, 8), "WAVEfmt ", false).Equals(0))
			{
				return -1;
			}
			return BitConverter.ToInt32(ByteData, 4) + 8;
			
		}
		
		public static bool CheckWave(Compression Comp)
		{
			return (Comp & (Compression.WaveMono | Compression.WaveStreo)) != 0;
		}
		
		public static bool CheckCompress(Flags FileFlags)
		{
			return (FileFlags & (Flags.Compressed | Flags.Imploded)) != 0;
		}
	}
}
