/*
 * Builds a commission report per branch, salesperson and item category from the sale-flow table,
 * by overriding hooks of BaseReportAppService. GetSqlString fills a SELECT template with a WHERE
 * clause drawn from the optional request conditions, branch scope and data permissions. GetParams
 * supplies a value for each placeholder that clause uses, by repeating the same key tests.
 * Commission here uses each row's cls_rate instead of a brand rate.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptSalemanCommissionsClassAppService : BaseReportAppService<RptSalemanCommissionsClassDTO>
    {
        /// <summary>
        /// 'B' rows enter every sum negated. dpfm_amt is the signed sale_money times cls_rate, with
        /// a missing rate taken as zero, so a 'B' row of 80 at rate 0.05 adds -80 to sale_money and
        /// -4 to dpfm_amt. The INNER JOIN to the category table drops items whose category has no
        /// entry there. An unknown salesperson keeps the sale_man code and gets a fixed fallback
        /// name.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            //指定条件范围
            string sqlTempFormat = @"
SELECT br.branch_no,br.branch_name,
       sale_man = a.sale_man,
       sale_name = isnull(sm.sale_name,'默认营业员'),
       b.item_clsno,cls.item_clsname,
       sum((case a.sell_way  when 'B' then ((-1)*a.sale_money) else a.sale_money end)* isnull(a.cls_rate,0)) as dpfm_amt,
       sum(case a.sell_way  when 'B' then ((-1)*a.sale_money) else a.sale_money end) as sale_money,
       sum(case a.sell_way when 'B' then ((-1)*a.sale_qnty) else a.sale_qnty end) as sale_qty            
FROM t_rm_saleflow a
INNER JOIN t_bd_item_info b ON b.item_no=a.item_no
INNER JOIN t_bd_branch_info br ON br.branch_no= SUBSTRING(a.branch_no,1,4)
INNER JOIN t_bd_item_cls cls ON cls.item_clsno=b.item_clsno 
LEFT JOIN t_rm_saleman sm ON sm.sale_id= a.sale_man      
{0}         
GROUP BY br.branch_no,br.branch_name,a.sale_man,sm.sale_name,b.item_clsno,cls.item_clsname ";
            // Collects AND-prefixed fragments, starting with the sell_way filter, so only A and B
            // rows are summed.
            StringBuilder sqlWhere = new StringBuilder();
            sqlWhere.Append(" AND ( a.sell_way = 'A' or a.sell_way = 'B')");

            // A filter is used only when its key exists and its trimmed text is non-empty.
            // GetParams repeats each test, so every placeholder added here gets exactly one
            // parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND a.sale_man LIKE @sale_man");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            // Filters by brand even though this report groups by category, so each category total
            // counts only matching brands.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlWhere.Append(" AND b.item_brand LIKE @item_brand");
            }
            //控制查询范围
            string strGrantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // Operator 1001, and a login at branch 0000 that is not an area login, skip the
            // branch-scope filter.
            if (currentOperId != "1001") //非超级管理员权限控制
            {
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin)) //门店或区域登录时限制为授权仓库
                {
                    // Compares the first four characters of the sale's branch_no, as the branch
                    // join does. An empty grant list produces 1=2 and an empty report.
                    if (!string.IsNullOrEmpty(strGrantBranch))
                        sqlWhere.Append(" AND left(a.branch_no,4) IN(" + strGrantBranch + ")");
                    else //当前用户无授权仓库，不能看到任何数据
                        sqlWhere.Append(" AND 1=2");
                }
            }
            //数据权限控制
            DataRightType rightType;
            string dataIdList;
            bool useDataAuth = UsePriceDataAuthorization();//是否需要进行中台数据权限过滤.            
            // Runs whether or not data authorization is enabled. Its out values are read only when
            // useDataAuth is true.
            bool isGranted = CheckDataGrant(currentOperId, out rightType, out dataIdList);
            if (useDataAuth)
            {
                if (isGranted) //该用户已分配数据权限
                {
                   // A granted right other than Brand or Category adds no restriction.
                   if (rightType == DataRightType.Brand)
                    {
                        //品牌分配时,根据配置走不同逻辑
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // Any value other than 1, including the default 0, falls to the prefix
                        // test. A brand code passes if its first one or two characters are in
                        // dataIdList; for example, 2301 passes for 23 or 2.
                        if (brand_one_level_6bit == "1")
                        {
                            // 选择的品牌数据全取（6位）
                            sqlWhere.AppendFormat(" AND (b.item_brand IN({0})) ", dataIdList);
                        }
                        else
                        {
                            //注：用2,1位过滤只是为了防止用户先选择了大类和中类，之后再选取了个小类（如果用户管理->数据权限以是选小类，则此逻辑可以去掉）。
                            sqlWhere.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataIdList);
                        }
                    }
                   else if (rightType == DataRightType.Category)
                    {
                        // Applies the same prefix test to the category code, the column this
                        // report groups on.
                        sqlWhere.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataIdList);

                    }
                }
                else //没有数据权限
                {
                    // Authorization is enabled but nothing is granted, so the always-false
                    // condition removes all rows.
                    sqlWhere.Append(" AND 1=2");
                }
            }

            // Because the sell_way fragment is always present, the WHERE 1=1 form is always taken.
            // The 1=1 lets every fragment start with AND.
            string whereConditions = (sqlWhere.Length > 0) ? string.Format(" WHERE 1=1 {0}", sqlWhere.ToString()) : "";
            string sqlTemp = string.Format(sqlTempFormat, whereConditions);
            return sqlTemp;
        }
        protected override string GetDefaultSort()
        {
            // sale_man is an output column of the SELECT and a grouping key.
            return "sale_man";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraCollter = new List<SqlParameter>();
            // Shares the test from GetSqlString. A null conversion falls back to a far-past date,
            // so the lower bound stays open.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null) date = (DateTime)beginDate;
                paraCollter.Add(new SqlParameter("@beginDate", date));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime date = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // With a time supplied, an end day of today or later stops at that time.
                    // Earlier days are stretched to 23:59:59 to include the full day. A null
                    // conversion keeps a far-future default.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null) date = (DateTime)time;//如果选择日期为当天，则截止时间使用当前具体时间
                    else date = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);//如果不是当天,截止时间精确为 "23:59:59"
                }
                paraCollter.Add(new SqlParameter("@endDate", date));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paraCollter.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paraCollter.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The trailing % makes the category filter a prefix match, so a parent code such
                // as 12 also selects 1201.
                paraCollter.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paraCollter.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            return paraCollter;
        }
        protected override string GetSumSqlString() 
        {
            // These sums refer to the SELECT's aliases, so they must follow any rename of
            // sale_qty, sale_money or dpfm_amt.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt";
        }
    }
}
