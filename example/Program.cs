using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MibeTra.Example
{
	internal static class Program
	{
		// 주어진 파일들을 압축해서 새 MPQ로 저장하고, 저장된 MPQ를 다시 열어 목록파일의 파일들을 읽는다
		private static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("usage: MibeTra.Example <archive.mpq> <file> [file ...]");
				return 1;
			}
			List<string> Names = new List<string>();
			using (TkMPQ MPQ = new TkMPQ())
			{
				for (int i = 1; i < args.Length; i++)
				{
					if (!File.Exists(args[i]))
					{
						Console.WriteLine("not found, skipped: " + args[i]);
						continue;
					}
					string Name = Path.GetFileName(args[i]);
					MPQ.WriteFile(Name, File.ReadAllBytes(args[i]), Flags.Compressed);
					Names.Add(Name);
				}
				MPQ.WriteFile("(listfile)", Encoding.Default.GetBytes(string.Join("\r\n", Names)), Flags.Compressed);
				MPQ.SaveMPQ(args[0]);
			}
			using (TkMPQ MPQ = new TkMPQ(args[0]))
			{
				List<string> ListFile = new List<string>();
				MPQ.GetListfiles(ListFile);
				foreach (string Name in ListFile)
				{
					MPQReader Reader = MPQ.GetFile(Name);
					Console.WriteLine("{0}: {1} bytes, {2} compressed", Name, Reader.ToArray().Length, Reader.CompSize);
				}
			}
			return 0;
		}
	}
}
