namespace Models
{
    /// <summary>
    /// A country that subcategories can be filed under.
    /// </summary>
    public class Country
    {
        public string code { get; set; }
        public string name { get; set; }
        public bool hidden { get; set; }
    }
}
