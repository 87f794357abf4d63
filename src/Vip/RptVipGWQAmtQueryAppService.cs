/*
 * Lists VIP savings records with a nonzero gwqamt, joined to the card's info and the card's
 * branch, and supplies a sum of gwqamt. GetSqlString builds one WHERE clause from three parts:
 * fixed join conditions, optional filters from the conditions dictionary, and, for operators other
 * than "1001", branch and card-type limits. Those limits come from the base class's granted
 * branches, the VIP settings service and a system setting. GetParams supplies the parameters those
 * filters name. IsVipOnly is read without a presence check, so the conditions must carry it
 * whenever a branch-restricted path reaches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    using Common = EVMETOR.ESHOP5.Common;
    public class RptVipGWQAmtQueryAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptVipGWQAmtQueryDTO>
    {
        // 会员设置
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// Creates the VIP settings service. It is used only to get the card types the operator
        /// manages, which GetSqlString inserts as a literal IN list.
        /// </summary>
        public RptVipGWQAmtQueryAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <param name="conditions"></param>
        /// <param name="currentOperId">当前用户</param>
        /// <param name="currentBranchNo">当前门店</param>
        /// <param name="currentBranchTradeType">当前门店经营类型(1:总店 2:大卖场 3:区域店)</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">区域编码</param>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The three tables are listed with commas, and their join conditions live in the WHERE
            // fragment; without them in w the query becomes a cross product. branch_no is the
            // first four characters of the savings record's branch. fakabranch_no carries the
            // branch name for the first four characters of the card's own branch.
            string tempSql = @"
                     SELECT  a.card_id ,
                            a.card_no ,
                            a.vip_name ,
                            LEFT(b.branch_no, 4) AS branch_no ,
                            dbo.fn_get_branch_name(LEFT(b.branch_no, 4)) AS branch_name ,
                            a.card_type ,
                            ( dbo.fn_get_card_type_name(a.card_type) ) AS type_name ,
                            b.flow_no ,
                            b.gwqamt ,
                            b.oper_id ,
                            b.ope_date AS oper_date ,
                            b.oper_des AS memo,
                                dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS fakabranch_no 
                    FROM    t_rm_vip_info a ,
                            t_rm_vip_savelist b,
		                    t_bd_branch_info bd 
                    {0}";          


            StringBuilder w = new StringBuilder();
            // w always receives these three conditions, so a WHERE is always emitted and
            // zero-amount records are always excluded.
            w.Append(" AND a.card_id = b.card_id");
            w.Append(" AND a.branch_no = bd.branch_no");
            w.Append(" AND b.gwqamt<>0 "); 

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                w.Append(" AND b.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                w.Append(" AND b.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                w.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                w.Append(" AND a.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                w.Append(" AND a.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                w.Append(" AND b.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no filters the savings record's branch b, and fakabranch_no filters the
                // card's branch a. Both are prefix matches through the % added in GetParams, while
                // mobile is an exact match.
                w.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("fakabranch_no") && !string.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<string>().Trim()))
            {
                w.Append(" AND a.branch_no LIKE @fakabranch_no");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                w.Append(" AND a.mobile = @mobile");
            }

            // Operator "1001" skips every restriction below and sees all rows that match the
            // filters.
            if (currentOperId != "1001")
            {
                //权限控制
                string bwhere = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                // Salesperson mode limits rows to cards whose sale_id equals @sale_id, which
                // GetParams adds under the same sale_flag test. The card-type and branch limits of
                // the else branch then do not apply, though the section below can still limit b's
                // branch.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())//销售员
                {
                    w.Append(" and( a.sale_id = @sale_id ) ");
                }
                else
                {
                    //非销售员, 按管理区域 判断权限
                    //取管理的会员类型
                    string vipTypes = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch "0000" with area login, the card-type grant is tried first, then
                    // the branch grant on the card's 4-character branch prefix. With neither, 1=2
                    // returns no rows.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        #region 区域登录

                        //先取 该区域管理的 会员类型
                        if (!string.IsNullOrEmpty(vipTypes))
                        {
                            w.Append(" and a.card_type in (" + vipTypes + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(bwhere))
                                w.Append(" AND left(a.branch_no,4) IN(" + bwhere + ")");
                            else
                                w.Append(" AND 1=2");
                        }
                        #endregion
                    }
                    else
                    {
                        #region 管理域的查询条件
                        // Branch "0000" without area login adds no condition in this block.
                        if (currentBranchNo != "0000")
                        {
                            if (!string.IsNullOrEmpty(vipTypes))
                            {
                                w.Append(" and a.card_type in (" + vipTypes + ") ");
                            }
                            else//必须要有类型权限，否则查询不到任何数据
                            {
                                //老会员：含大卖场的会员 则需要统计大卖场，不含大卖场的统计本门店
                                //新会员启用时，strVipOnly参数为0，全场都能查看，都可以消费，
                                // 启用后 strVipOnly参数为1，那新会员只能是大卖场的 区域店和本店都不可以看到     


                                if (currentBranchTradeType == "1")
                                {
                                    // Trade type "1" widens the grant to branches whose
                                    // branch_header equals bwhere, plus the trade-type-1 branch
                                    // itself. With IsVipOnly "0", cards of branches with isviponly
                                    // '0' are also admitted.
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        w.Append(" AND ( bd.isviponly='0' or left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                           + bwhere + " or (trade_type = '1' and branch_no =" + bwhere + ") ) )");
                                    }
                                    else
                                    {
                                        w.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                           + bwhere + " or (trade_type = '1' and branch_no =" + bwhere + ") )");
                                    }
                                }
                                else
                                {
                                    // For other trade types, IsVipOnly "0" admits cards of
                                    // branches with isviponly '0' and sets no branch limit.
                                    // Otherwise only isviponly '1' branches listed in bwhere are
                                    // admitted.
                                    if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                    {
                                        w.Append(" AND bd.isviponly='0'");
                                    }
                                    else
                                    {
                                        w.Append(" AND bd.isviponly='1'");
                                        w.Append(" AND a.branch_no IN(" + bwhere + ")");
                                    }
                                }
                            }
                        }

                        #endregion
                    }
                }


                #region 会员划分：参数为 0时，只看本门店，参数为1是看所有

                // This test is false only for branch "0000" without area login.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin))
                {
                    // When the system setting vip_otherbranch_qty is "0" (also the default passed
                    // here), or IsVipOnly is "1", the savings record's own branch prefix must be
                    // granted. IsVipOnly is read here only when the setting is not "0", because of
                    // short-circuit evaluation.
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        // An empty bwhere gives 1=2, so the report comes back empty rather than
                        // unrestricted.
                        if (!string.IsNullOrEmpty(bwhere))
                        {
                            if (currentBranchTradeType == "1")
                                w.Append(" AND left(b.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                         + bwhere + " or (trade_type = '1' and branch_no =" + bwhere + ") )");
                            else
                                w.Append(" AND left(b.branch_no,4) IN(" + bwhere + ")");
                        }
                        else
                            w.Append(" AND 1=2");
                    }
                }

                #endregion


            }
            // w is never empty here, so whereStr always starts with WHERE 1=1 followed by the
            // fragments, each of which begins with AND.
            var whereStr = w.Length > 0 ? string.Format(" WHERE 1=1 {0}", w.ToString()) : "";
            string countSql = string.Format(tempSql, whereStr);

            return countSql;
        }

        protected override string GetSumSqlString()
        {
            // Sum expression over the gwqamt column of the query above.
            return "SUM(gwqamt) AS gwqamt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pl = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime bDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    bDate = beginDate.Value;
                //开始报表 的结束时间 为0
                pl.Add(new SqlParameter("@beginDate", bDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // If the end day is today or later and time is supplied, time is used. Otherwise
                // day D becomes D 23:59:59, so records made during D still pass <= @endDate.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime eDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //结束报表 的结束时间 为23：59：59
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        eDate = time.Value;
                    }
                    else
                    {
                        var tmp = endDate.Value.AddHours(23).AddMinutes(59);
                        eDate = tmp.AddSeconds(59);
                    }
                }
                pl.Add(new SqlParameter("@endDate", eDate));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trailing % turns these LIKE filters into prefix matches; card_id "1002"
                // becomes "1002%".
                pl.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                pl.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim() + "%"))
            {
                pl.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                pl.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("fakabranch_no") && !string.IsNullOrEmpty(conditions["fakabranch_no"].ToObject<string>().Trim()))
            {
                pl.Add(new SqlParameter("@fakabranch_no", conditions["fakabranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                pl.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // Mobile is passed trimmed and without %, matching the = test in the SQL.
                pl.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing or null sale_id yields an empty string, so the = test then admits only
                // cards whose sale_id equals an empty string.
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                pl.Add(new SqlParameter("@sale_id", saleId));
            }
            
            return pl;
        }

        protected override string GetDefaultSort()
        {
            // Rows are ordered by the four-character branch prefix unless another sort is
            // requested.
            return "branch_no asc";
        }

    }

    /// <summary>
    /// Row type of this report. Names such as oper_date and memo match the query's aliases for
    /// b.ope_date and b.oper_des, and oper_date is serialized through a custom JSON date converter.
    /// </summary>
    public class RptVipGWQAmtQueryDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 流水号
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal? cons_amt { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 充值日期
        /// </summary>

        [JsonConverter(typeof(Common.EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 会员卡类型
        /// </summary>
        public string type_name { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 发卡门店
        /// </summary>
        public string fakabranch_no { get; set; }

        /// <summary>
        /// 柜位券
        /// </summary>
        public decimal? gwqAmt { get; set; }
    }
}
