/*
 * Builds the SQL, parameters, totals and default order for a per-member points report over
 * t_rm_vip_info. Each member row carries its stored consumption and point counters. It also
 * carries three sums from t_rm_vip_acclist, each limited to fixed oper_des values and joined back
 * by card_id. GetSqlString fills four WHERE slots: three for the subqueries and one for the outer
 * member query. The outer slot holds the card type, score range, mobile, status and branch scope
 * rules. GetParams binds a parameter for each placeholder those slots use, under the same key
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 积分查询
    /// </summary>
    public class RptScoreQueryAppService : BaseReportAppService<RptScoreQueryDTO>
    {
        /// <summary>
        /// Created per instance; a non-empty result from IsVipManageByAreaActive becomes the list
        /// inside an a.card_type IN (...) filter on the outer query.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptScoreQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0}, {1} and {2} filter the three subqueries and {3} the outer query. Because the
            // subqueries are LEFT JOINed, a member with no matching points rows still appears, and
            // ISNULL turns the missing sum into 0. now_acc_num treats NULLs as 0, so acc_num 120
            // with dec_num NULL gives 120. In the subqueries a is the points list and b the
            // member; in the outer query a is the member and b its home branch.
            string sql = @"
 SELECT a.card_id ,
        a.card_no ,
        a.card_type ,
        ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
        a.branch_no ,
        b.branch_name ,
        a.vip_name ,
        a.vip_sex ,
        a.vip_add ,
        a.vip_zip ,
        a.vip_tel ,
        a.card_status ,
        a.vip_start_date ,
        a.vip_end_date ,
        consum_amt = ISNULL(a.consum_amt, 0) ,
        acc_num = ISNULL(a.acc_num, 0) ,
        dec_num = ISNULL(a.dec_num, 0) ,
        now_acc_num = ISNULL(a.acc_num, 0) - ISNULL(a.dec_num, 0) ,
        ISNULL(c.accXFJF, 0) AS accXFJF ,
        ISNULL(d.accJFJL, 0) AS accJFJL ,
        ISNULL(q.accQDJF, 0) AS accQDJF,
        a.mobile
 FROM   t_rm_vip_info a
        LEFT JOIN t_bd_branch_info b ON a.branch_no = b.branch_no
        LEFT OUTER JOIN ( SELECT    a.card_id ,
                                    SUM(a.acc_num) AS accXFJF
                          FROM      t_rm_vip_acclist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
                          {0}
                          GROUP BY  a.card_id
                        ) c ON a.card_id = c.card_id
        LEFT OUTER JOIN ( SELECT    a.card_id ,
                                    SUM(a.acc_num) AS accJFJL
                          FROM      t_rm_vip_acclist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
                          {1}
                          GROUP BY  a.card_id
                        ) d ON a.card_id = d.card_id
        LEFT OUTER JOIN ( SELECT    a.card_id ,
                                    SUM(a.acc_num) AS accQDJF
                          FROM      t_rm_vip_acclist a
                                    INNER JOIN t_rm_vip_info b ON a.card_id = b.card_id
                          {2}
                          GROUP BY  a.card_id
                        ) AS q ON a.card_id = q.card_id
{3}";
            StringBuilder whereCondition = new StringBuilder();
            StringBuilder whereCondition1 = new StringBuilder();
            StringBuilder whereCondition2 = new StringBuilder();
            StringBuilder whereCondition3 = new StringBuilder();
            // Each subquery filter starts with its oper_des test, so the first three slots are
            // never empty; whereCondition3 starts empty, and the outer query has no WHERE when no
            // filter or scope rule applies.
            whereCondition.Append("AND a.oper_des = '会员消费积分'");
            whereCondition1.Append("AND a.oper_des = '积分奖励'");
            whereCondition2.Append("AND (a.oper_des = '签到赠送积分' or a.oper_des = '签到有礼')");
            // card_no, branch_no and card_id go into all four slots. The outer copy decides which
            // members are listed, and the subquery copies limit the summed rows to those same
            // members.
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND b.card_no LIKE @card_no");
                whereCondition1.Append(" AND b.card_no LIKE @card_no");
                whereCondition2.Append(" AND b.card_no LIKE @card_no");
                whereCondition3.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND b.branch_no LIKE @branch_no");
                whereCondition1.Append(" AND b.branch_no LIKE @branch_no");
                whereCondition2.Append(" AND b.branch_no LIKE @branch_no");
                whereCondition3.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND b.card_id LIKE @card_id");
                whereCondition1.Append(" AND b.card_id LIKE @card_id");
                whereCondition2.Append(" AND b.card_id LIKE @card_id");
                whereCondition3.Append(" AND a.card_id LIKE @card_id");
            }
            // card_type, the score bounds, mobile, status and all scope rules limit only the outer
            // query; the subqueries still sum for every member, and the LEFT JOIN attaches only
            // the sums of listed members.
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                whereCondition3.Append(" AND a.card_type LIKE @card_type");
            }
            // The test checks the raw text without Trim and needs a decimal value; GetParams uses
            // the same test, so @scoreNum1 is bound exactly when this term is emitted. scoreNum1
            // 100 and scoreNum2 500 keep balances from 100 to 500 inclusive.
            if (conditions.ContainsKey("scoreNum1") && !string.IsNullOrEmpty(conditions["scoreNum1"].ToObject<string>()) && conditions["scoreNum1"].ToObject<decimal?>().HasValue)
            {
                // The bounds treat a null acc_num or dec_num as 0, matching now_acc_num.
                whereCondition3.Append(" AND (ISNULL(a.acc_num, 0) - ISNULL(a.dec_num, 0)) >= @scoreNum1");
            }
            if (conditions.ContainsKey("scoreNum2") && !string.IsNullOrEmpty(conditions["scoreNum2"].ToObject<string>()) && conditions["scoreNum2"].ToObject<decimal?>().HasValue)
            {
                whereCondition3.Append(" AND (ISNULL(a.acc_num, 0) - ISNULL(a.dec_num, 0)) <= @scoreNum2");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                whereCondition3.Append(" AND a.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                whereCondition3.Append(" AND  a.card_status like @card_status");
            }

            // Scope rules apply to every operator id except "1001". Here b is the member's home
            // branch, so isviponly is read from that branch rather than from where points were
            // earned.
            if (currentOperId != "1001")
            {
                var branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    //销售员会员查询，按照选择的销售员来检索
                    whereCondition3.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {
                    //--按区域设置的会员卡类型来控制查询范围
                    //判断是否启用区域会员独立管理功能：使用会员卡类型进行区分
                    string vipCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Head office with area login: a card-type list takes priority. Otherwise,
                    // when vip_manage_by_area reads "1", members whose home branch starts with a
                    // granted branch are kept, and an empty branchNos adds 1=2 so no rows return.
                    // Head office without area login gets no scope filter.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        //按区域独立分货，区域登陆查看所有门店
                        if (!string.IsNullOrEmpty(vipCardType))
                        {
                            whereCondition3.Append(" and a.card_type in (" + vipCardType + ") ");
                        }
                        else
                        {
                            bool vipManageByArea = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true) == "1";
                            if (vipManageByArea)//如果区域会员是独立管理则按照当前登陆区域查找
                            {
                                if (!string.IsNullOrEmpty(branchNos)) whereCondition3.Append(" AND left(b.branch_no,4) IN(" + branchNos + ")");
                                else whereCondition3.Append(" AND 1=2");
                            }
                        }
                    }//门店通用登陆，或者（支持总部）区域本部登陆查看门店会员
                    else if (currentBranchNo != "0000")
                    {
                        //判断是否启用区域会员独立管理功能：使用会员卡类型进行区分
                        if (!string.IsNullOrEmpty(vipCardType))
                        {
                            whereCondition3.Append(" and a.card_type in (" + vipCardType + ") ");
                        }
                        else
                        {
                            // Trade type "1" keeps members whose home branch, cut to four
                            // characters, is under the branch_header equal to branchNos, or is
                            // that trade-type-1 branch; IsVipOnly "0" also keeps members of
                            // non-exclusive branches. IsVipOnly must be present here, as it is
                            // indexed without a key check.
                            if (currentBranchTradeType == "1")
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    //查询全部
                                    whereCondition3.Append(" AND ( b.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNos + " or (trade_type = '1' and branch_no =" + branchNos + ") ) )");
                                }
                                else
                                {
                                    //区域下设置专属会员的门店
                                    whereCondition3.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNos + " or (trade_type = '1' and branch_no =" + branchNos + ") )");
                                }
                            }
                            else
                            {
                                // IsVipOnly "0" keeps members of non-exclusive branches; any other
                                // value keeps members of exclusive branches whose branch_no is in
                                // branchNos.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    whereCondition3.Append(" AND b.isviponly='0'");
                                }
                                else
                                {
                                    whereCondition3.Append(" AND b.isviponly='1'");
                                    whereCondition3.Append(" AND a.branch_no IN(" + branchNos + ")");
                                }
                            }
                        }
                    }
                }
            }
            // actions1 to actions3 always produce a WHERE clause; actions4 is empty whenever
            // whereCondition3 is.
            string actions1 = whereCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereCondition.ToString()) : "";
            string actions2 = whereCondition1.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereCondition1.ToString()) : "";
            string actions3 = whereCondition2.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereCondition2.ToString()) : "";
            string actions4 = whereCondition3.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereCondition3.ToString()) : "";
            //格式化SQL语句
            string completeSql = string.Format(sql, actions1, actions2, actions3, actions4);
            return completeSql;
        }
        protected override string GetSumSqlString()
        {
            // Totals for the summary row; each sum at or below zero is shown as 0, so now_acc_num
            // totalling -5 displays 0.
            return @"case when SUM(acc_num)<=0 then 0 else SUM(acc_num) END AS acc_num, 
                    case when SUM(accXFJF)<=0 then 0 else SUM(accXFJF) END AS accXFJF, 
                    case when SUM(accJFJL)<=0 then 0 else SUM(accJFJL) END AS accJFJL, 
                    case when SUM(accQDJF)<=0 then 0 else SUM(accQDJF) END AS accQDJF, 
                    case when SUM(dec_num)<=0 then 0 else SUM(dec_num) END AS dec_num, 
                    case when SUM(now_acc_num)<=0 then 0 else SUM(now_acc_num) END AS now_acc_num, 
                    case when SUM(consum_amt)<=0 then 0 else SUM(consum_amt) END AS consum_amt";
        }

        /// <summary>
        /// Each parameter is added under the same check that emits its placeholder in GetSqlString.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Text filters bind the trimmed value plus %, a prefix match; card_type "1" binds
                // "1%", which also matches a card type such as "10".
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                SqlParameter param1 = new SqlParameter("@card_id", SqlDbType.VarChar, 20)
                {
                    Value = conditions["card_id"].ToObject<string>().Trim() + "%"
                };
                parameters.Add(param1);
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                SqlParameter param1 = new SqlParameter("@card_no", SqlDbType.VarChar, 20)
                {
                    Value = conditions["card_no"].ToObject<string>().Trim() + "%"
                };
                parameters.Add(param1);
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("scoreNum1") && !string.IsNullOrEmpty(conditions["scoreNum1"].ToObject<string>()) && conditions["scoreNum1"].ToObject<decimal?>().HasValue)
            {
                // The nullable check in the condition has already confirmed a value, so the bound
                // is read again here as a plain decimal.
                parameters.Add(new SqlParameter("@scoreNum1", conditions["scoreNum1"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("scoreNum2") && !string.IsNullOrEmpty(conditions["scoreNum2"].ToObject<string>()) && conditions["scoreNum2"].ToObject<decimal?>().HasValue)
            {
                parameters.Add(new SqlParameter("@scoreNum2", conditions["scoreNum2"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                SqlParameter param1 = new SqlParameter("@mobile", SqlDbType.VarChar, 20)
                {
                    Value = conditions["mobile"].ToObject<string>().Trim() + "%"
                };
                parameters.Add(param1);
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + "%"));
            }
            // @sale_id is bound whenever sale_flag is true; a missing or null sale_id becomes an
            // empty string.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToObject<string>() : "";
                parameters.Add(new SqlParameter("@sale_id", saleId ?? ""));
            }
            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // Members with the largest current balance come first.
            return "now_acc_num desc";
        }
    }
}
