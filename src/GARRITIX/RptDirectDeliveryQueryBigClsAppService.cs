/*
 * Builds the query for a direct-delivery report that totals approved DO and DI sheet lines by
 * out-branch, in-branch and two-character item class. GetSqlString reads system settings and picks
 * one of two templates on send_open_branch. It then assembles a WHERE clause from the posted
 * conditions, the operator's branch scope and price-data grants, and places it at the template's
 * {0}. GetParams builds the named parameters from the same conditions under the same non-blank
 * tests, so every @name the WHERE text uses is supplied. The sum list and default sort name
 * columns that both templates output.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 直配销售查询(大类查询)报表，SQL由产品提供
    /// </summary>
    public class RptDirectDeliveryQueryBigClsAppService : BaseReportAppService<RptDirectDeliveryQueryClassDTO>
    {
        private new ISysSettingService sysSetSrv = new SysSettingService();

        #region "报表打印"

        /// <summary>
        /// 获取统计查询SQL
        /// </summary>
        /// <returns>SQL语句</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string garritix_in_out = sysSetSrv.GetSystemValByVarId("garritix_in_out", "0"); //直配调拨出入库方式0-单据生成出入库，1-实时出入库
            // Only the exact value "1" switches to full branch codes; any other value, including
            // the default "0", keeps four-character prefixes.
            bool send_open_branch = sysSetSrv.GetSystemValByVarId("send_open_branch", "0")=="1";
            // Default template: branch codes are cut to their first four characters in the select,
            // the name lookups and the GROUP BY, so all codes sharing those characters fold into
            // one row. Each line counts toward mo_* for a DO sheet and mi_* for a DI sheet, and
            // tax_amt is DI tax minus DO tax. Worked: a DO line of qty 2, price 11.3, tax 0.13
            // gives mo_amt 22.6, notax_mo_amt 20 and tax_amt −2.6.
            string sql = @"
SELECT  LEFT(m.branch_no, 4) AS branch_no ,---调出分店编码
        branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,--调出分店名称
        LEFT(m.d_branch_no, 4) AS d_branch_no ,--调入分店编码
        d_branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,--调入分店名称
        left(i.item_clsno,2) AS item_clsno ,
        --c.item_clsname AS item_clsname ,
        item_clsname =( SELECT t_bd_item_cls.item_clsname FROM t_bd_item_cls WHERE item_clsno = left(i.item_clsno,2)) ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty , --调出数量
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt ,
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt ,
        SUM(CASE m.trans_no
              WHEN 'DI' THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              WHEN 'DO' THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              ELSE 0
            END) AS tax_amt , --税额
        SUM(CASE m.trans_no
              WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mo_amt ,--调出不含税金额
        SUM(CASE m.trans_no
              WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mi_amt ---调入不含税金额
FROM    t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_item_cls c ,
		t_bd_branch_info e,
        t_bd_branch_info e2,
		t_bd_item_info i
{0}
GROUP BY LEFT(m.branch_no,4),LEFT(m.d_branch_no,4),left(i.item_clsno,2) ";
            // Full-code template: same figures, but branches are selected, named and grouped by
            // their whole codes, so each code gets its own row.
            if (send_open_branch)
            {
                sql = @"
                        SELECT  m.branch_no AS branch_no ,---调出分店仓库编码
                                branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = m.branch_no) ,--调出分店仓库名称
                                m.d_branch_no AS d_branch_no ,--调入分店仓库编码
                                d_branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = m.d_branch_no) ,--调入分店仓库名称
                                left(i.item_clsno,2) AS item_clsno ,
                                --c.item_clsname AS item_clsname ,
                                item_clsname =( SELECT t_bd_item_cls.item_clsname FROM t_bd_item_cls WHERE item_clsno = left(i.item_clsno,2)) ,
                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty , --调出数量
                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,
                                SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt ,
                                SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt ,
                                SUM(CASE m.trans_no
                                      WHEN 'DI' THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
                                      WHEN 'DO' THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS tax_amt , --税额
                                SUM(CASE m.trans_no
                                      WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS notax_mo_amt ,--调出不含税金额
                                SUM(CASE m.trans_no
                                      WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
                                      ELSE 0
                                    END) AS notax_mi_amt ---调入不含税金额
                        FROM    t_im_sheet_master m ,
                                t_im_sheet_detail d ,
                                t_bd_item_cls c ,
		                        t_bd_branch_info e,
                                t_bd_branch_info e2,
		                        t_bd_item_info i
                        {0}
                        GROUP BY m.branch_no,m.d_branch_no,left(i.item_clsno,2) ";
            }
            // These clauses are appended unconditionally, so the builder is never empty and the
            // WHERE below is always emitted. Only approved sheets whose order_status is not '5'
            // are counted.
            StringBuilder strSQL = new StringBuilder();
            strSQL.Append(" AND m.sheet_no = d.sheet_no");
            strSQL.Append(" AND m.approve_flag = '1'");
            strSQL.Append(" AND m.order_status<>'5'");
            // e is the out-branch record and e2 the in-branch record. They are joined in the same
            // form the chosen template groups by: four-character prefixes here, full codes in the
            // else branch. The branch-class and trade-type filters read these two records.
            if (!send_open_branch)
            {
                strSQL.Append("  AND ((m.trans_no = 'DO' OR m.trans_no = 'DI') AND LEFT(m.branch_no, 4)  = e.branch_no and LEFT(m.d_branch_no, 4) = e2.branch_no ) ");
            }
            else
            {
                strSQL.Append("  AND ((m.trans_no = 'DO' OR m.trans_no = 'DI') AND  m.branch_no = e.branch_no and m.d_branch_no = e2.branch_no ) ");
            }
            
            // The class table joins on the item's full class code, while the output groups and
            // names rows by its first two characters.
            strSQL.Append(" AND d.item_no = i.item_no");
            strSQL.Append(" AND c.item_clsno = i.item_clsno");

            // Each optional clause is guarded by exactly the test GetParams uses to add its
            // parameter. Changing one without the other leaves an @name without a value.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strSQL.Append(" AND m.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strSQL.Append(" AND m.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                strSQL.Append("  AND m.sheet_no LIKE @sheet_no");
            }
            // Branch filters compare the full stored codes by prefix, in both templates.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strSQL.Append(" AND m.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                strSQL.Append(" AND m.d_branch_no LIKE @d_branch_no");
            }
            // Both class filters apply when both values are given. A single-side filter applies
            // when the other value is blank or its key is missing.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())
                && conditions.ContainsKey("m_branch_clsno") && !string.IsNullOrEmpty(conditions["m_branch_clsno"].ToObject<string>().Trim()))
            {
                strSQL.Append(" AND (e.branch_clsno LIKE @branch_clsno and  e2.branch_clsno LIKE @m_branch_clsno) ");
            }
            else if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim())
                  && (!conditions.ContainsKey("m_branch_clsno") || string.IsNullOrEmpty(conditions["m_branch_clsno"].ToObject<string>().Trim())))
            {
                strSQL.Append(" AND e.branch_clsno LIKE @branch_clsno ");
            }
            else if ((!conditions.ContainsKey("branch_clsno") || string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                  && conditions.ContainsKey("m_branch_clsno") && !string.IsNullOrEmpty(conditions["m_branch_clsno"].ToObject<string>().Trim()))
            {
                strSQL.Append(" AND e2.branch_clsno LIKE @m_branch_clsno ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strSQL.Append(" AND i.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strSQL.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strSQL.Append(" AND i.item_brand LIKE @item_brand");
            }
            // trade_type is checked on the out-branch record only.
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                strSQL.Append(" AND e.trade_type = @trade_type");
            }

            // Operator 1001 and super-grant operators skip the branch-scope clauses entirely.
            bool supperGrant = _grantSrv.SuperGrant_flag(currentOperId);
            if (currentOperId != "1001" && !supperGrant)
            {
                if (isAreaLogin)
                {
                    // The returned list is pasted into IN(...) as raw text, so it must already be
                    // a comma-separated list of SQL literals.
                    string areaBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // DI rows count when their in-branch prefix is in the list, and DO rows when
                    // their out-branch prefix is.
                    strSQL.Append(" AND ((m.trans_no='DI' and left(m.d_branch_no,4) IN(" + areaBranchNo + ")) or (m.trans_no='DO' and left(m.branch_no,4) IN(" + areaBranchNo + "))) ");
                    // Also drops DI rows whose out-branch, and DO rows whose in-branch, is a
                    // four-character branch under a header other than 0000.
                    strSQL.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                }
                else
                {
                    if (currentBranchNo == "0000") //总店登录
                    {
                        // For the 0000 login, only out-branches whose header is 0000 remain, plus
                        // the same exclusion as in the area case.
                        strSQL.Append("  and e.branch_header='0000'  ");
                        strSQL.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                    }
                    else
                    {
                        // Doubling single quotes keeps the branch code inside the quoted literals
                        // below; a null code becomes an empty string.
                        string branchNoSql = (currentBranchNo ?? "").Replace("'", "''");
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees rows whose branch_flag prefix is one of the
                            // branches under it, or is itself when its trade_type is '1'.
                            strSQL.Append(" and left(m.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + branchNoSql + "' or ( trade_type='1' and branch_no='" + branchNoSql + "')) ");
                        }
                        else
                        {
                            // An ordinary branch sees only DO sheets sent from it and DI sheets
                            // received into it, both matched by four-character prefix.
                            strSQL.Append("  and ((m.trans_no = 'DO' and left(m.branch_no,4) = '" + branchNoSql + "') or (m.trans_no = 'DI' and left(m.d_branch_no,4) = '" + branchNoSql + "')) ");
                        }
                    }
                }
            }

            //价格授权
            var priceAuth = UsePriceDataAuthorization();
            EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType prcRightType = default(EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType);
            string prcRightCodes = null;
            // The grant is read even when price authorisation is off; its result only matters
            // inside the block below.
            var hasPrcRight = CheckDataGrant(currentOperId, out prcRightType, out prcRightCodes);
            if (priceAuth)//启用了价格授权
            {
                if (hasPrcRight)//有价格授权数据
                {
                    // Brand grants: with brand_one_level_6bit set to "1" the item's full brand
                    // code must be in the list. Otherwise its first two characters or its first
                    // character must be.
                    if (prcRightType == DataRightType.Brand)
                    {
                        var brand_one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level == "1")
                        {
                            strSQL.AppendFormat(" AND (i.item_brand IN({0})) ", prcRightCodes);
                        }
                        else
                        {
                            // prcRightCodes is substituted into both IN lists as raw text, so it
                            // must already be SQL list items.
                            strSQL.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", prcRightCodes);
                        }
                    }
                    else if (prcRightType == DataRightType.ItemCls)
                    {
                        // Class grants match the first two characters or the first character of
                        // the item class. A grant of any other type adds no filter.
                        strSQL.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", prcRightCodes);
                    }
                }
                else
                {
                    // With price authorisation on but no grant data, an always-false clause is
                    // added, so the report returns no rows.
                    strSQL.Append(" AND 1=2");
                }
            }

            // strSQL is never empty here, so "WHERE 1=1" is always produced and every clause's
            // leading AND attaches to it.
            var strWehere = strSQL.Length > 0 ? string.Format(" WHERE 1=1 {0}", strSQL.ToString()) : "";
            // Fills the single {0} placeholder; any literal brace added to a template would have
            // to be doubled for string.Format.
            var strSql = string.Format(sql, strWehere);

            return strSql;
        }

        /// <summary>
        /// Both templates output all seven of these aliases, so the sum works whichever template
        /// was chosen.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
        }

        /// <summary>
        /// branch_no exists in both templates, as a prefix or as a full code.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <returns>SQL参数</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Conditions are tested exactly as in GetSqlString, so each @name referenced there
            // gets a value here.
            var lstParam = new List<SqlParameter>();
            DateTime? _date;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                _date = conditions["beginDate"].ToObject<DateTime?>();
                // A null conversion leaves the fixed early floor as the lower bound.
                var dtm = new DateTime(1900, 1, 1, 0, 0, 0);
                if (_date != null) dtm = (DateTime)_date;
                lstParam.Add(new SqlParameter("@beginDate", dtm));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                _date = conditions["endDate"].ToObject<DateTime?>();
                var dtm = new DateTime(9999, 1, 1, 0, 0, 0);
                if (_date != null)
                {
                    // An end date of today or later, with time supplied, uses time itself. An
                    // earlier date, or no time, becomes that day at 23:59:59, so a whole past day
                    // is included.
                    if (DateTime.Compare((DateTime)_date, DateTime.Now.Date) >= 0 && time != null)
                    {
                        dtm = (DateTime)time;
                    }
                    else
                    {
                        dtm = ((DateTime)_date).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                lstParam.Add(new SqlParameter("@endDate", dtm));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Code-like filters get a trailing % for prefix matching with LIKE; for example, "
                // 01 " becomes "01%".
                lstParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("m_branch_clsno") && !string.IsNullOrEmpty(conditions["m_branch_clsno"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@m_branch_clsno", conditions["m_branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                 lstParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                 lstParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                 lstParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                 // trade_type is compared with =, so it gets no wildcard.
                 lstParam.Add(new SqlParameter("@trade_type", conditions["trade_type"].ToObject<string>().Trim()));
            }
            return lstParam;
        }
        #endregion 报表打印 end
    }
}
