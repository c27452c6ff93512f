/*
 * Request to set an oracle subcategory by address, category, name, country and visibility; only
 * address and subcategoryName carry Required.
 */
using Models.Enums;
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class SetOracleSubcategoryInput
    {
        /// <summary>
        /// The only nullable field, so a request may leave it unset.
        /// </summary>
        public uint? id { get; set; }
        [Required]
        public string address { get; set; }

        public OracleCategory oracleCategory { get; set; }

        [Required]
        public string subcategoryName { get; set; }

        public string country { get; set; }

        public bool hidden { get; set; }
    }
}
