namespace EVLENO.Rest
{
    /// <summary>
    /// A named file with its MIME type and bytes, sent by Client as a multipart file part.
    /// </summary>
    public class File
    {
        public enum Mime
        {
            JPG
        }

        public File(string name, Mime type, byte[] data)
        {
            Name = name;
            Type = type;
            Data = data;
        }

        public string Name { get; set; }
        public Mime Type { get; set; }
        public byte[] Data { get; set; }

        public string ContentType
        {
            get { return Type == Mime.JPG ? "image/jpeg" : "application/octet-stream"; }
        }
    }
}
