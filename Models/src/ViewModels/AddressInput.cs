/*
 * Request body holding one required address, checked by data annotations.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models.ViewModels
{
    public class AddressInput
    {
        [Required]
        public string address { get; set; }
    }
}
