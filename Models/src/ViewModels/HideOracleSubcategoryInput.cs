/*
 * Names a subcategory by address and subcategoryId; the Range attribute covers the whole uint
 * span.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class HideOracleSubcategoryInput
    {
        [Required]
        public string address { get; set; }
        [Range(0, UInt32.MaxValue)]
        public uint subcategoryId { get; set; }
    }
}
