/*
 * Produces the SQL for a salesperson commission report broken down by item category. GetSqlString
 * filters stock-flow rows joined to item info down to SO and RI rows with a salesperson. It then
 * applies optional date and salesperson filters, branch limits and item-right limits, and groups
 * by salesperson and category. GetParams builds the matching SQL parameters under the same
 * conditions, so a placeholder added in one method needs its counterpart in the other. The totals
 * and default sort refer to column aliases from this query.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class RptSaleCommissionsClsAppService : BaseReportAppService<RptSaleCommissionsClsDTO>
    {

        /// <summary>
        /// The result is the template with {0} replaced by the WHERE clause. sheet_amt counts
        /// positively when db_no is '-' and negatively otherwise, so rows of 200 ('-') and 50
        /// (other) give sum_money 150. dpfm_amt applies cls_rate to each signed amount, with a null
        /// rate counted as 0, so 200 at 0.03 adds 6. item_clsname shows the category code when
        /// t_bd_item_cls has no name for it.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // 构造SQL
            string viewSqlTemplate = @" 
              SELECT oper_name = dbo.fn_get_oper_name(a.order_man), --业务员名称  
                        a.order_man, ---业务员编码  
                        sum_money = sum(case a.db_no when '-' then a.sheet_amt else -a.sheet_amt end),  ---销售金额 
                        sum((case a.db_no when '-' then a.sheet_amt else -a.sheet_amt end)*isnull(a.cls_rate,0))  as dpfm_amt,   ---提成金额
                        SUM(a.profit_amt) as profit_amt,
                        b.item_clsno ,---类别
                        isnull((select item_clsname from t_bd_item_cls e where e.item_clsno=b.item_clsno),b.item_clsno) as item_clsname--类别名称 
                        FROM t_im_flow a,t_bd_item_info b
            {0}";
            // Each appended piece begins with AND because the buffer ends up after WHERE 1=1.
            var wsb = new StringBuilder();

            // order_man must be non-empty because it is the grouping key of the report.
            wsb.Append(" AND a.trans_no in('SO','RI') ");
            wsb.Append(" AND a.item_no = b.item_no");
            wsb.Append(" AND ( isnull(a.order_man,'') <> '' )");

            // 起始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                wsb.Append(" AND a.oper_date >= @beginDate ");
            }
            // 结束时间
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                wsb.Append(" AND a.oper_date <= @endDate ");
            }
            //业务员ID
            if (conditions.ContainsKey("operId") && !string.IsNullOrEmpty(conditions["operId"].ToObject<string>().Trim()))
            {
                // The parameter ends with %, so this matches salesperson codes that start with the
                // input.
                wsb.Append(" AND ( isnull(a.order_man,'') like @operId)");
            }
            // The granted branch text goes directly into the SQL, so it must already be a literal
            // or a comma list. An empty value leads to AND 1=2 and no rows.
            string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 bypasses the branch limits entirely.
            if (currentOperId != "1001")
            {
                //权限店铺编号：如果是店组，将加上下级店组
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // 当前指定店组是店头（查询条件还包含其下属的专卖店）
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // Only the first four characters of a.branch_no are compared. A header
                            // branch keeps its subordinate branches, plus itself when its
                            // trade_type is '1'.
                            wsb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            wsb.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                        wsb.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)  // 地区管理员用户：如果选择的是0000（根目录下的店铺信息），仅选择授权的总店店组及其下属店组
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // For an area login at 0000, the granted branches are kept, minus every
                        // trade_type '1' branch.
                        wsb.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        wsb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        wsb.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        MenuInfoService service = new MenuInfoService();
                        // With super grant, no branch limit is added. Without it, branches whose
                        // header differs from '0000' and trade_type '1' branches are removed.
                        bool isSuperGrant = service.SuperGrant_flag(currentOperId);

                        //验证用户是否有超级权限
                        if (!isSuperGrant)
                        {
                            wsb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                    }
                    else
                        wsb.Append(" AND 1=2");
                }
            }
            // 判断是否启用了操作人数据授权,并获取授权紧跟中配置的值
            // 授权标记
            
            DataRightType dataRight;
            // 授权范围
            string rangeData;
            bool hasPriceGrant = this.UsePriceDataAuthorization();

            // The out values matter only when price authorization is on and a grant exists.
            bool hasDataGrant = CheckDataGrant(currentOperId, out dataRight, out rangeData);

            // With this switch off, no item limit applies. When it is on and the operator has no
            // grant, AND 1=2 empties the result. A grant type other than brand or category adds no
            // limit.
            if (hasPriceGrant)
            {
                if (hasDataGrant)
                {
                    if (dataRight == DataRightType.Brand)
                    {
                        // When the setting is '1', brand codes must equal a listed value.
                        // Otherwise a listed value of one or two characters matches any brand
                        // starting with it, so 0 covers brand 0105.
                        string isCheckBrandSixBit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (isCheckBrandSixBit == "1")
                        {
                            // rangeData goes verbatim into IN(...) and has to be a valid SQL list.
                            wsb.AppendFormat(" AND (b.item_brand IN({0})) ", rangeData);
                        }
                        else
                        {
                            wsb.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", rangeData);
                        }
                    }
                    else if (dataRight == DataRightType.Category)
                    {
                        // Category rights match the first one or two characters of item_clsno.
                        wsb.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", rangeData);
                    }
                }
                else
                {
                    wsb.Append(" AND 1=2");
                }
                
            }
            // Grouping must be the last piece, since all of wsb follows WHERE. oper_name and
            // item_clsname derive from the grouped columns, which keeps the SELECT valid.
            wsb.Append(" Group by a.order_man,   \r\n                               b.item_clsno ");
            // 构造查询条件部分

            string viewSqlConditions = wsb.Length > 0 ? string.Format(" WHERE 1=1 {0}", wsb.ToString()) : "";

          
            // wsb always holds text here, so the WHERE branch is always the one used.
            string viewSql = string.Format(viewSqlTemplate, viewSqlConditions);
            return viewSql;
        }

        /// <summary>
        /// Sums the grouped columns. Renaming a column in GetSqlString requires the same rename
        /// here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sum_money) AS sum_money,SUM(dpfm_amt) AS dpfm_amt,
                     SUM(profit_amt) AS profit_amt";
        }

        

        /// <summary>
        /// Default ordering on the salesperson code column of the grouped result.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return @"order_man asc";
        }


        /// <summary>
        /// Mirrors the key checks in GetSqlString, so each placeholder gets exactly one parameter.
        /// time can replace the end bound for today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> paras = new List<SqlParameter>();

            DateTime? dateTime;
            // 起始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dateTime = conditions["beginDate"].ToObject<DateTime?>();

                // A begin value that is non-empty but converts to null uses this fixed earliest
                // bound.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dateTime != null) beginDate = (DateTime)dateTime;

                paras.Add(new SqlParameter("@beginDate", beginDate));//出单时间
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dateTime = conditions["endDate"].ToObject<DateTime?>();

                // This default is kept only for a null end value. The nested else pairs with the
                // inner if, so nothing is reassigned in that case.
                DateTime endDay = new DateTime(9999, 1, 1, 0, 0, 0);

                // An end day of today or later with time given uses time itself. Any earlier day D
                // becomes D plus 23:59:59, the last whole second of that day.
                if (dateTime != null)
                    //如果是当天
                    if ((DateTime.Compare((DateTime)dateTime, DateTime.Now.Date) >= 0) && time != null)
                    {
                        endDay = (DateTime)time;
                    }
                    else
                    {
                        endDay = ((DateTime)dateTime).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                paras.Add(new SqlParameter("@endDate", endDay));//出单时间
            }
            if (conditions.ContainsKey("operId") && !string.IsNullOrEmpty(conditions["operId"].ToObject<string>().Trim()))
            {
                // Input 20 becomes 20%, matching salesperson codes such as 201 or 2005.
                paras.Add(new SqlParameter("@operId", conditions["operId"].ToObject<string>().Trim()+"%"));
            }

            return paras;
        }
    }
}
