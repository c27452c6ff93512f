/*
 * Result wrapper that holds a list of houses.
 */
using System.Collections.Generic;

namespace Models.ViewModels
{
    public class ScanHousesOutput
    {
        public List<HouseData> houses { get; set; }
    }
}
