/*
 * Supplies the item-level variant of the order-detail report, typed to WOrderDetailQueryItemDTO
 * and ordered by item_no by default. Its parameter building matches the branch report: each
 * non-blank JSON condition becomes a named SqlParameter, with prefix wildcards, date-bound
 * adjustments and coded values for order state and pick mode. The same SUM fragment supplies
 * quantity, amount and discount totals. Two row DTOs are also declared here: one keyed by branch
 * and item, and one keyed by item with its price and class fields. The SQL text that uses the
 * parameters and DTOs is built outside this class.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Weixin
{
    public partial class WOrderDetailQueryItemAppService : BaseReportAppService<WOrderDetailQueryItemDTO>
    {
        /// <summary>
        /// ISNULL keeps each total at 0 rather than NULL when no detail rows match. The column
        /// aliases must stay equal to the DTO property names real_qty, total_amt and discount.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"ISNULL(SUM(real_qty),0) AS real_qty,
                     ISNULL(SUM(total_amt),0) AS total_amt,ISNULL(SUM(discount),0) AS discount ";
        }

        /// <summary>
        /// These service objects are created per instance of the report service.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// Runs an exact, parameterised match on both supcust_no and supcust_flag through a new
        /// repository. The result is true when one or more rows come back and false when none do.
        /// </summary>
        private Boolean checkSupplyNo(string supcust_no, string supcust_flag)
        {
            var rep = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> sis = rep.Database.SqlQuery<t_bd_supcust_info>(sql, new SqlParameter("@supcust_no", supcust_no), new SqlParameter("@supcust_flag", supcust_flag)).ToList<t_bd_supcust_info>();
            if (sis.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the list in a fixed order, adding a parameter only when its condition key exists
        /// and its trimmed text is not empty. time acts as an upper cutoff for end dates that reach
        /// the present or the future.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Text that is present but converts to null keeps the fixed early default, so the
                // lower bound does not restrict the range.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    date = beginDate.Value;
                list.Add(new SqlParameter("@beginDate", date));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A null conversion keeps the far-future default, so the upper bound does not
                // restrict the range.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // If the end date is now or later and a cutoff was supplied, the cutoff
                    // replaces it entirely. Without a cutoff, such a date is handled like any
                    // other.
                    if (endDate.Value.CompareTo(DateTime.Now) >= 0 && time.HasValue)
                    {
                        date = time.Value;
                    }
                    else
                    {
                        // Ticks greater than zero means the caller gave a time of day, which is
                        // kept. Midnight means a bare date, which is extended by 23h 59m 59s to
                        // cover that day.
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            date = endDate.Value;
                        }
                        else
                        {
                            date = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                list.Add(new SqlParameter("@endDate", date));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch, item, class and similar codes all get a trailing % for a LIKE prefix
                // match: "100" becomes "100%" and so also matches "1001".
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // The leading and trailing % together give a contains match on item_name.
                list.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand_one_level_6bit system value chooses between an exact brand code ("1")
                // and a prefix pattern (anything else, with "0" as the default when the setting is
                // unset).
                string is6bi = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (is6bi == "1")
                {
                    list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // For input such as "[S01] Supplier", Substring(1, IndexOf(']') - 1) keeps "S01"
                // and passes it exactly. Input without a leading bracket is matched as a prefix.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    list.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    list.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_id") && !string.IsNullOrEmpty(conditions["order_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@order_id", conditions["order_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_person") && !string.IsNullOrEmpty(conditions["order_person"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@order_person", conditions["order_person"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("address") && !string.IsNullOrEmpty(conditions["address"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@address", conditions["address"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_state") && !string.IsNullOrEmpty(conditions["order_state"].ToObject<string>().Trim()))
            {
                string orderState = conditions["order_state"].ToObject<string>().Trim();
                // Only the literal "y" maps to "1"; any other non-blank input maps to "0". Either
                // way a % is appended.
                if (orderState == "y")//已付款
                {
                    orderState = "1";
                }
                else//未付款
               {
                    orderState = "0";
                }
                list.Add(new SqlParameter("@order_state", orderState + "%"));
            }
            if (conditions.ContainsKey("pick_mode") && !string.IsNullOrEmpty(conditions["pick_mode"].ToObject<string>().Trim()))
            {
                string pickMode = conditions["pick_mode"].ToObject<string>().Trim();

                // Only "self" maps to "0"; any other non-blank input maps to "1", with a trailing
                // %.
                if (pickMode == "self")//自提
                {
                    pickMode = "0";
                }
                else//物流
                {
                    pickMode = "1";
                }
                list.Add(new SqlParameter("@pick_mode", pickMode + "%"));
            }
            return list;
        }

        /// <summary>
        /// Default ordering column, matching the item_no property of WOrderDetailQueryItemDTO.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
    }
    /// <summary>
    /// Row DTO for the branch report, carrying one branch and item pair with its quantity, amount
    /// and discount totals. Its nullable decimals keep null apart from zero.
    /// </summary>
    public class WOrderDetailQueryBranchDTO : BaseReportDTO
    {
        private string _branch_no;
        private string _branch_name;
        private string _item_no;
        private string _item_name;
        private Decimal? _real_qty;
        private Decimal? _total_amt;
        private Decimal? _discount;
        /// <summary>
        /// branch_no is also the branch report's default sort column.
        /// </summary>
        public String branch_no
        {
            get { return _branch_no; }
            set { this._branch_no = value; }
        }
        public String branch_name
        {
            get { return _branch_name; }
            set { this._branch_name = value; }
        }
        public String item_no
        {
            get { return _item_no; }
            set { this._item_no = value; }
        }
        public String item_name
        {
            get { return _item_name; }
            set { this._item_name = value; }
        }
        /// <summary>
        /// The three totals share their names with the aliases in GetSumSqlString.
        /// </summary>
        public Decimal? real_qty
        {
            get { return _real_qty; }
            set { this._real_qty = value; }
        }
        public Decimal? total_amt
        {
            get { return _total_amt; }
            set { this._total_amt = value; }
        }
        public Decimal? discount
        {
            get { return _discount; }
            set { this._discount = value; }
        }
    }
    /// <summary>
    /// Row DTO for the item report, carrying one item with its prices, totals and class code and
    /// name.
    /// </summary>
    public class WOrderDetailQueryItemDTO : BaseReportDTO
    {
        private string _item_no;
        private string _item_name;
        private Decimal? _price;
        private Decimal? _sale_price;
        private Decimal? _real_qty;
        private Decimal? _total_amt;
        private Decimal? _discount;
        private string _item_clsno;
        private string _item_clsname;

        public String item_no
        {
            get { return _item_no; }
            set { this._item_no = value; }
        }
        public String item_name
        {
            get { return _item_name; }
            set { this._item_name = value; }
        }
        /// <summary>
        /// price and sale_price are stored separately, and nothing in this class derives one from
        /// the other.
        /// </summary>
        public Decimal? price
        {
            get { return _price; }
            set { this._price = value; }
        }
        public Decimal? sale_price
        {
            get { return _sale_price; }
            set { this._sale_price = value; }
        }
        /// <summary>
        /// real_qty, total_amt and discount match the aliases summed by GetSumSqlString.
        /// </summary>
        public Decimal? real_qty
        {
            get { return _real_qty; }
            set { this._real_qty = value; }
        }
        public Decimal? total_amt
        {
            get { return _total_amt; }
            set { this._total_amt = value; }
        }
        public Decimal? discount
        {
            get { return _discount; }
            set { this._discount = value; }
        }
        /// <summary>
        /// The class code here is the same field that the item_clsno filter matches by prefix.
        /// </summary>
        public String item_clsno
        {
            get { return _item_clsno; }
            set { this._item_clsno = value; }
        }
        public String item_clsname
        {
            get { return _item_clsname; }
            set { this._item_clsname = value; }
        }
        
    }
}
