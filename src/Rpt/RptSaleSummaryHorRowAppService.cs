using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Service;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core.Repositories;
using EVMETOR.ESHOP5.Domain.EFRepositories;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain.Core.EvmetorUow;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSaleSummaryHorRowAppService : BaseReportAppService<BaseReportDTO>
    {
        protected override bool ReportUseHisdb
        {
            get { return true; }
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Placeholders: {0} is the final output columns with totals, {1} is the ISNULL(SUM())
            // column per store, {2} is the PIVOT IN store list, and {3} is the extra AND filters.
            // Both subqueries use the same {1}, {2} and {3}, so t1 (quantity) and t2 (amount)
            // pivot over the same stores and get the same filters.
            string sql = @"SELECT t1.item_no,t1.item_name,t1.unit_no {0} 
                        FROM 
                        (SELECT item_no,item_name,unit_no {1}  
                        FROM
                        (SELECT i.item_no,i.item_name,i.unit_no,a.branch_no,
                        (ISNULL(a.so_qty,0)+ISNULL(a.pos_qty,0)+ISNULL(a.pos_send_qty,0)-ISNULL(a.pos_ret_qty,0)) as qty
                        FROM t_da_jxc_daysum a
                        LEFT JOIN t_bd_item_info i ON i.item_no = a.item_no 
                        LEFT JOIN t_bd_branch_info b ON b.branch_no = a.branch_no 
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {3}
                        ) as t
                        PIVOT (SUM(qty) FOR branch_no IN ({2})) AS t
                        GROUP BY item_no,item_name,unit_no) as t1
                        LEFT JOIN
                        (SELECT item_no,item_name,unit_no {1}   
                        FROM
                        (SELECT i.item_no,i.item_name,i.unit_no,a.branch_no,
                        (ISNULL(a.so_amt,0)+ISNULL(a.pos_amt,0)+ISNULL(a.pos_send_amt,0)-ISNULL(a.pos_ret_amt,0)) as amt
                        FROM t_da_jxc_daysum a
                        LEFT JOIN t_bd_item_info i ON i.item_no = a.item_no 
                        LEFT JOIN t_bd_branch_info b ON b.branch_no = a.branch_no 
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {3}
                        ) as t
                        PIVOT (SUM(amt) FOR branch_no IN ({2})) AS t 
                        GROUP BY item_no,item_name,unit_no) as t2
                        ON t2.item_no = t1.item_no";
            StringBuilder sbWhere = new StringBuilder();


            string strWhere1 = string.Empty;
            string strWhere2 = string.Empty;
            string strWhere3 = string.Empty;
            //查询默认显示门店
            List<BranchDTO> branchDic = QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId);
            // If QueryBranch returns nothing, the column placeholders stay empty and the PIVOT IN
            // list is empty, so the final SQL is not valid.
            if (branchDic != null && branchDic.Count > 0)
            {
                string total_qty = "(";
                string total_amt = "(";
                if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    string _branch_no = conditions["branch_no"].ToObject<string>().Trim();
                    //[1000];[1001];[1002]
                    string[] branch_nosArr = _branch_no.Split(';');

                    foreach (var item in branch_nosArr)
                    {
                        // Each selection looks like "[1000]" and the four characters after the
                        // last '[' are taken as the store number; an entry shorter than that after
                        // '[' throws ArgumentOutOfRangeException, and longer store numbers are cut
                        // to four characters.
                        _branch_no = item.Substring(item.LastIndexOf('[') + 1, 4);
                        // The store number becomes a column name produced by PIVOT, so it is
                        // bracket-quoted here rather than passed as a parameter; any "]" is
                        // doubled so the name stays one identifier.
                        string col = QuoteName(_branch_no);
                        // PIVOT leaves NULL for a store with no rows for an item, and ISNULL turns
                        // that into 0 so the per-store values and the total below stay numeric.
                        strWhere1 += " ,ISNULL(SUM(" + col + "),0) AS " + col + " ";
                        // With stores 1000 and 1001 this builds "( t1.[1000]+ t1.[1001]+", and the
                        // trailing '+' is trimmed after the loop to give "( t1.[1000]+ t1.[1001])
                        // AS total_qty".
                        total_qty += " t1." + col + "+";
                        total_amt += " t2." + col + "+";
                        strWhere2 += col + ",";
                        // Quantity and amount come from two pivots that share the same store
                        // column names, so each is renamed with a qty_ or amt_ prefix; these
                        // aliases must match the grid fields from GetGridColumnsDynamic and the
                        // sums in GetDynamicSumSqlString.
                        strWhere3 += ",t1." + col + " as " + QuoteName("qty_" + _branch_no) + ",t2." + col + " as " + QuoteName("amt_" + _branch_no);
                    }
                }
                else
                {
                    //不选择门店时显示门店列
                    branchDic.ForEach(a => 
                    {
                        // With no stores chosen, a column is built for every store QueryBranch
                        // returns for this login; these ids are only trimmed, not passed through
                        // QuoteName.
                        strWhere1 += " ,ISNULL(SUM([" + a.id.Trim() + "]),0) AS [" + a.id.Trim() + "] ";
                        total_qty += " t1.[" + a.id.Trim() + "]+";
                        total_amt += " t2.[" + a.id.Trim() + "]+";
                        strWhere2 += "[" + a.id.Trim() + "],";
                        strWhere3 += ",t1.[" + a.id.Trim() + "] as qty_" + a.id.Trim() + ",t2.[" + a.id.Trim() + "] as amt_" + a.id.Trim();
                    });
                }
                // strWhere2 fills the PIVOT IN list and must not end with a comma, or the SQL will
                // not parse.
                strWhere2 = strWhere2.TrimEnd(',').ToString();
                total_qty = total_qty.TrimEnd('+').ToString();
                total_amt = total_amt.TrimEnd('+').ToString();
                total_qty = total_qty + ") AS total_qty ";
                total_amt = total_amt + ") AS total_amt ";
                strWhere3 += "," + total_qty + "," + total_amt;
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_clsno like @item_clsno");

            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_no like @item_no");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.branch_clsno like @branch_area ");
            }
            #region 门店
            string branches = string.Empty;

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                string _branch_no = conditions["branch_no"].ToObject<string>().Trim();
                string[] branch_nosArr = _branch_no.Split(';');
                branches = String.Empty;
                foreach (string item in branch_nosArr)
                {
                    // Store numbers are written into the IN list as literals, with single quotes
                    // doubled so each one stays a single string literal.
                    branches = branches + "'" + item.Substring(item.LastIndexOf('[') + 1, 4).Replace("'", "''") + "'" + ",";
                }

                branches = branches.TrimEnd(',').ToString();

                // The store filter uses the same parsed numbers as the pivot columns, so only the
                // chosen stores add to the rows.
                sbWhere.Append(" AND b.branch_no in (" + branches + ") ");
            }



            #endregion


            // The argument order must match the {0}..{3} placeholders in the template.
            string resultSql = string.Format(sql, new object[] { strWhere3, strWhere1, strWhere2, sbWhere.ToString() });


            return resultSql;
        }
        protected override string GetSumSqlString()
        {
            return null;
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParamsList = new List<SqlParameter>();
            // When no dates are given, these defaults let the BETWEEN match every row.
            DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
            DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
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
                    // If the end date is today or later and a time is supplied, that time is the
                    // upper bound; otherwise the end is moved to 23:59:59 on that day so the whole
                    // day is covered.
                    if (DateTime.Compare(valueDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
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
                string[] branch_nosArr = _branch_no.Split(';');
                branches = string.Empty;
                foreach (string item in branch_nosArr)
                {
                    // This is the comma-joined list of store numbers; the query above writes the
                    // store list inline and does not use @branch_no.
                    branches = branches + item.Substring(item.LastIndexOf('[') + 1, 4) + ",";
                }
                branches = branches.TrimEnd(',').ToString();
                sqlParamsList.Add(new SqlParameter("@branch_no", branches));
            }
            #endregion

            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // A "%" is added to each text filter, so the LIKE matches by prefix.
                sqlParamsList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            //供应商
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string sup = conditions["sup_no"].ToObject<string>().Trim();
                //searchbox控件更改,如果包含[]并且第一位是[，说明是在下拉框里选择的，取出用于精确查询  
                if (sup.IndexOf('[') == 0 && sup.Contains('[') && sup.Contains(']'))
                {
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
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository sisRepository = new EvmetorRepository();

            // Returns true when at least one supplier row matches both the number and the flag; a
            // null argument is sent as DBNull.
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no " + "AND supcust_flag=@supcust_flag ";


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
        /// Builds the grid columns: the three fixed item columns, then a quantity and an amount
        /// column for each store QueryBranch returns. Returns null when dic is empty or no stores
        /// come back.
        /// </summary>
        public List<GridColumnDTO> GetGridColumnsDynamic(Dictionary<string, object> dic)
        {
            if (dic == null || dic.Count <= 0) return null;
            string currentBranchNo = dic.ContainsKey("loginBranchNo") && dic["loginBranchNo"] != null ? dic["loginBranchNo"].ToString() : null;
            string currentBranchTradeType = dic.ContainsKey("loginTradeType") && dic["loginTradeType"] != null ? dic["loginTradeType"].ToString() : null;
            bool isAreaLogin = dic.ContainsKey("isArea") && dic["isArea"] != null && SIConverter.TryBool(dic["isArea"].ToString());
            string currentAreaNo = dic.ContainsKey("areaNo") && dic["areaNo"] != null ? dic["areaNo"].ToString() : null;
            string currentOperId = dic.ContainsKey("currentOperId") && dic["currentOperId"] != null ? dic["currentOperId"].ToString() : null;
            List<BranchDTO> queryBranchDic = QueryBranch(currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, currentOperId);
            if (queryBranchDic == null || queryBranchDic.Count <= 0) return null;
            List<GridColumnDTO> cols = new List<GridColumnDTO>();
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
            queryBranchDic.ForEach(p =>
            {
                // The field names qty_{id} and amt_{id} must match the aliases made in
                // GetSqlString.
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
        /// qty_ and amt_ column. The stores are the chosen ones if any are given, otherwise every
        /// store QueryBranch returns.
        /// </summary>
        protected override string GetDynamicSumSqlString(Dictionary<string, JToken> conditions, Dictionary<string, object> whereCondition)
        {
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
            // With no visible stores this returns an empty string, in the same way
            // GetGridColumnsDynamic returns null.
            if (queryBranchDic == null || queryBranchDic.Count <= 0) return string.Empty;
            string result = "SUM(total_qty) AS total_qty,SUM(total_amt) AS total_amt,";

            #region 门店
            string branches = string.Empty;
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
                    // The store number is parsed the same way as in GetSqlString, so the summed
                    // column names match the aliases made there.
                    string branch_no = item.Substring(item.LastIndexOf('[') + 1, 4);
                    string qtyCol = QuoteName("qty_" + branch_no);
                    string amtCol = QuoteName("amt_" + branch_no);
                    result = result + "SUM(" + qtyCol + ") AS " + qtyCol + ",SUM(" + amtCol + ") AS " + amtCol + ",";
                }
            }
            else
            {
                queryBranchDic.ForEach(p =>
                {
                    result = result + "SUM(qty_" + p.id.Trim() + ") AS qty_" + p.id.Trim() + ",SUM(amt_" + p.id.Trim() + ") AS amt_" + p.id.Trim() + ","; 
                });
            }

            result = result.TrimEnd(',');
            return result;
        }
        /// <summary>
        /// Wraps a name as a SQL Server bracket identifier; doubling "]" keeps a name with "]" from
        /// ending the identifier early.
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
