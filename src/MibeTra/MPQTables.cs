using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic.CompilerServices;

namespace MibeTra
{
	[StandardModule]
	public sealed class MPQTables
	{
		public const uint HashTableKey = 3283040112U;

		public const uint BlockTableKey = 3968054179U;

		public const int FileNotExitst = -1;

		public const int FileDeleted = -2;

		public static int GetHashSize(int FileCount)
		{
			int num = 0;
			do
			{
				if (FileCount <= 1 << num)
				{
					return 1 << num;
				}
				num += 1;
			}
			while (num <= 31);
			return 1;
		}

		public static HashTable[] GetHashTable(BinaryReader Reader, int Size)
		{
			byte[] array = MPQTables.ReadTableBytes(Reader, Size);
			GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
			IntPtr addrOfPinnedObject = gCHandle.AddrOfPinnedObject();
			Encryption._DecryptData(addrOfPinnedObject, array.Length, HashTableKey);
			HashTable[] tables = MPQTables.GetTables<HashTable>(addrOfPinnedObject, Size);
			gCHandle.Free();
			array = null;
			GC.Collect();
			return tables;
		}

		public static BlockTable[] GetBlockTable(BinaryReader Reader, int Size)
		{
			byte[] array = MPQTables.ReadTableBytes(Reader, Size);
			GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
			IntPtr addrOfPinnedObject = gCHandle.AddrOfPinnedObject();
			Encryption._DecryptData(addrOfPinnedObject, array.Length, BlockTableKey);
			BlockTable[] tables = MPQTables.GetTables<BlockTable>(addrOfPinnedObject, Size);
			gCHandle.Free();
			array = null;
			GC.Collect();
			return tables;
		}

		private static byte[] ReadTableBytes(BinaryReader Reader, int Size)
		{
			if (Size < 0)
			{
				throw new ArgumentOutOfRangeException("Size");
			}
			int count = checked(Size * 16);
			byte[] array = Reader.ReadBytes(count);
			if (array.Length != count)
			{
				throw new EndOfStreamException();
			}
			return array;
		}

		private static TableType[] GetTables<TableType>(IntPtr BufPtr, int Size)
		{
			TableType[] array = new TableType[Size];
			checked
			{
				for (int i = 0; i <= Size - 1; i++)
				{
					array[i] = Marshal.PtrToStructure<TableType>(BufPtr);
					BufPtr += 16;
				}
			}
			return array;
		}

		public static void SetHashTable(BinaryWriter Writer, HashTable[] Tables)
		{
			checked
			{
				byte[] array = new byte[Tables.Length * 16 - 1 + 1];
				GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
				IntPtr addrOfPinnedObject = gCHandle.AddrOfPinnedObject();
				MPQTables.SetTables<HashTable>(addrOfPinnedObject, Tables);
				Encryption._EncryptData(gCHandle.AddrOfPinnedObject(), array.Length, HashTableKey);
				gCHandle.Free();
				Writer.Write(array);
				array = null;
				GC.Collect();
			}
		}

		public static void SetBlockTable(BinaryWriter Writer, BlockTable[] Tables)
		{
			checked
			{
				byte[] array = new byte[Tables.Length * 16 - 1 + 1];
				GCHandle gCHandle = GCHandle.Alloc(array, GCHandleType.Pinned);
				IntPtr addrOfPinnedObject = gCHandle.AddrOfPinnedObject();
				MPQTables.SetTables<BlockTable>(addrOfPinnedObject, Tables);
				Encryption._EncryptData(gCHandle.AddrOfPinnedObject(), array.Length, BlockTableKey);
				gCHandle.Free();
				Writer.Write(array);
				array = null;
				GC.Collect();
			}
		}

		public static void SetTables<TableType>(IntPtr BufPtr, TableType[] Tables)
		{
			for (int i = 0; i <= Tables.Length - 1; i++)
			{
				Marshal.StructureToPtr<TableType>(Tables[i], BufPtr, false);
				BufPtr += 16;
			}
		}
	}
}
