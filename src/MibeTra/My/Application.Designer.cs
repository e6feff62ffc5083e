using Microsoft.VisualBasic.ApplicationServices;

namespace MibeTra.My
{
	internal class MyApplication : ApplicationBase
	{
	}

	internal static class MyProject
	{
		private static readonly MyApplication m_Application = new MyApplication();

		internal static MyApplication Application
		{
			get
			{
				return m_Application;
			}
		}
	}
}
