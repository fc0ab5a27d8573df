/*
 * Holds descriptive text for one health parameter together with two images, each given as a link,
 * a source and a caption. The image triple travels as an ImageInfo object only until the parameter
 * is constructed. There its three strings are copied into numbered string properties, so the
 * parameter keeps no reference to either ImageInfo.
 */
using Xamarin.Forms;
using SkiaSharp.Views.Forms;
using SkiaSharp;

namespace CalriNia
{
    internal class ImageInfo
    {
        public string Url { get; set; }
        public string Source { get; set; }
        public string Description { get; set; }

        public ImageInfo(string url, string source, string description)
        {
            Url = url;
            Source = source;
            Description = description;
        }
    }

    internal class HealthParameterInfo
    {
        public string Name { get; set; }
        public string Name_Short { get; set; }
        public string Description { get; set; }
        public string Image1 { get; set; }
        public string Source1 { get; set; }
        public string Description1 { get; set; }
        public string Image2 { get; set; }
        public string Source2 { get; set; }
        public string Description2 { get; set; }
        public string HowToImprove { get; set; }
        public string Improvement { get; set; }

        /// <summary>
        /// Both image arguments must be non-null, because each is dereferenced to read its three
        /// fields.
        /// </summary>
        public HealthParameterInfo(string name, string name_short, string description, ImageInfo image1, ImageInfo image2, string howtoimprove, string improvement)
        {
            Name = name;
            Name_Short = name_short;
            Description = description;
            // Image1, Source1 and Description1 come from the first image, and the 2-suffixed trio
            // comes from the second.
            Image1 = image1.Url;
            Source1 = image1.Source;
            Description1 = image1.Description;
            Image2 = image2.Url;
            Source2 = image2.Source;
            Description2 = image2.Description;
            HowToImprove = howtoimprove;
            Improvement = improvement;
        }
    }
}
