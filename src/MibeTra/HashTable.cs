using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace MibeTra
{
	public struct HashTable
	{
		public uint NameA;

		public uint NameB;

		public Locale Locale;

		public ushort Platform;

		public int BlockTable;

		public int BlockIndex
		{
			get
			{
				checked
				{
					int result = this.BlockTable & 268435455;
					return result;
				}
			}
		}
	}
}
