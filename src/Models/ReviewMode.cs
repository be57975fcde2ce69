namespace GTClientNew.Models
{
    /// <summary>
    /// The four views of frmReview: all messages, direct ones, the inbox (Send: unread messages to
    /// me) and flagged ones.
    /// </summary>
    public enum ReviewMode
    {
        Review,
        Direct,
        Send,
        Flagged
    }
}
