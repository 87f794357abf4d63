/*
 * Builds the SQL for a report that totals consum_amt and real_amt of member save-list records, one
 * row per operation branch and per calendar day. GetSqlString assembles the grouped SELECT and a
 * WHERE clause from the caller's conditions plus the operator's branch scope. GetParams must bind
 * a SqlParameter for every placeholder GetSqlString emits, so both methods test each condition key
 * in the same way. GetSumSqlString gives the totals over the result's aliases, and GetDefaultSort
 * orders by branch and day; the only shared state is the settings service created in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSpecSaveComsumRechargeSummaryAppService : BaseReportAppService<RptSpecSaveComsumRechargeSummaryDTO>
    {
        /// <summary>
        /// Asked for the card types that limit member scope for any operator other than "1001";
        /// created once in the constructor.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptSpecSaveComsumRechargeSummaryAppService() : base()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 生成sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // convert with style 120 into char(10) keeps only the yyyy-mm-dd part of ope_date, and
            // the same expression in GROUP BY merges every record of one branch on one day. The
            // three tables are listed with commas and joined by conditions in the WHERE text put
            // at {0}. isnull turns an all-null sum into 0.
            string sqlString = @"SELECT 
                                a.branch_no,
                                bd.branch_name,
                                convert(char(10),a.ope_date,120) as ope_date,
                                isnull(sum(a.consum_amt),0)  as consum_amt,
                                isnull(sum(a.real_amt),0) as real_amt      
                            FROM  t_rm_vip_savelist a with(nolock),t_bd_branch_info bd with(nolock),t_rm_vip_info c with(nolock)
                            {0}
                            group by a.branch_no,bd.branch_name,convert(char(10),a.ope_date,120)";
            StringBuilder whereString = new StringBuilder();


            // Fixed filters: the join conditions for the comma-listed tables, oper_type '4', and
            // specsav_flag '1', where isnull counts a null flag as '0' so such records drop out.
            // Each fragment starts with AND because the final WHERE opens with 1=1.
            whereString.Append(@" AND a.card_id = c.card_id AND a.branch_no = bd.branch_no AND a.oper_type = '4' AND db_flag='1' and isnull(a.specsav_flag,'0')='1'");
            #region 查询条件

            //开始结束时间
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // An optional filter is added only when its key exists and its trimmed value is
                // not empty; GetParams uses the same test, so placeholder and parameter appear
                // together. An emitted placeholder without its parameter makes SQL Server reject
                // the query.
                whereString.Append(@" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereString.Append(@" AND a.ope_date <= @endDate ");
            }
            //会员号
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams ends the value with %, so LIKE acts as a prefix match: input 0012
                // matches 0012 and 00125.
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
                // branch_no filters the member's registration branch on c, while oper_branch_no
                // below filters the branch where the record was made, on a.
                whereString.Append(@" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_branch_no") && !String.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                whereString.Append(@" AND a.branch_no LIKE @oper_branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !String.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                whereString.Append(@" AND a.oper_id LIKE @oper_id");
            }
            //导购员工号
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The sale_man condition is bound as @sale_id and compared with a.item_no; it is
                // separate from the sale_id condition, which feeds @sale_flag_id.
                whereString.Append(@" AND a.item_no LIKE @sale_id");
            }

            #endregion

            // Operator "1001" gets none of the card-type or branch scope below; every other
            // operator passes through the member scope and then the operation-branch scope.
            if (currentOperId!= "1001")
            {
               
                // topBranch and cardTypes are spliced into the SQL text as returned, inside IN
                // (...) or after =, so their form must fit those places; an empty topBranch leads
                // to AND 1=2, which returns no rows.
                var topBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                //销售人员角度 
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
                {
                    // With sale_flag true, the member scope is replaced by c.sale_id equal to
                    // @sale_flag_id; the operation-branch scope further down still applies.
                    whereString.Append(" and( c.sale_id = @sale_flag_id ) ");
                }
                else
                {
                    var cardTypes = this._sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // An area login at branch 0000 limits members by card type when cardTypes is
                    // set, else by the first four characters of the member's branch, else to
                    // nothing. Branch 0000 without area login gets no member scope at all.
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
                            // For trade type "1", allowed members have a branch prefix in the
                            // subquery of branches whose header is topBranch, or topBranch itself
                            // when its trade type is '1'; IsVipOnly "0" also admits any member
                            // when the operation branch has isviponly '0'.
                            if (currentBranchTradeType == "1")
                            {
                                // conditions must contain IsVipOnly here: the Dictionary indexer
                                // throws KeyNotFoundException when the key is missing.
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
                                    // Other trade types with IsVipOnly not "0" need an operation
                                    // branch with isviponly '1' and a member whose full branch_no,
                                    // not a prefix, is in topBranch.
                                    whereString.Append(" AND bd.isviponly='1'");
                                    whereString.Append(" AND c.branch_no IN(" + topBranch + ")");
                                }
                            }
                        }
                    }
                }

                // Operation-branch scope runs in every case except branch 0000 without area login.
                // It applies when vip_otherbranch_qty is "0" or IsVipOnly is "1", and compares the
                // first four characters of a.branch_no, so 000105 is checked as 0001.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!String.IsNullOrEmpty(topBranch))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                whereString.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + topBranch + " or (trade_type = '1' and branch_no =" + topBranch + ") )");
                            }
                            else
                            {
                                whereString.Append(" AND left(a.branch_no,4) IN(" + topBranch + ")");
                            }
                        }
                        else
                        {
                            whereString.Append(" AND 1=2");
                        }
                    }
                }
            }


            // whereString always holds the fixed filters, so WHERE 1=1 is always written and each
            // AND fragment attaches to it; String.Format then fills {0} in the template.
            string whereSqlSting = whereString.Length > 0 ? $" WHERE 1=1 {whereString.ToString()}" : "";
            string resultSqlString = String.Format(sqlString, whereSqlSting);
            return resultSqlString;
        }

        /// <summary>
        /// 生成汇总的sql
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Sums the aliases consum_amt and real_amt of the grouped SELECT, so renaming either
            // column there needs the same change here.
            return "SUM(consum_amt) AS consum_amt,SUM(real_amt) AS real_amt";
        }

        /// <summary>
        /// 生成sql参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            //开始结束时间
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the token converts to null, the bound falls back to a far-past date and the
                // range has no real start.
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
                    // If the end day is today or later and a time is given, that time is the
                    // bound; otherwise the end day is stretched to its last second, so a past end
                    // day at 00:00 becomes 23:59:59 of that day. A null conversion leaves a
                    // far-future bound.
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

                // Trimmed value plus %, matching the LIKE placeholder as a prefix search.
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
                // @sale_flag_id comes from the separate sale_id condition, or an empty string when
                // it is absent or null, in which case only members whose sale_id equals '' match.
                string saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"]?.ToString() ?? "" : "";
                parameters.Add(new SqlParameter("@sale_flag_id", saleId));
            }

            return parameters;
        }

        /// <summary>
        /// 生成默认排序的sql
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()//返回排序的字段和显示的字段保持一致
        {
            // ope_date here is the yyyy-mm-dd string, so ascending text order is also calendar
            // order within each branch.
            return "branch_no asc, ope_date asc";
        }
    }

}
