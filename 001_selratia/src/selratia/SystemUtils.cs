/*
 * Recursively copies a directory tree. A missing source throws DirectoryNotFoundException, and
 * CopyTo with overwrite false throws if a destination file already exists.
 */
using System.IO;

namespace selratia
{
	class SystemUtils
	{
		public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
		{
			var dir = new DirectoryInfo(sourceDirName);

			if (!dir.Exists)
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "
					+ sourceDirName);
			}

			// Listed before the destination is created, so a destination inside the source is not
			// copied into itself.
			var dirs = dir.GetDirectories();

			Directory.CreateDirectory(destDirName);

			foreach (var file in dir.GetFiles())
			{
				var temppath = Path.Combine(destDirName, file.Name);
				file.CopyTo(temppath, false);
			}

			if (copySubDirs)
			{
				foreach (var subdir in dirs)
				{
					var temppath = Path.Combine(destDirName, subdir.Name);
					DirectoryCopy(subdir.FullName, temppath, copySubDirs);
				}
			}
		}

	}
}
