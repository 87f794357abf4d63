/*
 * Builds the SQL for a phone report that sums requested quantities and amounts per item. It unions
 * two sources, each grouped by branch and item and filtered by the same date, branch and
 * visibility rules: approved t_pm sheets with trans_no 'DY' still valid today, and approved t_im
 * sheets with trans_no 'AP'. A middle layer adds the branch name and a purchase-unit quantity per
 * branch. The outer query merges branches into one row per item, with an optional item search.
 * GetParams supplies each @ parameter and must add it exactly when GetSqlString adds its clause.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Phone
{
    [Serializable()]
    public class RequireGoodsSumAppService : BasePhoneReportAppService<RequireGoodsSumDTO>
    {


        /// <summary>
        /// 获取查询SQL语句
        /// 新增及修改页面的系列查询语句可在此重写
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin,string currentAreaNo)
        {
            //默认需求：已审核的采购需求单以及调剂需求单
            StringBuilder strBuilder = new StringBuilder();
            // Outer layer regroups the per-branch rows, so real_qty and real_amt become totals
            // across branches. For example, 10 at one branch and 5 at another give 15 for the
            // item.
            strBuilder.Append("SELECT  a.item_no , b.item_name ,b.unit_no , b.item_size ,b.item_subno ,d.item_clsname , b.item_clsno ,SUM(a.real_qty) AS real_qty ,SUM(a.real_amt) AS real_amt ,b.main_supcust as main_supcust ");
            // Middle layer: large_qty divides the branch quantity by purchase_spec, so 24 units
            // with purchase_spec 12 give 2. A zero or NULL spec falls back to the unit quantity.
            // The outer select does not return large_qty.
            strBuilder.Append("FROM(SELECT A.branch_no , D.branch_name ,A.item_no ,SUM(A.real_qty) AS real_qty ,SUM(A.real_amt) AS real_amt,\r\n"
                + "                          ( CASE WHEN ISNULL(C.purchase_spec, 0) = 0 \r\n"
                + "                                 THEN SUM(A.real_qty) \r\n"
                + "                           ELSE SUM(A.real_qty) / ISNULL(C.purchase_spec, 0)\r\n"
                + "                                 END ) AS large_qty ");
            // real_amt is the sum of real_qty times valid_price over the sheet lines.
            strBuilder.Append("FROM      ( SELECT    branch_no ,item_no ,SUM(b.real_qty) AS real_qty ,SUM( b.real_qty * b.valid_price) AS real_amt  FROM      t_pm_sheet_detail b with(nolock) ");
            strBuilder.Append("INNER JOIN t_pm_sheet_master c with(nolock) ON b.sheet_no = c.sheet_no ");
            // Excludes order_status '5' and '3'. Only sheets whose valid_date, cut to its
            // yyyy-mm-dd text, is today or later are counted.
            strBuilder.Append("WHERE 1=1  AND c.trans_no = 'DY' AND c.order_status <>'5'  AND c.approve_flag = '1' ");
            strBuilder.Append("AND CONVERT(VARCHAR(10), c.valid_date, 121) >= CONVERT(VARCHAR(10), GETDATE(), 121) ");
            strBuilder.Append("AND c.order_status <>'3' ");
            // Date clauses are added only when the key is present and non-empty. GetParams adds
            // @beginDate and @endDate under the same test, so the two must change together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))//单据日期起始时间
            {
                strBuilder.Append("AND c.work_date >=@beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))  //单据日期结束时间
            {
                strBuilder.Append("AND  c.work_date <= @endDate  ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))//门店编码
            {
                // Passing the literal ALL as branch_no turns this filter off, because the
                // parameter then equals 'ALL' for every row.
                strBuilder.Append("AND (c.branch_no=@branch_no or @branch_no='ALL') ");
            }
            // Computed once and reused by both halves of the UNION.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 is unrestricted. Any branch other than "0000" sees nothing when
            // grantBranch is empty. A header branch sees the branches it heads, plus itself when
            // its trade_type is '1', and others see only their own four-character group.
            // grantBranch is added without quotes, so it must already be SQL literal text.
            if (currentOperId != "1001") //注：1001是总部通用账号
            {
                //门店账号
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strBuilder.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " +
                                grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            strBuilder.Append(" AND left(c.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                        strBuilder.Append(" AND 1=2");
                }
                else
                {
                    //地区账号需要见到其下所有分店以及非授权直营店的单据，但是不需要见到其服务的虚体门店的单据
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            strBuilder.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                            strBuilder.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                        }
                        else
                            strBuilder.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000")
                    {
                        //是总部
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // For a non-area "0000" login, only branches with header '0000' and
                            // trade_type not '1' remain. grantBranch is only checked for emptiness
                            // here, not inserted.
                            strBuilder.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                        }
                        else
                            strBuilder.Append(" AND 1=2");
                    }
                }

            }
            // Closes the purchase half. Both halves must return branch_no, item_no, real_qty and
            // real_amt in this order for UNION ALL to line up.
            strBuilder.Append("GROUP BY  branch_no ,item_no ");

            #region 调剂需求单
            //调剂需求单
            strBuilder.Append("UNION ALL ");
            // Rows are credited to the destination d_branch_no, renamed branch_no to match the
            // first half, while the visibility rules below test c.branch_no.
            strBuilder.Append("SELECT d_branch_no AS branch_no ,item_no,SUM(b.real_qty) AS real_qty ,SUM( b.real_qty * b.valid_price) AS real_amt FROM      t_im_sheet_detail b with(nolock) ");
            strBuilder.Append("INNER JOIN t_im_sheet_master c with(nolock) ON b.sheet_no = c.sheet_no ");
            // Unlike the purchase half, there is no valid_date check and order_status '5' is not
            // excluded.
            strBuilder.Append("WHERE 1=1  AND c.trans_no = 'AP' AND c.approve_flag = '1' AND c.order_status <> '3' ");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))//单据日期起始时间
            {
                strBuilder.Append("AND c.work_date >=@beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))  //单据日期结束时间
            {
                strBuilder.Append("AND  c.work_date <= @endDate  ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))//门店编码
            {
                strBuilder.Append("AND (c.d_branch_no=@branch_no or @branch_no='ALL') ");
            }
            // Repeats the purchase half's visibility rules, so a change to one block needs the
            // same change in the other.
            if (currentOperId != "1001") //注：1001是总部通用账号
            {
                //门店账号
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strBuilder.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info with(nolock) where branch_header = " +
                                    grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            strBuilder.Append(" AND left(c.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                        strBuilder.Append(" AND 1=2");
                }
                else
                {
                    //地区账号需要见到其下所有分店以及非授权直营店的单据，但是不需要见到其服务的虚体门店的单据
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            strBuilder.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                            strBuilder.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where trade_type='1' )");
                        }
                        else
                            strBuilder.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000")
                    {
                        //是总部
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            strBuilder.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info with(nolock) where branch_header != '0000' or trade_type='1' )");
                        }
                        else
                            strBuilder.Append(" AND 1=2");
                    }
                }
            }
            // Ends the UNION as derived table A and left-joins item info to get purchase_spec.
            strBuilder.Append("GROUP BY  d_branch_no ,item_no) AS A     LEFT JOIN t_bd_item_info C with(nolock) ON A.item_no = C.item_no ");
            #endregion
            strBuilder.Append("LEFT JOIN t_bd_branch_info D with(nolock) ON A.branch_no = D.branch_no ");
            // Makes one row per branch and item, so a branch with both kinds of sheet for the same
            // item is summed here.
            strBuilder.Append("GROUP BY  A.branch_no ,A.item_no , C.purchase_spec ,D.branch_name ) a ");
            strBuilder.Append("LEFT JOIN t_bd_item_info b with(nolock) ON a.item_no = b.item_no LEFT JOIN t_bd_item_cls d with(nolock) ON b.item_clsno = d.item_clsno ");
            // Drops branch rows whose combined quantity nets to zero before the per-item totals.
            strBuilder.Append("WHERE 1=1  AND a.real_qty<>0 ");
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim())) // 商品名称或编码
            {
                // @query is wrapped in % on both sides, so item_no, item_subno or item_name only
                // need to contain the text.
                strBuilder.Append(" AND (b.item_no like @query or b.item_subno like @query or b.item_name like @query ) ");
            }
            // Every non-aggregated column in the outer select must be listed here for SQL Server
            // to accept the query.
            strBuilder.Append("GROUP BY b.item_clsno ,d.item_clsname ,a.item_no ,b.purchase_spec,b.item_name ,b.item_subno ,b.unit_no ,b.item_size,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,main_supcust");
            return strBuilder.ToString();
        }

        /// <summary>
        /// 获取系列参数
        /// 新增及修改页面的系列查询参数可在此重写
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Taken once so that @endDate uses the moment the parameters were built.
            DateTime? now = DateTime.Now;
            List<SqlParameter> parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim())) //单据起始日期
            {
                DateTime? bDate = conditions["beginDate"].ToObject<Nullable<DateTime>>();
                // Lower bound used when the token yields no date.
                DateTime newBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (bDate.HasValue)
                    newBeginDate = bDate.Value;
                parms.Add(new SqlParameter("@beginDate", newBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim())) //单据结束日期 
            {
                DateTime? eDate = conditions["endDate"].ToObject<Nullable<DateTime>>();
                // Upper bound used when the token yields no date.
                DateTime newEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (eDate.HasValue)
                {
                    // An end date of today or later becomes the current moment. An earlier date
                    // becomes 23:59:59 of that day, so the whole day is included.
                    if (DateTime.Compare(eDate.Value, DateTime.Now.Date) >= 0 && now.HasValue)
                    {
                        newEndDate = now.Value;
                    }
                    else
                    {
                        newEndDate = eDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", newEndDate) { SqlDbType = SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) //门店编码
            {
                // Sent without % because the SQL compares with =, and the value ALL passes through
                // unchanged.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim())) //商品名称或编码
            {
                parms.Add(new SqlParameter("@query", '%' + conditions["query"].ToObject<string>().Trim() + '%'));
            }
            return parms;
        }
        protected override string GetDefaultSort()
        {
            // Returns empty, so this report supplies no default sort column.
            return string.Empty;
        }

    }
}
