/*
 * Totals approved 'TO' and 'TI' inventory sheets per sending branch, receiving branch, item and
 * detail valid price, as a grid report run through BaseReportAppService. GetSqlString builds the
 * SELECT and a WHERE clause, and GetParams fills its named placeholders. Both methods test each
 * condition the same way (key present, trimmed value non-empty), so the SQL and the parameter list
 * stay in step. Branch scope and brand or item-class rights are written into the SQL text itself.
 * GetSumSqlString and GetDefaultSort refer to the SELECT's aliases, and the column settings in
 * RptTrySummarizeItemBranchColumnCtrl use the same field names.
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
    /// 试销调出入汇总(按商品分店)  业务服务实现
    /// </summary>
    public class RptTrySummarizeItemBranchAppService : BaseReportAppService<RptTrySummarizeItemBranchDTO>
    {
        /// <summary>
        /// Returns the query with {0} replaced by the WHERE clause. Every @ name added here needs a
        /// parameter from GetParams under the same condition, or the query runs with an undeclared
        /// variable.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows group on the four-character prefixes of m.branch_no and m.d_branch_no, so
            // branch codes sharing a prefix fold into one row, and both branch names are looked up
            // by that prefix. mo_sale_price and mi_sale_price use a CASE with no ELSE, so MAX
            // skips rows of the other direction as NULL, and ISNULL turns a row with none of that
            // direction into 0. valid_price counts as tax-inclusive: 2 at 113 with tax 0.13 gives
            // 200 untaxed and 26 tax, and tax_amt adds 26 for TI and subtracts 26 for TO.
            string retSql = @"
SELECT  LEFT(m.branch_no, 4) AS branch_no ,---调出分店编码
        branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,--调出分店名称
        LEFT(m.d_branch_no, 4) AS d_branch_no ,--调入分店编码
        d_branch_name = ( SELECT    branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,--调入分店名称
        i.item_no AS item_no ,  --款号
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
        ISNULL(MAX(CASE m.trans_no WHEN 'TO' THEN d.valid_price END), 0) AS mo_sale_price ,  ---调出价
        ISNULL(MAX(CASE m.trans_no WHEN 'TI' THEN d.valid_price END), 0) AS mi_sale_price , --调入价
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
GROUP BY LEFT(m.branch_no,4),left(m.d_branch_no,4),i.item_no,i.item_subno,i.item_name,i.item_clsno,i.item_size,i.unit_no,i.main_supcust,i.item_brand,d.valid_price";

            // The comma-listed FROM tables are joined only through these fixed conditions. Without
            // them the four tables would multiply into a cross product.
            StringBuilder sbWhere = new StringBuilder();

            sbWhere.Append(" AND (m.trans_no = 'TO' OR m.trans_no = 'TI')");
            sbWhere.Append(" AND m.approve_flag = '1'");
            sbWhere.Append(" AND m.sheet_no = d.sheet_no");
            sbWhere.Append(" AND d.item_no = i.item_no");
            // For TO sheets C is the sending branch's four-character prefix; for TI sheets it is
            // the receiving branch's. The branch_clsno filter follows that choice.
            sbWhere.Append(@" AND (( m.trans_no = 'TO' AND LEFT(m.branch_no, 4) = C.branch_no  )
                                OR ( m.trans_no = 'TI' AND LEFT(m.d_branch_no, 4) = C.branch_no ))");

            // Every optional filter depends on its key existing with a non-blank trimmed value,
            // and GetParams repeats that exact check.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND m.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND m.work_date <= @endDate ");
            }

            // These LIKE filters become prefix matches because GetParams adds a trailing '%':
            // branch_no '01' matches '0102' and '01'.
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
            // Operator 1001 gets no branch limit. A login branch other than 0000 is compared with
            // '=' to a single granted value. A 0000 area login uses the granted value inside
            // IN(...). A plain 0000 login is not limited. The value is spliced in as SQL text, so
            // it must already be in literal or list form.
            string grantedBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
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
                        // With no granted branch the query is forced to return nothing through
                        // 1=2.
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

            // When UsePriceDataAuthorization is off, no rights filter is added at all. When it is
            // on, an operator without a grant sees no rows, and a DataRightType other than 品牌 or
            // 商品分类 adds nothing. dataRights is inserted into IN(...) as ready SQL.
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
                        // The setting is read with default "0". Only "1" switches to exact brand
                        // codes; any other value compares the first two and first one characters,
                        // so granted '3' admits brand '31'.
                        string brandLengthBeyondSetting = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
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
                        // Item classes pass when their first two or first one characters appear in
                        // dataRights.
                        sbWhere.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataRights);
                    }
                }
                else
                {
                    sbWhere.Append(" AND 1=2");
                }
            }


            // The fixed conditions are always present, so sbWhere is never empty here. The leading
            // 1=1 absorbs the ' AND' that starts each fragment.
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
            // Totals row columns, which must match the SELECT aliases. The unit prices and the
            // retail amounts are left out of the totals.
            return @"SUM(sale_total) AS sale_total,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,
                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
        }

        /// <summary>
        /// branch_no here is the alias for the sending branch's four-character prefix, not the raw
        /// sheet column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Produces one parameter per placeholder written by GetSqlString. time only replaces an
        /// end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            DateTime? dtValue;
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dtValue = conditions["beginDate"].ToObject<DateTime?>();
                // If the begin value gives no DateTime, the fixed year-1900 default serves as the
                // lower bound.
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
                    // When the end day is today or later and time is supplied, time becomes the
                    // bound. Otherwise the bound is that day plus 23:59:59, which covers the whole
                    // day: day D at midnight becomes D 23:59:59. If conversion gives nothing, the
                    // year-9999 default stays.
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
                // Each value is trimmed and given a trailing '%' for the prefix LIKE. Its name
                // must equal the placeholder in GetSqlString.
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
