using System.IO;

namespace SharpLib
{
    /// <summary>
    /// Изображение: байты файла из ресурсов программы.
    /// </summary>
    public class ImageBase
    {
        private byte[] _data;

        public byte[] Data
        {
            get { return _data; }
        }

        public ImageBase(string path, bool isResource)
        {
            // The whole resource is copied into memory, and the stream is closed before the
            // constructor returns.
            using (Stream stream = ResourcesWpf.Open(path))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                _data = memory.ToArray();
            }
        }
    }
}
