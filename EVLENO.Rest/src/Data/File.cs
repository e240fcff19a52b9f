namespace EVLENO.Data
{
    /// <summary>
    /// A stored file: made with its bytes for upload, or read from the server's JSON with only
    /// the Url the server gives it.
    /// </summary>
    public class File : EVLENO.Rest.File
    {
        public File(string name, EVLENO.Rest.File.Mime type, byte[] data)
            : base(name, type, data)
        {
        }

        public string Url { get; set; }
    }
}
