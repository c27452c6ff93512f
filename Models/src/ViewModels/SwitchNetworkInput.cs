/*
 * Request body naming the network to switch to.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class SwitchNetworkInput
    {
        [Required]
        public string network { get; set; }
    }
}
