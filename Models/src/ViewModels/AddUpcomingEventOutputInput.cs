/*
 * Input for adding one more output to an existing event, named by address and eventId, with its
 * caption, output type, possible results and decimals.
 */
using Models.Enums;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class AddUpcomingEventOutputInput
    {
        [Required]
        public string address { get; set; }
        [Required]
        public uint eventId { get; set; }
        [Required]
        public string outputCaption { get; set; }
        [Required]
        public EventOutputType eventOutputType { get; set; }
        public List<string> _possibleResults { get; set; }
        public uint decimals { get; set; }
    }
}
