using System;
using System.Runtime.InteropServices;

namespace ZALVOTRA
{
	/// <summary>
	/// kernel32 calls that load the terminal driver and look up its exports.
	/// </summary>
	static class NativeMethods
	{
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern IntPtr LoadLibrary(string dllToLoad);

		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool FreeLibrary(IntPtr hModule);
	}
}
