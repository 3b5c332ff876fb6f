namespace PstMailboxConverter
{
    /// <summary>
    /// One selected folder of one mailbox file.
    /// </summary>
    public class NodeClass
    {
        public string FileName { get; set; }
        public string NodeFullPath { get; set; }
    }
}
