/*
 * Records a sync entry for a block and network under a database identity key. The last sync time
 * is also exposed as an epoch value that is computed on read and not stored.
 */
using Framework;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models
{
    public class Block : Blockbase
    {
        [Key, DatabaseGeneratedAttribute(DatabaseGeneratedOption.Identity)]
        public ulong id { get; set; }
        public Enums.SyncType syncType { get; set; }
        public DateTime networkLastSync { get; set; }
        [NotMapped]
        public long networkLastSyncEpoch { get { return Framework.Utils.convertToEpoch(networkLastSync); } }
    }
}
