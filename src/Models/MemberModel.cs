namespace GTClientNew.Models
{
    /// <summary>
    /// A member (yard) as the server lists it; id is the local row id.
    /// </summary>
    public class MemberModel
    {
        public int id { get; set; }
        public string? code { get; set; }
        public string? name { get; set; }
        public string? address1 { get; set; }
        public string? city { get; set; }
        public string? state { get; set; }
        public string? zip { get; set; }
        public string? phone { get; set; }
        public string? email { get; set; }
        public string? website { get; set; }
        public string? aolid { get; set; }
        public string? owner { get; set; }
    }
}
