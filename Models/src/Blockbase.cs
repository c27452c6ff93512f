/*
 * Block number and network fields shared by derived models.
 */
namespace Models
{
    public class Blockbase
    {
        public ulong block { get; set; }
        public string network { get; set; }
    }
}
