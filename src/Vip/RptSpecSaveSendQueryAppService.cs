/*
 * Builds the SQL for a detail report listing t_rm_vip_specsav rows with the member, the save-list
 * record whose flow number they carry, that record's branch, the card type name, the payment name
 * and the card status. GetSqlString returns one row per matching joined row with no grouping, and
 * adds optional condition filters and operator branch scope on the save-list alias d. GetParams
 * binds a parameter for each placeholder GetSqlString emits, using identical key tests.
 * GetSumSqlString totals the count columns, and GetDefaultSort orders by member and then operation
 * time.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSpecSaveSendQueryAppService : BaseReportAppService<RptSpecSaveSendQueryDTO>
    {
        /// <summary>
        /// Supplies cardTypes for the member scope of any operator other than "1001"; created in
        /// the constructor.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptSpecSaveSendQueryAppService() : base()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // valid_amt is acc_num less dec_num with a null dec_num read as 0, so acc_num 10 and
            // dec_num null give 10. CASE maps check_flag and card_status codes to labels, and
            // unlisted codes give ''. Inner joins drop rows lacking a member, a save-list record
            // or its branch; left joins keep rows whose card type or payment is missing, and a
            // flow with several payflow rows appears once per payflow row.
            string sqlString = @"SELECT 
                                card_type = e.[type_name],
	                            a.card_id,   
                                c.card_no,   
                                c.vip_name,
	                            a.acc_num, 
	                            a.real_num,    
	                            isnull(a.dec_num,0) as dec_num, 
	                            valid_amt = a.acc_num - isnull(a.dec_num,0),
	                            isnull(a.last_num,0) as last_num, 
	                            a.last_date, 
	                            check_flag=(case a.check_flag when 'C' then '类别' when 'B' then '品牌' when 'I' then '商品' when 'J' then '计次' else '' end),
	                            a.check_items,
	                            p.pay_name,
	                            d.ope_date,
	                            d.branch_no,
	                            bd.branch_name,
	                            card_status=(case c.card_status when '0' then '正常' when '2' then '挂失' when '3' then '作废' when '4' then '黑名单' when '5' then '无效' else '' end),
	                            c.mobile
                            FROM t_rm_vip_specsav a with(nolock)
                            inner join t_rm_vip_info c with(nolock) on a.card_id = c.card_id
                            inner join t_rm_vip_savelist d with(nolock) on a.savelist_flowno = d.flow_no
                            inner join t_bd_branch_info bd with(nolock) on d.branch_no = bd.branch_no
                            left join t_rm_vip_type e with(nolock) on e.[type_id] = c.card_type
                            left join (
	                            SELECT flow_no, pay_way, pay_name=(SELECT TOP 1 pay_name FROM t_bd_payment_info with(nolock) WHERE pay_way=t_rm_payflow.pay_way) FROM t_rm_payflow
                            ) p on p.flow_no = a.savelist_flowno
                            {0}";

            StringBuilder whereString = new StringBuilder();

            // Fixed filters on the save-list record and the balance row; since the where text is
            // never empty, WHERE 1=1 is always written and every later fragment begins with AND.
            whereString.Append(@" AND d.oper_type = '4' and a.value_type='1' and d.specsav_flag = '2' ");//卡类、柜位券指定圈存的计次记录是“1”，其他指定圈索的计次是“2”
            #region 查询条件

            //开始结束时间
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Dates filter d.ope_date, the save-list record's time, and pair with @beginDate
                // and @endDate from GetParams under the same key test.
                whereString.Append(@" AND d.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereString.Append(@" AND d.ope_date <= @endDate ");
            }
            //会员号
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams appends %, so each LIKE here is a prefix match: 0012 matches 0012 and
                // 00125.
                whereString.Append(@" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                whereString.Append(@" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                whereString.Append(@" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereString.Append(@" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_branch_no") && !String.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                // oper_branch_no and oper_id filter the save-list record d, while branch_no above
                // filters the member's registration branch on c.
                whereString.Append(@" AND d.branch_no LIKE @oper_branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereString.Append(@" AND d.oper_id LIKE @oper_id");
            }
            //导购员工号
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The sale_man condition binds as @sale_id against d.item_no and is separate from
                // the sale_id condition used for @sale_flag_id.
                whereString.Append(@" AND d.item_no LIKE @sale_id");
            }

            #endregion

            // Operator "1001" skips all card-type and branch scope; any other operator passes
            // through the member scope and then the operation-branch scope.
            if (currentOperId != "1001")
            {

                // topBranch is spliced into the text, inside IN (...) or after =, so its form must
                // suit both; an empty value leads to AND 1=2 and no rows.
                var topBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                //销售人员角度 
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
                {
                    // sale_flag true replaces the member scope with c.sale_id equal to
                    // @sale_flag_id; the operation-branch scope below still applies.
                    whereString.Append(" and( c.sale_id = @sale_flag_id ) ");
                }
                else
                {
                    var cardTypes = this._sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Area login at branch 0000: card types if any, else the member branch's first
                    // four characters in topBranch, else no rows. Branch 0000 without area login
                    // adds no member scope.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {

                        if (!String.IsNullOrEmpty(cardTypes))
                        {
                            whereString.Append(" and c.card_type in (" + cardTypes + ") ");
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(topBranch))
                            {
                                whereString.Append(" AND left(c.branch_no,4) IN(" + topBranch + ")");
                            }
                            else
                            {
                                whereString.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!String.IsNullOrEmpty(cardTypes))
                        {
                            whereString.Append(" and c.card_type in (" + cardTypes + ") ");
                        }
                        else
                        {
                            // Trade type "1" admits members whose branch prefix is among branches
                            // headed by topBranch, or topBranch itself with trade type '1';
                            // IsVipOnly "0" also admits anyone at an operation branch with
                            // isviponly '0'.
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly must be present in conditions, since the indexer
                                // throws KeyNotFoundException for a missing key.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    whereString.Append(" AND ( bd.isviponly='0' or left(c.branch_no,4)" + " IN( select branch_no from t_bd_branch_info where branch_header = " + topBranch + " or (trade_type = '1' and branch_no =" + topBranch + ") ) )");
                                }
                                else
                                {
                                    whereString.Append(" AND left(c.branch_no,4)" + " IN( select branch_no from t_bd_branch_info where branch_header = " + topBranch + " or (trade_type = '1' and branch_no =" + topBranch + ") )");
                                }
                            }
                            else
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    whereString.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    // Here the member's full branch_no, not its four-character
                                    // prefix, must be in topBranch, and the operation branch must
                                    // have isviponly '1'.
                                    whereString.Append(" AND bd.isviponly='1'");
                                    whereString.Append(" AND c.branch_no IN(" + topBranch + ")");
                                }
                            }
                        }
                    }
                }

                // Skipped only for branch 0000 without area login. When vip_otherbranch_qty is "0"
                // or IsVipOnly is "1", d.branch_no is limited by its first four characters, so
                // 000105 is compared as 0001.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!String.IsNullOrEmpty(topBranch))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                whereString.Append(" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + topBranch + " or (trade_type = '1' and branch_no =" + topBranch + ") )");
                            }
                            else
                            {
                                whereString.Append(" AND left(d.branch_no,4) IN(" + topBranch + ")");
                            }
                        }
                        else
                        {
                            whereString.Append(" AND 1=2");
                        }
                    }
                }
            }


            // String.Format places the WHERE text at {0}, after the last left join.
            string whereSqlSting = whereString.Length > 0 ? $" WHERE 1=1 {whereString.ToString()}" : "";
            string resultSqlString = String.Format(sqlString, whereSqlSting);
            return resultSqlString;
        }

        protected override string GetSumSqlString()
        {
            // Each alias matches a SELECT column; dec_num and last_num are already isnull'd to 0
            // per row, so every row adds a number to their totals.
            return @"SUM(acc_num) AS acc_num,
                    SUM(real_num) AS real_num,
                    SUM(dec_num) AS dec_num,
                    SUM(valid_amt) AS valid_amt,
                    SUM(last_num) AS last_num";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            //开始结束时间
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A null conversion leaves a far-past start, so the lower bound does not exclude
                // any record.
                DateTime? _bd = conditions["beginDate"].ToObject<DateTime?>();
                DateTime t_bd = new DateTime(1900, 1, 1, 0, 0, 0);
                if (_bd != null)
                    t_bd = _bd.Value;
                parameters.Add(new SqlParameter("@beginDate", t_bd));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? end_bd = conditions["endDate"].ToObject<DateTime?>();
                DateTime t_end_bd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (end_bd != null)
                {
                    // An end day of today or later uses the supplied time when there is one; any
                    // other end day becomes its last second, so a past day at 00:00 ends at
                    // 23:59:59. A null conversion leaves a far-future bound.
                    if (DateTime.Compare(end_bd.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        t_end_bd = time.Value;
                    }
                    else
                    {
                        t_end_bd = end_bd.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", t_end_bd));
            }

            //会员号
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {

                // Trimmed input plus % for the prefix LIKE on c.card_id.
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            //会员卡号
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            //卡类型
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            //注册店
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //消费网点
            if (conditions.ContainsKey("oper_branch_no") && !String.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_branch_no", conditions["oper_branch_no"].ToObject<string>().Trim() + "%"));
            }

            //操作员
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            //导购员工号
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            //销售人员角度
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
            {
                // Read from the separate sale_id condition; absent or null gives '', which then
                // matches only members whose sale_id is ''.
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"]?.ToString() ?? "" : "";
                parameters.Add(new SqlParameter("@sale_flag_id", saleId));
            }

            return parameters;
        }

        protected override string GetDefaultSort()//返回排序的字段和显示的字段保持一致
        {
            // ope_date here is the raw d.ope_date datetime, so each member's rows run from
            // earliest to latest operation.
            return "card_id ASC,ope_date ASC";
        }
    }

}
