// Stand-in for the UnifiedIO library: files kept in one folder (UnifiedIO.Directory.Root).
using System.Collections.Generic;
using System.IO;

namespace UnifiedIO
{
	/// <summary>
	/// Maps relative paths onto one root folder, which is created on each access, and lists files
	/// as paths relative to that root.
	/// </summary>
	static class Store
	{
		public static string Root = Path.Combine(System.AppContext.BaseDirectory, "files");
		public static string Full(string path)
		{
			System.IO.Directory.CreateDirectory(Root);
			return Path.Combine(Root, path);
		}
	}

	public static class Directory
	{
		public static string Root { get { return Store.Root; } set { Store.Root = value; } }
		public static string[] EnumerateFiles(string path, string searchPattern, SearchOption option)
		{
			string dir = Store.Full(path);
			var list = new List<string>();
			foreach (string f in System.IO.Directory.EnumerateFiles(dir, searchPattern ?? "*", option))
				list.Add(Path.GetRelativePath(Store.Root, f));
			return list.ToArray();
		}
	}

	public static class File
	{
		public static byte[] ReadBytes(string path) { return System.IO.File.ReadAllBytes(Store.Full(path)); }
		public static void WriteBytes(string path, byte[] data) { System.IO.File.WriteAllBytes(Store.Full(path), data); }
		public static void Delete(string path) { System.IO.File.Delete(Store.Full(path)); }
	}
}
