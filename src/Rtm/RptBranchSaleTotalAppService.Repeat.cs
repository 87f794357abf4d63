/*
 * Builds the SQL for a daily net sales report that gives each store in the login's scope its own
 * amount column. It also supplies the matching parameters, column sums and grid column
 * definitions. GetSqlString composes a PIVOT query over t_da_jxc_daysum whose column list comes
 * from QueryBranch. GetParams binds the @branch_noN and date names that query writes, and
 * GetDynamicSumSqlString sums the same columns. GetGridColumnsDynamic describes those columns for
 * the grid. All of them must see the same store list and the same branch number split, because
 * columns and parameters are matched only by name text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Each dynamic column is named "dynamic" followed by a store's branch number, as returned in
    /// BranchDTO.id by QueryBranch.
    /// </summary>
    public class RptBranchSaleTotalAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<EVMETOR.ESHOP5.Application.Core.BaseReportDTO>
    {
        /// <summary>
        /// Fills the template's three placeholders in stages. Each string.Format call re-emits the
        /// placeholders still needed as literal "{0}" or "{1}" text, so they survive to the next
        /// call. The first call puts the pivot column list in {1} and moves the where slot from {2}
        /// to {1}. The second puts the total expression in {0} and moves the where slot to {0}. The
        /// last call inserts the where clause.
        /// </summary>
        protected override string  GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            Boolean isSupVisible = false;
            BranchService brandservice = new BranchService();
            if (currentBranchNo == "0000" || brandservice.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupVisible = true;
            }
            //金额小数位数
            int amtDegit = 0;
            string qtyFormat = this.SysSettingSrv.GetQtyFormat();
            // The decimal places are the characters after the first dot of the quantity format.
            // "0.00" gives 2 and casts amounts to decimal(18,2). A format with no dot keeps 0, so
            // amounts round to whole numbers.
            if (qtyFormat.Split('.').Length > 1)
            {
                amtDegit = this.SysSettingSrv.GetQtyFormat().Split('.')[1].Length;
            }

            System.Text.StringBuilder sbWhere = new StringBuilder();

            string branchNo = "";
            // The raw trimmed text is kept in branchNo even if it yields no usable numbers,
            // because QueryBranch below also filters its stores by this text.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                branchNo = conditions["branch_no"].ToObject<string>().Trim();
                List<string> branchNoList = SplitBranchNos(branchNo);
                // Text holding only commas, quotes or spaces splits to an empty list, and then no
                // IN clause is added, since "in ()" is not valid SQL.
                if (branchNoList.Count > 0)
                {
                    // Each number gets its own placeholder in list order, so "'0101', '0102'"
                    // becomes in (@branch_no0,@branch_no1). GetParams builds the same list with
                    // SplitBranchNos, so the indexes match the values it binds.
                    sbWhere.Append(" AND t_da_jxc_daysum.branch_no in (" + string.Join(",", branchNoList.Select((p, idx) => "@branch_no" + idx)) + ") ");
                }
            }

            //SQLServer2000请将 CAST(pos_amt AS DECIMAL(18,2)) 修改为 CONVERT(DECIMAL(18,2),pos_amt)

            System.Text.StringBuilder SQL = new StringBuilder();
            // Prefixing each branch_no with "dynamic" makes the row values equal the bracketed
            // pivot column names. The net amount is pos_amt minus pos_ret_amt, rounded to amtDegit
            // decimals.
            SQL.Append("SELECT *,{0} FROM (select 'dynamic' + t_da_jxc_daysum.branch_no AS branch_no,oper_date,CAST((pos_amt - pos_ret_amt) as decimal(18," + amtDegit + ")) AS pos_amt");
            // PIVOT groups by the only remaining column, oper_date, so each result row is one day
            // with one summed amount per listed store. Rows for stores not named in {1} are
            // dropped. Only branches of trade type 3 or 8 are joined, the same rule QueryBranch
            // applies.
            SQL.Append(" FROM dbo.t_da_jxc_daysum inner join t_bd_branch_info on dbo.t_da_jxc_daysum.branch_no=t_bd_branch_info.branch_no where 1=1 and t_bd_branch_info.trade_type IN ('3','8') {2}) AS p PIVOT (SUM(p.pos_amt) FOR p.branch_no IN ({1})) AS T");

            string pivotSql = SQL.ToString();
            // This store list decides the pivot columns here, and the same call in
            // GetGridColumnsDynamic decides the grid headers, so both must get the same login
            // context and branch text.
            List<BranchDTO> datasource = this.QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId, branchNo);
            //动态的
            if (datasource != null && datasource.Count > 0)
            {
                string sb1 = string.Empty;
                foreach (var t_bd_branch_info in datasource)
                {
                    var t_bd_branch_info1 = t_bd_branch_info;
                    // For stores 0101 and 0102 this builds ",[dynamic0101],[dynamic0102]", and the
                    // leading comma is trimmed next.
                    sb1 += ",[dynamic" + t_bd_branch_info1.id + "]";
                }

                sb1 = sb1.TrimStart(',').ToString();
                // Keeps {0} literal for the total expression, fills {1} with the column list and
                // turns the where slot {2} into {1}.
                pivotSql = string.Format(pivotSql, "{0}", sb1, "{1}");
            }
            if (datasource != null && datasource.Count > 0)
            {
                string pivotSqlDecSql = string.Empty;

                pivotSqlDecSql += "(";
                foreach (var t_bd_branch_info in datasource)
                {
                    var t_bd_branch_info1 = t_bd_branch_info;
                    // ISNULL is needed because PIVOT yields NULL for a store with no rows that
                    // day, and one NULL would make the whole total NULL. For two stores the result
                    // is (ISNULL([dynamic0101],0)+ISNULL([dynamic0102],0)) AS dynamic_total.
                    pivotSqlDecSql += "ISNULL([dynamic" + t_bd_branch_info1.id + "],0)+";
                }

                pivotSqlDecSql = pivotSqlDecSql.TrimEnd('+').ToString();
                pivotSqlDecSql += ") AS dynamic_total";
                // Puts the total into {0} and renames the where slot from {1} to {0} for the final
                // format.
                pivotSql = string.Format(pivotSql, pivotSqlDecSql, "{0}");
            }
            else
            {
                // With no stores the PIVOT still needs at least one column name, so it pivots on
                // the single name [dynamic], and the total becomes the constant 0.
                pivotSql = string.Format(pivotSql, "{0}", "[dynamic]", "{1}");
                pivotSql = string.Format(pivotSql, "0 AS  dynamic_total", "{0}");
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {

                // Only the parameter name goes into the SQL. GetParams adds @beginDate under this
                // same non-empty check, so the two checks must stay identical or the query names
                // an unbound variable.
                sbWhere.Append(" AND t_da_jxc_daysum.oper_date >= @beginDate ");

            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_da_jxc_daysum.oper_date <= @endDate ");
            }

            // The base class grant clause is appended after the branch and date filters and ends
            // up inside the inner select through the where slot.
            string grantBranchSql = GrantByBranch("t_da_jxc_daysum", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(grantBranchSql);

            // After the earlier calls the only placeholder left is {0} in the inner where clause.
            pivotSql = string.Format(pivotSql, sbWhere.ToString());
            return pivotSql;
        }

        /// <summary>
        /// Splits on commas, strips spaces and single quotes around each part and drops empty
        /// parts, so "'0101', ,0102" gives ["0101","0102"].
        /// </summary>
        private static List<string> SplitBranchNos(string branchNo)
        {
            return branchNo.Split(',').Select(p => p.Trim().Trim('\'').Trim()).Where(p => p.Length > 0).ToList();
        }

        protected override string GetSumSqlString()
        {
            return null;
        }

        protected override string GetDefaultSort()
        {
            // oper_date is the one column of the result that is not pivoted, so sorting by it
            // lists the days in order.
            return "oper_date";
        }

        /// <summary>
        /// Binds every parameter name that GetSqlString writes, under the same conditions. A name
        /// written into the SQL with no parameter here would make SQL Server reject the query.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> lstParams = new List<System.Data.SqlClient.SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Uses the same split and order as GetSqlString, so @branch_no0 binds the first
                // usable number, @branch_no1 the second, and so on.
                List<string> branchNoList = SplitBranchNos(conditions["branch_no"].ToObject<string>().Trim());
                for (int idx = 0; idx < branchNoList.Count; idx++)
                {
                    lstParams.Add(new System.Data.SqlClient.SqlParameter("@branch_no" + idx, branchNoList[idx]));
                }
            }
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dateTime = conditions["beginDate"].ToObject<System.DateTime?>();
                // If the token converts to no value, the bound date falls back to 1900-01-01,
                // which leaves the lower bound effectively open.
                DateTime BeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dateTime.HasValue)
                    BeginDate = dateTime.Value;
                lstParams.Add(new System.Data.SqlClient.SqlParameter("@beginDate", BeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dateTime = conditions["endDate"].ToObject<DateTime?>();
                // Likewise an end value that converts to nothing falls back to 9999-01-01, so
                // every earlier date passes the upper bound.
                DateTime EndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dateTime.HasValue)
                {
                    EndDate = dateTime.Value;
                }
                lstParams.Add(new System.Data.SqlClient.SqlParameter("@endDate", EndDate));

            }
            return lstParams;
        }

        /// <summary>
        /// 获取动态列
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="num"></param>
        /// <param name="branchNos"></param>
        /// <returns></returns>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic, int num,  string branchNos = "")
        {

            // A null or empty context returns null, while a context that finds no stores returns
            // an empty list, so callers can get either result.
            if (dic == null || dic.Count <= 0)
                return null;

            //login branch no ,tradetype ,isarea,areano,currentoperid
            string loginBranchNo = (dic.ContainsKey("loginBranchNo") && dic["loginBranchNo"] != null) ? dic["loginBranchNo"].ToString() : null;
            string loginTradeType = (dic.ContainsKey("loginTradeType") && dic["loginTradeType"] != null) ? dic["loginTradeType"].ToString() : null;
            bool isArea = dic.ContainsKey("isArea") && dic["isArea"] != null ? SIConverter.TryBool(dic["isArea"].ToString()) : false;

            string areaNo = (dic.ContainsKey("areaNo") && dic["areaNo"] != null) ? dic["areaNo"].ToString() : null;
            string currentOperId = (dic.ContainsKey("currentOperId") && dic["currentOperId"] != null) ? dic["currentOperId"].ToString() : null;
            // branchNos is passed as given, so these columns line up with the pivot only when it
            // is the same branch text that GetSqlString used.
            List<BranchDTO> datasource = this.QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId, branchNos);
            if (datasource == null || datasource.Count <= 0)
                return new List<GridColumnDTO>();

            List<GridColumnDTO> cols = new List<GridColumnDTO>();

            datasource.ForEach(p =>
            {
                // num is incremented before each column is added, so with num 3 and two stores the
                // orderIndex values are 4 and 5. The caller's num is unchanged because it is
                // passed by value.
                num++;
                // The field "dynamic" plus the store number is what ties this column to the pivot
                // output and to the sums from GetDynamicSumSqlString.
                cols.Add(new GridColumnDTO()
                {
                    flag = "RptBranchSaleTotal",
                    field = "dynamic" + p.id,
                    title = p.name,
                    width = 130,
                    align = "right",
                    halign = "center",
                    formatter = "amount",
                    editor = "",
                    sortable = true,
                    hidden = false,
                    checkbox = false,
                    isPrint = "1",
                    styler = "",
                    orderIndex = num
                });
            });
            return cols;
        }

        /// <summary>
        /// 处理系统参数设置
        /// </summary>
        /// <param name="gridFlag"></param>
        /// <param name="cols"></param>
        private void DealSystemSetting(string gridFlag, List<GridColumnDTO> cols)
        {
            // Only the SelectItemGrid grid is adjusted, and every other flag leaves the columns
            // untouched.
            if (gridFlag != "SelectItemGrid")
                return;

            int itemNoSetting = this.SysSettingSrv.ItemNoSetting();
            // All four columns are looked up before any is removed, so removing one does not
            // affect finding the others.
            var itemNoCol = cols.FirstOrDefault(p => p.field == "item_no");

            int itemNameSetting = this.SysSettingSrv.ItemNameSetting();
            var itemNameCol = cols.FirstOrDefault(p => p.field == "item_name");

            int itemSizeSetting = this.SysSettingSrv.ItemSizeSetting();
            var itemSizeCol = cols.FirstOrDefault(p => p.field == "item_size");

            int itemSubnoSetting = this.SysSettingSrv.ItemSubnoSetting();
            var itemSubnoCol = cols.FirstOrDefault(p => p.field == "item_subno");

            // A setting of 0 removes the column and a value above 1 becomes its width. Exactly 1
            // or a negative value leaves the column as it is. The same rule repeats for size, sub
            // number and name.
            if (itemNoCol != null)
            {
                if (itemNoSetting == 0)
                {

                    cols.Remove(itemNoCol);
                }
                else if (itemNoSetting > 1)
                {
                    itemNoCol.width = itemNoSetting;
                }
            }

            if (itemSizeCol != null)
            {
                if (itemSizeSetting == 0)
                {

                    cols.Remove(itemSizeCol);
                }
                else if (itemSizeSetting > 1)
                {
                    itemSizeCol.width = itemSizeSetting;
                }
            }

            if (itemSubnoCol != null)
            {
                if (itemSubnoSetting == 0)
                {

                    cols.Remove(itemSubnoCol);
                }
                else if (itemSubnoSetting > 1)
                {
                    itemSubnoCol.width = itemSubnoSetting;
                }
            }

            if (itemNameCol != null)
            {
                if (itemNameSetting == 0)
                {

                    cols.Remove(itemNameCol);
                }
                else if (itemNameSetting > 1)
                {
                    itemNameCol.width = itemNameSetting;
                }
            }

        }

        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
            //login branch no ,tradetype ,isarea,areano,currentoperId

            string currentOperId = string.Empty;
            string loginBranchNo = string.Empty;
            string loginTradeType = string.Empty;
            bool isArea = false;
            string areaNo = string.Empty;

            // Rebuilds the login context from whereCondition, keeping empty strings and false for
            // missing or null keys, so QueryBranch can return the stores the pivot used.
            if (whereCondition != null && whereCondition.Count > 0)
            {
                if (whereCondition.ContainsKey("loginBranchNo") && whereCondition["loginBranchNo"] != null) loginBranchNo = whereCondition["loginBranchNo"].ToString();
                if (whereCondition.ContainsKey("loginTradeType") && whereCondition["loginTradeType"] != null) loginTradeType = whereCondition["loginTradeType"].ToString();
                if (whereCondition.ContainsKey("isArea") && whereCondition["isArea"] != null) isArea = SIConverter.TryBool(whereCondition["isArea"]);
                if (whereCondition.ContainsKey("areaNo") && whereCondition["areaNo"] != null) areaNo = whereCondition["areaNo"].ToString();

                if (whereCondition.ContainsKey("currentOperId") && whereCondition["currentOperId"] != null) currentOperId = whereCondition["currentOperId"].ToString();

            }

            string branchno = "";
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Unlike GetSqlString, this text is not trimmed. QueryBranch matches store numbers
                // as substrings of it.
                branchno = conditions["branch_no"].ToString();
            }
            List<BranchDTO> dataSource = this.QueryBranch(loginBranchNo, loginTradeType, isArea, areaNo, currentOperId, branchno);
            // With no stores the result is an empty string rather than a SUM list.
            if (dataSource == null || dataSource.Count <= 0)
                return string.Empty;

            // For stores 0101 and 0102 this yields "SUM(dynamic_total) AS
            // dynamic_total,SUM(dynamic0101) AS dynamic0101,SUM(dynamic0102) AS dynamic0102" once
            // the trailing comma is trimmed. The names must equal the pivot columns.
            string str = "SUM(dynamic_total) AS dynamic_total,";
            foreach (BranchDTO dynamicModel in dataSource)
            {
                str += "SUM(dynamic" + dynamicModel.id + ") AS dynamic" + dynamicModel.id + ",";
            }
            str = str.TrimEnd(',');
            return str;
        }

        /// <summary>
        /// Copies each top-level property of the JSON object into a dictionary keyed by property
        /// name, and null input gives an empty dictionary. JObject property names are unique, so
        /// Add never meets a duplicate key.
        /// </summary>
        protected Dictionary<string, JToken> CreateDic(JObject data)
        {
            Dictionary<string, JToken> dic = new Dictionary<string, JToken>();
            if (data == null)
                return dic;

            foreach (var prop in data.Properties())
            {
                dic.Add(prop.Name, prop.Value);
            }
            return dic;
        }
    }
}
