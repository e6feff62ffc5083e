using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace MibeTra
{
	[StandardModule]
	public sealed class Encryption
	{
		public enum HashType : uint
		{
			Hash_TableOffset,
			Hash_Name_A,
			Hash_Name_B,
			Hash_FileKey
		}
		
		private static uint[] dwCryptTable;
		
		static Encryption()
		{
			dwCryptTable = new uint[1281];
			uint index;
			uint seed = 1048577U;
			index = 0U;
			do
			{
				uint tableIndex = index;
				int step = 0;
				do
				{
					seed = (seed * 125U + 3U) % 2796203U;
					uint value = (seed & 65535U) << 16;
					seed = (seed * 125U + 3U) % 2796203U;
					value |= seed & 65535U;
					dwCryptTable[(int) tableIndex] = value;
					tableIndex += 256U;
					++step;
				} while (step <= 4);
				++index;
			} while (index <= 255U);
		}
		
		public static void EncryptData(ref byte[] ByteData, uint dwKey)
		{
			GCHandle lpchBufferHandle = GCHandle.Alloc(ByteData, GCHandleType.Pinned);
			_EncryptData(lpchBufferHandle.AddrOfPinnedObject(), ByteData.Length, dwKey);
			lpchBufferHandle.Free();
		}
		
		public static void DecryptData(ref byte[] ByteData, uint dwKey)
		{
			GCHandle lpchBufferHandle = GCHandle.Alloc(ByteData, GCHandleType.Pinned);
			_DecryptData(lpchBufferHandle.AddrOfPinnedObject(), ByteData.Length, dwKey);
			lpchBufferHandle.Free();
		}
		
		internal static void _EncryptData(IntPtr lpchBuffer, int dwLength, uint dwKey)
		{
			int encrypted;
			int seed = -286331154;
			unchecked
			{
				int lastIndex = dwLength / 4 - 1;
				for (int index = 0; index <= lastIndex; index++)
				{
					seed = (int) (seed + dwCryptTable[(int) (1024U + (dwKey & 255U))]);
					encrypted = (int) (Marshal.ReadInt32(lpchBuffer, index * 4) ^ (dwKey + seed));
					dwKey = (~dwKey << 21) + 286331153U | dwKey >> 11;
					seed = Marshal.ReadInt32(lpchBuffer, index * 4) + seed + (seed << 5) + 3;
					Marshal.WriteInt32(lpchBuffer, index * 4, encrypted);
				}
			}
		}
		
		internal static void _DecryptData(IntPtr lpchBuffer, int dwLength, uint dwKey)
		{
			int decrypted;
			int seed = -286331154;
			unchecked
			{
				int lastIndex = dwLength / 4 - 1;
				for (int index = 0; index <= lastIndex; index++)
				{
					seed = (int) (seed + dwCryptTable[(int) (1024U + (dwKey & 255U))]);
					decrypted = (int) (Marshal.ReadInt32(lpchBuffer, index * 4) ^ (dwKey + seed));
					dwKey = (~dwKey << 21) + 286331153U | dwKey >> 11;
					seed = decrypted + seed + (seed << 5) + 3;
					Marshal.WriteInt32(lpchBuffer, index * 4, decrypted);
				}
			}
		}
		
		public static uint HashString(string lpszStrings, HashType dwHashType)
		{
			byte[] src;
			uint seed1 = 2146271213U;
			uint seed2 = 4008636142U;
			src = Encoding.Default.GetBytes(Strings.UCase(lpszStrings));
			unchecked
			{
				for (int index = 0; index <= src.Length - 1; index++)
				{
					seed1 = dwCryptTable[(int) ((uint) dwHashType * 256U + src[index])] ^ (seed1 + seed2);
					seed2 = src[index] + seed1 + seed2 + (seed2 << 5) + 3U;
				}
				return seed1;
			}
		}
		
		public static int FindFileKey(ref byte[] ByteData, int FileSize, int BlockSize)
		{
			uint[] lpBlockA;
			unchecked
			{
				int expected = ((FileSize + BlockSize - 1) / BlockSize + 1) * 4;
				lpBlockA = new uint[2];
				Buffer.BlockCopy(ByteData, 0, lpBlockA, 0, 8);
				uint candidate;
				uint keyBase = (uint) (lpBlockA[0] ^ expected);
				keyBase -= 4008636142U;
				int index = 0;
				do
				{
					uint seed = 4008636142U;
					uint key = keyBase - dwCryptTable[index + 1024];
					seed += dwCryptTable[(int) (1024U + (key & 255U))];
					uint value = lpBlockA[0] ^ (key + seed);
					if (expected == value)
					{
						candidate = key + 1U;
						key = (~key << 21) + 286331153U | key >> 11;
						seed = value + seed + (seed << 5) + 3U;
						seed += dwCryptTable[(int) (1024U + (key & 255U))];
						value = lpBlockA[1] ^ (key + seed);
						if (value > expected && value <= expected + BlockSize)
						{
							return (int) candidate;
						}
					}
					++index;
				} while (index <= 255);
				ByteData = null;
				return -1;
			}
		}
	}
}
