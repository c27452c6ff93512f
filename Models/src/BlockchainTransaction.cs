/*
 * Stores one blockchain transfer as an entity with a database-generated id. The two nullable epoch
 * stamps are exposed as DateTime views that stay out of the database mapping.
 */
using Framework;
using Models.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Models
{
    public class BlockchainTransaction
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public UInt64 id { get; set; }
        public string txId { get; set; }
        public string from { get; set; }
        public string to { get; set; }
        public string externalWalletAddress { get; set; }
        public string crypto { get; set; }
        public decimal amount { get; set; }
        public decimal amountInUSD { get; set; }
        public decimal networkFee { get; set; }
        public decimal networkFeeInUSD { get; set; }
        public bool confirmed { get; set; }

        public long? requestTimeStamp { get; set; }

        /// <summary>
        /// Returns null when requestTimeStamp is null; otherwise it passes the stamp through
        /// Utils.convertFromEpoch. Because the property is NotMapped, the value is computed on each
        /// read and never stored.
        /// </summary>
        [NotMapped]
        public DateTime? requestTransactionDateTime { get { return requestTimeStamp == null ? (DateTime?)null : Utils.convertFromEpoch((long)requestTimeStamp); } }

        public long? timeStamp { get; set; }

        /// <summary>
        /// Follows the same rule as requestTransactionDateTime, but reads timeStamp.
        /// </summary>
        [NotMapped]
        public DateTime? transactionDateTime { get { return timeStamp == null ? (DateTime?)null : Utils.convertFromEpoch((long)timeStamp); } }
        public TransactionType transactionType { get; set; }
        public bool? status { get; set; }
        public string network { get; set; }
    }
}
