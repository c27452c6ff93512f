/*
 * Plain description of a subcategory: name, country, an integer category, tournament and season
 * numbers, and a hidden flag.
 */
namespace Models
{
    public class SofaSubcategoryDetail
    {
        public string name { get; set; }
        public string country { get; set; }
        public int oracleCategory { get; set; }
        public int tournament { get; set; }
        public int season { get; set; }
        public bool hidden { get; set; }
    }
}
