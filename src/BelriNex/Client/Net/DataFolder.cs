using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelriNex.Client.Net
{
	/// <summary>
	/// A folder of named JSON text files; the folder is made on the first save.
	/// </summary>
	public class DataFolder
	{
		private const string Extension = ".json";
		private readonly string _path;

		public DataFolder(string path)
		{
			_path = path;
		}

		public IEnumerable<string> List()
		{
			if (!Directory.Exists(_path))
				return Enumerable.Empty<string>();
			return Directory.GetFiles(_path, "*" + Extension).Select(Path.GetFileNameWithoutExtension).OrderBy(name => name).ToList();
		}

		public void Save(string name, string text)
		{
			Directory.CreateDirectory(_path);
			File.WriteAllText(FileName(name), text);
		}

		public string Load(string name)
		{
			return File.ReadAllText(FileName(name));
		}

		private string FileName(string name)
		{
			return Path.Combine(_path, name + Extension);
		}
	}
}
