/*
 * Builds the SQL and parameters for a report of member redemptions recorded in t_rm_vip_good_flow,
 * with each row joined to member, branch and optional payment data. GetSqlString returns a
 * two-part UNION: rows whose memo lacks the marker text are joined to t_bd_item_info, and rows
 * whose memo contains it are joined to t_rm_giftcert_baseinfo by cert_code. GetParams must supply
 * a value for every @name that GetSqlString emits, so both methods test each condition key the
 * same way. The sum expression, default sort and RptScoreGiftDetailDTO all use the column aliases
 * that both halves of the UNION project.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Domain.Vip.Implement;
    using System.Collections.Generic;

    /// <summary>
    /// Report service for score-gift detail; the base report class receives its SQL text, parameter
    /// list, sum columns and default sort through the overrides below.
    /// </summary>
    public class RptScoreGiftDetailAppService : BaseReportAppService<RptScoreGiftDetailDTO>
    {
        /// <summary>
        /// Used only to get the card-type list that limits which members' rows an operator may see.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptScoreGiftDetailAppService()
        {
            // The setting service is created directly here rather than passed in, so each report
            // instance has its own VipSettingService.
            this._sysVipSet = new VipSettingService();
        }
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Placeholder {0} is the shared WHERE clause and goes into both halves; {1} and {2}
            // hold the mutually exclusive memo filters, so every flow row falls into at most one
            // half. UNION rather than UNION ALL also drops rows that are identical in every
            // projected column. The second half fills the class and brand columns with empty
            // strings so both halves have the same column list.
            string tempStr = @"
SELECT  a.flow_no ,
        a.branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        a.card_id ,
        d.card_no AS vip_no ,
        a.item_no ,
        CONVERT(INT,a.item_num) AS item_num ,        
        ISNULL(a.vip_num, 0) AS vip_num ,
        a.oper_date ,
        a.memo ,
        b.item_name ,
        a.oper_id ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
        b.item_clsno ,
        dbo.fn_get_cls_name(b.item_clsno) AS item_clsname ,
        b.item_brand ,
        dbo.fn_get_brand_name(b.item_brand) AS item_brandname,
		d.vip_name,d.mobile 
        , a.vip_cash
        , pay.pay_name AS pay_type
FROM t_rm_vip_good_flow a
	INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
	INNER JOIN t_rm_vip_info d ON a.card_id = d.card_id
	INNER JOIN t_bd_branch_info bd ON a.branch_no = bd.branch_no
	LEFT JOIN t_rm_payflow p ON p.flow_id = a.flow_id AND p.flow_no = a.sheet_no
	LEFT JOIN t_bd_payment_info pay	ON p.pay_way = pay.pay_way AND pay.pay_flag = '0'
{0}{1}
UNION 
	
	SELECT  a.flow_no ,
        a.branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        a.card_id ,
        d.card_no AS vip_no ,
        a.item_no ,
        CONVERT(INT,a.item_num) AS item_num ,        
        ISNULL(a.vip_num, 0) AS vip_num ,
        a.oper_date ,
        a.memo ,
        b.memo AS item_name ,
        a.oper_id ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
        '' AS item_clsno ,
       ''  AS item_clsname ,
        '' AS item_brand ,
        '' AS item_brandname,
		d.vip_name,d.mobile 
        , a.vip_cash
        , pay.pay_name AS pay_type
FROM t_rm_vip_good_flow a
	INNER JOIN t_rm_giftcert_baseinfo b ON a.item_no = b.cert_code
	INNER JOIN t_rm_vip_info d ON a.card_id = d.card_id
	INNER JOIN t_bd_branch_info bd ON a.branch_no = bd.branch_no
	LEFT JOIN t_rm_payflow p ON p.flow_id = a.flow_id AND p.flow_no = a.sheet_no
	LEFT JOIN t_bd_payment_info pay	ON p.pay_way = pay.pay_way AND pay.pay_flag = '0' 
	{0}{2}
";
            StringBuilder sqlSb = new StringBuilder();
            StringBuilder sqlSb1 = new StringBuilder();
            StringBuilder sqlSb2 = new StringBuilder();
            // The seed text keeps sqlSb non-empty, so the WHERE clause is always emitted even when
            // no condition is given.
            sqlSb.Append(" AND 1=1 ");
            // These two filters split rows between the item half and the certificate half of the
            // UNION by whether memo contains the marker text.
            sqlSb1.Append(" AND a.memo not like '%(兑换礼券)%' ");
            sqlSb2.Append(" AND a.memo like '%(兑换礼券)%' ");
            #region 拼接sql条件
            // A condition counts only when its key is present and its trimmed text is non-empty;
            // GetParams repeats the same test, so each @name added here gets a value there.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlSb.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlSb.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Text filters use LIKE because GetParams appends % to each value, which makes
                // them prefix matches.
                sqlSb.Append(" AND a.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlSb.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlSb.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sqlSb.Append(" AND d.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                sqlSb.Append(" AND  d.card_status like @card_status");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // The correlated subquery keeps only rows whose own branch has a class number that
                // begins with the given prefix.
                sqlSb.Append(" AND a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno )");
            }
            // Operator id 1001 skips this whole block and is not limited by branch, area or card
            // type; every other operator gets the restrictions below.
            if (currentOperId != "1001")
            {

                // grantSql is spliced directly into the SQL text below, both inside IN(...) lists
                // and after =, so its content decides the SQL that results in each path.
                string grantSql = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                //界面选择区域
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
                {
                    // Limiting by sale_id replaces the card-type and area logic in the else
                    // branch, though the branch check after this block still applies.
                    sqlSb.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    // When non-empty, this string is inserted as the body of an IN list as it
                    // stands, so it must already be a valid comma-separated SQL list.
                    string vipTypes = this._sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // For branch 0000 with area login, card types take priority; with none, the
                    // vip_manage_by_area setting decides whether members are limited to the
                    // granted branches by their own branch prefix. If that setting is not "1", no
                    // member restriction is added. Branch 0000 without area login adds nothing
                    // here.
                    if (currentBranchNo == "0000" && isAreaLogin == true)
                    {
                        if (!string.IsNullOrEmpty(vipTypes))
                        {
                            sqlSb.Append(" and d.card_type in (" + vipTypes + ") ");
                        }
                        else
                        {

                            bool isVipManageByArea = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0", true) == "1";
                            if (isVipManageByArea)
                            {
                                if (!string.IsNullOrEmpty(grantSql))
                                    sqlSb.Append(" AND left(d.branch_no,4) IN(" + grantSql + ")");
                                else
                                    sqlSb.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {

                        if (!string.IsNullOrEmpty(vipTypes))
                        {
                            sqlSb.Append(" and d.card_type in (" + vipTypes + ") ");
                        }
                        else
                        {

                            if (currentBranchTradeType == "1")//连锁总部
                            {
                                // Here IsVipOnly is read without a ContainsKey check, so the key
                                // must be present whenever this path runs or the indexer throws.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // grantSql follows = here, so in this path it must be a single
                                    // SQL value. IsVipOnly "0" also admits rows from branches
                                    // whose isviponly flag is '0'.
                                    sqlSb.Append(" AND ( bd.isviponly='0' or d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantSql + " or (trade_type = '1' and branch_no =" + grantSql + ") ) )");
                                }
                                else
                                {
                                    sqlSb.Append(" AND d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantSql + " or (trade_type = '1' and branch_no =" + grantSql + ") )");
                                }
                            }
                            else
                            {
                                // For other trade types, IsVipOnly "0" keeps rows from branches
                                // flagged isviponly='0'; any other value keeps flagged branches
                                // and limits members to the granted branches.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sqlSb.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    sqlSb.Append(" AND bd.isviponly='1'");
                                    sqlSb.Append(" AND d.branch_no IN(" + grantSql + ")");
                                }
                            }
                         }
                      }
                }
                // Applies unless the login is branch 0000 without area login. It also needs
                // vip_otherbranch_qty to be "0" or IsVipOnly to be "1"; IsVipOnly is read only
                // when the setting is not "0". This filter limits where the redemption took place
                // (a.branch_no), not the member's home branch.
                if ((currentBranchNo != "0000" || isAreaLogin == true) && (this.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0", true) == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1"))
                {
                    if (!string.IsNullOrEmpty(grantSql))
                    {
                        //网络中心登录 查询授权分店所在片区券
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // For a branch header, the redemption branch prefix may be any branch
                            // under that header or the header itself when its trade type is '1'.
                            sqlSb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantSql
                                + " or (trade_type = '1' and branch_no =" + grantSql + ") )");
                        }
                        else
                        {
                            sqlSb.Append(" AND left(a.branch_no,4) IN(" + grantSql + ")");
                        }
                    }
                    else
                    {
                        // No granted branches means no rows are returned.
                        sqlSb.Append(" AND 1=2");
                    }
                }
            }
            #endregion
            // Because sqlSb is seeded, the else value is never used and the clause always starts
            // with WHERE.
            string whereConditionSql = sqlSb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlSb.ToString()) : "";
            string sqlStr = string.Format(tempStr, whereConditionSql, sqlSb1.ToString(), sqlSb2.ToString());
            return sqlStr;
        }

        /// <summary>
        /// Aggregate expression over the projected item_num and vip_num columns; the aliases must
        /// match the column names used in GetSqlString.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(item_num) AS item_num,SUM(vip_num) AS vip_num";
        }

        /// <summary>
        /// Builds parameters whose names and conditions mirror GetSqlString; a parameter that the
        /// SQL uses but this list omits makes the query fail when it runs.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
            DateTime? dateTemp;

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dateTemp = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback lower bound, used when the text is non-empty but does not convert to a
                // date.
                DateTime v = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dateTemp.HasValue)
                    v = dateTemp.Value;
                paraList.Add(new SqlParameter("@beginDate", v));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dateTemp = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound, used when the end date text does not convert.
                DateTime v = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dateTemp.HasValue)
                {
                    //将时分秒都改为23:59:59
                    if (DateTime.Compare(dateTemp.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        v = (DateTime)time;
                    }
                    else
                    {
                        v = dateTemp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paraList.Add(new SqlParameter("@endDate", v));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Appending % makes a branch prefix such as 01 match 0101, 0102 and so on.
                paraList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // These member-text filters are typed as VarChar(20); the others are left for
                // SqlParameter to infer from the string value.
                SqlParameter p = new SqlParameter("@card_id", SqlDbType.VarChar, 20);
                p.Value = conditions["card_id"].ToObject<string>().Trim() + "%";
                paraList.Add(p);
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                SqlParameter p = new SqlParameter("@card_no", SqlDbType.VarChar, 20);
                p.Value = conditions["card_no"].ToObject<string>().Trim() + "%";
                paraList.Add(p);
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                SqlParameter p = new SqlParameter("@mobile", SqlDbType.VarChar, 20);
                p.Value = conditions["mobile"].ToObject<string>().Trim() + "%";                
                paraList.Add(p);
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paraList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Only sale_flag is tested here, not the operator, so @sale_id is added even for
            // operator 1001, whose SQL does not refer to it.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>() == true)
            {
                // A missing or null sale_id is sent as an empty string, which matches only members
                // whose sale_id is empty.
                string saleId = conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : "";
                paraList.Add(new SqlParameter("@sale_id", saleId));
            }
            return paraList;
        }

        /// <summary>
        /// Both sort columns are projected by both halves of the UNION, so the sort applies to item
        /// and certificate rows alike.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_id asc,vip_no asc";
        }

    }


    /// <summary>
    /// One report row; property names match the column aliases in GetSqlString so each projected
    /// column fills the property with the same name.
    /// </summary>
    public class RptScoreGiftDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员编号
        /// </summary>		
        public string vip_no { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>		
        public string vip_name { get; set; }
        /// <summary>
        /// 代码
        /// </summary>		
        public string item_no { get; set; }
        /// <summary>
        /// 名称
        /// </summary>		
        public string item_name { get; set; }
        /// <summary>
        /// 数量
        /// </summary>		
        public int? item_num { get; set; }
        /// <summary>
        /// 金额
        /// </summary>		
        public decimal? vip_num { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>		
        public string oper_name { get; set; }
        /// <summary>
        /// 日期
        /// </summary>		
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 分店编码
        /// </summary>		
        public string branch_no { get; set; }
        /// <summary>
        /// 分店名称
        /// </summary>		
        public string branch_name { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>		
        public string card_id { get; set; }
        /// <summary>
        /// 备注
        /// </summary>		
        public string memo { get; set; }
        /// <summary>
        /// 类别
        /// </summary>		
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>		
        public string item_brandname { get; set; }

        /// <summary>
        /// 手机
        /// </summary>		
        public string mobile { get; set; }
        /// <summary>
        /// Comes straight from the flow row; pay_type is null when no payment row or no payment
        /// type with pay_flag '0' matches, because both of those joins are LEFT JOINs.
        /// </summary>
        public decimal? vip_cash { get; set; }
        public string pay_type { get; set; }
    }
}
