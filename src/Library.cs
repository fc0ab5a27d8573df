using System.Reflection;
using System.ComponentModel;
using Xamarin.Forms;

namespace CalriNia
{
    public class Library
    {
        public string Name { get; set; }
        public string License { get; set; }
        public string Homepage { get; set; }

        public Library(string name, string license, string homepage)
        {
            Name = name;
            Homepage = homepage;
            // Licence text is loaded at construction, so each Library reads its embedded file
            // once.
            License = ReadLicenseFile(license); 
        }

        private string ReadLicenseFile(string licensefile)
        {
            var assembly = typeof(Library).GetTypeInfo().Assembly;
            // The resource name must match the file's embedded path, "CalriNia.Licenses." plus the
            // name given; a missing file yields a null stream and the StreamReader constructor
            // throws.
            System.IO.Stream stream = assembly.GetManifestResourceStream($"CalriNia.Licenses.{licensefile}");
            using (var reader = new System.IO.StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
