using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

namespace SharpLib
{
    /// <summary>
    /// Ресурсы программы: файлы, встроенные в сборку под именами вида "Source/Assets/plan.jpg".
    /// </summary>
    public static class ResourcesWpf
    {
        /// <summary>
        /// null - такого ресурса нет.
        /// </summary>
        public static Stream Open(string path)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(path.Replace('\\', '/'));
        }

        public static XmlDocument LoadXml(string path)
        {
            XmlDocument doc = new XmlDocument();
            using (Stream stream = Open(path))
            {
                doc.Load(stream);
            }
            return doc;
        }

        /// <summary>
        /// Выложить ресурс файлом в папку программы, если файла там еще нет и такой ресурс есть.
        /// </summary>
        public static void CopyContent(string fileName)
        {
            string dest = Path.Combine(Program.DirName, fileName);
            if (File.Exists(dest)) return;

            using (Stream stream = Open(fileName))
            {
                if (stream == null) return;

                using (FileStream file = File.Create(dest))
                {
                    stream.CopyTo(file);
                }
            }
        }

        public static ImageSource LoadImageSource(string path)
        {
            BitmapImage image = new BitmapImage();
            using (Stream stream = Open(path))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }
    }
}
