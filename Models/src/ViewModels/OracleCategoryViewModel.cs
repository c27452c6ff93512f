/*
 * Display row for an oracle category: numeric id, category text, display name and hidden flag.
 */
using System;

namespace Models.ViewModels
{
    public class OracleCategoryViewModel
    {
        public Int32 id { get; set; }
        public String category { get; set; }
        public String displayName { get; set; }

        public Boolean hidden { get; set; }
    }
}
