/*
 * Builds the SQL and parameters for a flow listing of t_rm_vip_savelist entries with specsav_flag
 * 1, a non-zero consum_amt, oper_type 4 and db_flag 1. Each entry is joined to the branch where it
 * was made, to the member record and card type, and through flow_no to the payment flow, while
 * sub-selects fill in the issuing branch name, salesperson and operator names. GetSqlString adds
 * user filters and the operator's scope rules to a single WHERE string, and GetParams must declare
 * exactly the @ names that string uses. GetSumSqlString and GetDefaultSort supply the total
 * expressions and the newest-first order.
 */
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSpecSaveComsumRechargeFlowAppService : BaseReportAppService<RptSpecSaveComsumRechargeFlowDTO>
    {
        /// <summary>
        /// Card-type scope lookup, created in the constructor and consulted only for operators
        /// other than 1001.
        /// </summary>
        IVipSettingService _sysVipSet;

        public RptSpecSaveComsumRechargeFlowAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Returns the listing query; user filters use parameters, while the card-type list and
        /// granted branches from the scope lookups are written into the text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // bd is the branch where the entry was made and c is the member record, whose
            // branch_no is the issuing branch. The payment sub-query is left-joined on flow_no, so
            // an entry whose flow has two payment lines appears twice with the same consum_amt,
            // and one with no payment line keeps null pay_way and rate.
            var sql = @"SELECT 
                                branch_no = c.branch_no,--发卡分店编号
                                branch_name = (SELECT branch_name FROM t_bd_branch_info with(nolock) WHERE branch_no=c.branch_no),--发卡分店名称
                                a.card_id,
                                a.card_no,
                                c.vip_name,
                                card_type = d.[type_name],
                                a.branch_no AS oper_branch_no,--业务分店编号
                                bd.branch_name AS oper_branch_name,--业务分店名称
                                a.consum_amt,
                                pay_way =p.pay_name,
                                rate = p.coin_rate,
                                ISNULL(a.real_amt,0) AS real_amt,
                                sale_name=(SELECT TOP 1 sale_name FROM t_rm_saleman with(nolock) WHERE sale_id=a.item_no),
                                a.oper_des,
                                oper_name=(SELECT TOP 1 oper_name FROM t_sys_operator with(nolock) WHERE a.oper_id=oper_id),
                                a.ope_date,
                                a.flow_no,
                                a.memo
                            FROM t_rm_vip_savelist a with(nolock)
                            INNER JOIN t_bd_branch_info bd with(nolock) ON a.branch_no = bd.branch_no
                            INNER JOIN t_rm_vip_info c with(nolock) ON a.card_id=c.card_id
                            LEFT JOIN t_rm_vip_type d with(nolock) ON c.card_type=d.[type_id]
                            LEFT JOIN
                            (
	                            SELECT flow_no, pay_way, pay_name=(SELECT TOP 1 pay_name FROM t_bd_payment_info with(nolock) WHERE pay_way=t_rm_payflow.pay_way), coin_rate FROM t_rm_payflow
                            ) p ON p.flow_no = a.flow_no
                            {0}";
            // The fixed tests appended next mean whereSql is never empty.
            StringBuilder whereSql = new StringBuilder();
            whereSql.Append(" AND ISNULL(a.specsav_flag,'0')='1' AND ISNULL(a.consum_amt, 0) <> 0 AND oper_type='4' AND db_flag='1' ");
            //日期查询
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.ope_date <= @endDate ");
            }
            // Card and issuing-branch filters test the member row c, oper_branch_no tests the
            // entry's own branch, and all of them match by prefix because GetParams appends %.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND c.card_type LIKE @card_type");
            }
            //归属分店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND c.branch_no LIKE @branch_no");
            }
            //业务分店
            if (conditions.ContainsKey("oper_branch_no") && !string.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.branch_no LIKE @oper_branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.oper_id LIKE @oper_id");
            }
            // The sale_man key is matched against a.item_no under the name @sale_id; item_no is
            // also the column the sale_name sub-select looks up.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.item_no LIKE @sale_id");
            }
            if (currentOperId != "1001")
            {
                var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // sale_flag keeps only members whose sale_id equals @sale_flag_id and skips the
                // card-type and issuing-branch rules, but the entry-branch rule further down still
                // runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereSql.Append(" and( c.sale_id = @sale_flag_id ) ");
                }
                else
                {
                    string cardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch 0000 with area login: use the card types if any, otherwise require
                    // the issuing branch prefix to be in the grant list, with 1=2 for an empty
                    // list and no system-value check.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            whereSql.Append(" and c.card_type in (" + cardTypes + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranch))
                                whereSql.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                            else
                                whereSql.Append(" AND 1=2");//登录用户无任何管理权限，返回空
                        }
                    }
                    else
                    {
                        if (currentBranchNo != "0000")
                        {
                            if (!string.IsNullOrEmpty(cardTypes))
                            {
                                whereSql.Append(" and c.card_type in (" + cardTypes + ") ");
                            }
                            else
                            {
                                // isviponly is read from bd, the entry's branch, while the grant
                                // tests use the issuing branch; IsVipOnly is read without a
                                // ContainsKey test, so it must be present for this path.
                                if (currentBranchTradeType == "1")
                                {
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        whereSql.Append(" AND ( bd.isviponly='0' or left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                                    + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                    }
                                    else
                                    {
                                        whereSql.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                                    + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                    }
                                }
                                else
                                {
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        whereSql.Append(" AND bd.isviponly='0'");
                                    }
                                    else
                                    {
                                        whereSql.Append(" AND bd.isviponly='1'");
                                        whereSql.Append(" AND c.branch_no IN(" + grantBranch + ")");
                                    }
                                }
                            }
                        }
                    }
                }

                // A second rule for every non-0000 login and for 0000 with area login, applied
                // whatever sale_flag was, narrowing the entry's branch rather than the issuing
                // branch. When vip_otherbranch_qty is 0 the || stops early and IsVipOnly is not
                // read.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    //根据系统参数判断非会员发行分店是否可以查看非本店会员发卡分店的数据，本功能不考虑区域中心标志
                    if ((SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0") || (conditions["IsVipOnly"].ToObject<string>().Trim() == "1"))
                    {
                        //非会员发行分店是否可以查看其他分店会员发卡分店的数据
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // Trade type 1 admits branches headed by the granted branch and the
                            // granted trade-type-1 branch; other types need the first four
                            // characters of the entry branch in the list. An empty grant list adds
                            // 1=2 and returns nothing.
                            if (currentBranchTradeType == "1")
                            {
                                whereSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                                    + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                whereSql.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                        {
                            whereSql.Append(" AND 1=2");//登录用户无任何管理权限，返回空
                        }
                    }
                }
            }

            // whereSql always holds the fixed tests, so the query always gets a WHERE clause.
            var mainWhere = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";
            var sqlString = string.Format(sql, mainWhere);
            return sqlString;
        }

        /// <summary>
        /// Returns SUM expressions over the consum_amt and real_amt aliases of the listing query.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(consum_amt) AS consum_amt,SUM(real_amt) AS real_amt";
        }

        /// <summary>
        /// Declares a parameter for each @ name GetSqlString may use, with the same key and blank
        /// tests; the time argument is used only for the end date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> lstParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A null conversion binds a fixed early fallback so @beginDate still has a value.
                DateTime? bdt = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dtBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (bdt != null) dtBegin = (DateTime)bdt;
                lstParams.Add(new SqlParameter("@beginDate", dtBegin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? edt = conditions["endDate"].ToObject<DateTime?>();
                DateTime dtEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                // An end day of today or later becomes the supplied time when given; otherwise day
                // D runs to D 23:59:59. A null conversion binds a far-future fallback.
                if (edt != null)
                {
                    DateTime dt = (DateTime)edt;
                    if (DateTime.Compare(dt, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtEnd = time.Value;
                    }
                    else
                    {
                        dtEnd = ((DateTime)edt).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                lstParams.Add(new SqlParameter("@endDate", dtEnd));
            }

            // Prefix values: card_id 88 becomes 88% and matches 880 and 88123.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            //归属分店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //操作分店
            if (conditions.ContainsKey("oper_branch_no") && !string.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@oper_branch_no", conditions["oper_branch_no"].ToObject<string>().Trim() + "%"));
            }
            //收银员
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                lstParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            //营业员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Bound as @sale_id, the name the item_no filter uses.
                lstParams.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // sale_id is read only when the key exists; otherwise an empty string is bound.
                lstParams.Add(new SqlParameter("@sale_flag_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }
            return lstParams;
        }

        protected override string GetDefaultSort()
        {
            // Newest entries first, with card_id breaking ties.
            return "ope_date desc,card_id asc";
        }
    }
}
