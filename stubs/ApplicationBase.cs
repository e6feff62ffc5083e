// Stand-in for the Windows-only Visual Basic application framework (Microsoft.VisualBasic.ApplicationServices),
// which .NET ships only in its Windows desktop pack. It holds just what the library calls: Info.DirectoryPath.
using System;
using System.IO;

namespace Microsoft.VisualBasic.ApplicationServices
{
	internal class ApplicationBase
	{
		public readonly AssemblyInfo Info = new AssemblyInfo();
	}

	internal class AssemblyInfo
	{
		// 실행 중인 응용 프로그램이 로드된 폴더 (끝의 구분자 없음)
		public string DirectoryPath
		{
			get
			{
				return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
			}
		}
	}
}
