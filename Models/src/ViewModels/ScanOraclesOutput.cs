/*
 * Result wrapper that holds lists of oracles and oracle subcategories.
 */
using System.Collections.Generic;

namespace Models.ViewModels
{
	public class ScanOraclesOutput
	{
		public List<OracleData> oracles { get; set; }
		public List<OracleSubcategory> subcategories { get; set; }
	}
}
