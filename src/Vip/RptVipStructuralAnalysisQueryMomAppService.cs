/*
 * Builds the SQL text and its parameters for a report of expectant mothers, listing each card's
 * member, card type, branch, mother name, due date and a pregnancy-week figure derived from the
 * due date. GetSqlString fills the {0} slot of a query that already has a WHERE clause. It adds
 * AND-prefixed filters for week range, branch prefix, salesperson and operator scope, and
 * GetParams adds the matching @ values under the same tests. Scope follows card types from the VIP
 * settings service, the granted branch list and the vip_otherbranch_qty system value.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员妈妈结构分析查询
    /// </summary>
    public class RptVipStructuralAnalysisQueryMomAppService : BaseReportAppService<RptVipStructuralAnalysisQueryMomDTO>
    {
        #region IOC注入
        //会员门店授权
        private IVipSettingService _sysVipSet;
        #endregion 

        #region 构造函数
        /// <summary>
        /// The settings service is created here and used only to look up the card types that can
        /// replace branch scoping.
        /// </summary>
        public RptVipStructuralAnalysisQueryMomAppService()
            : base()
        {
            this._sysVipSet = new VipSettingService();
        }
        #endregion 

        #region 重写父类抽象方法
        /// <summary>
        /// 获取SQL语句
        /// </summary>
        protected override string GetSqlString(Dictionary<String, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // pre_birthdate_age is 280 minus the days from today to the due date, divided by 7.
            // Both operands are int, so the division truncates and CEILING leaves the value
            // unchanged. A due date 70 days away gives (280-70)/7 = 30. A date 14 days past gives
            // 294/7 = 42 and is kept, while 21 days past gives 301/7 = 43 and is dropped by the
            // <=42 filter. Style 121 with varchar(10) yields yyyy-mm-dd text for the string DTO
            // field.
            string strSql = @"select a.card_id,b.vip_name,c.[type_name],b.branch_no,d.branch_name,a.mother_name,convert(varchar(10),a.pre_birthdate,121) as pre_birthdate,CEILING((280-DATEDIFF(day, GETDATE(), a.pre_birthdate))/7) as pre_birthdate_age
                        from t_rm_vip_info_spec_mombaby a
                        inner join t_rm_vip_info b on a.card_id=b.card_id 
                        inner join t_rm_vip_type c on b.card_type=c.type_id
                        inner join t_bd_branch_info d on b.branch_no=d.branch_no
                        where a.pre_birthdate!='' and a.pre_birthdate is not null and CEILING((280-DATEDIFF(day, GETDATE(), a.pre_birthdate))/7)<=42
                        {0}";

            // Nothing is appended unconditionally, so strWhere can stay empty. Each entry starts
            // with AND so it can follow the existing WHERE.
            StringBuilder strWhere = new StringBuilder();
            //妈妈月龄起始值
            if (conditions.ContainsKey("divMomStartDate") && !string.IsNullOrEmpty(conditions["divMomStartDate"].ToObject<string>().Trim()))
            {
                // 0 or blank leaves the lower week bound off; 20 keeps rows whose computed week is
                // 20 or more. The expression is repeated in the filter because a SELECT alias
                // cannot be referenced in WHERE.
                var divMomStartDate= conditions["divMomStartDate"].ToObject<float>();
                if (divMomStartDate!=0)
                {
                    strWhere.Append(" AND CEILING((280-DATEDIFF(day, GETDATE(), a.pre_birthdate))/7)>= @beginDate ");
                }
            }
            //妈妈月龄结束值
            if (conditions.ContainsKey("divMomEndDate") && !string.IsNullOrEmpty(conditions["divMomEndDate"].ToObject<string>().Trim()))
            {
                var divMomEndDate= conditions["divMomEndDate"].ToObject<float>();
                if (divMomEndDate!=0)
                {
                    strWhere.Append(" AND CEILING((280-DATEDIFF(day, GETDATE(), a.pre_birthdate))/7) <= @endDate ");
                }
            }
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This is a prefix match on the member card's branch, because GetParams appends %
                // to the trimmed input.
                strWhere.Append(" AND b.branch_no LIKE @branch_no");
            }
            //操作员权限
            if (currentOperId != "1001")
            {
                // Every operator id except 1001 is scoped. operBranch is spliced into the IN(...)
                // lists and subqueries below as raw SQL text.
                var operBranch = GetGrantBranch(currentOperId, currentBranchNo,isAreaLogin,currentAreaNo, false);
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // sale_flag limits rows to cards with the given sale_id and skips the
                    // card-type and branch checks of the else branch. The vip_otherbranch_qty
                    // block below still runs.
                    strWhere.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty cardTypes list restricts rows by b.card_type in place of the
                    // branch checks.
                    var cardTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId,currentBranchNo,isAreaLogin,currentAreaNo);
                    //以地区账号登录
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            strWhere.Append(" and b.card_type in (" + cardTypes + ") ");
                        }
                        else
                        {
                            // With no card types and no granted branches, 1=2 returns no rows.
                            if (!string.IsNullOrEmpty(operBranch))
                                strWhere.Append(" AND left(b.branch_no,4) IN(" + operBranch + ")");
                            else
                                strWhere.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(cardTypes))
                        {
                            strWhere.Append(" and b.card_type in (" + cardTypes + ") ");
                        }
                        else
                        {
                            //区域门店
                            if (currentBranchTradeType == "1")
                            {
                                // IsVipOnly must be present in conditions here, because it is read
                                // without ContainsKey. "0" also admits cards of isviponly='0'
                                // branches. Other values keep only branches headed by operBranch,
                                // or operBranch itself with trade_type '1'.
                                if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                {
                                    strWhere.Append(" AND ( d.isviponly='0' or left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + operBranch + " or (trade_type = '1' and branch_no =" + operBranch + ") ) )");
                                }
                                else
                                {
                                    strWhere.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + operBranch + " or (trade_type = '1' and branch_no =" + operBranch + ") )");
                                }
                            }
                            else//普通门店
                            {
                                if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                {
                                    strWhere.Append(" AND d.isviponly='0'");
                                }
                                else
                                {
                                    // An IsVipOnly value other than "0" limits rows to
                                    // isviponly='1' branches within the granted list.
                                    strWhere.Append(" AND d.isviponly='1'");
                                    strWhere.Append(" AND b.branch_no IN(" + operBranch + ")");
                                }
                            }
                        }
                    }
                }

                // This restriction is ANDed with the earlier scope filters. It runs for any branch
                // other than 0000, and for 0000 only under area login.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // It applies when vip_otherbranch_qty is "0" or IsVipOnly is "1"; otherwise
                    // this block adds nothing.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<String>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(operBranch))
                        {
                            // 区域控制
                            if (IsBranchHeader(currentBranchNo))
                            {
                                // For a header branch, the first four characters of a.branch_no
                                // must name a branch headed by operBranch, or operBranch itself
                                // with trade_type '1'. For other branches those characters are
                                // matched against the granted list.
                                strWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + operBranch + " or (trade_type = '1' and branch_no =" + operBranch + ") )");
                            }
                            else
                            {
                                strWhere.Append(" AND left(a.branch_no,4) IN(" + operBranch + ")");
                            }
                        }
                        else
                        {
                            // With no granted branches, 1=2 returns no rows.
                            strWhere.Append(" AND 1=2");
                        }
                    }
                }
            }
            // Surrounding spaces keep the appended filters apart from the fixed WHERE text. An
            // empty builder leaves the slot empty.
            var strHaving = strWhere.Length > 0 ? string.Format(" {0} ", strWhere.ToString()) : "";
            //生成指令
            strSql = string.Format(strSql, strHaving);
            return strSql;
        }

        /// <summary>
        /// 获取SQL统计语句
        /// </summary>
        protected override string GetSumSqlString()
        {
            // This report supplies no summary SQL.
            return "";
        }


        /// <summary>
        /// 获取参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<String, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            // beginDate, endDate and branch_no are added under the same tests that made
            // GetSqlString emit their placeholders.
            List<SqlParameter> sqlParameterList = new List<SqlParameter>();
            //妈妈月龄开始值
            if (conditions.ContainsKey("divMomStartDate") && !string.IsNullOrEmpty(conditions["divMomStartDate"].ToObject<string>().Trim()))
            {
                var divMomStartDate= conditions["divMomStartDate"].ToObject<float>();
                if (divMomStartDate!=0)
                {
                    // The bound is passed as a float, so 20 becomes 20.0 and is compared against
                    // the integer week value.
                    sqlParameterList.Add(new SqlParameter("@beginDate", conditions["divMomStartDate"].ToObject<float>()));
                }
            }
            //妈妈月龄结束值
            if (conditions.ContainsKey("divMomEndDate") && !string.IsNullOrEmpty(conditions["divMomEndDate"].ToObject<string>().Trim()))
            {
                var divMomEndDate= conditions["divMomEndDate"].ToObject<float>();
                if (divMomEndDate!=0)
                {
                    sqlParameterList.Add(new SqlParameter("@endDate", conditions["divMomEndDate"].ToObject<float>()));
                }
            }
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE into a prefix match.
                sqlParameterList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //业务员
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // This parameter is added whenever sale_flag is true, whatever the operator id. A
                // missing or null sale_id becomes an empty string.
                string sale_id = conditions.ContainsKey("sale_id") ? (conditions["sale_id"].ToObject<string>() ?? "") : "";
                sqlParameterList.Add(new SqlParameter("@sale_id", sale_id));
            }
            return sqlParameterList;
        }

        ///<summary>
        ///默认排序字段
        ///</summary>
        protected override string GetDefaultSort()
        {
            // Rows sort by card_id, then by vip_name.
            return "card_id,vip_name";
        }
        #endregion
    }
}
