using System.Drawing;
using System.IO;
using System.Reflection;

namespace GARDENIA.Properties
{
    /// <summary>
    /// The images and factory preset files embedded in the assembly (Properties/Resources/).
    /// </summary>
    internal static class Resources
    {
        private static Stream Open(string name)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("GARDENIA.Resources." + name);
        }

        private static byte[] GetBytes(string name)
        {
            using (Stream stream = Open(name))
            {
                if (stream == null)
                {
                    return new byte[0];
                }
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                return data;
            }
        }

        private static Image GetImage(string name)
        {
            using (Stream stream = Open(name + ".png"))
            {
                return new Bitmap(Image.FromStream(stream));
            }
        }
    }
}
