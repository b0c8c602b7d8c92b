using System;
using System.IO;

namespace com.brilavan.utils
{
    public static class FileAccessHelper
    {
        /// <summary>
        /// Copies the asset of that name into the personal folder on first use and returns the
        /// copy's path.
        /// </summary>
        public static string GetLocalFilePath(string filename)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), filename);
            if (!File.Exists(path))
            {
                using (var asset = MyApplication.AppContext.Assets.Open(filename))
                using (var file = File.Create(path))
                {
                    asset.CopyTo(file);
                }
            }

            return path;
        }
    }
}
