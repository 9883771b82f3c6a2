using System;
using System.IO;

namespace Tests
{
	/// <summary>
	/// The examples' sample data, found from the tests' output folder.
	/// </summary>
	static class Samples
	{
		public static string PathOf(string name)
		{
			return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../examples", name));
		}
	}
}
