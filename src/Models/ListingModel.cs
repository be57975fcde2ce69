namespace GTClientNew.Models
{
    /// <summary>
    /// A listing of the member's on the WordPress site as cached locally; PostId is the site's id.
    /// </summary>
    public class ListingModel
    {
        public int Id { get; set; }
        public int PostId { get; set; }
        public string? Title { get; set; }
        public string? Year { get; set; }
        public string? Make { get; set; }
        public string? Model { get; set; }
        public string? Trim { get; set; }
        public string? Part { get; set; }
        public string? Content { get; set; }
        public string? Status { get; set; }
        public string? DateCreated { get; set; }
        public string? DateModified { get; set; }
    }
}
