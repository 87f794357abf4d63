/*
 * Builds the stock in/out ledger report: one row per inventory flow record, with the item, branch,
 * class, brand, main supplier, document type, signed quantities, prices and amounts. GetSqlString
 * fills a detail SELECT template with a WHERE clause. The clause combines the caller's filter
 * conditions, a branch scope taken from the login and a brand or category data-grant restriction.
 * GetParams supplies the @ parameters that clause refers to, so the two methods must add a clause
 * and its parameter under the same test. The position-based Query wraps the detail SQL in a
 * numbered CTE and runs it inside a read-uncommitted transaction. The mapping-based Query pages
 * over a precomputed position map and merges the fetched detail rows with ready-made group rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 进销存账应用服务
    /// </summary>
    public class RptStockInOutAppService : BaseGroupReportAppService<RptStockInOutDTO>
    {
        /// <summary>
        /// 系统参数操作
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// Returns true unconditionally for this report; the base class reads this flag.
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the full detail SQL as text. Placeholder {0} of the template receives the WHERE
        /// clause and {1} receives the supplier-name expression, both filled by one string.Format
        /// at the end. Each filter is added only when its key exists and its value is non-blank
        /// after Trim, which mirrors the tests in GetParams.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,
            bool isAreaLogin, string currentAreaNo)
        {

            // Decides whether sup_name shows the real supplier name or the masked literal. It is
            // shown for head office "0000" or when the branch service reports "1" for this branch.
            bool showSupnameflag = false;
            BranchService branchservice = new BranchService();
            // 贸易版本号
            string tradeVersions = sysSetSrv.GetSystemValByVarId("TradeVersions", "0", true);
            if (currentBranchNo == "0000" || branchservice.GetIsSupVisible(currentBranchNo) == "1")
            {
                showSupnameflag = true;
            }
            #region 查询SQL语句
            // The template joins flow rows (b) to items (a) and branches (c). Supplier lookup
            // first tries the branch main-supplier row, keyed on the first four characters of the
            // branch number, then falls back to a.main_supcust, keeping only suppliers flagged
            // 'S'. cmb is the item named by b.sheet_item, and i is the stock sheet master matched
            // on trans_no and voucher number. All reads use nolock.
            string sql = "";
            // balance_qnty is pre_qnty plus real_qty on '+' rows, or minus it on '-' rows: pre 10,
            // '-' 3 gives 7. For combine_sta 'A' or '1' the main-item columns come from
            // sheet_item/cmb, otherwise from the flow item. The c_item_* columns give the other
            // item when the two differ; for statuses 0, 2 and 3 they are NULL because those CASEs
            // have no ELSE. in_qty counts 'KB' rows as 0. Quantities and amounts are signed by
            // db_no. PT rows with status 'A' price from inPrice, falling back to
            // fn_get_item_price.
            sql = @"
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
                    else b.item_no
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
                    ELSE a.item_name
                    end as item_name,
        
                    -- 成分商品
                    case isnull(b.combine_sta,'')
                    when 'A' then ( case when b.item_no <> b.sheet_item then b.item_no else '' end )
                    when '1' then ( case when b.item_no <> b.sheet_item then b.item_no else '' end )
                    when '4' then ( case when b.item_no <> b.sheet_item then  b.sheet_item else '' end)
                    when '' then ''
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
                     b.cost_price,--成本价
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
                    INNER JOIN t_bd_branch_info c with(nolock) ON b.branch_no=c.branch_no
                    LEFT JOIN t_bd_item_cls cls with(nolock) ON cls.item_clsno=a.item_clsno
                    LEFT JOIN t_bd_item_brand br with(nolock) ON br.item_brand=a.item_brand
                    LEFT JOIN t_bd_branch_mainsup m with(nolock) ON m.item_no = a.item_no AND m.branch_no = LEFT(c.branch_no,4)
                    LEFT JOIN t_bd_supcust_info s with(nolock) ON s.supcust_no=ISNULL(m.supcust_no,a.main_supcust) AND s.supcust_flag='S' 
                    Left join t_bd_item_info cmb with(nolock) on  cmb.item_no = b.sheet_item 
                    left join t_im_sheet_master i with(nolock) on i.trans_no = b.trans_no and b.voucher_no = i.sheet_no
            {0}";
            #endregion

            // 组织查询参数
            var sqlParam = new StringBuilder();
            // Every query is limited to stock-managed items, so sqlParam is never empty and the
            // WHERE prefix is always built.
            sqlParam.Append(" AND a.item_stock = '1'");
            // Both date bounds are inclusive. GetParams turns the end date into an end-of-day or
            // snapshot time.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlParam.Append(" AND b.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlParam.Append(" AND b.oper_date <= @endDate ");
            }
            // This and the other LIKE filters act as prefix matches, because GetParams appends '%'
            // to each value.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParam.Append(" AND b.branch_no LIKE @branch_no");
            }
            // Matching either the flow item or the sheet item makes a search on a combined item
            // also return its component rows.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                //创建传入SQL的参数
                sqlParam.Append(" AND (b.item_no LIKE @item_no or b.sheet_item LIKE @item_no )");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParam.Append(" AND a.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParam.Append(" AND a.item_brand LIKE @item_brand");
            }
            // Filters on the resolved main supplier, not on anything stored on the flow row. A
            // bracketed value becomes an exact match in GetParams.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlParam.Append(" AND s.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlParam.Append(" AND b.voucher_no LIKE @sheet_no");
            }
            // Most document types compare directly with @trans_no, but two codes are handled
            // specially.
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                var trans = conditions["trans_no"].ToObject<string>().Trim();
                // With trade version "B", ALLSYP expands to a fixed list of three types and does
                // not refer to the @trans_no parameter that GetParams still adds. Under any other
                // version, ALLSYP falls through to the plain comparison.
                if (trans == "ALLSYP" && "B".Equals(tradeVersions))
                {
                    sqlParam.Append(" AND b.trans_no in ('TO', 'TC', 'TI') ");
                }
                else if (trans == "OO_2")
                {
                    // OO_2 is a pseudo code: GetParams passes "OO", and the reason code '02' from
                    // the joined sheet master narrows the rows to the ones labelled as
                    // requisitions in trans_name.
                    sqlParam.Append(" AND b.trans_no=@trans_no AND i.reason_no='02' ");
                }
                else
                {
                    sqlParam.Append(" AND b.trans_no=@trans_no");
                }
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParam.Append(" AND b.item_barcode LIKE @item_barcode");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParam.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                sqlParam.Append(" AND b.memo LIKE @memo");
            }

            // Auths is pasted as the text of an IN list, so GetGrantBranch must return it already
            // quoted and comma-separated. Only the area-login branch uses it.
            string Auths = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" gets no branch scoping at all.
            if (currentOperId != "1001")       //配速员登录数据库公用，在此时将其排除
            {
                if (isAreaLogin)
                {
                    // Area login keeps branches whose first four characters are in the granted
                    // list, whose header is '0000' and whose trade_type is not '1'.
                    sqlParam.Append(" AND left(b.branch_no,4) IN(" + Auths + ") and c.branch_header='0000' and c.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")    //总部
                    {
                        IOperGrantService operGrantSrv = new OperGrantService();
                        bool supFindFlag = operGrantSrv.SuperGrant_flag(currentOperId);

                        // At head office, operators without the super grant flag see only branches
                        // headed by '0000' that are not trade_type '1'; super-granted operators
                        // see every branch.
                        if (!supFindFlag)
                        {
                            sqlParam.Append("  and c.branch_header='0000' and c.trade_type!='1'  ");
                        }

                    }
                    else
                    {
                        // Doubles single quotes because the branch number is concatenated into the
                        // SQL text rather than passed as a parameter.
                        var safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
                        // A branch-header login sees branches it heads, plus itself when its
                        // trade_type is '1', compared on the first four characters of the flow
                        // branch.
                        if (IsBranchHeader(currentBranchNo))         //市公司登录
                        {
                            sqlParam.Append(" and left(b.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else
                        {
                            // Any other branch sees itself and every branch whose number starts
                            // with its own.
                            sqlParam.Append(" and c.branch_no like  '" + safeBranchNo + "%' ");//其他门店登录
                        }
                    }
                }
            }




            //品牌授权控制
            var blnAutDefine = UsePriceDataAuthorization();
            //获取经营权
            DataRightType dataGrantType;
            string dataGrantValue;
            // dataGrantValue is inserted verbatim into IN lists below, so it must already be a
            // quoted, comma-separated list.
            var allDataGrant = CheckDataGrant(currentOperId, out dataGrantType, out dataGrantValue);

            if (blnAutDefine)
            {
                // Applies only when price data authorization is on. A Brand grant filters on
                // item_brand, a Category grant filters on the first one or two characters of
                // item_clsno, and any other grant type adds no restriction.
                if (allDataGrant)
                {
                    //判断品牌
                    if (dataGrantType == DataRightType.Brand)
                    {
                        // With setting "1" the brand must match a granted code exactly. Otherwise
                        // the one- or two-character brand prefix is compared with the granted
                        // codes.
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (brand_one_level_6bit == "1")

                            sqlParam.AppendFormat(" AND (a.item_brand IN({0})) ", dataGrantValue);
                        else
                        {
                            sqlParam.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", dataGrantValue);

                        }
                    }
                    //判断商品分类
                    else if (dataGrantType == DataRightType.Category)
                        sqlParam.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", dataGrantValue);
                }
                //有经营权参数开启状态，校验没有授权的默认无初始数据
                else
                {
                    // Authorization is on but the operator has no grant, so the always-false
                    // condition returns no rows instead of everything.
                    sqlParam.Append(" AND 1=2");
                }
            }


            // 组织查询语句
            var strSqlParam = sqlParam.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlParam.ToString()) : "";
            // Becomes placeholder {1}: the real column when visible, otherwise a constant masked
            // string.
            var ss = showSupnameflag ? "s.sup_name" : "'****'";//加为****状态
            var sql3 = string.Format(sql, strSqlParam, ss);
            return sql3;
        }


        /// <summary>
        /// Aggregate list used for total rows. It must name the same columns as GetSumDictionary,
        /// and balance_qnty is summed only when the imFlow_pre_qnty setting is shown.
        /// </summary>
        protected override string GetSumSqlString()
        {
            var retSql = string.Empty;
            ISysSettingService setSrv = new SysSettingService();
            var balanceStockQnty = setSrv.ShowSysVarId("imFlow_pre_qnty");//结存数显示状态
            retSql = "SUM(in_qty) AS in_qty,SUM(out_qty) AS out_qty,SUM(in_amt) AS in_amt,SUM(sale_amt) AS sale_amt,SUM(cost_amt) AS cost_amt,SUM(difference_qty) AS difference_qty";
            if (balanceStockQnty)
            {
                retSql += ",SUM(balance_qnty) AS balance_qnty ";
            }

            return retSql;
        }

        /// <summary>
        /// Maps each summed column to its SUM expression, using the same setting check as
        /// GetSumSqlString so both stay in step.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            Dictionary<string, SumExpression> dic = new Dictionary<string, SumExpression>();
            dic.Add("in_qty", new SumExpression("SUM(in_qty)"));
            dic.Add("out_qty", new SumExpression("SUM(out_qty)"));
            dic.Add("in_amt", new SumExpression("SUM(in_amt)"));
            dic.Add("sale_amt", new SumExpression("SUM(sale_amt)"));
            dic.Add("cost_amt", new SumExpression("SUM(cost_amt)"));
            dic.Add("difference_qty", new SumExpression("SUM(difference_qty)"));
            ISysSettingService setSrv = new SysSettingService();
            var balanceStockQnty = setSrv.ShowSysVarId("imFlow_pre_qnty");//结存数显示状态
            if (balanceStockQnty)
            {
                dic.Add("balance_qnty", new SumExpression("SUM(balance_qnty)"));
            }
            return dic;
        }

        /// <summary>
        /// Produces the parameters for the clauses GetSqlString added, each under the identical
        /// key-present and non-blank test. time is an optional snapshot moment used to cap the end
        /// date.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // 注意：由于时间条件存在"=",创建时间条件SQLPARAM时，要特别注意与其他查询条件保持一致
            //创建SQL参数结合
            List<SqlParameter> lstParam = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the text does not convert to a date, the lower bound falls back to
                // 1900-01-01, which keeps every earlier row.
                DateTime beginDateOutput = new DateTime(1900, 1, 1, 0, 0, 0);
                if(beginDate.HasValue )
                    beginDateOutput = beginDate.Value;
                lstParam.Add(new SqlParameter("@beginDate", beginDateOutput));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Fallback upper bound when the value does not convert, so no end limit applies in
                // practice.
                var endDateOutput = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    var enddate = endDate.Value;
                    // An end date of today or later, when a snapshot time is given, is replaced by
                    // that time so rows written after the report started are excluded. Otherwise
                    // day D at midnight is widened to D 23:59:59 so the whole day is included.
                    var sysTime = DateTime.Now;
                    //如果选择是当天
                    if (DateTime.Compare(enddate,sysTime.Date)>=0 && time != null)
                    {
                        //获取截止报表数据时刻的系统时间
                        endDateOutput = time.Value;
                    }
                    else
                    {
                        endDateOutput = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                lstParam.Add(new SqlParameter("@endDate", endDateOutput));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the LIKE in GetSqlString into a starts-with match; the
                // same applies to the other LIKE parameters below.
                lstParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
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
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var strSupcustNo = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with a bracket keeps only the text inside the first bracket
                // pair, passed without '%' for an exact match: "[123]Name" becomes "123".
                if (strSupcustNo.IndexOf('[') == 0 && strSupcustNo.Contains('[') && strSupcustNo.Contains(']'))
                {
                    strSupcustNo = strSupcustNo.Substring(1, strSupcustNo.IndexOf(']') - 1);
                    lstParam.Add(new SqlParameter("@supcust_no", strSupcustNo));
                }
                else
                {
                    lstParam.Add(new SqlParameter("@supcust_no", strSupcustNo + "%"));
                }
                
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // Maps the pseudo code OO_2 to the real document type OO; the reason code filter
                // is added in GetSqlString.
                if (conditions["trans_no"].ToObject<string>().Trim() == "OO_2")
                {
                    lstParam.Add(new SqlParameter("@trans_no", "OO"));
                }
                else
                {
                    lstParam.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim()));
                }
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }
            return lstParam;
        }

        /// <summary>
        /// The ledger groups on item_no only.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            //进销存账报表汇总字段只有一个
            List<string> groupFields = new List<string> { "item_no" };
            return groupFields;
        }

        /// <summary>
        /// No extra ordering fields for grouped output.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> orderFields = new List<string>();
            return orderFields;
        }

        /// <summary>
        /// Used in ROW_NUMBER when no valid sort is given, so rows run per item in flow order.
        /// </summary>
        protected override string GetDefaultSort()
        {
            //设置默认排序
            string orderBysql = "item_no,flow_id";
            return orderBysql;
        }

        /// <summary>
        /// 获取报表记录
        /// 先对明细查询，然后根据汇总字段汇总，最后判断输入是否为分组汇总数据字段
        /// 情况1：分组数据段中存在输入的序列值，则判断该数据为汇总值
        /// 情况2：分组数据段中不存在输入的序列值，对原始数据进行查询
        /// </summary>
        /// <param name="mapping">详细数据主键</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="sort">指定的排序列</param>
        /// <param name="asc">顺序还是降序</param>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前机构Id</param>
        /// <param name="currentBranchTradeType">当前机构经营方式</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前区域</param>
        /// <returns>报表记录</returns>
        public override List<RptStockInOutDTO> Query(
            Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc,
            Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // Returns one page of report rows in the order given by mapping. Each key is an output
            // position; each value is either an int row number into the detail query or a
            // ready-built group row.
            List<RptStockInOutDTO> lstRetGroup = new List<RptStockInOutDTO>();

            // With no mapping there is nothing to lay out, so the result is empty.
            if (mapping == null) return lstRetGroup;

            int? beginRN = null;
            int? endRN = null;

            List<KeyValuePair<int, dynamic>> lstMap = mapping.ToList();
            if (pageIndex != null && pageSize != null)
            {
                // Pages are 1-based: page 2 with size 20 skips 20 entries and takes the next 20.
                lstMap = lstMap.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value).ToList();
                // The detail range to fetch runs from the first int value on the page to the last
                // one, which assumes row numbers rise with position. If the page holds no int
                // values, both stay null and the method returns an empty list.
                beginRN = (int?)lstMap.Select(e => e.Value).Where(e => e is int).FirstOrDefault();
                endRN = (int?)lstMap.Select(e => e.Value).Where(e => e is int).LastOrDefault();
                if (beginRN == null || endRN == null)
                {
                    return lstRetGroup;
                }
            }

            // Calls the base class's Query with that row-number range. Without paging both bounds
            // are null and every detail row comes back.
            List<RptStockInOutDTO> lstRet = base.Query(beginRN, endRN, sort, asc, conditions, currentOperId, currentBranchNo,
                currentBranchTradeType, isAreaLogin, currentAreaNo, time);

            if (lstRet != null)
            {
                List<RptStockInOutDTO> lstRetDetail = new List<RptStockInOutDTO>();

                // Rebuilds the page in mapping order. Each fetched detail row has its rn replaced
                // by its mapping key. Removing it from lstRet shortens later lookups.
                foreach (var item in lstMap)
                {
                    if (item.Value is int)
                    {
                        var retDetail = lstRet.Where(e => e.rn == item.Value).FirstOrDefault();
                        if (retDetail != null)
                        {
                            retDetail.rn = item.Key;
                        }
                        
                        lstRetDetail.Add(retDetail);
                        lstRet.Remove(retDetail);
                    }
                    else
                    {
                        // Non-int values are group rows that were already built, so they are
                        // inserted unchanged.
                        lstRetDetail.Add((RptStockInOutDTO)item.Value);
                    }
                }

                // Renames one document type label in the output.
                lstRetDetail.ForEach(P =>
                {
                    if (!string.IsNullOrEmpty(P.trans_name) && P.trans_name.Equals("直调收货单"))
                    {
                        P.trans_name = "直调入库单";
                    }
                });
                lstRetGroup = lstRetDetail;
            }

            return lstRetGroup;
        }

        /// <summary>
        /// 获取报表记录
        /// 获取报表查询记录，该方法与父方法存在不同之处在于：父类的查询构造SQL语句中存在统一指定定义字段 rn
        /// 而该方法所试用SQL语句中避免指定rn字段，适用于使用group by(如获取总汇总数据总数)
        /// </summary>
        /// <param name="beginPosition">起始行</param>
        /// <param name="endPosition">结束行</param>
        /// <param name="sort">指定的排序列</param>
        /// <param name="asc">顺序还是降序</param>
        /// <param name="conditions">查询条件</param>
        /// <param name="currentOperId">当前的操作员Id</param>
        /// <param name="currentBranchNo">当前的机构Id</param>
        /// <param name="currentBranchTradeType">当前机构的经营方式</param>
        /// <param name="isAreaLogin">是否区域登录</param>
        /// <param name="currentAreaNo">当前区域编码</param>
        /// <returns>报表记录</returns>
        public override List<RptStockInOutDTO> Query(
            int? beginPosition, int? endPosition, string sort, bool asc,
            Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo,DateTime? time)
        {
            //获取无分页查询SQL
            var sql = this.GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType,
            isAreaLogin, currentAreaNo);
            //参数设置
            List<SqlParameter> lstSqlParam = this.GetParams(conditions, time);
            //获取默认排序字段
            var defaultSort = this.GetDefaultSort();

            //获取过滤条件
            var filter = string.Empty;
            // The grid filter text passes through GridFilter.Checked and is appended to the WHERE
            // of the numbered CTE as SQL.
            if (conditions.ContainsKey("filter")) filter = GridFilter.Checked(conditions["filter"].ToObject<string>());

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            int fromRow = beginPosition != null && endPosition != null ? beginPosition.Value : -1;
            int queryRows = (beginPosition != null && endPosition != null) ? endPosition.Value - beginPosition.Value + 1 : -1;

            //排序,如果未指定排序字段采用默认排序字段
            string orderBy = defaultSort;
            // A caller's sort is used only if it holds nothing but word characters, spaces, commas
            // and dots; otherwise the default sort applies. The ASC/DESC suffix is added only when
            // sort is non-empty and affects only the last column listed.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\s,\.]+$")) orderBy = sort;
            var sqlComplete = "";
            // det holds the detail rows, ret numbers them and applies the filter, and the outer
            // SELECT keeps rn within the inclusive bounds: 21 and 40 return rows 21 through 40.
            sqlComplete = string.Format("WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2} ) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5}",
                                           sql, orderBy,
                                           (string.IsNullOrEmpty(sort)) ? "" :
                                                (asc ? "ASC" : "DESC"),
                                          (!string.IsNullOrEmpty(filter)) ? string.Format("AND {0}", filter) : "",
                                           beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                                           endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");

            // Runs in a read-uncommitted transaction. The query must be materialized before
            // Commit, and any exception rolls back and is rethrown.
            var transaction = Repository.Database.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
            try
            {
                var lstQuery = Repository.Database.SqlQuery<RptStockInOutDTO>(sqlComplete, lstSqlParam.ToArray());
                // ToList forces the query to run while the transaction is still open.
                var retList = lstQuery.ToList();

                transaction.Commit();
                return retList;
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                throw ex;
            }
            finally
            {
                // Releases the transaction on every path, including after a rethrow.
                if (transaction != null) transaction.Dispose();
            }

        }

        /// <summary>
        /// 供应商权限修改查询商品授权
        /// </summary>
        /// <param name="CurrentOperId">操作员姓名</param>
        /// <returns>判断结果</returns>
        public string SupGrantFlag(string CurrentOperId)
        {
            // Returns the operator's sup_grant_flag, "0" when the operator is not found.
            string flag = "0";
            var model = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == CurrentOperId);
            if (model != null)
            {
                flag = model.sup_grant_flag;
            }

            // Operator "1001" always gets "0", whatever its stored flag.
            if (CurrentOperId == "1001")
            {
                flag = "0";
            }
            return flag;
        }
    }
}
