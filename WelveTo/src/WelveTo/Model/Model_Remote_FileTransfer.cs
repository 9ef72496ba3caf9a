
/*
 * Describes one file in a transfer list. Size and its display text StrSize are stored separately,
 * and nothing keeps them consistent.
 */
namespace WelveTo.Model
{
    public class Model_Remote_FileTransfer
    {
        public string Caption { get; set; }
        public string Path { get; set; }
        public string Extension { get; set; }
        public long Size { get; set; }
        public string StrSize { get; set; }
        public bool IsSukses { get; set; }

        public Model_Remote_FileTransfer()
        {

        }

        /// <summary>
        /// Sets IsSukses to false explicitly; the parameterless constructor leaves it false by
        /// default.
        /// </summary>
        public Model_Remote_FileTransfer(string caption, string path, string extension, long size, string strsize)
        {
            this.Caption = caption;
            this.Path = path;
            this.Extension = extension;
            this.Size = size;
            this.StrSize = strsize;
            this.IsSukses = false;
        }
    }
}
