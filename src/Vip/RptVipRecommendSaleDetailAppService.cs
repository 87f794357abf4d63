/*
 * Supplies query parameters, a totals column and a sort order for two VIP referral sales reports,
 * one detail and one summary. Each GetParams turns the condition dictionary into SqlParameter
 * values, adding one only when its key holds non-blank text. Text filters become LIKE prefixes and
 * end dates widen to the end of the day. Both reports total sale_money and sort by it, largest
 * first. RptVipRecommendSaleDetailDTO holds one detail row, including ref_card_id, ref_card_no and
 * ref_vip_name.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    using Core;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;

    public partial class RptVipRecommendSaleDetailAppService : BaseReportAppService<RptVipRecommendSaleDetailDTO>
    {
        /// <summary>
        /// The totals row sums only sale_money, so the report query must output a column with that
        /// alias.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_money) AS sale_money ";
        }

        /// <summary>
        /// Any query text using these names must apply the same key tests, or a referenced @ name
        /// will have no value. begin and end are local to each branch here, so nothing carries from
        /// one date filter to another.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var resultList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // The fallback minimum is used only when non-blank text converts to no value.
                var begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) begin = beginDate.Value;
                resultList.Add(new SqlParameter("@beginDate", begin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // @endDate is added even when the text converts to no value, and it then carries
                // this far-future fallback.
                var end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    var temp = endDate.Value;
                    // A range ending today or later, with time supplied, ends at time. An earlier
                    // end day D becomes D 23:59:59, one second before the next midnight.
                    if (DateTime.Compare(temp, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                resultList.Add(new SqlParameter("@endDate", end));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // sale_man, referrer_id, card_id and mobile are all prefix matches; for example,
                // "138" matches every mobile starting with 138.
                resultList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("referrer_id") && !string.IsNullOrEmpty(conditions["referrer_id"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@referrer_id", conditions["referrer_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            // A blank or exactly "0" bound adds no parameter, so zero cannot act as a bound.
            // "0.00" differs from "0" and still adds a parameter of value 0.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                resultList.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                resultList.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }

            return resultList;
        }

        /// <summary>
        /// Rows come out with the highest sale_money first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
    }

    public partial class RptVipRecommendSaleSumAppService : BaseReportAppService<RptVipRecommendSaleSumDTO>
    {
        /// <summary>
        /// Same totals column as the detail report, so the summary query also needs a sale_money
        /// alias.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_money) AS sale_money ";
        }
        /// <summary>
        /// Follows the detail report's rules, including the 23:59:59 cutoff and the "0" skip for
        /// money bounds. It has no card_id filter, so a card_id condition adds nothing here.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var resultList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) begin = beginDate.Value;
                resultList.Add(new SqlParameter("@beginDate", begin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    var temp = endDate.Value;
                    if (DateTime.Compare(temp, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        end = time.Value;
                    }
                    else
                    {
                        end = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                resultList.Add(new SqlParameter("@endDate", end));
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("referrer_id") && !string.IsNullOrEmpty(conditions["referrer_id"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@referrer_id", conditions["referrer_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                resultList.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                resultList.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                resultList.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }

            return resultList;
        }
        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
    }

    /// <summary>
    /// One detail row. birthday and vip_date serialize through EvmetorDateTimeConverter instead of
    /// Json.NET's default date handling. The other properties use default handling. sale_money and
    /// both dates are nullable, so a missing value stays null.
    /// </summary>
    public class RptVipRecommendSaleDetailDTO : BaseReportDTO
    {
     	private string card_type_value;
        private string card_id_value;
        private string card_no_value;
        private string vip_name_value;
        private decimal? sale_money_value;
        private System.DateTime? birthday_value;
        private string vip_add_value;
        private string vip_tel_value;
        private string mobile_value;
        private System.DateTime? vip_date_value;
        private string oper_name_value;
        private string branch_name_value;
        private string sale_name_value;
        private string ref_card_id_value;
        private string ref_card_no_value;
        private string ref_vip_name_value;
        public string card_type
        {
            get { return card_type_value; }
            set { card_type_value = value; }
        }
        public string card_id
        {
            get { return card_id_value; }
            set { card_id_value = value; }
        }
        public string card_no
        {
            get { return card_no_value; }
            set { card_no_value = value; }
        }
        public string vip_name
        {
            get { return vip_name_value; }
            set { vip_name_value = value; }
        }
        public decimal? sale_money
        {
            get { return sale_money_value; }
            set { sale_money_value = value; }
        }
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public System.DateTime? birthday
        {
            get { return birthday_value; }
            set { birthday_value = value; }
        }
        public string vip_add
        {
            get { return vip_add_value; }
            set { vip_add_value = value; }
        }
        public string vip_tel
        {
            get { return vip_tel_value; }
            set { vip_tel_value = value; }
        }
        public string mobile
        {
            get { return mobile_value; }
            set { mobile_value = value; }
        }
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public System.DateTime? vip_date
        {
            get { return vip_date_value; }
            set { vip_date_value = value; }
        }
        public string oper_name
        {
            get { return oper_name_value; }
            set { oper_name_value = value; }
        }
        public string branch_name
        {
            get { return branch_name_value; }
            set { branch_name_value = value; }
        }
        public string sale_name
        {
            get { return sale_name_value; }
            set { sale_name_value = value; }
        }
        public string ref_card_id
        {
            get { return ref_card_id_value; }
            set { ref_card_id_value = value; }
        }
        public string ref_card_no
        {
            get { return ref_card_no_value; }
            set { ref_card_no_value = value; }
        }
        public string ref_vip_name
        {
            get { return ref_vip_name_value; }
            set { ref_vip_name_value = value; }
        }
    }
}
