/*
 * Holds the name, creator name and managed flag for a new tracker; the two names are required.
 */
using System.ComponentModel.DataAnnotations;

namespace Models.ViewModels
{
    public class DeployTrackerInput
    {
        [Required]
		public string trackerName { get; set; }
        [Required]
		public string trackerCreatorName { get; set; }
		public bool trackerIsManaged { get; set; }
	}
}
