/*
 * Builds the SQL for a stock in/out flow report that lists each inventory flow row with its item,
 * branch, supplier, quantities and amounts, on top of the shared report base class. GetSqlString
 * assembles the row query and its WHERE clause, and GetParams supplies the matching SqlParameter
 * values; the two must test the same condition keys in the same way so that every @name in the SQL
 * gets a value. GetSumSqlString gives the aggregate column list over the row query's aliases, and
 * GetDefaultSort the ordering. Branch and item restrictions come from the operator's grants and
 * system settings, read through service calls at query-build time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Stm.Contract;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Report service whose row type is RptStockInOutDTO; the base class combines the SQL,
    /// parameters, sum columns and sort given here.
    /// </summary>
    public class RptStockInOutNotSmallAppService : BaseReportAppService<RptStockInOutDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Decides whether real supplier names are shown: true when the current branch is
            // "0000" or the branch service reports "1" for it, otherwise sup_name becomes the
            // literal '****'.
            bool supVisible = false;
            BranchService branchSrv = new BranchService();
            // Read once here and only used below to decide how the "ALLSYP" transaction filter is
            // expanded.
            string nDBVersion = sysSetSrv.GetSystemValByVarId("TradeVersions", "0", true);
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo)=="1"   )
            {
                supVisible = true;
            }

            // SELECT over stock flow rows (t_im_flow b) with item, branch, class, brand, supplier
            // and sheet-master joins; {0} receives the WHERE clause and {1} the sup_name
            // expression, both filled at the end of this method. For combine_sta 'A' or '1' the
            // main item comes from sheet_item (cmb) and the component from the flow item; for '4'
            // the roles are swapped; other values show no component. Signed quantity is real_qty
            // for db_no '+' and -real_qty otherwise, and in_amt, sale_amt and cost_amt multiply it
            // by their price; a 'PT' row takes inPrice first.
            string originalSqlStr = @"
            SELECT  b.branch_no ,
                    c.branch_name ,
                    b.flow_id,
                    b.trans_no AS trans_no ,
        b.pre_qnty+ISNULL(( CASE b.db_no WHEN '+' THEN b.real_qty END ), 0)-ISNULL(( CASE b.db_no WHEN '-' THEN b.real_qty END ), 0) as balance_qnty,
                    case when( i.reason_no ='02' and b.trans_no ='OO') then '领用单'
				    when b.trans_no = 'PT'
                    then
                       CASE b.db_no 
                              WHEN '-' then 'POS销售 - 销售' 
                              WHEN '+' then 'POS销售 - 退货'
                       end
                    else
                    dbo.fn_get_sheet_name(b.trans_no, b.memo)  
                    end AS trans_name,

                    --b.item_no ,
                    --a.item_subno ,
                    --a.item_name ,

                     --主商品
                    case isnull(b.combine_sta,'')
                    when 'A' then b.sheet_item
                    when '1' then b.sheet_item
                    when '4' then b.item_no
                    when '0' then b.item_no
                    when '2' then b.item_no
                    when '3' then b.item_no
                    when '' then b.item_no
                    else  b.item_no
                    end as item_no,

                   case isnull(b.combine_sta,'')
                    when 'A' then cmb.item_subno
                    when '1' then cmb.item_subno
                    when '4' then a.item_subno
                    when '0' then a.item_subno
                    when '2' then a.item_subno
                    when '3' then a.item_subno
                    when '' then a.item_subno
                    else a.item_subno
                    end as item_subno,
        
                    case isnull(b.combine_sta,'')
                    when 'A' then cmb.item_name
                    when '1' then cmb.item_name
                    when '4' then a.item_name
                    when '0' then a.item_name
                    when '2' then a.item_name
                    when '3' then a.item_name
                    when '' then a.item_name
                    else  a.item_name
                    end as item_name,
        
                    -- 成分商品
                    case isnull(b.combine_sta,'')
                    when 'A' then ( case when b.item_no <> b.sheet_item then b.item_no else '' end )
                    when '1' then ( case when b.item_no <> b.sheet_item then b.item_no else '' end )
                    when '4' then ( case when b.item_no <> b.sheet_item then  b.sheet_item else '' end)
                    when '' then ''
                    else ''
                    end as c_item_no,
        
                    case isnull(b.combine_sta,'')
                    when 'A' then ( case when b.item_no <> b.sheet_item then a.item_subno else '' end )
                    when '1' then ( case when b.item_no <> b.sheet_item then a.item_subno else '' end )
                    when '4' then ( case when b.item_no <> b.sheet_item then cmb.item_subno else '' end)
                    when '' then ''
                    end as c_item_subno,
        
                    case isnull(b.combine_sta,'')
                    when 'A' then ( case when b.item_no <> b.sheet_item then a.item_name else '' end )
                    when '1' then ( case when b.item_no <> b.sheet_item then a.item_name else '' end )
                    when '4' then ( case when b.item_no <> b.sheet_item then cmb.item_name else '' end)
                    when '' then ''
                    end as c_item_name,

                    b.oper_date ,
                    b.db_no ,
                    b.voucher_no AS sheet_no ,
                    ISNULL(( CASE b.db_no WHEN '+' THEN (CASE b.trans_no WHEN 'KB' THEN 0 ELSE b.real_qty END) END ), 0) AS in_qty ,
                    ISNULL(( CASE b.db_no WHEN '-' THEN b.real_qty END ), 0) AS out_qty ,   

                    (ISNULL(( CASE b.db_no WHEN '+' THEN (CASE b.trans_no WHEN 'KB' THEN 0 ELSE b.real_qty END) END ), 0)-
					ISNULL(( CASE b.db_no WHEN '-' THEN b.real_qty END ), 0)) as difference_qty, 
  
                    case b.db_no when '+' then isnull(b.real_qty,0) + isnull(pre_qnty,0) else -isnull(b.real_qty,0) + isnull(pre_qnty,0) end rest_qty, --剩余数量 如果是进库，剩余数量就是进库的数量，如果是出库，剩余就是出库的数量         

--                    ( CASE b.trans_no WHEN 'PT' THEN ISNULL(b.inPrice, b.price) ELSE b.price END ) AS in_price ,

                    ( CASE b.trans_no WHEN 'PT' 
                      THEN (case when isnull(b.combine_sta,'') = 'A'  then ISNULL(b.inPrice,  dbo.fn_get_item_price(a.item_no,'price',b.branch_no,'5')) else ISNULL(b.inPrice, b.price) end)
                      ELSE b.price END ) AS in_price ,

                    ( CASE b.db_no
                        WHEN '+' THEN b.real_qty
                        ELSE -b.real_qty
                      END ) * ( CASE b.trans_no
                                  WHEN 'PT' 
                                  THEN (case when isnull(b.combine_sta,'')='A' then isnull(b.inPrice, dbo.fn_get_item_price(a.item_no,'price',b.branch_no,'5')) else ISNULL(b.inPrice, b.price) end)
                                  ELSE b.price
                                END ) AS in_amt ,
                    (case when b.trans_no = 'PT' then b.price else b.sale_price end) as sale_price,
                    (case when b.trans_no = 'PT' then ( CASE b.db_no WHEN '+' THEN b.real_qty ELSE -b.real_qty END )*b.price
                    else ( CASE b.db_no WHEN '+' THEN b.real_qty ELSE -b.real_qty END )*b.sale_price end) as sale_amt,--售价金额
                    b.cost_price,--增加价
                    ( CASE b.db_no WHEN '+' THEN b.real_qty ELSE -b.real_qty END )*b.cost_price as cost_amt,--成本金额
                    a.item_size ,        
                    a.unit_no ,
                    s.supcust_no AS supcust_no ,
                    sup_name={1} ,
                    a.item_clsno ,
                    cls.item_clsname AS item_clsname ,
                    a.item_brand ,
                    br.item_brandname AS item_brandname ,       
                    b.item_barcode ,
                    b.produce_date AS produce_date,
                    b.valid_date AS valid_date,
                    b.memo,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=a.pro_code1) as pro_code1,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=a.pro_code2) as pro_code2,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=a.pro_code3) as pro_code3,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=a.pro_code4) as pro_code4,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=a.pro_code5) as pro_code5,
                    (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=a.pro_code6) as pro_code6 
            FROM    t_bd_item_info a with(nolock)
                    INNER JOIN t_im_flow b  with(nolock) ON b.item_no=a.item_no
                    INNER JOIN t_bd_branch_info c  with(nolock) ON b.branch_no=c.branch_no
                    LEFT JOIN t_bd_item_cls cls  with(nolock) ON cls.item_clsno=a.item_clsno
                    LEFT JOIN t_bd_item_brand br  with(nolock) ON br.item_brand=a.item_brand
                    LEFT JOIN t_bd_branch_mainsup m  with(nolock) ON m.item_no = a.item_no AND m.branch_no = LEFT(c.branch_no,4)
                    LEFT JOIN t_bd_supcust_info s  with(nolock) ON s.supcust_no=ISNULL(m.supcust_no,a.main_supcust) AND s.supcust_flag='S' 
                    Left join t_bd_item_info cmb  with(nolock) on  cmb.item_no = b.sheet_item 
                    left join t_im_sheet_master i with(nolock) on i.trans_no = b.trans_no and b.voucher_no = i.sheet_no
            {0}";

            // Each optional filter is appended only when its key exists and its trimmed value is
            // non-empty; GetParams uses the identical test, so adding or removing a filter here
            // needs the same change there.
            StringBuilder sheetConditions = new StringBuilder();
            // Because this clause is always appended first, sheetConditions is never empty and the
            // query always gets a WHERE clause.
            sheetConditions.Append(" AND a.item_stock = '1'"); //只查询库存类商品
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                sheetConditions.Append(" AND b.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                sheetConditions.Append(" AND b.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                sheetConditions.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                // One item number matches either the flow item or the sheet item, so a search
                // finds both the main item and its component rows.
                sheetConditions.Append(" AND (b.item_no LIKE @item_no or b.sheet_item LIKE @item_no )");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                sheetConditions.Append(" AND a.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                sheetConditions.Append(" AND a.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()))
            {
                // s is the branch main supplier keyed on the first four characters of the branch
                // number, falling back to the item's main_supcust, and joins only when
                // supcust_flag is 'S'; rows without such a supplier have a null s.supcust_no and
                // never pass this filter.
                sheetConditions.Append(" AND s.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<String>().Trim()))
            {
                sheetConditions.Append(" AND b.voucher_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("trans_no") && !String.IsNullOrEmpty(conditions["trans_no"].ToObject<String>().Trim()))
            {
                var tranNo = conditions["trans_no"].ToObject<String>().Trim();
                // "ALLSYP" expands to three fixed transaction codes only when the TradeVersions
                // setting is "B"; the SQL then does not reference @trans_no, although GetParams
                // still adds it. With any other setting "ALLSYP" falls to the plain equality
                // below.
                if (tranNo == "ALLSYP" && "B".Equals(nDBVersion))
                {
                   sheetConditions.Append(" AND b.trans_no in ('TO', 'TC', 'TI') ");
                }
                else if(tranNo == "OO_2")
                {
                    // "OO_2" is not a stored code: it selects OO rows whose sheet master has
                    // reason_no '02', and GetParams sends "OO" as @trans_no for it.
                    sheetConditions.Append(" AND b.trans_no=@trans_no AND i.reason_no='02' ");
                }
                else
                {
                    sheetConditions.Append(" AND b.trans_no=@trans_no");
                }
            }
            if (conditions.ContainsKey("item_barcode") && !String.IsNullOrEmpty(conditions["item_barcode"].ToObject<String>().Trim()))
            {
                sheetConditions.Append(" AND b.item_barcode LIKE @item_barcode");
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<String>().Trim()))
            {
                sheetConditions.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("memo") && !String.IsNullOrEmpty(conditions["memo"].ToObject<String>().Trim()))
            {
                sheetConditions.Append(" AND b.memo LIKE @memo");
            }

            // Granted branch list, spliced directly into the IN (...) below when the login is by
            // area.
            var strBranchNo = GetGrantBranch(currentOperId, currentBranchNo,isAreaLogin, currentAreaNo,true);
            // Operator "1001" skips every branch restriction; all other operators get one of the
            // branch scopes below.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Area login: the first four characters of the flow branch must be in the
                    // granted list, and the branch must have header '0000' and a trade_type other
                    // than '1'.
                    sheetConditions.Append(" AND left(b.branch_no,4) IN(" + strBranchNo + ") and c.branch_header='0000' and c.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // At branch "0000" only operators without the super grant are narrowed to
                        // branches with header '0000' and trade_type other than '1'; super-grant
                        // operators see all branches.
                        IOperGrantService grantService = new OperGrantService();
                        bool isSuperGrant = grantService.SuperGrant_flag(currentOperId);
                        if (!isSuperGrant)
                        {
                            sheetConditions.Append("  and c.branch_header='0000' and c.trade_type!='1'  ");
                        }
                    }
                    else
                    {
                        //如果门店业务是配送中心，那么门店库存查询包含门店库存和配送中心库存
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // Matches flow branches whose first four characters are a branch
                            // headed by the current branch, or the current branch itself when its
                            // trade_type is '1'.
                            sheetConditions.Append(" and left(b.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + currentBranchNo+ "' or ( trade_type='1' and branch_no='"+ currentBranchNo + "')) ");
                        }
                        else
                        {
                            // Other branches see only branch numbers starting with their own
                            // number, e.g. "0102" matches "0102" and "010201".
                            sheetConditions.Append(" and c.branch_no like  '" + currentBranchNo + "%' ");
                        }
                    }
                }
            }

            // Item data rights apply only when this returns true; CheckDataGrant below is called
            // either way and supplies the right type and the granted code list.
            bool IsNeedDataAuthority = UsePriceDataAuthorization();
            Domain.Admin.Contract.DataRightType rType;
            string sGrantClsOrbrand;
            //需要判断货品权限
            bool IsGrantClsOrBrand = CheckDataGrant(currentOperId, out rType, out sGrantClsOrbrand);

            //需要判断货品权限，查出来存在货品权限的大类小类
            if (IsNeedDataAuthority)
            {
                // An operator without a class or brand grant gets "1=2" while data rights are on,
                // which returns no rows at all. A grant whose type is neither brand nor class adds
                // no item filter.
                if (IsGrantClsOrBrand)
                {
                    //支持商品品牌数据权限授
                    if (rType == Domain.Admin.Contract.DataRightType.ItemBrand)
                    {
                        // When this setting is "1", brand codes are matched whole; otherwise a
                        // granted code matches on the first two or first one characters of the
                        // brand. This reads _sysSetSrv, not the sysSetSrv field.
                        var noneBrand = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (noneBrand == "1")
                        {
                            sheetConditions.AppendFormat(" AND (a.item_brand IN({0})) ", sGrantClsOrbrand);
                        }
                        else
                        {
                            sheetConditions.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", sGrantClsOrbrand);
                        }
                    }
                    else if (rType == Domain.Admin.Contract.DataRightType.ItemCls)
                    {
                        // Class grants match by prefix: a granted code matches items whose class
                        // number starts with it in its first two or first one characters.
                        sheetConditions.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", sGrantClsOrbrand);
                    }
                }
                else
                {
                    sheetConditions.Append(" AND 1=2");
                }
            }

            // Since sheetConditions always holds the item_stock clause, this always yields " WHERE
            // 1=1 ..." and the empty branch is not reached.
            string whereStr = sheetConditions.Length > 0 ? string.Format(" WHERE 1=1 {0}", sheetConditions.ToString()) : "";
            // Argument order follows the placeholders: the WHERE text fills {0} and the supplier
            // name expression fills {1}.
            string sql = string.Format(originalSqlStr, whereStr,supVisible?"s.sup_name": "'****'");
            return sql;
        }

        /// <summary>
        /// 获取合计行sql
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Returns only the aggregate column list; the names refer to aliases of the row query
            // built by GetSqlString, so renaming an alias there breaks this list.
            string sumSqlStr = string.Empty;

            ISysSettingService sysSrv = new SysSettingService();
            // Balance is summed only when the imFlow_pre_qnty setting is shown.
            bool isShowBalance = sysSrv.ShowSysVarId("imFlow_pre_qnty");
            // difference_qty is in_qty minus out_qty per row, with inbound 'KB' rows counted as 0
            // in: a '+' KB row of 5 gives in 0 and difference 0, while a '-' row of 3 gives out 3
            // and difference -3.
            sumSqlStr = "SUM(in_qty) AS in_qty,SUM(out_qty) AS out_qty,SUM(in_amt) AS in_amt,SUM(sale_amt) AS sale_amt,SUM(cost_amt) AS cost_amt,SUM(difference_qty) AS difference_qty ";
            if (isShowBalance)
            {
                sumSqlStr += ",SUM(balance_qnty) AS balance_qnty ";
            }
            return sumSqlStr;
        }

        /// <summary>
        /// Builds a parameter for each filter GetSqlString added, under the same key tests; time is
        /// the cut-off used when the requested end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,Nullable< DateTime> time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            DateTime? tempTime;
            
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                // A value that converts to null falls back to the start of 1900, so the filter
                // stays present but excludes nothing by date.
                tempTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (tempTime.HasValue)
                    beginDate = tempTime.Value;
                list.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                tempTime = conditions["endDate"].ToObject<DateTime?>();
                // Default end when the value converts to null; only used in that case.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (tempTime.HasValue)
                {
                    // An end date of today or later is replaced by the supplied time, when there
                    // is one, instead of end of day.
                    if (tempTime.Value.CompareTo(DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // Earlier end dates are widened to 23:59:59 of that day so the whole day
                        // is included by the <= comparison.
                        endDate = tempTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // The trailing "%" makes this and the other LIKE filters prefix matches: "01"
                // matches "01", "0101" and "01A".
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim()+ "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim()+ "%"));
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim()+ "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()))
            {
                //上级供应商查询
                string suppNo = conditions["supcust_no"].ToObject<String>().Trim();
                // A value starting with "[" that also contains "]" is treated as a bracketed
                // supplier code and matched exactly, without "%".
                if (suppNo.IndexOf('[') == 0 && suppNo.Contains("[") && suppNo.Contains("]"))
                {
                    // Takes the text between the leading "[" and the first "]": "[S01]abc" becomes
                    // "S01", and "[]" becomes an empty string.
                    suppNo = suppNo.Substring(1, suppNo.IndexOf(']') - 1);
                    list.Add(new SqlParameter("@supcust_no", suppNo));
                }
                else
                {
                    list.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<String>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("sheet_no") && !String.IsNullOrEmpty(conditions["sheet_no"].ToObject<String>().Trim()))
            {
                list.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("trans_no") && !String.IsNullOrEmpty(conditions["trans_no"].ToObject<String>().Trim()))
            {
                // Maps the "OO_2" pseudo code to "OO", pairing with the reason_no '02' clause
                // added in GetSqlString.
                if (conditions["trans_no"].ToObject<String>().Trim() == "OO_2")
                {
                    list.Add(new SqlParameter("@trans_no","OO"));
                }
                else
                {
                    list.Add(new SqlParameter("@trans_no",conditions["trans_no"].ToObject<String>().Trim()));
                }
            }
            if (conditions.ContainsKey("item_barcode") && !String.IsNullOrEmpty(conditions["item_barcode"].ToObject<String>().Trim()))
            {
                list.Add(new SqlParameter("@item_barcode",conditions["item_barcode"].ToObject<String>().Trim()+ "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !String.IsNullOrEmpty(conditions["branch_clsno"].ToObject<String>().Trim()))
            {
                list.Add(new SqlParameter("@branch_clsno",conditions["branch_clsno"].ToObject<String>().Trim()+ "%"));
            }
            if (conditions.ContainsKey("memo") && !String.IsNullOrEmpty(conditions["memo"].ToObject<String>().Trim()))
            {
                list.Add(new SqlParameter("@memo",conditions["memo"].ToObject<String>().Trim()+"%" ));
            }

            return list;
        }
        protected override string GetDefaultSort()
        {
            // Orders by item first, then by flow id, so each item's movements stay together in
            // flow order.
            string defaultSort = "item_no,flow_id";
            return defaultSort;
        }

        /// <summary>
        /// Returns the operator's sup_grant_flag, "0" when no operator row matches, and "0" for
        /// operator "1001" whatever the stored flag is.
        /// </summary>
        public string SupGrantFlag(string CurrentOperId)
        {
            string result = "0";
            // Looks up the operator row by exact oper_id match; the first match is used.
            var entity = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (entity != null)
            {
                result = entity.sup_grant_flag;
            }

            // Applied after the lookup so this operator's stored flag is always overridden.
            if (CurrentOperId == "1001")
            {
                result = "0";//管理员不需要判断
            }
            return result;
        }

        /// <summary>
        /// Settings service created with each instance; used at the start of GetSqlString to read
        /// TradeVersions.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
    }
}
