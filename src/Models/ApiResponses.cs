namespace GTClientNew.Models
{
    // Replies of the program's server and of the WordPress site. Lower-case names are the JSON
    // names the servers send.

    public class ValidationResponse
    {
        public bool ok { get; set; }
        public string? status { get; set; }
        public string? error { get; set; }
    }

    public class MembersResponse
    {
        public List<MemberModel>? members { get; set; }
    }

    public class MessagesResponse
    {
        public List<MessageModel>? messages { get; set; }
    }

    /// <summary>
    /// Reply to sending or editing a message: the oid and date the server stored it under.
    /// </summary>
    public class SendMessageResponse
    {
        public bool ok { get; set; }
        public string? error { get; set; }
        public long oid { get; set; }
        public string? dt { get; set; }
    }

    public class UpdateInfo
    {
        public string? version { get; set; }
        public string? releaseNotes { get; set; }
        public string? downloadUrl { get; set; }
    }

    public class ListingsResponse
    {
        public bool success { get; set; }
        public string? message { get; set; }
        public List<ListingItem>? listings { get; set; }
    }

    public class ListingItem
    {
        public int post_id { get; set; }
        public string? title { get; set; }
        public string? year { get; set; }
        public string? make { get; set; }
        public string? model { get; set; }
        public string? trim { get; set; }
        public string? part { get; set; }
        public string? content { get; set; }
        public string? status { get; set; }
        public string? date_created { get; set; }
        public string? date_modified { get; set; }
    }

    /// <summary>
    /// Reply of the WordPress site to a listing change (update or delete).
    /// </summary>
    public class ListingActionResponse
    {
        public bool success { get; set; }
        public string? message { get; set; }
    }
}
