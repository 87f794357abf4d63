/*
 * Builds the query for a direct-delivery report that totals approved DO and DI sheet lines per
 * work date. GetSqlString reads the send_open_branch setting, takes the SQL template and fills
 * three placeholders. {0} gets a WHERE clause built from posted conditions, branch scope and
 * price-data grants. {1} and {2} get ON clauses that join the out-branch C and in-branch C2 by
 * four-character prefix or by full code. GetParams supplies the @names under the same non-blank
 * tests, and the sum list and default sort name the template's output columns.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public class RptDirectDeliveryQueryDayAppService : BaseReportAppService<RptDirectDeliveryQueryDayDTO>
    {

        ISysSettingService sysSetSrv = new SysSettingService();

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            BranchService branSrv = new BranchService();
            String divflag = sysSetSrv.GetSystemValByVarId("garritix_in_out", "0", true);
            // Only the value "1" switches the ON clauses below to full branch codes.
            bool openBranch = sysSetSrv.GetSystemValByVarId("send_open_branch", "0", true) == "1";

            // One row per work date: CONVERT style 120 gives yyyy-mm-dd hh:mi:ss, and nvarchar(10)
            // keeps the date part. Lines of approved DO and DI masters whose order_status is not
            // '5' join their item, C and C2 (via the ON text at {1} and {2}) and a supplier. The
            // supplier is the branch-specific one from t_bd_branch_mainsup, matched by the sheet's
            // own-side branch prefix (out-branch for DO, in-branch for DI), else the item's
            // main_supcust. The inner join drops lines whose resolved supplier has no record
            // flagged 'S'.
            string strSql = @"
SELECT

        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty ,  ---调出数量
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,  --调入数量

        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt , --调出金额
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt , --调入金额
        SUM(CASE m.trans_no
              WHEN 'DI'
              THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              WHEN 'DO'
              THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              ELSE 0
            END) AS tax_amt ,--税额
        SUM(CASE m.trans_no
              WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mo_amt ,--调出不含税金额
        SUM(CASE m.trans_no
              WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mi_amt , ---调入不含税金额
     CONVERT(nvarchar(10),m.work_date,120) as work_date
FROM    t_bd_item_info i
        INNER JOIN t_im_sheet_detail d ON i.item_no = d.item_no
        inner join t_im_sheet_master m on m.sheet_no=d.sheet_no and m.approve_flag='1' and (m.trans_no = 'DO' OR m.trans_no = 'DI')  and  m.order_status<>'5'
        inner join t_bd_branch_info C {1}
        inner join t_bd_branch_info C2 {2}
        left join t_bd_branch_mainsup b ON (( m.trans_no = 'DO' AND LEFT(m.branch_no, 4) = b.branch_no  ) OR ( m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = b.branch_no )) and b.item_no = d.item_no
        inner join t_bd_supcust_info cc ON cc.supcust_no = isnull(b.supcust_no,i.main_supcust) and cc.supcust_flag='S'
{0}
GROUP BY CONVERT(nvarchar(10),m.work_date,120)";
            //配货单统计分门店或不分门店，分门店根据m.branch_no,m.d_branch_no和门店关联
            if (openBranch)
            {
                // The open-branch template has the same text as the default; the switch between
                // prefixes and full codes happens only in the ON clauses built below. Worked: a DI
                // line of qty 2, price 11.3, tax 0.13 adds 22.6 to mi_amt, 20 to notax_mi_amt and
                // 2.6 to tax_amt.
                strSql = @"
                        SELECT

                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty ,  ---调出数量

                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,  --调入数量

                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt , --调出金额
                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt , --调入金额

                                SUM(CASE m.trans_no
                                      WHEN 'DI'
                                      THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
                                      WHEN 'DO'
                                      THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS tax_amt ,--税额
                                SUM(CASE m.trans_no
                                      WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS notax_mo_amt ,--调出不含税金额
                                SUM(CASE m.trans_no
                                      WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS notax_mi_amt , ---调入不含税金额
                               CONVERT(nvarchar(10),m.work_date,120) as work_date
                        FROM    t_bd_item_info i
                                INNER JOIN t_im_sheet_detail d ON i.item_no = d.item_no
                                inner join t_im_sheet_master m on m.sheet_no=d.sheet_no and m.approve_flag='1' and (m.trans_no = 'DO' OR m.trans_no = 'DI')  and  m.order_status<>'5'
                                inner join t_bd_branch_info C {1}
                                 inner join t_bd_branch_info C2 {2}
                                left join t_bd_branch_mainsup b ON (( m.trans_no = 'DO' AND LEFT(m.branch_no, 4) = b.branch_no  ) OR ( m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = b.branch_no )) and b.item_no = d.item_no
                                inner join t_bd_supcust_info cc ON cc.supcust_no = isnull(b.supcust_no,i.main_supcust) and cc.supcust_flag='S'
                        {0}
                        GROUP BY CONVERT(nvarchar(10),m.work_date,120)";
            }

            // strWhere collects the WHERE conditions, while selMoBranch and selMiBranch hold the
            // ON text for C and C2.
            StringBuilder strWhere = new StringBuilder();
            StringBuilder selMoBranch = new StringBuilder();
            StringBuilder selMiBranch = new StringBuilder();
            if (!openBranch)
            {
                // Prefix form: C is the branch named by the first four characters of the
                // out-branch code, and C2 the same for the in-branch code. The trans_no test
                // repeats the master join's condition.
                selMoBranch.Append(" on ( m.trans_no = 'DO' or  m.trans_no = 'DI') AND LEFT(m.branch_no, 4) = C.branch_no  ");
                selMiBranch.Append(" on ( m.trans_no = 'DO' or  m.trans_no = 'DI') AND LEFT(m.d_branch_no, 4) = C2.branch_no  ");
            }
            else
            {
                // Full-code form: C and C2 must match the whole stored codes, so a code with no
                // exact branch record drops its lines through the inner joins.
                selMoBranch.Append(" on ( m.trans_no = 'DO' or  m.trans_no = 'DI') AND m.branch_no = C.branch_no  ");
                selMiBranch.Append(" on ( m.trans_no = 'DO' or  m.trans_no = 'DI') AND m.d_branch_no = C2.branch_no  ");
            }

            //查询日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Optional clauses use exactly the tests GetParams uses, so each @name here has a
                // parameter.
                strWhere.Append(" AND m.work_date >= @beginDate ");
            }

            //查询日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND m.work_date <= @endDate ");
            }

            //查询单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                strWhere.Append("  AND m.sheet_no LIKE @sheet_no");
            }
            //查询出库门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch filters compare the full stored codes by prefix in both forms.
                strWhere.Append(" AND m.branch_no LIKE @branch_no");
            }
            //查询入库门店
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND m.d_branch_no LIKE @d_branch_no");
            }

            //查询分类门店
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())
                && conditions.ContainsKey("m_branch_clsno") && !string.IsNullOrEmpty(conditions["m_branch_clsno"].ToObject<string>().Trim()))
            {
                // Both class filters apply when both values are given; otherwise only the given
                // one applies, on the out-branch (c) or in-branch (c2) record.
                strWhere.Append(" AND (c.branch_clsno LIKE @branch_clsno and  c2.branch_clsno LIKE @m_branch_clsno) ");
            }
            else if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())
                && (!conditions.ContainsKey("m_branch_clsno") || string.IsNullOrEmpty(conditions["m_branch_clsno"].ToObject<string>().Trim())))
            {
                strWhere.Append(" AND c.branch_clsno LIKE @branch_clsno ");
            }
            else if ((!conditions.ContainsKey("branch_clsno") || string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                && conditions.ContainsKey("m_branch_clsno") && !string.IsNullOrEmpty(conditions["m_branch_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c2.branch_clsno LIKE @m_branch_clsno ");
            }

            //货号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.item_no LIKE @item_no");
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND i.item_brand LIKE @item_brand");
            }
            //商品主供应商
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                // Filters on the resolved supplier, so a branch-specific supplier takes precedence
                // over the item's main supplier.
                strWhere.Append(" AND cc.supcust_no = @main_supcust");
            }
            //业务类型
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                // trade_type is read from the out-branch record.
                strWhere.Append(" AND c.trade_type = @trade_type");
            }

            // Operator 1001 and super-grant operators skip the branch scoping below.
            bool superGrant = this._grantSrv.SuperGrant_flag(currentOperId);
            ///////门店权限控制------- 如果是门店营业员登录且不是超级管理员， 需要对门店进行权限控制，只能查询到自己作为出入门店或相关门店（门店查看对应供应商时）的数据
            if (currentOperId != "1001" && !superGrant)
            {
                if (isAreaLogin)
                {
                    // The branch list goes into IN(...) as raw text, so it must already be
                    // comma-separated SQL literals.
                    string authorBranchs = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                    // DI rows are kept when their in-branch prefix is listed, and DO rows when
                    // their out-branch prefix is. The next clause drops rows whose other side is a
                    // four-character branch under a header other than 0000.
                    strWhere.Append(" AND ((m.trans_no='DI' and left(m.d_branch_no,4) IN(" + authorBranchs + ")) or (m.trans_no='DO' and left(m.branch_no,4) IN(" + authorBranchs + "))) ");
                    strWhere.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");

                }
                else
                {
                    // Doubling single quotes keeps the code inside the quoted literals below; null
                    // becomes empty.
                    string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
                    // The 0000 login keeps out-branches whose header is 0000, with the same
                    // other-side exclusion as the area case.
                    if (currentBranchNo == "0000")
                    {
                        strWhere.Append("  and C.branch_header='0000'");
                        strWhere.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                    }
                    else if (this.IsBranchHeader(currentBranchNo))
                    {
                        // A header branch sees rows whose branch_flag prefix is a branch under it,
                        // or is itself when its trade_type is '1'.
                        strWhere.Append(" and left(m.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                    }
                    else
                    {
                        // Any other branch sees DO sheets it sent and DI sheets it received,
                        // matched by four-character prefix.
                        strWhere.Append("  and ((m.trans_no = 'DO' and left(m.branch_no,4) = '" + safeBranchNo + "') or (m.trans_no = 'DI' and left(m.d_branch_no,4) = '" + safeBranchNo + "')) ");
                    }
                }
            }

            bool usePriceData = this.UsePriceDataAuthorization();
            // Read regardless of the setting; the outcome is used only when price authorisation is
            // on.
            bool hasDataRight = this.CheckDataGrant(currentOperId, out DataRightType drType, out string drValue);
            if (usePriceData)
            {
                if (hasDataRight)
                {
                    // Brand grants: with brand_one_level_6bit "1" the full brand must be listed;
                    // otherwise its first two characters or its first character must be. drValue
                    // goes in as raw SQL list text.
                    if (drType == DataRightType.BrandNo)
                    {
                        string oneLevel = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (oneLevel == "1")
                        {
                            strWhere.AppendFormat(" AND (i.item_brand IN({0})) ", drValue);
                        }
                        else
                        {
                            strWhere.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", drValue);
                        }

                    }
                    else if (drType == DataRightType.ClassNo)
                    {
                        //商品类型的上层有字母
                        strWhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", drValue);
                    }
                }
                else
                {
                    // With price authorisation on but no grant data, an always-false clause means
                    // no rows. A grant of another type adds no item filter.
                    strWhere.Append(" AND 1=2");
                }
            }

            // strWhere may be empty here, in which case {0} gets nothing and only the join
            // conditions filter the rows.
            string wheresqlStr = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";

            // Arguments fill {0}, {1} and {2} in that order; literal braces added to the template
            // would need doubling.
            string sqlStr = string.Format(strSql, wheresqlStr, selMoBranch.ToString(), selMiBranch.ToString());
            return sqlStr;
        }

        /// <summary>
        /// Each alias must be an output column of the template.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                    SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt";
        }

        protected override string GetDefaultSort()
        {
            //默认排序字段
            return "work_date";
        }

        /// <summary>
        /// Adds a parameter only under the same non-blank tests GetSqlString uses, so the two stay
        /// in step.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            //创建语句的Sqlparameter参数列表
            List<SqlParameter> pars = new List<SqlParameter>();

            //查询日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? bdate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dbdate = new DateTime(1900, 1, 1, 0, 0, 0);
                // A null conversion keeps the fixed early floor.
                if (bdate != null) dbdate = (DateTime)bdate;

                pars.Add(new SqlParameter("@beginDate", dbdate));
            }

            //查询日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? edate = conditions["endDate"].ToObject<DateTime?>();
                DateTime dedate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (edate != null)
                {
                    //默认查询结束日期设置所实际结束日期+当前营业时间
                    DateTime sDate = (DateTime)edate;
                    // Worked: an end date of today or later with time supplied uses time, cutting
                    // off at that moment. An earlier date, or no time, becomes that day at
                    // 23:59:59.
                    if (DateTime.Compare(sDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        dedate = (DateTime)time;
                    }
                    else
                    {
                        dedate = ((DateTime)edate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                pars.Add(new SqlParameter("@endDate", dedate));
            }

            //查询出库门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match for LIKE: " 01 " becomes "01%".
                pars.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //查询入库门店
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            //查询分类门店
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            //查询入库门店分类
            if (conditions.ContainsKey("m_branch_clsno") && !string.IsNullOrEmpty(conditions["m_branch_clsno"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@m_branch_clsno", conditions["m_branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            //查询单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            //货号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {

                pars.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {

                pars.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            //商品主供应商
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                // Exact supplier code, matching the = comparison in the query.
                pars.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim()));
            }
            //业务类型
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                pars.Add(new SqlParameter("@trade_type", conditions["trade_type"].ToObject<string>().Trim()));
            }
            return pars;
        }
    }
}
