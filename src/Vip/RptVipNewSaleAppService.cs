/*
 * Produces a per-card sales report for member cards: net sale flow totals per card, with card,
 * salesperson and branch details, the earliest matching sale time and the amount of the card's
 * first sale. GetSqlString picks one of two query templates by the TradeVersions system value. It
 * then chains AND filters into the template's {0} slot, built from the request conditions, a
 * recent-card date window and the caller's login scope. GetParams supplies the matching values and
 * widens end dates to the end of the day. AllowAllVipSale reads a system row through the
 * repository to decide whether the recent-card window applies.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 最新会员统计
    /// </summary>
    public class RptVipNewSaleAppService : BaseReportAppService<RptVipNewSaleDTO>
    {

        #region Private字段
        /// <summary>
        /// Used only by QueryByVarId to read system setting rows.
        /// </summary>
        private EvmetorRepository _rep;

        /// <summary>
        /// Supplies the card-type list which, when non-empty, replaces branch scoping of the card
        /// in GetSqlString.
        /// </summary>
        private VipSettingService _sysVipSet = null;
        #endregion

        public RptVipNewSaleAppService()
        {
            _rep = new EvmetorRepository();
            _sysVipSet = new VipSettingService();
        }

        #region Protected Methods
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = null)
        {
            string strSql = string.Empty;
            // _sysSetSrv comes from the base class, and the value is trimmed, so "2" with
            // surrounding spaces still selects the first template.
            var versionStr = _sysSetSrv.GetSystemValByVarId("TradeVersions", null, true); //用于判断是否是2.0
            if (versionStr.Trim() == "2")
            {
                // Outer-joins sale flow to card, salesperson, baby profile and branch, keeps only
                // flow rows with a card_id, and adds pre_birthdate and baby_birthday to both the
                // select and the GROUP BY. sale_money nets each card's flow: sell_way 'C' counts
                // 0, 'B' is subtracted and any other way is added, so sales of 100 and 40 with a
                // 'B' row of 30 give 110. first_sale_money totals every row sharing the flow_no of
                // the card's earliest flow row, regardless of the date and branch filters.
                strSql = @"
                            
        SELECT  c.card_type ,
                                    type_name = dbo.fn_get_card_type_name(c.card_type) ,
                                    SUM(( CASE a.sell_way
                                            WHEN 'C' THEN 0
                                            WHEN 'B' THEN -a.sale_money
                                            ELSE a.sale_money
                                          END )) AS sale_money ,
                                    c.card_id ,
                                    c.card_no ,
                                    c.vip_name ,
                                    c.mobile ,
                                    dbo.fn_get_oper_name(c.oper_id) AS oper_name ,
                                    c.oper_date ,
                                    c.vip_spec_date1 ,
                                    c.vip_spec_date2 ,
                                    c.vip_spec_date3 ,
                                    s.sale_id ,s.sale_name ,
                                    ISNULL(c.consum_count, 0) AS consum_count,
                                    f.pre_birthdate,--预产期
		                            f.baby_birthday,--宝宝生日
		                            c.branch_no,
		                            
                    min(a.oper_date) As first_sale_date,
                    (select sum (sale_money) from t_rm_saleflow where flow_no= 
(select top 1 flow_no  from t_rm_saleflow where card_id=c.card_id order by oper_date asc)) as first_sale_money
                            FROM    t_rm_saleflow a left join 
                                    t_rm_vip_info c on a.card_id=c.card_id
                                    left join t_rm_saleman s on c.sale_id =s.sale_id
                                    left join t_rm_vip_info_spec_mombaby as f on a.card_id=f.card_id
		                            left join t_bd_branch_info as bd on bd.branch_no = c.branch_no
		                            where a.card_id is not null
                            {0}
                            GROUP BY c.card_type ,
                                    c.card_id ,
                                    c.card_no ,
                                    c.vip_name ,
                                    c.mobile ,
                                    c.oper_id ,
                                    c.oper_date ,
                                    c.vip_spec_date1 ,
                                    c.vip_spec_date2 ,
                                    c.vip_spec_date3 ,
                                    s.sale_id ,s.sale_name ,
                                    c.consum_count,
                                    f.pre_birthdate,--预产期
		                            f.baby_birthday,--宝宝生日
		                            c.branch_no";
            }
            else
            {
                // The comma joins require each flow row to match a card and each card to match a
                // branch row, and this template has no baby columns. sale_money, first_sale_date
                // and first_sale_money are computed as in the first template.
                strSql = @"
                           SELECT  c.card_type ,
                                   type_name = dbo.fn_get_card_type_name(c.card_type) ,
                                   SUM(( CASE a.sell_way
                                           WHEN 'C' THEN 0
                                           WHEN 'B' THEN -a.sale_money
                                           ELSE a.sale_money
                                         END )) AS sale_money ,
                                   c.card_id ,
                                   c.card_no ,
                                   c.vip_name ,
                                   c.mobile ,
                                   dbo.fn_get_oper_name(c.oper_id) AS oper_name ,
                                   c.oper_date ,
                                   c.vip_spec_date1 ,
                                   c.vip_spec_date2 ,
                                   c.vip_spec_date3 ,
                                   s.sale_id ,s.sale_name ,
                                    ISNULL(c.consum_count, 0) AS consum_count,
		                            c.branch_no,
                    min(a.oper_date) As first_sale_date,
                    (select sum (sale_money) from t_rm_saleflow where flow_no= 
(select top 1 flow_no  from t_rm_saleflow where card_id=c.card_id order by oper_date asc)) as first_sale_money
                           FROM    t_rm_saleflow a ,
                                   t_rm_vip_info c   left join  t_rm_saleman s on s.sale_id = c.sale_id,
		                           t_bd_branch_info as bd
									where 1=1 AND c.card_id = a.card_id
                                     AND bd.branch_no = c.branch_no 
                           {0}
                           GROUP BY c.card_type ,
                                   c.card_id ,
                                   c.card_no ,
                                   c.vip_name ,
                                   c.mobile ,
                                   c.oper_id ,
                                   c.oper_date ,
                                   c.vip_spec_date1 ,
                                   c.vip_spec_date2 ,
                                   c.vip_spec_date3 ,
                                   s.sale_id ,s.sale_name ,
                                   c.consum_count,
								   c.branch_no";
            }

            // Each appended fragment starts with " AND" or " and", so the text can follow the
            // template's existing WHERE conditions directly.
            string whereStr = string.Empty;
            StringBuilder sbSqlStr = new StringBuilder();
            {
                // When nallow_allvipsale is not "1", only cards opened inside the window from
                // GetSqlDateNewVip are reported, in addition to any card date filters below.
                if (!AllowAllVipSale())
                {
                    sbSqlStr.Append(this.GetSqlDateNewVip());
                }
                // Filters the sale time a.oper_date, whereas cardbeginDate and cardendDate below
                // filter the card opening time c.oper_date.
                if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
                {
                    sbSqlStr.Append(" AND a.oper_date >= @beginDate ");
                }
                if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
                {
                    sbSqlStr.Append(" AND a.oper_date <= @endDate ");
                }
                if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
                {
                    // Matches the branch of the sale row, not the card's own branch; GetParams
                    // appends "%" for a prefix match.
                    sbSqlStr.Append(" AND a.branch_no LIKE @branch_no");
                }
                if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<String>().Trim()))
                {
                    // card_id and card_no are prefix matches because GetParams appends "%" to each
                    // value.
                    sbSqlStr.Append(" AND c.card_id LIKE @card_id");
                }
                if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<String>().Trim()))
                {
                    sbSqlStr.Append(" AND c.card_no LIKE @card_no");
                }
                if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<String>().Trim()))
                {
                    // card_type is compared with LIKE and a trailing "%", so a type code that is a
                    // prefix of others matches them too, for example "1" also matches "10".
                    sbSqlStr.Append(" AND c.card_type LIKE @card_type");
                }
                if (conditions.ContainsKey("cardbeginDate") && !String.IsNullOrEmpty(conditions["cardbeginDate"].ToObject<String>().Trim()))
                {
                    // This filters card opening dates.
                    sbSqlStr.Append(" AND c.oper_date >= @cardbeginDate ");
                }
                if (conditions.ContainsKey("cardendDate") && !String.IsNullOrEmpty(conditions["cardendDate"].ToObject<String>().Trim()))
                {
                    // This filters card opening dates.
                    sbSqlStr.Append(" AND c.oper_date <= @cardendDate ");
                }
                // Operator 1001 gets no scope filters at all, including the sale-branch
                // restriction below.
                if (currentOperId != "1001")
                {
                    string branchNosStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                    // sale_flag limits rows to one salesperson's cards and skips card-type and
                    // card-branch scoping, but the sale-branch restriction further down still
                    // applies.
                    if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                    {
                        sbSqlStr.Append(" and( c.sale_id = @sale_id ) ");
                    }
                    else
                    {
                        String strCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                        // Branch 0000 without an area login gets no card scope here.
                        if (currentBranchNo == "0000" && isAreaLogin)
                        {
                            if (!string.IsNullOrEmpty(strCardType))
                            {
                                sbSqlStr.Append(" and c.card_type in (" + strCardType + ") ");
                            }
                            else
                            {
                                // Matches the first four characters of the card's branch against
                                // the grant list; an empty list adds 1=2, so nothing is returned.
                                if (!string.IsNullOrEmpty(branchNosStr))
                                    sbSqlStr.Append(" AND left(c.branch_no,4) IN(" + branchNosStr + ")");
                                else
                                    sbSqlStr.Append(" AND 1=2");
                            }
                        }
                        else if (currentBranchNo != "0000")
                        {
                            if (!string.IsNullOrEmpty(strCardType))
                            {
                                sbSqlStr.Append(" and c.card_type in (" + strCardType + ") ");
                            }
                            else
                            {
                                if (currentBranchTradeType == "1")
                                {
                                    // This path requires an IsVipOnly key, because a missing key
                                    // throws KeyNotFoundException. Here branchNosStr is compared
                                    // with "=", so it is used as a single branch value, not as a
                                    // list.
                                    if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                    {
                                        sbSqlStr.Append(" AND ( bd.isviponly='0' or c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = "
                                                                + branchNosStr + " or (trade_type = '1' and branch_no =" + branchNosStr + ") ) )");
                                    }
                                    else
                                    {
                                        sbSqlStr.Append(" AND c.branch_no IN( select branch_no from t_bd_branch_info where branch_header = "
                                                                + branchNosStr + " or (trade_type = '1' and branch_no =" + branchNosStr + ") )");
                                    }
                                }
                                else
                                {
                                    // IsVipOnly "0" admits cards of any isviponly '0' branch
                                    // without a grant check. Otherwise the card's branch must be
                                    // isviponly '1' and also in the grant list.
                                    if (conditions["IsVipOnly"].ToObject<String>().Trim() == "0")
                                    {
                                        sbSqlStr.Append(" AND bd.isviponly='0'");
                                    }
                                    else
                                    {
                                        sbSqlStr.Append(" AND bd.isviponly='1'");
                                        sbSqlStr.Append(" AND c.branch_no IN(" + branchNosStr + ")");
                                    }
                                }
                            }
                        }
                    }

                    // A second, separate restriction on where the sale took place. It applies to
                    // every login except branch 0000 without an area login, even when sale_flag is
                    // set.
                    if ((currentBranchNo != "0000") || (currentBranchNo == "0000" && isAreaLogin))
                    {
                        // Applies when vip_otherbranch_qty is "0" or IsVipOnly is "1"; when
                        // neither holds, sales at any branch count toward a card's totals.
                        // IsVipOnly is indexed only when the setting is not "0".
                        if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<String>().Trim() == "1")
                        {
                            if (!string.IsNullOrEmpty(branchNosStr))
                            {
                                // IsBranchHeader comes from the base class. For a header branch,
                                // the sale branch prefix must belong to a branch headed by, or
                                // equal to, the grant value; otherwise it must be in the grant
                                // list.
                                if (IsBranchHeader(currentBranchNo))
                                {
                                    sbSqlStr.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                                                + branchNosStr + " or (trade_type = '1' and branch_no =" + branchNosStr + ") )");
                                }
                                else
                                {
                                    sbSqlStr.Append(" AND left(a.branch_no,4) IN(" + branchNosStr + ")");
                                }
                            }
                                
                            else
                                sbSqlStr.Append(" AND 1=2");
                        }
                    }
                }
            }
            // whereStr is empty when no filter was added, which leaves only the template's own
            // conditions.
            whereStr = sbSqlStr.Length > 0 ? string.Format(" {0}", sbSqlStr.ToString()) : "";
            var sqlStr = string.Format(strSql, whereStr);
            return sqlStr;
        }

        protected override string GetSumSqlString()
        {

            // Names the totals to compute over the report rows: net sales, consumption count and
            // first-sale amount.
            return "SUM(sale_money) AS sale_money,SUM(consum_count) AS consum_count,SUM(first_sale_money) AS first_sale_money";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();

            // Unlike endDate, beginDate is used as given, so a date without a time starts at
            // midnight.
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 01, 01);
                if (beginDate.HasValue) beginTime = beginDate.Value;
                list.Add(new SqlParameter("@beginDate", beginTime));
            }

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound, used if the token converts to a null date.
                DateTime endTime = new DateTime(9999, 01, 01);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and a time is supplied, that time
                    // becomes the upper bound, so the report stops at the moment passed in. An
                    // earlier end date, or any date with no time, becomes that day at 23:59:59, so
                    // its last sales are included.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        endTime = time.Value;
                    else
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                list.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("cardbeginDate") && !String.IsNullOrEmpty(conditions["cardbeginDate"].ToObject<String>().Trim()))
            {
                var cardbeginDate = conditions["cardbeginDate"].ToObject<DateTime?>();
                DateTime cardbeginTime = new DateTime(1900, 01, 01);
                // Card opening begin date is used as given, starting at midnight for a date-only
                // value.
                if (cardbeginDate.HasValue) cardbeginTime = cardbeginDate.Value;
                list.Add(new SqlParameter("@cardbeginDate", cardbeginTime));
            }
            if (conditions.ContainsKey("cardendDate") && !String.IsNullOrEmpty(conditions["cardendDate"].ToObject<String>().Trim()))
            {
                var cardendDate = conditions["cardendDate"].ToObject<DateTime?>();
                DateTime cardendTime = new DateTime(9999, 01, 01);
                // The card end date is always widened to 23:59:59 of that day, with no
                // current-time cut-off like the one for endDate.
                if (cardendDate.HasValue) cardendTime = cardendDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                list.Add(new SqlParameter("@cardendDate", cardendTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<String>().Trim()))
            {
                // Declared as VarChar of size 20; the appended "%" counts toward that length.
                SqlParameter param = new SqlParameter("@card_id", System.Data.SqlDbType.VarChar, 20);
                param.Value = conditions["card_id"].ToObject<String>().Trim() + "%";
                list.Add(param);
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<String>().Trim()))
            {
                SqlParameter param = new SqlParameter("@card_no", System.Data.SqlDbType.VarChar, 20);
                param.Value = conditions["card_no"].ToObject<String>().Trim() + "%";
                list.Add(param);
            }
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<String>().Trim()))
            {
                list.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Without a sale_id key, the value is an empty string.
                list.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }

            return list;
        }


        protected override string GetDefaultSort()
        {
            // The default ordering is by card id only.
            return "card_id asc";
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns an AND fragment on the card opening time, from midnight 30 days before today to
        /// 23:59:59 today. It uses CONVERT style 121 to take the yyyy-mm-dd part of GETDATE(), so
        /// the window spans 31 calendar days counting today.
        /// </summary>
        public String GetSqlDateNewVip()
        {
            return " AND (c.oper_date between DATEADD(dd,-30,CONVERT(varchar(10),GETDATE(),121)+' 00:00:00') and (CONVERT(varchar(10),GETDATE(),121)+' 23:59:59')) ";
        }

        #endregion

        #region 系统设置
        /// <summary>
        /// 查看是否允许查看全区域新会员
        /// </summary>
        /// <returns></returns>
        public Boolean AllowAllVipSale()
        {
            // Returns true only when the nallow_allvipsale row exists and its value is exactly
            // "1"; a missing row counts as false.
            var sysTemp = QueryByVarId("nallow_allvipsale");
            if (null != sysTemp)
                return sysTemp.sys_var_value == "1";
            else
                return false;
        }
        /// <summary>
        /// 根据系统变量名称获取系统表数据
        /// </summary>
        /// <returns></returns>
        EVMETOR.ESHOP5.Entity.t_sys_system QueryByVarId(String varId)
        {
            // Returns the first row whose sys_var_id equals varId, or null when there is none.
            return _rep.t_sys_system.FirstOrDefault(e => e.sys_var_id == varId);
        } 
        #endregion
    }
}
