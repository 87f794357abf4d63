/*
 * Builds the SQL, parameters, totals and default order for a report that sums points-for-gift
 * redemptions per member card, item and payment name. GetSqlString returns a two-branch UNION over
 * t_rm_vip_good_flow. Rows whose memo lacks the marker text take their name from t_bd_item_info,
 * and rows whose memo contains it take it from t_rm_giftcert_baseinfo. One shared WHERE clause
 * feeds both branches; it is built from the optional filters and the operator's branch scope.
 * GetParams binds a parameter for each placeholder that clause uses, under the same key checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain;
using System.Data;
using System.Runtime.Remoting.Messaging;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 积分换礼统计
    /// </summary>
    public class RptScoreGiftSumAppService : BaseReportAppService<RptScoreGiftSumDTO>
    {
        /// <summary>
        /// Created per instance and consulted once per GetSqlString call; a non-empty answer from
        /// IsVipManageByAreaActive becomes the list inside a d.card_type IN (...) filter.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptScoreGiftSumAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} takes the shared WHERE clause, and {1} and {2} append the memo split for the
            // item branch and the gift-certificate branch. The pay flow and payment joins are LEFT
            // JOINs, so a redemption with no matching payment row still appears, with a NULL
            // pay_type. Grouping by pay_name gives one card and item a separate row per payment
            // name.
            string sql = @"
SELECT  a.card_id ,
        d.card_no ,
        a.item_no ,
        b.item_name ,
        dbo.fn_get_card_type_name(d.card_type) AS type_name ,
        SUM(ISNULL(a.vip_num, 0)) AS vip_num ,
        SUM(ISNULL(a.item_num, 0)) AS item_num,d.vip_name,d.mobile,
        SUM(ISNULL(a.vip_cash, 0)) AS vip_cash,
        pay.pay_name AS pay_type  
FROM t_rm_vip_good_flow a
	INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
	INNER JOIN t_rm_vip_info d ON a.card_id = d.card_id
	INNER JOIN t_bd_branch_info bd ON a.branch_no = bd.branch_no
	LEFT JOIN t_rm_payflow p ON p.flow_id = a.flow_id AND p.flow_no = a.sheet_no
	LEFT JOIN t_bd_payment_info pay	ON p.pay_way = pay.pay_way AND pay.pay_flag = '0'
{0}{1}
GROUP BY a.card_id ,
        d.card_no ,
        a.item_no ,
        b.item_name ,
        d.card_type,d.vip_name,d.mobile,
        pay.pay_name  
 UNION 
 SELECT  a.card_id ,
        d.card_no ,
        a.item_no ,
        b.memo AS item_name ,
        dbo.fn_get_card_type_name(d.card_type) AS type_name ,
        SUM(ISNULL(a.vip_num, 0)) AS vip_num ,
        SUM(ISNULL(a.item_num, 0)) AS item_num,d.vip_name,d.mobile,
        SUM(ISNULL(a.vip_cash, 0)) AS vip_cash,
        pay.pay_name AS pay_type  
FROM t_rm_vip_good_flow a
	INNER JOIN t_rm_giftcert_baseinfo b ON a.item_no = b.cert_code
	INNER JOIN t_rm_vip_info d ON a.card_id = d.card_id
	INNER JOIN t_bd_branch_info bd ON a.branch_no = bd.branch_no
	LEFT JOIN t_rm_payflow p ON p.flow_id = a.flow_id AND p.flow_no = a.sheet_no
	LEFT JOIN t_bd_payment_info pay	ON p.pay_way = pay.pay_way AND pay.pay_flag = '0'
{0}{2}
GROUP BY a.card_id ,
        d.card_no ,
        a.item_no ,
        b.memo ,
        d.card_type,d.vip_name,d.mobile,
        pay.pay_name 
";
            StringBuilder whereCondition = new StringBuilder();
            StringBuilder whereCondition1 = new StringBuilder();
            StringBuilder whereCondition2 = new StringBuilder();
            // A constant first term keeps whereCondition non-empty, so the WHERE form is always
            // chosen before formatting and every later term can start with AND.
            whereCondition.Append(" AND 1=1 ");
            // The memo split sends each flow row to exactly one UNION branch when memo has a
            // value; a NULL memo satisfies neither LIKE nor NOT LIKE, so such rows appear in
            // neither branch.
            whereCondition1.Append(" AND a.memo not like '%(兑换礼券)%' ");
            whereCondition2.Append(" AND a.memo like '%(兑换礼券)%' ");
            // Each filter is added only when its key exists and its trimmed text is non-empty;
            // GetParams repeats these checks, so a placeholder and its parameter are added
            // together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND d.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                whereCondition.Append(" AND  d.card_status like @card_status");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // The subquery looks at the flow row's own branch and keeps the row only when that
                // branch's class number starts with the given prefix.
                whereCondition.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno )");
            }
            // Branch scope is applied for every operator id except "1001", which gets no scope
            // terms.
            if (currentOperId != "1001")
            {
                var branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // A true sale_flag replaces all the area and branch member rules in the else block
                // with a sale_id match; the transaction-branch restriction further down can still
                // apply.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    //销售员会员查询，按照选择的销售员来检索
                    whereCondition.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    //--按区域设置的会员卡类型来控制查询范围
                    //判断是否启用区域会员独立管理功能：使用会员卡类型进行区分
                    string vipCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Head office code "0000" with area login: a card-type list takes priority.
                    // Otherwise, when vip_manage_by_area reads "1", members are kept by the first
                    // four characters of their home branch, and an empty branchNos adds 1=2 so
                    // nothing returns. Head office without area login matches neither branch and
                    // gets no member restriction here.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        //按区域独立分货，区域登陆查看所有门店
                        if (!string.IsNullOrEmpty(vipCardType))
                        {
                            whereCondition.Append(" and d.card_type in (" + vipCardType + ") ");
                        }
                        else
                        {
                            bool vipManageByArea = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true) == "1";
                            if (vipManageByArea)//如果区域会员是独立管理则按照当前登陆区域查找
                            {
                                if (!string.IsNullOrEmpty(branchNos)) whereCondition.Append(" AND left(d.branch_no,4) IN(" + branchNos + ")");
                                else whereCondition.Append(" AND 1=2");
                            }
                        }
                    }//门店通用登陆，或者（支持总部）区域本部登陆查看门店会员
                    else if (currentBranchNo != "0000")
                    {
                        //判断是否启用区域会员独立管理功能：使用会员卡类型进行区分
                        if (!string.IsNullOrEmpty(vipCardType))
                        {
                            whereCondition.Append(" and d.card_type in (" + vipCardType + ") ");
                        }
                        else
                        {
                            // Trade type "1": members whose home branch is under the branch_header
                            // equal to branchNos, or is that trade-type-1 branch itself, are kept.
                            // IsVipOnly "0" also admits flows at any non-exclusive branch.
                            // IsVipOnly is indexed without a key check, so it must be present on
                            // this path.
                            if (currentBranchTradeType == "1")
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    //查询全部
                                    whereCondition.Append(" AND ( bd.isviponly='0' or d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchNos + " or (trade_type = '1' and branch_no =" + branchNos + ") ) )");
                                }
                                else
                                {
                                    //区域下设置专属会员的门店
                                    whereCondition.Append(" AND d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + branchNos + " or (trade_type = '1' and branch_no =" + branchNos + ") )");
                                }
                            }
                            else
                            {
                                // bd is the branch where the redemption happened. IsVipOnly "0"
                                // keeps flows at non-exclusive branches; any other value keeps
                                // flows at exclusive branches by members whose home branch is in
                                // branchNos.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    whereCondition.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    whereCondition.Append(" AND bd.isviponly='1'");
                                    whereCondition.Append(" AND d.branch_no IN(" + branchNos + ")");
                                }
                            }
                        }
                    }
                }
                // The first half excludes only a "0000" login without area login. The second half
                // holds when vip_otherbranch_qty reads "0" or IsVipOnly is "1"; when the setting
                // is "0", IsVipOnly is not read. This limits the branch where the flow happened,
                // by its first four characters, on top of the member rules above.
                if ((currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin)) && (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1"))
                {
                    if (!string.IsNullOrEmpty(branchNos))
                    {
                        //当前登录的是区域总部
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A branch header keeps flows at branches under it or at the
                            // trade-type-1 branch.
                            whereCondition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNos + " or (trade_type = '1' and branch_no =" + branchNos + ") )");

                        }
                        else
                        {
                            //branchNos 当前登录门店代码
                            whereCondition.Append(" AND left(a.branch_no,4) IN(" + branchNos + ")");
                        }
                    }
                    else
                    {
                        // With no granted branches, 1=2 makes the query return no rows instead of
                        // leaving the scope open.
                        whereCondition.Append(" AND 1=2");
                    }
                }
            }
            // The same WHERE text fills {0} in both UNION branches, and {1} and {2} add the memo
            // split after it.
            string actions1 = whereCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereCondition.ToString()) : "";
            //格式化SQL语句
            string completeSql = string.Format(sql, actions1, whereCondition1.ToString(), whereCondition2.ToString());
            return completeSql;
        }
        protected override string GetSumSqlString()
        {
            // Aggregate list for the totals row: only item_num and vip_num are summed.
            return "SUM(item_num) AS item_num,SUM(vip_num) AS vip_num";
        }

        /// <summary>
        /// Builds the parameters for the placeholders GetSqlString emits; time, when given, becomes
        /// the end bound for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();
            DateTime? beginDate;
            // The converted begin date is bound with its time part as given; the fixed earliest
            // value is used only when conversion yields null.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime startTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) startTime = beginDate.Value;
                parameters.Add(new SqlParameter("@beginDate", startTime));
            }

            DateTime endTime;
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // beginDate is reused here to hold the converted end date.
                beginDate = conditions["endDate"].ToObject<DateTime?>();
                endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    // An end date of today or later with time supplied is replaced by time. An
                    // earlier date gets 23:59:59 added, so a midnight date covers its whole day
                    // under <= @endDate. A date that already carries 10:00 would end at 09:59:59
                    // the next day.
                    if (System.DateTime.Compare(beginDate.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = (beginDate.Value).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes each LIKE a prefix match; for example branch_no "01" binds
                // "01%".
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // card_id, card_no and mobile are bound as VarChar with size 20, holding the
                // trimmed text plus the % suffix.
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

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // @sale_id is bound whenever sale_flag is true; a missing or null sale_id binds an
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
            // Default order is card_id, then card_no.
            return "card_id asc,card_no asc";
        }
    }
}
