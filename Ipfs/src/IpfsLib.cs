#region

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Text;
using System.Threading.Tasks;
using Models;
using Models.Enums;

#endregion

namespace Ipfs
{
    public class WebClientTimeoutEnabled : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            result.Timeout = 5000; //5 seconds
            return result;
        }
    }

    public class IpfsLib
    {
        private string basicHtml = Resource.ResourceManager.GetString("BasicHtml");
        private string style = Resource.ResourceManager.GetString("Style");
        private string js = Resource.ResourceManager.GetString("js");
        private string betjs = Resource.ResourceManager.GetString("betjs");
        private string ipfsEndpoint = Framework.Constants.ipfsGatewayUrl;

        #region publish

        public async Task<string> publishBet(string title, string house, uint remoteId, string nickName, string houseName,
            Bet bet, BlockchainNetwork blockchainNetwork, bool showogurl, string houseABI, string oracleABI)
        {
            var ogurl = "";
            if (showogurl) ogurl = "<meta property=\"og:url\" content=\"https://brivaro.example/\" />";

            nickName = bet.transactions.Where(u => u.betEvent == BetEvent.placeBet).FirstOrDefault().CreatedByNickname;

            var placedDescription = "";
            if (!string.IsNullOrEmpty(nickName))
                placedDescription = "bet placed by " + nickName + " ";
            else
                placedDescription = "bet placed ";

            var playerForecastDescription = "";
            var outputDescription = "";
            var outputDescriptionHTML = "";
            var oddsHTML = "";
            if (bet.betType == BetType.headtohead)
            {
                playerForecastDescription = "The odds for laying this bet are " +
                                            bet.forecasts.Where(u => u.h2hRequiredAmount > 0).Select(u => u.payout)
                                                .FirstOrDefault().ToString("F2", CultureInfo.InvariantCulture) +
                                            " and the required stake is " + bet.forecasts
                                                .Where(u => u.h2hRequiredAmount > 0).Select(u => u.h2hRequiredAmount)
                                                .FirstOrDefault().ToString(CultureInfo.InvariantCulture) + " " +
                                            blockchainNetwork.crypto;
                outputDescription = bet.output.title + ": " +
                                    string.Join(" OR ", bet.forecasts.Where(u => u.h2hRequiredAmount == 0)
                                        .FirstOrDefault().forecastValues);
                outputDescriptionHTML = System.Net.WebUtility.HtmlEncode(bet.output.title) + ":&nbsp; " + string.Join(" or ",
                    bet.forecasts.Where(u => u.h2hRequiredAmount == 0).FirstOrDefault().forecastValues
                        .Select(u => "<span class=\"highlight-result\">" + System.Net.WebUtility.HtmlEncode(u) + "</span>"));
                oddsHTML = "The odds for laying this bet are&nbsp;&nbsp;<span class=\"odds\">" +
                           bet.forecasts.Where(u => u.h2hRequiredAmount > 0).Select(u => u.payout)
                               .FirstOrDefault().ToString("F2", CultureInfo.InvariantCulture) +
                           "</span><br/>and the required stake is&nbsp;&nbsp;<span class=\"odds\">" + bet.forecasts
                               .Where(u => u.h2hRequiredAmount > 0).Select(u => u.h2hRequiredAmount).FirstOrDefault()
                               .ToString(CultureInfo.InvariantCulture) + "&nbsp;" + blockchainNetwork.crypto +
                           "</span>";
            }
            else
            {
                playerForecastDescription = "The minimum stake to join this pool bet is " +
                                            bet.minimumWager.ToString(CultureInfo.InvariantCulture) + " " +
                                            blockchainNetwork.crypto;
                outputDescription = bet.output.title + ": " + bet.transactions
                                        .Where(u => u.betEvent == BetEvent.placeBet).FirstOrDefault().forecastValue;
                outputDescriptionHTML = System.Net.WebUtility.HtmlEncode(bet.output.title) + ":&nbsp; <span class=\"highlight-result\">" +
                                        System.Net.WebUtility.HtmlEncode(bet
                                            .transactions.Where(u => u.betEvent == BetEvent.placeBet)
                                            .FirstOrDefault().forecastValue) + "</span>";
                oddsHTML =
                    "The minimum stake to join this pool bet is&nbsp;&nbsp;<span class=\"odds\">" + bet.minimumWager
                        .ToString(CultureInfo.InvariantCulture) + "&nbsp;" + blockchainNetwork.crypto + "</span>";
            }

            var description = "[" + outputDescription + "] - " + placedDescription + "using Brivaro. " +
                              playerForecastDescription + ".";
            if (!string.IsNullOrEmpty(nickName))
                placedDescription = placedDescription.Replace(nickName,
                    "<span class=\"odds\">&nbsp;" + System.Net.WebUtility.HtmlEncode(nickName) + "&nbsp;</span>");

            var betData = betjs;
            _ = bet.house.version;

            betData = "";

            var client = new Ipfs.Http.IpfsClient(Framework.Constants.ipfsApiUrl);

            var html = string.Format(basicHtml,
                "", // description
                System.Net.WebUtility.HtmlEncode(title), // title
                blockchainNetwork.network, // type
                house, // house
                remoteId, // id
                System.Net.WebUtility.UrlEncode(title), // url
                System.Net.WebUtility.UrlEncode(nickName), // url_username
                System.Net.WebUtility.UrlEncode(houseName), // url_house_name
                System.Net.WebUtility.UrlEncode(blockchainNetwork.Alias), // url_network
                System.Net.WebUtility.HtmlEncode(description), // meta_description
                System.Net.WebUtility.HtmlEncode(title), // meta_title
                style, // STYLE_PLACEHOLDER
                outputDescriptionHTML, // OUTPUT_DESCRIPTION_HTML
                bet.betType == BetType.headtohead
                    ? "Head-to-head " + placedDescription
                    : "Pool " + placedDescription,
                System.Net.WebUtility.HtmlEncode(houseName), // HOUSE_NAME_PLACEHOLDER
                System.Net.WebUtility.HtmlEncode(blockchainNetwork.Alias), // NETWORK_PLACEHOLDER
                oddsHTML, // ODDS_REQUIRED_STAKE_HTML
                ogurl, // OG_URL
                js,
                betData
            );
            var addedFile = await client.FileSystem.AddTextAsync(html);
            var id = addedFile.Id.Hash.ToString();
            var sharedBetEndpoint = ipfsEndpoint + id;

            await Task.Delay(2000);
            try
            {
                using (var webClient = new WebClientTimeoutEnabled())
                {
                    webClient.DownloadString(new Uri(sharedBetEndpoint));
                    return sharedBetEndpoint;
                }
            }
            catch
            {
                try
                {
                    using (var webClient = new WebClientTimeoutEnabled())
                    {
                        webClient.DownloadString(new Uri(ipfsEndpoint + id));
                        return sharedBetEndpoint;
                    }
                }
                catch
                {
                    return sharedBetEndpoint;
                }
            }
        }

        #endregion
    }


    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0"), DebuggerNonUserCode]
    internal class Resource
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resource()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("Ipfs.Resource", typeof(Resource).Assembly));

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static string BasicHtml => ResourceManager.GetString("BasicHtml", resourceCulture);

        internal static string js => ResourceManager.GetString("js", resourceCulture);

        internal static string Style => ResourceManager.GetString("Style", resourceCulture);
    }
}
