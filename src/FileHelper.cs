using System;
using System.IO;
using Xamarin.Forms;

[assembly: Dependency(typeof(CalriNia.FileHelper))]
namespace CalriNia
{
    /// <summary>
    /// Local files (the database) go to the app's data folder, exports to the documents folder.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        public string GetLocalFilePath(string filename)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, filename);
        }

        public string GetExternalFilePath(string filename)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents");
            Directory.CreateDirectory(folder);
            return folder + "/" + filename;
        }
    }
}
