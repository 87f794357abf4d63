/*
 * Builds the SQL for a per-item report of approved 'DO' and 'DI' sheets, with quantities, amounts,
 * tax and retail totals grouped by item and resolved supplier. GetSqlString fills a query template
 * from the condition dictionary and the caller's branch, operator grants and price data rights.
 * GetParams reads the same condition keys and supplies the matching @-parameters, so each key
 * checked in one method must be checked the same way in the other. GetSumSqlString and
 * GetDefaultSort give the base report class the column totals and the default ordering.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// The base class takes the SQL, parameters, sum list and sort key from these overrides and
    /// shapes rows into RptDirectDeliveryQueryItemDTO.
    /// </summary>
    public class RptDirectDeliveryQueryItemAppService : BaseReportAppService<RptDirectDeliveryQueryItemDTO>

    {
        ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// Returns the full SELECT text with {0} replaced by a WHERE clause and {1} by an extra
        /// join filter. It reads none of the values for the user filters; it only adds
        /// placeholders, and GetParams binds them. Grant and data-right filters are different:
        /// their values are written straight into the SQL text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
             // Head office "0000", or a branch whose GetIsSupVisible flag is "1", sees real
             // supplier names. Every other branch sees a masked name.
             bool isShowSup = false;
            var branchServ = new BranchService();
            if (currentBranchNo == "0000" || branchServ.GetIsSupVisible(currentBranchNo) == "1")
            {
                isShowSup = true;
            }


            var sheetdi = sysSetSrv.GetSystemValByVarId("garritix_in_out","0",true);
            // This fragment goes straight into the select list, so it keeps its trailing comma for
            // the column that follows.
            var strsup_no = " '****' AS sup_name , ";
            if (isShowSup)
            {
                strsup_no = "dbo.fn_get_sup_name(cc.supcust_no, 'S') AS sup_name  ,";
            }
            // In this interpolated string, {{1}} and {{0}} come out as literal {1} and {0} for the
            // string.Format call at the end. The join b picks the branch-specific main supplier
            // for the item. If there is none, cc falls back to i.main_supcust. Because cc is an
            // inner join with supcust_flag 'S', rows with no matching supplier drop out. Tax
            // amounts assume valid_price includes tax. For example, qty 2 at 11.3 with tax 0.13
            // gives 22.6, tax 2.6 and net 20. tax_amt adds this for 'DI' and subtracts it for
            // 'DO'.
            string strSql = $@"
SELECT  i.item_no AS item_no ,  --款号
        i.item_subno AS item_subno ,  --自编码
        i.item_size ,
        i.unit_no ,
        {strsup_no}
        cc.supcust_no as sup_no,--供应商编码
        i.item_name AS item_name , --品名
        i.item_brand AS item_brand ,--品牌
        item_brandname = ( SELECT   item_brandname FROM t_bd_item_brand  WHERE item_brand = i.item_brand) , ---品牌
        SUM(d.real_qty * ISNULL(d.sale_price, 0)) AS sale_total ,--售价汇总
        SUM((CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS mosale_total ,
        SUM((CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS misale_total ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty ,  --调出数量
        SUM(CASE m.trans_no WHEN 'DO' THEN d.large_qty ELSE 0 END) AS mo_large_qty ,  --调出箱数
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,  --调入数量
        SUM(CASE m.trans_no WHEN 'DI' THEN d.large_qty ELSE 0 END) AS mi_large_qty ,  --调入箱数
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt , --调出金额
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt , --调入金额
        ISNULL(AVG(CASE m.trans_no WHEN 'DO' THEN d.valid_price END), 0) AS mo_sale_price ,  ---调出价
        ISNULL(AVG(CASE m.trans_no WHEN 'DI' THEN d.valid_price END), 0) AS mi_sale_price , --调入价
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * i.sale_price ELSE 0 END) AS mo_sale_amt , --调出零售金额
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * i.sale_price ELSE 0 END) AS mi_sale_amt ,  --调入零售金额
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
        i.item_clsno AS item_clsno ,i.sale_price,
        ( SELECT item_clsname FROM t_bd_item_cls WHERE  t_bd_item_cls.item_clsno = i.item_clsno) AS item_clsname
FROM    t_bd_item_info i
         INNER JOIN t_im_sheet_detail d ON i.item_no = d.item_no
        inner join t_im_sheet_master m on m.sheet_no=d.sheet_no and m.approve_flag='1' and (m.trans_no = 'DO' OR m.trans_no = 'DI') and  m.order_status<>'5'
        inner join t_bd_branch_info C on (( m.trans_no = 'DO' AND LEFT(m.branch_no, 4) = C.branch_no  ) OR ( m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = C.branch_no ))
        left join t_bd_branch_mainsup b ON (( m.trans_no = 'DO' AND LEFT(m.branch_no, 4) = b.branch_no  ) OR ( m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = b.branch_no )) and b.item_no = d.item_no {{1}}
        inner join t_bd_supcust_info cc ON cc.supcust_no = isnull(b.supcust_no,i.main_supcust) and cc.supcust_flag='S'
{{0}}
GROUP BY i.item_no,i.item_subno,i.item_name,i.item_clsno,i.item_size,i.unit_no,i.item_brand,i.sale_price,i.purchase_spec,cc.supcust_no";


            // whereSql collects the conditions for {0}. beitem collects the extra condition on the
            // supplier join for {1}.
            var whereSql = new StringBuilder();
            var beitem = new StringBuilder();
            // Set when the user filters by either branch. Without such a filter, head office
            // narrows the supplier join to its own main-supplier rows.
            bool flagbr = false;
            //订货日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {

                // A condition is added only when its key is present and not blank after trimming.
                // GetParams uses the same test, so the SQL and the parameter list stay matched.
                whereSql.Append(" AND m.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND m.work_date <= @endDate ");
            }

            //单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The prefix match works because GetParams appends "%" to the value, so "01"
                // becomes "01%".
                whereSql.Append("  AND m.sheet_no LIKE @sheet_no");
            }
            //调出部门
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND m.branch_no LIKE @branch_no");
                flagbr = true;
            }

            //调入仓店
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND m.d_branch_no LIKE @d_branch_no");
                flagbr = true;
            }

            //分店类型
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {

                // c refers to the branch row C. It is the source branch for 'DO' and the
                // destination branch for 'DI', matched on the first four characters.
                whereSql.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }
            //款号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {

                whereSql.Append(" AND i.item_no LIKE @item_no");
            }

            //品类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {

                whereSql.Append(" AND i.item_clsno LIKE @item_clsno");
            }

            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND i.item_brand LIKE @item_brand");
            }

            //供应商
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {

                // The supplier filter uses exact equality and no wildcard, to match its parameter.
                whereSql.Append(" AND cc.supcust_no = @main_supcust");
            }
            //部门类别
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {

                whereSql.Append(" AND c.trade_type = @trade_type");
            }


            if (currentBranchNo == "0000" && !flagbr)
            {
                // This goes into {1}, inside the LEFT JOIN, so it limits which supplier rows b can
                // match. Items with no match still fall back to their main supplier.
                beitem.Append(" and b.branch_no='0000' ");

            }
            // Operator "1001" and operators with the super grant flag skip every branch
            // restriction below.
            var flag = _grantSrv.SuperGrant_flag(currentOperId);
            if (currentOperId != "1001" && !flag)
                        {
                // For area login, a sheet counts only if its own-side branch is in the granted
                // list: the destination for 'DI', the source for 'DO'. The counterpart branch must
                // also not be a four-character branch whose header is not "0000".
                if(isAreaLogin)
                {
                    var strbran = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                    // strbran is placed straight inside IN(...), so it must already be a quoted,
                    // comma-separated list.
                    whereSql.Append(" AND ((m.trans_no='DI' and left(m.d_branch_no,4) IN(" + strbran + ")) or (m.trans_no='DO' and left(m.branch_no,4) IN(" + strbran + "))) ");

                    whereSql.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                }
                else if (currentBranchNo == "0000")
                {
                    // For head office, the report is limited to branches headed by "0000", with
                    // the same counterpart exclusion as area login.
                    whereSql.Append("  and C.branch_header='0000'  ");
                    whereSql.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                }
                        else if (IsBranchHeader(currentBranchNo))
                            {
                                // The branch number is written into the SQL as a literal. Doubling
                                // single quotes keeps it inside its quoted string, and null
                                // becomes an empty string.
                                var safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
                                // For a branch header, sheets match if the first four characters
                                // of branch_flag fall within its own group: branches it heads, or
                                // itself when its trade_type is '1'.
                                whereSql.Append(" and left(m.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo +
                                                "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                            }
                        else
                            {
                                var safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
                                // For a plain branch, only its own side of each sheet counts: the
                                // sender on 'DO' sheets and the receiver on 'DI' sheets.
                                whereSql.Append("  and ((m.trans_no = 'DO' and left(m.branch_no,4) = '" + safeBranchNo + "') or (m.trans_no = 'DI' and left(m.d_branch_no,4) = '" + safeBranchNo + "')) ");
                            }

            }

            //利用价格数据权限 
            bool usePriceDataAuth = UsePriceDataAuthorization();

            DataRightType type;
            string dataRight;
            // dataRight is written into IN(...) as given, so it must already be a formatted list
            // of quoted codes.
            bool bDataRight = CheckDataGrant(currentOperId, out type, out dataRight);
            //需要考虑价格权限 开启数据权限 且有品牌 品类数据权限
            if (usePriceDataAuth)
            {
                // Data-right filters apply only when price data authorization is on. With it on
                // and no grant found, the query returns no rows.
                if (bDataRight)
                {
                    if (type == DataRightType.BRAND)
                    {
                        // With the six-bit brand setting "1", brands are matched whole. Otherwise
                        // only their first one or two characters are compared with the granted
                        // codes.
                        string brand_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_level_6bit == "1")
                        {
                            whereSql.AppendFormat(" AND (i.item_brand IN({0})) ", dataRight);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataRight);
                        }
                    }
                    else if (type == DataRightType.CATEGORY)
                    {
                        // Categories are matched on their first one or two characters, so a grant
                        // on a top-level code also covers its subcategories.
                        whereSql.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataRight);
                    }
                }
                else
                {
                    // 1=2 is always false, so the result is empty and not unfiltered.
                    whereSql.Append(" AND 1=2");
                }
            }
            // The clause starts with "1=1" so that every appended condition can begin with AND.
            // With no conditions, {0} becomes empty.
            string strwhere = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString())
                                                 : "";

            // Any brace the template left after interpolation would be read by string.Format here,
            // so the template must contain only the {0} and {1} markers.
            string sql = string.Format(strSql, strwhere, beitem.ToString());

            return sql;
        }

        /// <summary>
        /// Gives the totals row's aggregates. Each alias must name a column produced by
        /// GetSqlString.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_total) AS sale_total,SUM(mosale_total) AS mosale_total,SUM(misale_total) AS misale_total,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt,SUM(mo_large_qty) AS mo_large_qty,SUM(mi_large_qty) AS mi_large_qty";
        }

        /// <summary>
        /// item_no is a GROUP BY column, so each row of the result has one value to sort on.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Builds the SqlParameter list for the placeholders that GetSqlString added, using the
        /// same presence-and-non-blank test on each key. The time argument can serve as the end
        /// bound when the end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var endDateParam = conditions["beginDate"].ToObject<DateTime?>();
                // If the value does not convert to a date, the fixed minimum in the code is used
                // instead.
                DateTime edate = new DateTime(1900, 1, 1, 0, 0, 0); ;
                if (endDateParam.HasValue) edate = endDateParam.Value;
                list.Add(new SqlParameter("@beginDate", edate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDateParam = conditions["endDate"].ToObject<DateTime?>();
                // If the value does not convert to a date, the fixed far-future bound is used.
                DateTime edate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDateParam.HasValue)
                {
                    // If the end date is today or later and a time is given, that time is used as
                    // the upper bound.
                    if (DateTime.Compare(endDateParam.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        edate = time.Value;
                    }
                    else
                    {
                        // Otherwise the end date is extended to 23:59:59 on the same day, so the
                        // whole day is included.
                        edate = endDateParam.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", edate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each LIKE parameter gets a trailing "%", which makes the LIKE in GetSqlString a
                // prefix match.
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))

            {
                list.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("main_supcust") && !string.IsNullOrEmpty(conditions["main_supcust"].ToObject<string>().Trim()))
            {
                // main_supcust and trade_type are compared with "=", so they are bound without a
                // wildcard.
                list.Add(new SqlParameter("@main_supcust", conditions["main_supcust"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("trade_type") && !string.IsNullOrEmpty(conditions["trade_type"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@trade_type", conditions["trade_type"].ToObject<string>().Trim()));
            }
            return list;
        }
    }

}
