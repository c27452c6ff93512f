/*
 * Entity for a house, keyed by its address, with its oracle link, fee split, votes and owner
 * shares. The owner addresses and owner percentages are arrays that EF does not map. The
 * JSON-ignored ...Internal string properties flatten those arrays to comma-separated text for
 * storage and rebuild them on load. Fee settings are kept in tenths of a percent, and capability
 * flags are derived from the version number.
 */
using Framework;
using Models.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Models
{
    public class HouseData : Base
    {
        [Key]
        public string address { get; set; }
        public string name { get; set; }
        public string creatorName { get; set; }
        public bool managed { get; set; }
        public long version { get; set; }
        public string countryISO { get; set; }

        [NotMapped]
        public string intOracleAddress { get; set; }
        public string oldOracleAddress { get; set; }
        public string newHouseAddress { get; set; }

        public string shortMessage { get; set; }
        public bool newBetsPaused { get; set; }

        [NotMapped]
        public string[] ownersAddresses { get; set; }
        /// <summary>
        /// Storage form of ownersAddresses as comma-joined text. The setter splits on commas, so an
        /// empty string gives a one-element array that holds an empty string, not an empty array.
        /// </summary>
        [JsonIgnore]
        public string ownersAddressesInternal
        {
            get { return string.Join(",", ownersAddresses); }
            set { ownersAddresses = value.Split(",".ToCharArray()); }
        }

        [NotMapped]
        public UInt32[] ownersPercentage { get; set; }
        [JsonIgnore]
        public string ownersPercentageInternal
        {
            get { return String.Join(",", ownersPercentage); }
            set
            {
                // Unlike the addresses setter, null or empty text yields an empty array. Each
                // piece is parsed with UInt32.Parse, so a non-numeric entry throws. For example,
                // "600,400" becomes {600, 400}.
                if (!string.IsNullOrEmpty(value))
                    ownersPercentage = value.Split(",".ToCharArray()).Select(i => UInt32.Parse(i)).ToArray();
                else
                    ownersPercentage = new UInt32[] { };
            }
        }

        public UInt32 housePercentage { get; set; } //as per cent (65.3% = 653)
        public UInt32 oraclePercentage { get; set; } //as per cent (65.3% = 653)
        /// <summary>
        /// Adds the two tenths-of-a-percent values and divides by ten. For example, house 25 plus
        /// oracle 15 gives 40, shown as 4.0.
        /// </summary>
        public decimal totalFeesPercentage { get { return (decimal)(housePercentage + oraclePercentage) / 10; } } //as per cent (65.3% = 65.3)

        public bool isSelected { get; set; }

        public UInt32 upVotes { get; set; }
        public UInt32 downVotes { get; set; }

        /// <summary>
        /// True from version 103 on; directBetsFromWalletSupported below needs 104.
        /// </summary>
        [NotMapped]
        public bool headToHeadSupported { get { return version >= 103; } }

        [NotMapped]
        public bool directBetsFromWalletSupported { get { return version >= 104; } }

        #region voting stats
        [NotMapped]
        public UInt32 totalUpVotes { get; set; }

        [NotMapped]
        public UInt32 totalDownVotes { get; set; }

        [NotMapped]
        public UInt32 pendinglUpVotes { get; set; }

        [NotMapped]
        public UInt32 pendingDownVotes { get; set; }
        #endregion

        public UInt32 trackersNumber { get; set; }

        public int? closeBeforeStartTime { get; set; }
        public int? closeEventOutcomeTime { get; set; }

        [NotMapped]
        [JsonIgnore]
        public bool lastUpdateModified { get; set; }

        public virtual OracleData oracle { get; set; }

        [JsonIgnore]
        public virtual ICollection<TrackerHouse> trackerData { get; set; }

        [JsonIgnore]
        public virtual ICollection<Bet> bets { get; set; }
    }
}
