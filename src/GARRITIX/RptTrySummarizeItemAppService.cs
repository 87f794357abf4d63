/*
 * Totals approved 'TO' and 'TI' inventory sheets per item and per detail valid price, as a grid
 * report run through BaseReportAppService. GetSqlString builds the SELECT and a WHERE clause. Its
 * optional filters use named placeholders, and GetParams must supply a SqlParameter for exactly
 * those placeholders, so both methods apply the same test: the key is present and its trimmed
 * value is non-empty. Branch scope and brand or item-class rights are written into the WHERE text
 * directly rather than passed as parameters. GetSumSqlString and GetDefaultSort name result
 * columns, so both depend on the aliases in the SELECT.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 试销调出入汇总（按商品） 业务服务实现
    /// </summary>
    public class RptTrySummarizeItemAppService : BaseReportAppService<RptTrySummarizeItemDTO>
    {
        /// <summary>
        /// Returns the query with its {0} slot filled by the WHERE clause. The @ placeholder values
        /// come from GetParams, so any new filter here needs a matching parameter there.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // Because d.valid_price is in the GROUP BY, an item moved at two prices gives two
            // rows. In each row mo_sale_price and mi_sale_price hold that price, or 0 when the row
            // has no sheets of that direction, since the CASE falls to ELSE 0. The tax columns
            // treat valid_price as tax-inclusive: qty 2 at 113 with tax 0.13 gives amount 226,
            // untaxed 226/1.13 = 200 and tax 26. tax_amt adds 26 for TI and subtracts 26 for TO.
            string retSql = @"
SELECT  i.item_no AS item_no ,  --款号
        i.item_subno AS item_subno ,  --自编码
        i.item_size ,
        i.unit_no ,
        dbo.fn_get_sup_name(i.main_supcust, 'S') AS sup_name ,
        i.item_name AS item_name , --品名
        i.item_brand AS item_brand ,--品牌
        item_brandname = ( SELECT   item_brandname FROM t_bd_item_brand  WHERE item_brand = i.item_brand) , ---品牌
        SUM(d.real_qty * ISNULL(d.sale_price, 0)) AS sale_total ,--售价汇总
        SUM(CASE m.trans_no WHEN 'TO' THEN d.real_qty ELSE 0 END) AS mo_qty ,  ---调出数量
        SUM(CASE m.trans_no WHEN 'TI' THEN d.real_qty ELSE 0 END) AS mi_qty ,  --调入数量
        SUM(CASE m.trans_no WHEN 'TO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt , --调出金额
        SUM(CASE m.trans_no WHEN 'TI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt , --调入金额
        MAX(CASE m.trans_no WHEN 'TO' THEN d.valid_price ELSE 0 END) AS mo_sale_price ,  ---调出价
        MAX(CASE m.trans_no WHEN 'TI' THEN d.valid_price ELSE 0 END) AS mi_sale_price , --调入价
        SUM(CASE m.trans_no WHEN 'TO' THEN d.real_qty * i.sale_price ELSE 0 END) AS mo_sale_amt , --调出零售金额
        SUM(CASE m.trans_no WHEN 'TI' THEN d.real_qty * i.sale_price ELSE 0 END) AS mi_sale_amt ,  --调入零售金额
        SUM(CASE m.trans_no
              WHEN 'TI'
              THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              WHEN 'TO'
              THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              ELSE 0
            END) AS tax_amt ,--税额
        SUM(CASE m.trans_no
              WHEN 'TO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mo_amt ,--调出不含税金额
        SUM(CASE m.trans_no
              WHEN 'TI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mi_amt , ---调入不含税金额
        i.item_clsno AS item_clsno ,
        ( SELECT item_clsname FROM t_bd_item_cls WHERE  t_bd_item_cls.item_clsno = i.item_clsno) AS item_clsname
FROM    t_bd_item_info i ,
        t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_branch_info C
{0}
GROUP BY i.item_no,i.item_subno,i.item_name,i.item_clsno,i.item_size,i.unit_no,i.main_supcust,i.item_brand,d.valid_price";

            // The FROM tables are listed with commas and are joined only by the fixed conditions
            // appended here. Dropping one of these conditions turns the query into a cross
            // product.
            StringBuilder sbWhere = new StringBuilder();

            sbWhere.Append(" AND (m.trans_no = 'TO' OR m.trans_no = 'TI')");
            sbWhere.Append(" AND m.approve_flag = '1'");
            sbWhere.Append(" AND m.sheet_no = d.sheet_no");
            sbWhere.Append(" AND d.item_no = i.item_no");
            // C is matched on the first four characters of the sending branch for TO sheets and of
            // the receiving branch for TI sheets. The branch_clsno filter below therefore tests
            // whichever side the sheet's direction selects.
            sbWhere.Append(@" AND (( m.trans_no = 'TO' AND LEFT(m.branch_no, 4) = C.branch_no  )
                                OR ( m.trans_no = 'TI' AND LEFT(m.d_branch_no, 4) = C.branch_no ))");

            // Each optional filter is added only when its key exists and its trimmed value is
            // non-empty. GetParams uses the same test, so every placeholder written here gets a
            // value.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND m.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND m.work_date <= @endDate ");
            }

            // GetParams appends '%' to these values, so each LIKE is a prefix match: item_no '12'
            // matches '1203'.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append("  AND m.sheet_no LIKE @sheet_no");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND m.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND m.d_branch_no LIKE @d_branch_no");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND i.item_brand LIKE @item_brand");
            }
            // Operator 1001 skips branch scoping entirely. A non-0000 branch is compared with '='
            // against one granted value. A 0000 area login uses the granted value as an IN list. A
            // 0000 login that is not an area login gets no branch filter. The granted text is
            // inserted as SQL, so it must already be a valid literal or list.
            string grantedBranch = GetGrantBranch(currentOperId, currentBranchNo,isAreaLogin,currentAreaNo,true);
            if (currentOperId != "1001")//非系统管理员没有全部分店数据权限
            {
                if (currentBranchNo != "0000")//不是总部用户则只有本店数据
                {
                    if (!string.IsNullOrEmpty(grantedBranch))
                    {
                        sbWhere.AppendFormat(" AND left(m.branch_flag,4)={0}", grantedBranch);// 1 单据相关
                    }
                    else
                    {
                        // 1=2 makes the query return no rows when no branch is granted.
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else//总部用户要判断是否区域用户
                {
                    if (currentBranchNo == "0000" && isAreaLogin)//区域用户
                    {
                        if (!string.IsNullOrEmpty(grantedBranch))
                        {
                            sbWhere.AppendFormat(" AND left(m.branch_flag,4) IN({0})", grantedBranch);// 1 单据相关
                        }
                        else
                        {
                            sbWhere.Append(" AND 1=2");
                        }
                    }
                }
            }

            // Brand or item-class rights apply only when UsePriceDataAuthorization is on. In that
            // case an operator with no grant gets no rows, and any DataRightType other than the
            // two checked adds no filter. dataRights goes straight into IN(...), so it must be a
            // ready SQL list.
            DataRightType dataRightType;
            string dataRights;
            bool sysCanSeePriceAssemblys = this.UsePriceDataAuthorization();
            bool isHaveRight = CheckDataGrant(currentOperId, out dataRightType, out dataRights);
            if (sysCanSeePriceAssemblys)
            {
                if (isHaveRight)
                {
                    if (dataRightType == DataRightType.品牌)
                    {
                        string brandLengthBeyondSetting = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        // When brand_one_level_6bit is "1", the full brand code must be in the
                        // list. Otherwise a brand passes if its first two or first one characters
                        // are: a granted '01' admits brand '0105'.
                        if (brandLengthBeyondSetting == "1")
                        {
                            sbWhere.AppendFormat(" AND (i.item_brand IN({0})) ", dataRights);
                        }
                        else
                        {
                            sbWhere.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataRights);
                        }
                    }
                    else if (dataRightType == DataRightType.商品分类)
                    {
                        // Item classes are matched the same way, on their first two or first one
                        // characters.
                        sbWhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataRights);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }


            // sbWhere always holds the fixed join conditions by now, so the WHERE branch is always
            // taken. The 1=1 lets every fragment begin with ' AND'.
            string strWhere = sbWhere.Length > 0
                ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString())
                : "";
            string retFinalSql = string.Format(retSql, strWhere);

            return retFinalSql;
        }

        /// <summary>
        /// 获取要汇总的列
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Columns for the totals row, named by the SELECT aliases. The unit prices and the
            // retail amounts mo_sale_amt and mi_sale_amt are not totaled.
            return @"SUM(sale_total) AS sale_total,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
        }

        /// <summary>
        /// Sort column handed to the base class; it must be a column of the result.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Builds values for the placeholders GetSqlString added. time is used only to cap an end
        /// date that falls today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            DateTime? dtValue;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dtValue = conditions["beginDate"].ToObject<DateTime?>();
                // If the begin value converts to no DateTime, the fixed early date above is used
                // as the lower bound.
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtValue.HasValue)
                    beginDate = dtValue.Value;
                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dtValue = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtValue.HasValue)
                {
                    // An end day of today or later is replaced by time when time is given.
                    // Otherwise the end becomes that day's 23:59:59, so the whole last day is
                    // included: a past day D given at midnight becomes D 23:59:59. If conversion
                    // yields no value, the far-future default stays.
                    if (DateTime.Compare(dtValue.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = dtValue.Value.AddDays(0).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDate));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus '%' forms the prefix pattern the LIKE clauses expect. The
                // parameter names here must match the placeholders in GetSqlString exactly.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }
    }
}
