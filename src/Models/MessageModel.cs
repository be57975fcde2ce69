namespace GTClientNew.Models
{
    /// <summary>
    /// Property names are the server's JSON names, so its messages deserialize straight into this
    /// class. isread and isflag are kept locally only.
    /// </summary>
    public class MessageModel
    {
        public long oid { get; set; }
        public string? msgfrom { get; set; }
        public string? msgto { get; set; }
        public string? msg { get; set; }
        public string? dt { get; set; }
        public bool isread { get; set; }
        public bool isflag { get; set; }
    }
}
