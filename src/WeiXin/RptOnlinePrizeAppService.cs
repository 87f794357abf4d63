/*
 * Handles the online prize report: it marks award orders as claimed through a remote shop API,
 * orders report rows by a named column, and supplies the report summary. savePrize builds form
 * parameters, joins the API domain read from system settings with an action path, and posts them.
 * It reads the reply's errorCode to decide success. HandleSortColumn and the RptOnlinePrizeDTO
 * display properties work together, because several sort keys are the DTO's derived label strings
 * rather than stored fields.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.WeiXin
{
    public partial class RptOnlinePrizeAppService : BaseReportAppService<RptOnlinePrizeDTO>
    {

        #region 颁奖操作
        private string apiSearchAction = "/OperAtion/C?operation=GetAwardWinUser";
        /// <summary>
        /// Action path used by savePrize; the paths begin with a slash and are appended to the
        /// configured domain without any separator being added.
        /// </summary>
        private string apiPrizeAction = "/OperAtion/C?operation=UpdateAwardWinUserState";
        private string apiOnlinePrizeAction = "/OperAtion/C?operation=getawardorderinfos";
        /// <summary>
        /// Returns true only when the API replies with errorCode "0000"; blank inputs or an empty
        /// response return false without any further work.
        /// </summary>
        public bool savePrize(string shop_id, string order_no)
        {
            if (string.IsNullOrWhiteSpace(shop_id) || string.IsNullOrWhiteSpace(order_no))
                return false;
            Dictionary<string, object> param = new Dictionary<string, object>();
            // Trailing commas are stripped before whitespace, so " A001," becomes "A001", but
            // "A001, " keeps its comma because the space stops TrimEnd(',') first.
            param.Add("orderno", order_no.TrimEnd(',').Trim());
            param.Add("shopid", shop_id);
            // The state value is sent as a fixed string on every call; callers cannot choose a
            // different state through this method.
            param.Add("cashState","1");
            // The domain is read from system settings on every call, so a changed setting takes
            // effect without a restart.
            string url_root = _sysSetSrv.GetSystemValByVarId("evmetor_shop_api_domain", "", true);
            string result = EVMETOR.ESHOP5.Common.HttpHelper.Post(url_root + apiPrizeAction, param);
            if (string.IsNullOrWhiteSpace(result))
            {
                return false;
            }
            // A reply that is not valid JSON makes JsonConvert throw, so the exception reaches the
            // caller instead of a false result.
            var api_ret = JsonConvert.DeserializeObject<WeiXinApiResult>(result);
            if (api_ret.errorCode != "0000")
                return false;
            return true;
        }
        #endregion


        #region 排序
        /// <summary>
        /// Replaces the caller's list through ref with a new sorted list, so other references to
        /// the original list stay in the old order. A null or empty sort name leaves the list
        /// untouched. Names are trimmed and matched exactly against DTO property names, and an
        /// unknown name falls back to branch_no.
        /// </summary>
        private void HandleSortColumn(ref List<RptOnlinePrizeDTO> RptOnlinePrizeList, string sort, bool asc)
        {
            if (string.IsNullOrEmpty(sort))
            {
                return;
            }
            switch (sort.Trim())
            {
                case "branch_no":
                    RptOnlinePrizeList = (asc)
                        ? RptOnlinePrizeList.OrderBy(o => o.branch_no).ToList()
                        : RptOnlinePrizeList.OrderByDescending(o => o.branch_no).ToList();
                    break;
                case "branch_name":
                    RptOnlinePrizeList = (asc)
                        ? RptOnlinePrizeList.OrderBy(o => o.branch_name).ToList()
                        : RptOnlinePrizeList.OrderByDescending(o => o.branch_name).ToList();
                    break;
                case "user_name":
                    RptOnlinePrizeList = (asc)
                        ? RptOnlinePrizeList.OrderBy(o => o.user_name).ToList()
                        : RptOnlinePrizeList.OrderByDescending(o => o.user_name).ToList();
                    break;
                case "order_no":
                    RptOnlinePrizeList = (asc)
                        ? RptOnlinePrizeList.OrderBy(o => o.order_no).ToList()
                        : RptOnlinePrizeList.OrderByDescending(o => o.order_no).ToList();
                    break;
                // This sorts by the displayed label text, not the raw type code, so the order
                // follows the label strings.
                case "prize_type_str":
                    RptOnlinePrizeList = (asc)
                        ? RptOnlinePrizeList.OrderBy(o => o.prize_type_str).ToList()
                        : RptOnlinePrizeList.OrderByDescending(o => o.prize_type_str).ToList();
                    break;
                case "prize_name":
                    RptOnlinePrizeList = (asc)
                        ? RptOnlinePrizeList.OrderBy(o => o.prize_name).ToList()
                        : RptOnlinePrizeList.OrderByDescending(o => o.prize_name).ToList();
                    break;

                // This sorts by the yes/no label string rather than by the bool itself.
                case "is_accept_prize_str":
                    RptOnlinePrizeList = (asc)
                        ? RptOnlinePrizeList.OrderBy(o => o.is_accept_prize_str).ToList()
                        : RptOnlinePrizeList.OrderByDescending(o => o.is_accept_prize_str).ToList();
                    break;
                // The dates are nullable, and the default comparer ranks null lowest, so rows
                // without a date come first when ascending and last when descending.
                case "prize_date":
                    RptOnlinePrizeList = (asc)
                        ? RptOnlinePrizeList.OrderBy(o => o.prize_date).ToList()
                        : RptOnlinePrizeList.OrderByDescending(o => o.prize_date).ToList();
                    break;
                case "accept_prize_date":
                    RptOnlinePrizeList = (asc)
                        ? RptOnlinePrizeList.OrderBy(o => o.accept_prize_date).ToList()
                        : RptOnlinePrizeList.OrderByDescending(o => o.accept_prize_date).ToList();
                    break;
                case "open_id":
                    RptOnlinePrizeList = (asc)
                        ? RptOnlinePrizeList.OrderBy(o => o.open_id).ToList()
                        : RptOnlinePrizeList.OrderByDescending(o => o.open_id).ToList();
                    break;
                case "shop_id":
                    RptOnlinePrizeList = (asc)
                        ? RptOnlinePrizeList.OrderBy(o => o.shop_id).ToList()
                        : RptOnlinePrizeList.OrderByDescending(o => o.shop_id).ToList();
                    break;
                // Any unrecognised column sorts by branch code, the same as an explicit
                // "branch_no".
                default:
                    RptOnlinePrizeList = (asc)
                        ? RptOnlinePrizeList.OrderBy(o => o.branch_no).ToList()
                        : RptOnlinePrizeList.OrderByDescending(o => o.branch_no).ToList();
                    break;
            }
        }
        #endregion

        #region RptOnlinePrizeAppService 实现父类的方法
        /// <summary>
        /// Ignores every argument and returns only the current time with a null row, so this report
        /// has no totals line.
        /// </summary>
        public override ReportSumDTO<RptOnlinePrizeDTO> CreateReportSum(Dictionary<string, JToken> conditions,
        string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<RptOnlinePrizeDTO> ret = new ReportSumDTO<RptOnlinePrizeDTO>
            {
                time = System.DateTime.Now,
                row = null
            };
            return ret;
        }
        #endregion
    }
    /// <summary>
    /// One row of the report. The two "_str" properties are recomputed on each read from
    /// is_accept_prize and prize_type, and they have no setters.
    /// </summary>
    public class RptOnlinePrizeDTO : BaseReportDTO
    {
        /// <summary>
        /// 分公司编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 店铺名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string user_name { get; set; }

        /// <summary>
        /// 颁奖单号
        /// </summary>
        public string order_no { get; set; }

        /// <summary>
        /// 奖品类型
        /// </summary>
        public string prize_type { get; set; }

        /// <summary>
        /// 奖品名称
        /// </summary>
        public string prize_name { get; set; }

        /// <summary>
        /// 是否接受颁奖
        /// </summary>
        public bool is_accept_prize { get; set; }

        /// <summary>
        /// 颁奖时间
        /// </summary>
        public DateTime? prize_date { get; set; }

        /// <summary>
        /// 接受颁奖时间
        /// </summary>
        public DateTime? accept_prize_date { get; set; }

        /// <summary>
        /// 用户OPENID
        /// </summary>
        public string open_id { get; set; }

        /// <summary>
        /// 接受颁奖商铺ID
        /// </summary>
        public string shop_id { get; set; }

        /// <summary>
        /// 是否接颁奖
        /// </summary>
        public string is_accept_prize_str
        {
            get
            {
                // Produces one of two fixed labels; the label follows the bool directly.
                return is_accept_prize == true ? "是" : "否";
            }
        }

        /// <summary>
        /// 奖品类型名称
        /// </summary>
        public string prize_type_str
        {
            get
            {
                string prize_type_str = string.Empty;
                // Only the codes "2" and "3" have their own labels; any other value, including
                // null or empty, shows the points label.
                switch (prize_type)
                {
                    case "2":
                        prize_type_str = "抽奖券";
                        break;
                    case "3":
                        prize_type_str = "自定义奖品";
                        break;
                    default:
                        prize_type_str = "积分";
                        break;
                }
                return prize_type_str;
            }
        }
    }
}
