/*
 * Produces a sales report that lays branches out across each row: one row per item, with a
 * quantity column and an amount column for each branch. GetParams turns the user's filter
 * conditions into SQL parameters. GetGridColumnsDynamic builds the grid's column definitions, and
 * GetDynamicSumSqlString builds the summary select list. Both take their branches from QueryBranch
 * for the same login context. Both name the per-branch columns qty_ or amt_ followed by the
 * trimmed branch id, so grid fields and SQL aliases match only while both keep that pattern.
 * checkSupplyNo is a separate existence check against the supplier table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptSaleSummaryHorRowAppService : BaseReportAppService<BaseReportDTO>
    {
        /// <summary>
        /// Always true for this report; the base class decides what the flag changes.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get { return true; }
        }


        /// <summary>
        /// The two date parameters are always added; every other parameter is added only when its
        /// condition is present and not blank.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParamsList = new List<SqlParameter>();
            // These defaults keep the range open-ended when a bound is missing or does not parse
            // to a date.
            DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
            DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
            // A date that parses to null leaves the default in place rather than failing.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (_beginDate.HasValue)
                    beginDate = _beginDate.Value;
            }
            sqlParamsList.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? _endDate = conditions["endDate"].ToObject<DateTime?>();
                if (_endDate.HasValue)
                {
                    DateTime valueDate = _endDate.Value;
                    // An end date of today or later is replaced by the supplied time when one is
                    // given, so the range stops at that moment instead of the end of the day.
                    if (DateTime.Compare(valueDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Earlier end dates are widened to the last second of that day: a date at
                        // midnight becomes the same day at 23:59:59.
                        endDate = _endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            sqlParamsList.Add(new SqlParameter("@endDate", endDate));

            #region 门店
            string branches = string.Empty;
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                string _branch_no = conditions["branch_no"].ToObject<string>().Trim();
                // The branch text is a ';'-separated list of picks, each holding its code in
                // brackets after a name.
                string[] branch_nosArr = _branch_no.Split(';');
                branches = string.Empty;
                foreach (string item in branch_nosArr)
                {
                    // The code is taken as the four characters after the last '['. For
                    // "North[0012];South[0034]" this gives "0012,0034". An item with no '[' gives
                    // its first four characters instead.
                    branches = branches + item.Substring(item.LastIndexOf('[') + 1, 4) + ",";
                }
                branches = branches.TrimEnd(',').ToString();
                // The branch codes are passed as one comma-joined string, not as separate
                // parameters.
                sqlParamsList.Add(new SqlParameter("@branch_no", branches));
            }
            #endregion

            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the value into a prefix pattern. Item class, area, item
                // number and sale way below are treated the same way.
                sqlParamsList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            //供应商
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string sup = conditions["sup_no"].ToObject<string>().Trim();
                //searchbox控件更改,如果包含[]并且第一位是[，说明是在下拉框里选择的，取出用于精确查询  
                if (sup.IndexOf('[') == 0 && sup.Contains('[') && sup.Contains(']'))
                {
                    // This keeps the text between the leading '[' and the first ']', so
                    // "[S001]Supplier" yields "S001".
                    sup = sup.Substring(1, sup.IndexOf(']') - 1);
                    sqlParamsList.Add(new SqlParameter("@sup_no", sup));
                }
                else
                {
                    sqlParamsList.Add(new SqlParameter("@sup_no", sup + "%"));
                }
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParamsList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
                sqlParamsList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParamsList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                sqlParamsList.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim() + "%"));
            }

            return sqlParamsList;


        }
        /// <summary>
        /// Returns true when at least one supplier row has both the given number and the given
        /// flag.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository sisRepository = new EvmetorRepository();

            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no " + "AND supcust_flag=@supcust_flag ";


            // Null arguments are sent as DBNull.Value, so a null does not become a missing
            // parameter.
            var sups = sisRepository.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", (object)supcust_no ?? DBNull.Value),
                new SqlParameter("@supcust_flag", (object)supcust_flag ?? DBNull.Value)).ToList();


            if (sups.Count == 0)
            {
                return false;
            }
            else { return true; }
        }
        /// <summary>
        /// Returns null rather than an empty list when the context dictionary is empty or no branch
        /// is visible to the login.
        /// </summary>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic)
        {
            if (dic == null || dic.Count <= 0) return null;
            // Each context value is optional and becomes null when missing. isArea is false unless
            // present and convertible to true.
            string currentBranchNo = dic.ContainsKey("loginBranchNo") && dic["loginBranchNo"] != null ? dic["loginBranchNo"].ToString() : null;
            string currentBranchTradeType = dic.ContainsKey("loginTradeType") && dic["loginTradeType"] != null ? dic["loginTradeType"].ToString() : null;
            bool isAreaLogin = dic.ContainsKey("isArea") && dic["isArea"] != null && SIConverter.TryBool(dic["isArea"].ToString());
            string currentAreaNo = dic.ContainsKey("areaNo") && dic["areaNo"] != null ? dic["areaNo"].ToString() : null;
            string currentOperId = dic.ContainsKey("currentOperId") && dic["currentOperId"] != null ? dic["currentOperId"].ToString() : null;
            List<BranchDTO> queryBranchDic = QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId);
            if (queryBranchDic == null || queryBranchDic.Count <= 0) return null;
            List<GridColumnDTO> cols = new List<GridColumnDTO>();
            // The three fixed item columns come first, with order indexes 0 to 2.
            cols.Add(new GridColumnDTO
            {
                flag = "RptSaleSummaryHorRow",
                field = "item_no",
                title = "货号",
                width = 110,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                styler = "",
                orderIndex = 0
            });
            cols.Add(new GridColumnDTO
            {
                flag = "RptSaleSummaryHorRow",
                field = "item_name",
                title = "商品名称",
                width = 130,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                styler = "",
                orderIndex = 1
            });
            cols.Add(new GridColumnDTO
            {
                flag = "RptSaleSummaryHorRow",
                field = "unit_no",
                title = "单位",
                width = 60,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = true,
                hidden = false,
                checkbox = false,
                isPrint = "1",
                styler = "",
                orderIndex = 2
            });
            // Each branch from QueryBranch gets its own quantity and amount columns, whatever
            // branch_no filter the report uses. Every per-branch column shares order index 3, so
            // their relative order is the order QueryBranch returns.
            queryBranchDic.ForEach(p =>
            {
                // The field must match the alias built in GetDynamicSumSqlString, including the
                // Trim on the id.
                cols.Add(new GridColumnDTO
                {
                    flag = "RptSaleSummaryHorRow",
                    field = "qty_" + p.id.Trim(),
                    title = p.name + "销量",
                    width = 100,
                    align = "left",
                    halign = "center",
                    formatter = "qty",
                    editor = "",
                    sortable = true,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    styler = "",
                    orderIndex = 3
                });
           
                cols.Add(new GridColumnDTO
                {
                    flag = "RptSaleSummaryHorRow",
                    field = "amt_" + p.id.Trim(),
                    title = p.name + "金额",
                    width = 100,
                    align = "left",
                    halign = "center",
                    formatter = "amount",
                    editor = "",
                    sortable = true,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    styler = "",
                    orderIndex = 3
                });
            });
            return cols;
        }
        /// <summary>
        /// Builds the select list for the summary row: the two totals, then a SUM over each store's
        /// qty_ and amt_ column. The stores are the chosen ones QueryBranch returns if any are
        /// given, otherwise every store QueryBranch returns.
        /// </summary>
        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            // Missing context values stay empty or false and are still passed to QueryBranch.
            string currentOperId = string.Empty;
            string currentBranchNo = string.Empty;
            string currentBranchTradeType = string.Empty;
            bool isAreaLogin = false;
            string currentAreaNo = string.Empty;
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null) currentBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null) currentBranchTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null) isAreaLogin = SIConverter.TryBool(whereCondition["isArea"]);
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null) currentAreaNo = whereCondition["areaNo"].ToString();
                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null) currentOperId = whereCondition["currentOperId"].ToString();
            }
            List<BranchDTO> queryBranchDic = QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId);
            // With no visible branches the select list is empty, not just the two totals.
            if (queryBranchDic == null || queryBranchDic.Count <= 0) return string.Empty;
            string result = "SUM(total_qty) AS total_qty,SUM(total_amt) AS total_amt,";

            #region 门店
            string branches = string.Empty;
            // This keeps the raw ';'-separated picks; codes are cut out below.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                branches = conditions["branch_no"].ToObject<string>().Trim();
            }
            #endregion

            if (!string.IsNullOrEmpty(branches))
            {
                string[] boss = branches.Split(';');
                foreach (string item in boss)
                {
                    // Same four-character extraction as in GetParams, so both methods read a pick
                    // the same way.
                    string branch_no = item.Substring(item.LastIndexOf('[') + 1, 4);
                    // A chosen branch that QueryBranch did not return is skipped, so the sum never
                    // names a column outside the login's branch list. A branch picked twice adds
                    // its pair twice.
                    if (!queryBranchDic.Any(b => b.id.Trim() == branch_no)) continue;
                    // Names built from user-chosen text are bracket-quoted here.
                    string qtyCol = QuoteName("qty_" + branch_no);
                    string amtCol = QuoteName("amt_" + branch_no);
                    result = result + "SUM(" + qtyCol + ") AS " + qtyCol + ",SUM(" + amtCol + ") AS " + amtCol + ",";
                }
            }
            else
            {
                // With no branch chosen, every visible branch gets a pair. For branches 0001 and
                // 0002 this appends "SUM(qty_0001) AS qty_0001,SUM(amt_0001) AS amt_0001," and
                // then the same pair for 0002.
                queryBranchDic.ForEach(p =>
                {
                    result = result + "SUM(qty_" + p.id.Trim() + ") AS qty_" + p.id.Trim() + ",SUM(amt_" + p.id.Trim() + ") AS amt_" + p.id.Trim() + ","; 
                });
            }

            // Every appended item ends with a comma, so the final one is removed. When every pick
            // was skipped, only the two totals remain.
            result = result.TrimEnd(',');
            return result;
        }
        /// <summary>
        /// Wraps a name in square brackets and doubles each ']' so it stays one identifier: "a]b"
        /// becomes "[a]]b]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
