using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity.Rpt;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    //门店会员销售统计
    public class RptVipWsmSaleAppService : BaseReportAppService<RptVipWsmSaleDTO>
    {
        /// <summary>
        /// The member settings service is created directly in the constructor, so each report
        /// service instance gets its own copy.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipWsmSaleAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        #region 业务扩展

        /// <summary>
        /// These aliases must match the sale_money and sale_count properties of RptVipWsmSaleDTO so
        /// the totals row binds to the same fields as the detail rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_money) AS sale_money,SUM(sale_count) AS sale_count";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each filter is added only when its key is present and its value is non-blank after
            // trimming. Absent filters produce no parameter at all, so the query must not depend
            // on every parameter existing.
            var result = new List<SqlParameter>();
            DateTime? Bdate;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                Bdate = conditions["beginDate"].ToObject<DateTime?>();
                // If the value parses to null, a very early bound is used, so the begin side is
                // effectively unlimited.
                DateTime begindate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (Bdate != null)
                    begindate = Bdate.Value;
                result.Add(new SqlParameter("@beginDate", begindate));
            }
            // The end date is widened to cover the whole chosen day, so a date-only input still
            // includes sales made during that day.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                Bdate = conditions["endDate"].ToObject<DateTime?>();
                // If the value parses to null, a far-future bound is used, so the end side is
                // effectively unlimited.
                DateTime enddate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (Bdate != null)
                {
                    // When the chosen end day is today or later and a cutoff time is supplied,
                    // that time is used as the upper bound instead of end of day. This keeps the
                    // report from reaching past the given moment.
                    if (DateTime.Compare(Bdate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        enddate = time.Value;
                    }
                    else
                    {
                        // A date-only value at 00:00:00 becomes 23:59:59 of the same day. Times
                        // inside that final second are not covered.
                        enddate = Bdate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                result.Add(new SqlParameter("@endDate", enddate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the trimmed input a prefix pattern. For example, "01"
                // matches "01" and "0102". The same rule applies to every text filter below.
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            // Only the exact text "0" counts as no limit here. Any other zero spelling, such as
            // "0.00", is still sent as a bound of 0.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim()!="0")
            {
                // Conversion to decimal throws if the text is not numeric. The amount and count
                // limits below behave the same way.
                result.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                result.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("min_count") && !string.IsNullOrEmpty(conditions["min_count"].ToObject<string>().Trim()) && conditions["min_count"].ToObject<string>().Trim() != "0")
            {
                // Counts are converted as int, so a fractional or out-of-range value fails
                // conversion instead of being rounded.
                result.Add(new SqlParameter("@min_count", conditions["min_count"].ToObject<int>()));
            }
            if (conditions.ContainsKey("max_count") && !string.IsNullOrEmpty(conditions["max_count"].ToObject<string>().Trim()) && conditions["max_count"].ToObject<string>().Trim() != "0")
            {
                result.Add(new SqlParameter("@max_count", conditions["max_count"].ToObject<int>()));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            return result;
        }

        /// <summary>
        /// Rows are ordered by sales total, highest first, unless the caller supplies another sort.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }

        #endregion
    }

    /// <summary>
    /// One row per member in the branch member sales report. The property names are the names the
    /// columns are bound and serialised under, so renaming one changes the output contract.
    /// </summary>
    public class RptVipWsmSaleDTO : BaseReportDTO
    {
        private string fchIcno;
        private string fchCard;
        private string fchName;
        private string fchClstypename;
        private decimal? fmnInamt;
        private DateTime? fdtBirth;
        private string fchTel1;
        private string fchTel2;
        private string fchPager;
        private string fchQm;
        private string fch_SaleMan;
        private string fch_BranchName;
        private int? fin_SaleTimes;
        private int? fin_NotConsum;

        public string card_id
        {
            get => fchIcno;
            set => fchIcno = value;
        }
        //会员卡号
        public string card_no
        {
            get => fchCard;
            set => fchCard = value;
        }
        //会员姓名
        public string vip_name
        {
            get => fchName;
            set => fchName = value;
        }
        public string type_name
        {
            get => fchClstypename;
            set => fchClstypename = value;
        }
        /// <summary>
        /// This is the member's sales total for the filtered period, and it is the default sort
        /// key.
        /// </summary>
        public decimal? sale_money
        {
            get => fmnInamt;
            set => fmnInamt = value;
        }
        /// <summary>
        /// The birthday is written through the custom date converter rather than the default date
        /// format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? birthday
        {
            get => fdtBirth;
            set => fdtBirth = value;
        }
        public string vip_add
        {
            get => fchQm;
            set => fchQm = value;
        }
        public string vip_tel
        {
            get => fchTel1;
            set => fchTel1 = value;
        }
        public string mobile
        {
            get => fchTel2;
            set => fchTel2 = value;
        }
        public string oper_name
        {
            get => fchPager;
            set => fchPager = value;
        }
        public string sale_name
        {
            get => fch_SaleMan;
            set => fch_SaleMan = value;
        }
        public string branch_name
        {
            get => fch_BranchName;
            set => fch_BranchName = value;
        }
        /// <summary>
        /// This is the number of sales visits, which is summed alongside sale_money in the totals
        /// row.
        /// </summary>
        public int? sale_count
        {
            get => fin_SaleTimes;
            set => fin_SaleTimes = value;
        }
        /// <summary>
        /// This is the number of days since the member's last purchase.
        /// </summary>
        public int? day_notconsume
        {
            get => fin_NotConsum;
            set => fin_NotConsum = value;
        }
    }
}
