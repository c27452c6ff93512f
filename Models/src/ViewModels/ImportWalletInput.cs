/*
 * Request body with one required field, PK, for importing a wallet.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class ImportWalletInput
    {
        [Required]
        public string PK { get; set; }    
    }
}
