namespace GTClientNew.Models
{
    /// <summary>
    /// The single settings row: the member's login and the highest message oid fetched so far.
    /// </summary>
    public class AppSettingsModel
    {
        public string Code { get; set; } = "";
        public string AuthKey { get; set; } = "";
        public long LastOID { get; set; }
    }
}
