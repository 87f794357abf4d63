/*
 * Builds the prize report from the shop API instead of from local tables. It reads two system
 * settings, posts the shop id and checks the reply code. It then turns the reply data into award
 * rows and maps each award to a report row, looking up the branch name in the local branch table.
 * Sorting and paging run in memory over the whole mapped list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public partial class RptOnlinePrizeAppService
    {
        /// <summary>
        /// The award winners of the micro-store (setting wx_shopid), read from the store API
        /// (GetAwardWinUser, at setting evmetor_shop_api_domain), with the branch names, in the
        /// caller's order and rows beginPosition..endPosition (1-based, both included; null for all).
        /// A reply whose code is not "0000" gives an error; no shop gives no rows.
        /// </summary>
        public override List<RptOnlinePrizeDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null, DateTime? time = null)
        {
            var list = new List<RptOnlinePrizeDTO>();
            string shopId = _sysSetSrv.GetSystemValByVarId("wx_shopid", "", true);
            // Without a configured shop id no API call is made, and an empty, unsorted list is
            // returned.
            if (string.IsNullOrWhiteSpace(shopId)) return list;
            string url_root = _sysSetSrv.GetSystemValByVarId("evmetor_shop_api_domain", "", true);
            // The domain setting and apiSearchAction are joined exactly as they stand, with no
            // separator added between them.
            string result = EVMETOR.ESHOP5.Common.HttpHelper.Post(url_root + apiSearchAction, new Dictionary<string, object> { { "shopid", shopId } });
            // A null reply becomes an empty string. Deserializing empty text yields null, which
            // the next check reports as no answer.
            var api_ret = JsonConvert.DeserializeObject<WeiXinApiResult>(result ?? string.Empty);
            if (api_ret == null || api_ret.errorCode != "0000")
                throw new InvalidOperationException(api_ret == null ? "微商店没有应答" : api_ret.errorMessage);
            // data is untyped, so it goes through JToken.FromObject to reach the award list.
            // Missing data gives no rows instead of an error.
            var awards = api_ret.data == null ? new List<RptOnlineAwardDTO>() : JToken.FromObject(api_ret.data).ToObject<List<RptOnlineAwardDTO>>();
            var branchNos = awards.Select(a => a.branchno).Distinct().ToList();
            // Names are loaded in one query for the distinct branch numbers. ToDictionary throws
            // if the table returns the same branch_no twice.
            var branchNames = Repository.t_bd_branch_info.Where(b => branchNos.Contains(b.branch_no)).ToDictionary(b => b.branch_no, b => b.branch_name);
            foreach (RptOnlineAwardDTO award in awards)
            {
                // These out variables are declared before the object initializer because the
                // initializer's TryGetValue and TryParse calls need them.
                string branchName;
                DateTime prizeDate;
                // branch_name stays null for a null or unknown branchno, and prize_date stays null
                // when create_date does not parse.
                list.Add(new RptOnlinePrizeDTO
                {
                    branch_no = award.branchno,
                    branch_name = award.branchno != null && branchNames.TryGetValue(award.branchno, out branchName) ? branchName : null,
                    user_name = award.user_name,
                    order_no = award.orderno,
                    prize_type = award.win_award_type,
                    prize_name = award.win_award_name,
                    // dealtype is the state savePrize sets (cashState "1": handed out).
                    is_accept_prize = award.dealtype == "1",
                    prize_date = DateTime.TryParse(award.create_date, out prizeDate) ? prizeDate : (DateTime?)null,
                    open_id = award.openid,
                    shop_id = award.shopid
                });
            }
            // Sorting covers the full list before paging, so positions refer to rows in sorted
            // order.
            HandleSortColumn(ref list, sort, asc);
            // The skip value converts a 1-based position to a zero-based one, and values below 1
            // clamp to 0. For example, beginPosition 11 gives skip 10.
            int skip = beginPosition.HasValue ? Math.Max(beginPosition.Value - 1, 0) : 0;
            // Take uses endPosition minus skip, so positions 11..20 take 10 rows (rows 11 to 20).
            // An end before the start gives Take 0, which returns no rows.
            return endPosition.HasValue ? list.Skip(skip).Take(Math.Max(endPosition.Value - skip, 0)).ToList() : list.Skip(skip).ToList();
        }
    }
}
