/*
 * Builds the filter parameters, the aggregate column list and the default sort for a branch-level
 * order-detail report that runs through the generic BaseReportAppService, and declares a
 * class-level totals DTO. GetParams reads a dictionary of JSON conditions and turns each filled-in
 * condition into a named SqlParameter, so the parameter list holds only the filters the caller
 * actually supplied. Date bounds, wildcards and coded values are normalised here, while the SQL
 * that consumes these parameters is built outside this class. GetSumSqlString and GetDefaultSort
 * are fixed strings that the base class asks for. checkSupplyNo runs its own query through a new
 * repository to check that a supplier or customer code exists.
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
    public partial class WOrderDetailQueryBranchAppService : BaseReportAppService<WOrderDetailQueryBranchDTO>
    {
        /// <summary>
        /// Aggregate select fragment. SUM over zero matching rows yields NULL, and ISNULL turns
        /// that into 0. The aliases share their names with the real_qty, total_amt and discount
        /// properties of the report DTOs.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"ISNULL(SUM(real_qty),0) AS real_qty,
                     ISNULL(SUM(total_amt),0) AS total_amt,ISNULL(SUM(discount),0) AS discount ";
        }

        /// <summary>
        /// Both service objects are created with every report service instance and are not shared
        /// between instances.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
        private IOperGrantService operGntSrv = new OperGrantService();

        /// <summary>
        /// Returns true when at least one t_bd_supcust_info row matches both the code and the flag
        /// exactly. Both values are sent as SQL parameters, and each call opens a fresh
        /// EvmetorRepository.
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
        /// Each filter is added only when its key is present and its trimmed string is non-empty,
        /// so an empty conditions dictionary produces an empty list. Parameter names must match the
        /// placeholders in the report SQL.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the text converts to a null DateTime?, the fixed early default below is used
                // instead.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    date = beginDate.Value;
                list.Add(new SqlParameter("@beginDate", date));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date at or after the current moment is replaced by the caller's time
                    // cutoff, so the range never runs past it. When time is null, the date falls
                    // through to the rules below.
                    if (endDate.Value.CompareTo(DateTime.Now) >= 0 && time.HasValue)
                    {
                        date = time.Value;
                    }
                    else
                    {
                        // A value that carries a time of day is kept as given. A bare date at
                        // midnight is pushed to 23:59:59 so the whole day is included; for
                        // example, midnight on a given day becomes 23:59:59 of that same day.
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
                // The trailing % is the SQL LIKE wildcard, so this is a prefix match: "01" becomes
                // "01%".
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Unlike the other text filters, item_name gets a wildcard on both sides, so it
                // matches anywhere in the name.
                list.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // When the brand_one_level_6bit setting is "1", the brand code is passed exactly,
                // with no wildcard. Any other value, including the "0" default, gives a prefix
                // pattern.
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
                // A value that starts with '[' and contains ']' is treated as a bracketed code.
                // The text between the '[' and the first ']' is passed without a wildcard, so
                // "[A01] Some name" becomes "A01". Any other value becomes a prefix pattern.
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
                // Only "y" maps to "1". Every other non-blank value maps to "0" before the % is
                // appended.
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

                // Only "self" maps to "0". Any other non-blank value maps to "1".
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
        /// This column name is the ordering used when no other sort is requested, and it matches a
        /// property of WOrderDetailQueryBranchDTO.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
    /// <summary>
    /// Class-level totals row. The nullable decimals let a missing value stay null instead of being
    /// read as zero.
    /// </summary>
    public class WOrderDetailQueryClassDTO : BaseReportDTO
    {
        private string _item_clsno;
        private string _item_clsname;
        private Decimal? _real_qty;
        private Decimal? _total_amt;
        private Decimal? _discount;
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
}
