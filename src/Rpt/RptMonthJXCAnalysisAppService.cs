/*
 * Builds the SQL for a monthly report read from t_da_jxc_month, together with its totals list,
 * default sort and query parameters, for BaseReportAppService. GetSqlString picks one of two
 * SELECT texts by a system setting. It then assembles a WHERE clause from the request conditions,
 * the branch grant and the operator's data right, while GetParams binds values for the same
 * conditions. The two methods must stay in step: every @name placeholder appended in GetSqlString
 * is bound in GetParams under the same test. GetSumSqlString sums columns by the aliases the
 * SELECT defines.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptMonthJXCAnalysisAppService : BaseReportAppService<RptMonthJXCAnalysisDTO>
    {

        /// <summary>
        /// The operator, branch, trade-type and area arguments are used only for the branch grant
        /// and data-right checks; conditions drives every other filter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {

            // Default SELECT over t_da_jxc_month. The trailing {0} receives the WHERE clause, so
            // the text must keep that one format item and no other braces. Items whose item_stock
            // is not '1' get zero opening and closing figures, while their movement columns come
            // straight from the month row. compute_settle_amt is the closing amount minus the
            // amount rebuilt from the movements: with settle_amt 100, init_amt 80, pi_amt 50,
            // avg_cost_amt 40, mi_amt 10, mo_amt 5 and oo_amt 0 it is 100 - 95 = 5. profit_amt is
            // (20 + 5) / 125 = 0.2 for profit 20, kb_amt2 5 and pos_amt + so_amt 125, and 0 when
            // that sum is 0.
            string sqlString = @"SELECT a.branch_no,   
                                 a.item_no,   
                                 b.item_subno,   
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
                                 b.item_name, 
			                     b.item_clsno,
			                     main_supcust=ISNULL(bb.supcust_no,b.main_supcust),
			                     item_sup_flag = (case  cc.sale_way when 'A' then '购销' when 'B' then '代销' when 'C' then '联营' when 'E' then '自产' when 'F' then '扣率代销' else '购销' end),
			                     b.item_stock,  
                                 a.oper_date,   
                                 a.cost_price, 
			                     (case when b.item_stock='1' then isnull(init_qty,0) else 0 end ) as init_qty,
			                     (case when b.item_stock='1' then isnull(init_amt,0) else 0 end ) as init_amt,
                                 (case when b.item_stock='1' then isnull(init_amt2,0) else 0 end ) as init_amt2,
	                              (a.pi_qty ) as pi_qty,
                                 (a.pi_amt ) as pi_amt,
	                              (a.so_qty) as so_qty,
                                 (a.so_amt) as so_amt,
                                 a.mi_qty,   
                                 a.mi_amt, 
                                 a.oo_qty,   
                                 a.oo_amt, 
                                 a.avg_cost_amt,   
                                 ISNULL(a.avg_cost_amt/(1 + b.purchase_tax),0)  avg_cost_amt_notax, 
                                 --a.avg_profit_amt, 
                                 (isnull(a.avg_profit_amt,0)+isnull(a.kb_amt2,0)) as avg_profit_amt,
                                 (case when b.item_stock='1' then settle_qty else 0 end ) as settle_qty,  
			                     (case when b.item_stock='1' then settle_amt else 0 end ) as settle_amt,  
 			                     (case when b.item_stock='1' then settle_amt2 else 0 end ) as settle_amt2,  
                                 (case when b.item_stock='1' then settle_amt else 0 end )/(1+ isnull(b.purchase_tax,0)) as nottax_amt,
                                 a.pi_amt/(1+ isnull(b.purchase_tax,0)) as pi_nottax_amt,
			                     a.pos_price ,
			                     b.sale_price,
			                     b.item_size,
                                 b.unit_no,
			                     (a.mo_qty) as mo_qty,   
                                 (a.mo_amt) as mo_amt, 
			                     (a.pos_qty  ) as pos_qty,
                                 (a.pos_amt  ) as pos_amt,
                                 cost_change_amt,
                                 isnull(a.oo_cost_amt,0) as oo_cost_amt,
                                 isnull(a.mo_cost_amt,0) as mo_cost_amt,
                                 isnull(a.cost_price,0) *  isnull(a.mi_qty,0) as mi_cost_amt,
                                 ((case when b.item_stock='1' then a.init_amt else 0 end ) + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0) - a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - (case when b.item_stock='1' then a.settle_amt else 0 end ) as diff_cost_amt, 
                                 adj_amt =   cost_change_amt, 
                                 compute_settle_amt=(case when b.item_stock='1' then a.settle_amt else 0 end )- ((case when b.item_stock='1' then a.init_amt else 0 end )+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt),
                                 sup_name = (dbo.fn_get_sup_name(ISNULL(bb.supcust_no,b.main_supcust), 'S')),
                                 item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = b.item_clsno),
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
     (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                and code_id=b.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=b.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                and code_id=b.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=b.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=b.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                and code_id=b.pro_code6) as pro_code6,
                c.item_brand as brand,
                c.item_brandname as brandname
                , kb_sale_amt=isnull(a.kb_amt2,0)
                 ,cast(case (a.pos_amt+a.so_amt) when 0 then 0
                 else  (isnull(a.avg_profit_amt,0)+isnull(a.kb_amt2,0))/(a.pos_amt+a.so_amt)
                 end as decimal(18,6)) as profit_amt
                FROM t_da_jxc_month a 
                     INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
                     INNER JOIN t_bd_item_brand c ON c.item_brand=b.item_brand
                     INNER JOIN t_bd_branch_info ON t_bd_branch_info.branch_no = a.branch_no
					 LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no = a.branch_no AND bb.item_no=a.item_no
					 INNER JOIN t_bd_supcust_info cc ON cc.supcust_no = ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S'
          {0}";

            // The setting jxc_settle_amt2_new, default "0", chooses the SELECT; only the exact
            // value "1" switches to the second text.
            var jxc_settle_amt2_new = _sysSetSrv.GetSystemValByVarId("jxc_settle_amt2_new", "0") == "1";
            if (jxc_settle_amt2_new)
            {
                // Same as the default text except for settle_amt2. It becomes the branch price
                // from t_pc_branch_price, or the item's sale_price when the branch has no price
                // row, times settle_qty; branch price 3.5 and settle_qty 10 give 35. The LEFT JOIN
                // keeps items without a branch price. A column changed in one text is not seen
                // when the other is selected. In both texts the INNER JOIN to t_bd_supcust_info
                // uses the effective supplier, which is the t_bd_branch_mainsup row if present and
                // otherwise the item's main_supcust. It drops rows whose supplier has no 'S'
                // record.
                sqlString = @"SELECT a.branch_no,   
                                 a.item_no,   
                                 b.item_subno,   
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
                                 b.item_name, 
			                     b.item_clsno,
			                     main_supcust=ISNULL(bb.supcust_no,b.main_supcust),
			                     item_sup_flag = (case  cc.sale_way when 'A' then '购销' when 'B' then '代销' when 'C' then '联营' when 'E' then '自产' when 'F' then '扣率代销' else '购销' end),
			                     b.item_stock,  
                                 a.oper_date,   
                                 a.cost_price, 
			                     (case when b.item_stock='1' then isnull(init_qty,0) else 0 end ) as init_qty,
			                     (case when b.item_stock='1' then isnull(init_amt,0) else 0 end ) as init_amt,
                                 (case when b.item_stock='1' then isnull(init_amt2,0) else 0 end ) as init_amt2,
	                              (a.pi_qty ) as pi_qty,
                                 (a.pi_amt ) as pi_amt,
	                              (a.so_qty) as so_qty,
                                 (a.so_amt) as so_amt,
                                 a.mi_qty,   
                                 a.mi_amt, 
                                 a.oo_qty,   
                                 a.oo_amt, 
                                 a.avg_cost_amt,   
                                 ISNULL(a.avg_cost_amt/(1 + b.purchase_tax),0)  avg_cost_amt_notax, 
                                 --a.avg_profit_amt, 
                                 (isnull(a.avg_profit_amt,0)+isnull(a.kb_amt2,0)) as avg_profit_amt,
                                 (case when b.item_stock='1' then settle_qty else 0 end ) as settle_qty,  
			                     (case when b.item_stock='1' then settle_amt else 0 end ) as settle_amt,  
 			                     (case when b.item_stock='1' then (isnull(pc.sale_price,b.sale_price)*settle_qty) else 0 end ) as settle_amt2,  
                                 (case when b.item_stock='1' then settle_amt else 0 end )/(1+ isnull(b.purchase_tax,0)) as nottax_amt,
                                 a.pi_amt/(1+ isnull(b.purchase_tax,0)) as pi_nottax_amt,
			                     a.pos_price ,
			                     b.sale_price,
			                     b.item_size,
                                 b.unit_no,
			                     (a.mo_qty) as mo_qty,   
                                 (a.mo_amt) as mo_amt, 
			                     (a.pos_qty  ) as pos_qty,
                                 (a.pos_amt  ) as pos_amt,
                                 cost_change_amt,
                                 isnull(a.oo_cost_amt,0) as oo_cost_amt,
                                 isnull(a.mo_cost_amt,0) as mo_cost_amt,
                                 isnull(a.cost_price,0) *  isnull(a.mi_qty,0) as mi_cost_amt,
                                 ((case when b.item_stock='1' then a.init_amt else 0 end ) + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0) - a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - (case when b.item_stock='1' then a.settle_amt else 0 end ) as diff_cost_amt, 
                                 adj_amt =   cost_change_amt, 
                                 compute_settle_amt=(case when b.item_stock='1' then a.settle_amt else 0 end )- ((case when b.item_stock='1' then a.init_amt else 0 end )+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt),
                                 sup_name = (dbo.fn_get_sup_name(ISNULL(bb.supcust_no,b.main_supcust), 'S')),
                                 item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = b.item_clsno),
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
     (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                and code_id=b.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=b.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                and code_id=b.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=b.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=b.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                and code_id=b.pro_code6) as pro_code6,
                c.item_brand as brand,
                c.item_brandname as brandname
                , kb_sale_amt=isnull(a.kb_amt2,0)
                 ,cast(case (a.pos_amt+a.so_amt) when 0 then 0
                 else  (isnull(a.avg_profit_amt,0)+isnull(a.kb_amt2,0))/(a.pos_amt+a.so_amt)
                 end as decimal(18,6)) as profit_amt
                FROM t_da_jxc_month a 
                     INNER JOIN t_bd_item_info b ON a.item_no = b.item_no
					 left join t_pc_branch_price pc  on a.branch_no=pc.branch_no and a.item_no=pc.item_no
                     INNER JOIN t_bd_item_brand c ON c.item_brand=b.item_brand
                     INNER JOIN t_bd_branch_info ON t_bd_branch_info.branch_no = a.branch_no
					 LEFT JOIN t_bd_branch_mainsup bb ON bb.branch_no = a.branch_no AND bb.item_no=a.item_no
					 INNER JOIN t_bd_supcust_info cc ON cc.supcust_no = ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S'
          {0}";
            }

            // Each filter fragment appended here starts with " AND", so it can follow the "WHERE
            // 1=1" added at the end; the branch grant string is appended the same way.
            StringBuilder sb = new StringBuilder();
            //月份
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                // The month text is compared to oper_date as given; GetParams binds @month under
                // the same non-blank test.
                sb.Append(" AND a.oper_date = @month");
            }
            //单位-多选
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A comma-separated branch list becomes one numbered placeholder per piece, so
                // "01,02,05" gives "@branch_no0,@branch_no1,@branch_no2". GetParams splits the
                // same string the same way, so the indexes line up. Pieces are not trimmed
                // individually, and an empty piece from "01,," still gets its own placeholder.
                string mf_branch_nos = conditions["branch_no"].ToObject<string>().Trim();
                string[] mf_branch_noarr = mf_branch_nos.Split(',');

                mf_branch_nos = "";
                for (int branchIndex = 0; branchIndex < mf_branch_noarr.Length; branchIndex++)
                {
                    mf_branch_nos += "@branch_no" + branchIndex + ",";
                }
                mf_branch_nos = mf_branch_nos.TrimEnd(',');
                sb.Append(" AND a.branch_no in (" + mf_branch_nos + ") ");
            }
            //商品档案编号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // item_no, sup_no, item_clsno, branch_area and item_brand are prefix matches:
                // GetParams appends % to each trimmed value, so "10" matches "10", "101" and so
                // on.
                sb.Append(" AND a.item_no like @item_no ");
            }
            //供应商
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND cc.supcust_no LIKE @sup_no");
            }

            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            //门店区域
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // A branch with no class is compared as an empty string, which a non-empty prefix
                // never matches, so such branches drop out when this filter is set.
                sb.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area ");
            }
            //品牌分类
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND isnull(c.item_brand, '') like @item_brand ");
            }
            // 库存属性
            if (conditions.ContainsKey("item_stock") && !string.IsNullOrEmpty(conditions["item_stock"].ToObject<string>().Trim()))
            {
                // Only the value "1" adds a filter, restricting rows to stocked items; any other
                // non-blank value leaves all items in, and GetParams binds @item_stock under the
                // same test.
                if (conditions["item_stock"].ToObject<string>().Trim().Equals("1"))
                {
                    sb.Append(" AND b.item_stock = @item_stock ");
                }
            }
            // 清除淘汰商品
            if (conditions.ContainsKey("eliminate") && !string.IsNullOrEmpty(conditions["eliminate"].ToObject<string>().Trim()))
            {
                // Rows with sale_flag '2' are excluded only when eliminate is present, non-blank
                // and not "1"; a value of "1" or a missing key keeps them.
                if (!conditions["eliminate"].ToObject<string>().Trim().Equals("1"))
                {
                    sb.Append(" AND b.sale_flag<>'2' ");
                }
            }

            // The branch restriction on a.branch_no comes from GrantByBranch and is appended
            // unchanged; it depends on the operator, login branch, trade type and area arguments.
            var grantByBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType,
               isAreaLogin, currentAreaNo);
            sb.Append(grantByBranch);

            // Item-level data rights apply only when UsePriceDataAuthorization is on; otherwise no
            // brand or class restriction is added, whatever CheckDataGrant reports.
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            DataRightType dataRightType;
            string dataRightValue;
            var hasDataGrant = CheckDataGrant(currentOperId, out dataRightType, out dataRightValue);
            if (usePriceDataAuthorization)
            {
                if (hasDataGrant)
                {
                    // Only BRAND and ITEM_CLASS rights add a filter; any other right type leaves
                    // the rows unrestricted.
                    if (dataRightType == DataRightType.BRAND)
                    {
                        var newbrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With brand_one_level_6bit set to "1", a brand must equal a listed code
                        // exactly. Otherwise a listed code matches any brand whose first one or
                        // two characters equal it, so 'A1' matches brand 'A105'.
                        if (newbrand == "1")
                        {
                            // dataRightValue is inserted as SQL text into IN(...), so it must
                            // already be a comma-separated list of values valid there; the same
                            // list fills both {0} items of the prefix form.
                            sb.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightValue);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightValue);
                        }
                    }
                    else if(dataRightType == DataRightType.ITEM_CLASS)
                    {
                        // Class rights use the same one- or two-character prefix test on
                        // item_clsno, so code '01' admits class '0105'.
                        sb.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightValue);
                    }
                }
                else
                {
                    // While price data authorization is on, an operator without a data grant gets
                    // no rows at all, because 1=2 is never true.
                    sb.Append(" AND 1=2");
                }
            }

            // If nothing was appended, {0} becomes an empty string and the query runs without a
            // WHERE clause.
            var strWhere = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            var strSql = string.Format(sqlString, strWhere);

            return strSql;
        }

        /// <summary>
        /// Totals over the report's rows. Each name is an alias from the SELECT list, so renaming a
        /// column there means renaming it here. profit_amt, the price columns and
        /// compute_settle_amt are not summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(init_qty) AS init_qty,SUM(init_amt) AS init_amt,SUM(init_amt2) AS init_amt2,SUM(pi_qty) AS pi_qty,
SUM(pi_amt) AS pi_amt,SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,
SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_cost_amt_notax) AS avg_cost_amt_notax,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,
SUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,SUM(settle_qty) AS settle_qty,SUM(settle_amt) AS settle_amt,SUM(settle_amt2) AS settle_amt2,
SUM(cost_change_amt) AS cost_change_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(nottax_amt)  AS nottax_amt,
SUM(mo_cost_amt) AS mo_cost_amt,SUM(mi_cost_amt) as mi_cost_amt,SUM(oo_cost_amt) AS oo_cost_amt,SUM(diff_cost_amt) AS diff_cost_amt,SUM(kb_sale_amt) AS kb_sale_amt";
        }

        /// <summary>
        /// item_no names a column of the SELECT list; it does not order the rows of one item across
        /// branches or months among themselves.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Builds parameters under the same key, non-blank and value tests as GetSqlString, so each
        /// placeholder written there has a value here and no parameter is sent that the SQL does
        /// not name. Values are trimmed before binding.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var lstParam = new List<SqlParameter>();

            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                string[] branchNos = conditions["branch_no"].ToObject<string>().Trim().Split(',');
                for (int branchIndex = 0; branchIndex < branchNos.Length; branchIndex++)
                {
                    // Indexes follow the split order of the same string used in GetSqlString, so
                    // @branch_noN receives the Nth piece as split.
                    lstParam.Add(new SqlParameter("@branch_no" + branchIndex, branchNos[branchIndex]));
                }
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes the LIKE in GetSqlString a prefix match; a value containing
                // % or _ keeps its LIKE meaning.
                lstParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_stock") && !string.IsNullOrEmpty(conditions["item_stock"].ToObject<string>().Trim()))
            {
                if (conditions["item_stock"].ToObject<string>().Trim().Equals("1"))
                {
                    lstParam.Add(new SqlParameter("@item_stock", conditions["item_stock"].ToObject<string>().Trim()));
                }
            }
            return lstParam;

        }
    }
}
