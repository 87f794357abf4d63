/*
 * Builds the query text, parameters, total expression and default sort for a report that lists
 * sold item lines against the payment rows of the same receipt. Each payment is shared out over
 * the receipt's items by each item's share of the receipt total. GetSqlString and GetParams test
 * the same condition keys and must stay in step: each @name written into the WHERE text gets its
 * value only from GetParams, and the LIKE wildcards are added there. A second class trims the
 * report's grid columns to the operator's supplier and price rights.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Supplies the overrides the base report class calls for the query, its parameters, the summed
    /// column and the sort order. _sysSetSrv, GrantByBranch, GrantByClass and GrantByBrand are
    /// inherited from that class.
    /// </summary>
    public class RptItemPayWayDetailAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptItemPayWayDetailDTO>
    {
        /// <summary>
        /// Returns the template with two placeholders filled: {0} is the supplier-name expression
        /// and {1} is the WHERE clause. A condition counts only when its key exists and its trimmed
        /// string is non-empty, the same test GetParams applies.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool supFlag = false;
            Domain.Bas.Implement.BranchService branchSrv = new Domain.Bas.Implement.BranchService();
            // Supplier names are shown when logged in at branch 0000 or when the branch service
            // returns "1" for this branch. Otherwise the query puts the literal '****' in their
            // place.
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                supFlag = true;
            }
            // Each sale-flow row (a) joins every pay-flow row (b) with the same flow_no and
            // branch, so an item line repeats once per payment. Returns ('B') are negated. Gifts
            // ('C') take 0 as receipt amount and payment, so nullif makes the rate and assigned
            // amount NULL. sale_money_rate is item money over receipt amount, to 4 decimals.
            // assign_amount multiplies that by the payment, also negating 'D', and rounds to 2: an
            // item of 30 on a receipt of 100 with 60 paid in cash gives 0.3000 and 18.00. Prices
            // match on the first four characters of the branch number.
            string sqlString = @"
		 select
		 a.branch_no,j.branch_name,a.flow_no,
         (case a.sell_way when 'A' then '销售' when 'B' then '退货' when 'C' then '赠送' else '' end) as sell_way,
         a.item_no,c.item_subno,c.item_name,c.item_size,c.unit_no,h.price,h.vip_price,h.sale_price,a.source_price,
         (case a.sell_way when 'A' then a.sale_qnty when 'B' then -a.sale_qnty when 'C' then a.sale_qnty else a.sale_qnty end) as sale_qnty,
         (case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money when 'C' then a.sale_money else a.sale_money end) as sale_money,
         (case b.sell_way when 'A' then b.sale_amount when 'B' then -b.sale_amount when 'C' then 0 else b.sale_amount end) sale_amount,
         (case b.sell_way when 'A' then b.pay_amount when 'B' then -b.pay_amount when 'C' then 0 else b.pay_amount end) as pay_amount,

         b.pay_way,i.pay_name,
         convert(numeric(12,4),(case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money when 'C' then a.sale_money else a.sale_money end) /
		nullif(case b.sell_way when 'A' then b.sale_amount when 'B' then -b.sale_amount when 'C' then 0 else b.sale_amount end ,0)) as sale_money_rate,
         convert(numeric(12,2),(case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money when 'C' then a.sale_money else a.sale_money end)
		 /nullif(case b.sell_way when 'A' then b.sale_amount when 'B' then -b.sale_amount when 'C' then 0 else b.sale_amount end ,0)
		 *(case b.sell_way when 'A' then b.pay_amount when 'B' then -b.pay_amount when 'C' then 0  when 'D' then -b.pay_amount else b.pay_amount end)) as assign_amount,
         h.supcust_no,sup_name={0},c.item_clsno,e.item_clsname,c.item_brand,f.item_brandname
         from t_rm_saleflow a with(nolock) inner join t_rm_payflow b with(nolock) on a.flow_no=b.flow_no and a.branch_no=b.branch_no
                              left join t_bd_item_info c with(nolock) on a.item_no=c.item_no 
                              left join t_rm_vip_info d with(nolock) on b.card_id=d.card_id
                              left join t_bd_item_cls e with(nolock) on c.item_clsno=e.item_clsno
                              left join t_bd_item_brand f with(nolock) on c.item_brand=f.item_brand
                              left join t_pc_branch_price h with(nolock) on left(a.branch_no,4)=h.branch_no and a.item_no=h.item_no
							  left join t_bd_supcust_info g with(nolock) on isnull(h.supcust_no,'0')=g.supcust_no and g.supcust_flag='S'
                              left join t_bd_payment_info i with(nolock) on b.pay_way=i.pay_way and i.pay_flag='0'
							  left join t_bd_branch_info j with(nolock) on a.branch_no=j.branch_no
		 {1}";
            // Each fragment begins with AND, so fragments can follow the WHERE 1=1 prefix added at
            // the end in any order.
            StringBuilder strWhere = new StringBuilder();
            //开始日期，结束日期，小票号，门店，商品
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The CAST comparison detects an endDate with no time part: such a value equals
                // its own date, and the second test then admits rows before the next midnight. An
                // endDate carrying a time keeps only the exact <= bound.
                strWhere.Append(" AND (a.oper_date <= @endDate OR (@endDate = CAST(@endDate AS date) AND a.oper_date < DATEADD(day, 1, @endDate))) ");
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Most LIKE filters are prefix matches because GetParams appends % to their
                // values. Exact and contains matches are noted where they occur.
                strWhere.Append(" AND a.flow_no LIKE @sheet_no ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.item_no LIKE @item_no ");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // item_name is a contains match, since GetParams wraps its value in % on both
                // sides.
                strWhere.Append(" AND c.item_name LIKE @item_name ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND c.item_clsno LIKE @item_clsno ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The brand_one_level_6bit setting (default "0") makes brand filtering an exact
                // equality when it is "1" and a prefix LIKE otherwise. GetParams reads the same
                // setting to decide whether to add %, so both methods must agree.
                string sGrant = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (sGrant == "1")
                {
                    strWhere.Append(" AND c.item_brand = @item_brand ");
                }
                else
                {
                    strWhere.Append(" AND c.item_brand LIKE @item_brand ");
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // h is left-joined, so once this filter is set, item lines without a branch price
                // row drop out.
                strWhere.Append(" AND h.supcust_no LIKE @supcust_no ");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.oper_id LIKE @oper_id ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.sale_man LIKE @sale_man ");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.card_no LIKE @card_no ");
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // sell_way, pos_no, card_id and pay_way compare exactly and get no wildcard in
                // GetParams.
                strWhere.Append(" AND a.sell_way=@sell_way ");
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // The POS number is compared with characters 5 to 8 of the flow number: for
                // flow_no ABCD1234XYZ the compared value is 1234.
                strWhere.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no ");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND a.item_barcode LIKE @item_barcode ");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND j.branch_clsno LIKE @branch_clsno ");
            }
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                // specType "cx" selects lines that carry a non-empty plan_no and uses no
                // parameter. Any other value compares with spec_flag through @specType.
                if (conditions["specType"].ToObject<string>().Trim() == "cx")
                {
                    strWhere.Append(" AND LEN(ISNULL(a.plan_no, '')) > 0");
                }
                else
                {
                    strWhere.Append(" AND a.spec_flag=@specType");
                }
            }
            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.rdm_no like @rdm_no");
            }
            if (conditions.ContainsKey("vip_mobile") && !string.IsNullOrEmpty(conditions["vip_mobile"].ToObject<string>().Trim()))
            {
                // d is reached through the payment row's card_id, so when a member filter is set,
                // rows whose payment has no matching member fall out.
                strWhere.Append(" AND d.mobile like @vip_mobile");
            }
            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND d.vip_name like @vip_name");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // card_id is an exact match on the sale line, unlike card_no above, which is a
                // prefix.
                strWhere.Append(" AND a.card_id = @card_id ");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND b.pay_way = @pay_way");
            }
            //有权限的门店
            string bransSql = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // GrantByBranch is passed alias a and column branch_no, and its fragment is appended
            // as returned alongside the other AND fragments.
            strWhere.Append(bransSql);

            //是否统计礼品券
            bool isGiftCheckSum = conditions.ContainsKey("hasGiftCheckSum") && conditions["hasGiftCheckSum"] != null ? conditions["hasGiftCheckSum"].ToObject<string>() == "1" : true;
            // A missing or null hasGiftCheckSum counts as "1", so those payments are included by
            // default. Any other value drops pay rows with pay_way 'SHC'.
            if (!isGiftCheckSum)
                strWhere.Append(" AND b.pay_way != 'SHC' ");

            // Class and brand grants are built the same way against the item table alias c, on
            // item_clsno and item_brand.
            string itemClsWhere = GrantByClass("c", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(itemClsWhere);
            string itemBrandWhere = GrantByBrand("c", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            strWhere.Append(itemBrandWhere);

            // Always added: pay rows whose raw sale_amount is zero are excluded. The test uses the
            // stored value, before the sign flips in the select list.
            strWhere.Append(" and b.sale_amount<>0");
            string where = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            // {0} gets either the column g.sup_name or the quoted literal '****', so a sup_name
            // column exists in both cases and the row type binds either way.
            string sql = string.Format(sqlString, supFlag ? "g.sup_name" : "'****'", where);
            return sql;
        }

        /// <summary>
        /// Aggregate expression handed to the base class. Only assign_amount is summed, because
        /// rows repeat per payment, and summing sale_money or sale_amount would count an item or
        /// receipt once per payment row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(assign_amount) AS assign_amount";
        }

        /// <summary>
        /// Produces a value for each placeholder GetSqlString emitted, using the same
        /// key-present-and-non-blank test for every condition, so the two lists match one to one.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A beginDate that converts to null falls back to a fixed early date, a lower
                // bound that excludes nothing.
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (d.HasValue) dt = d.Value;
                sqlParams.Add(new SqlParameter("@beginDate", dt));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                // An endDate that parses to null falls back to 9999-01-01; a date without time
                // takes in the whole of that day.
                DateTime dt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (d.HasValue)
                {
                    dt = d.Value;
                }
                sqlParams.Add(new SqlParameter("@endDate", dt));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // sheet_no and the other prefix filters get a trailing %, matching their LIKE
                // tests in GetSqlString.
                sqlParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // item_name is wrapped in % on both ends, giving the contains match used by
                // GetSqlString.
                sqlParams.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Same setting as in GetSqlString: "1" sends the brand as typed for the equality
                // test, and anything else adds % for LIKE.
                string sGrant = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (sGrant == "1")
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var supCustNo = conditions["supcust_no"].ToObject<string>().Trim();
                // A supplier given as [code]name is cut to the text between the brackets and sent
                // without %, so the LIKE acts as an exact match. For example, "[AB]x" has ']' at
                // index 3, and Substring(1, 2) gives "AB". Any other form becomes a prefix match.
                if (supCustNo.IndexOf('[') == 0 && supCustNo.Contains('[') && supCustNo.Contains(']'))
                {
                    supCustNo = supCustNo.Substring(1, supCustNo.IndexOf(']') - 1);
                    sqlParams.Add(new SqlParameter("@supcust_no", supCustNo));
                }
                else
                {
                    sqlParams.Add(new SqlParameter("@supcust_no", supCustNo + "%"));
                }
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // No @specType is added for "cx", because GetSqlString writes a plan_no test without a
            // parameter for that value.
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim())
                && conditions["specType"].ToObject<string>().Trim() != "cx")
            {
                sqlParams.Add(new SqlParameter("@specType", conditions["specType"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@rdm_no", conditions["rdm_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_mobile") && !string.IsNullOrEmpty(conditions["vip_mobile"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@vip_mobile", conditions["vip_mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                // vip_name is a prefix match here, unlike item_name's contains match.
                sqlParams.Add(new SqlParameter("@vip_name", conditions["vip_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            return sqlParams;
        }

        /// <summary>
        /// Sorting by flow_no, then item_no, then pay_way keeps each receipt's item lines together,
        /// with each item's payment rows next to each other.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "flow_no,item_no,pay_way";
        }
    }

    /// <summary>
    /// Adjusts one report's grid column list in place for an operator. The supplier name column is
    /// removed without supplier rights, and price and amount columns are appended according to
    /// price rights.
    /// </summary>
    public class RptItemPayWayDetailColumnCtrl : EVMETOR.ESHOP5.Application.IGridColumnCtrl
    {
        public RptItemPayWayDetailColumnCtrl()
        {
            _sysSetSrv = new Domain.Admin.Implement.SysSettingService();
        }
        private Domain.Admin.Contract.ISysSettingService _sysSetSrv;
        public void DealColumnsWithOperRights(string operId, List<Entity.t_sys_grid_column_setting> cols)
        {
            #region 定义列
            // The seven optional columns share the flag RptItemPayWayDetail and a right-aligned
            // layout. Their orderIndex values are 10 to 13, 15, 16 and 19, and only the payment
            // amount column is not sortable.
            Entity.t_sys_grid_column_setting pricePriceCol = new Entity.t_sys_grid_column_setting
            {
                flag = "RptItemPayWayDetail",
                field = "price",
                title = "进价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };

            Entity.t_sys_grid_column_setting priceVipPriceCol = new Entity.t_sys_grid_column_setting
            {
                flag = "RptItemPayWayDetail",
                field = "vip_price",
                title = "会员价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            Entity.t_sys_grid_column_setting priceSalePriceCol = new Entity.t_sys_grid_column_setting
            {
                flag = "RptItemPayWayDetail",
                field = "sale_price",
                title = "零售价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };

            Entity.t_sys_grid_column_setting priceSourcePriceCol = new Entity.t_sys_grid_column_setting
            {
                flag = "RptItemPayWayDetail",
                field = "source_price",
                title = "销售价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };


            Entity.t_sys_grid_column_setting saleMoneyCol = new Entity.t_sys_grid_column_setting
            {
                flag = "RptItemPayWayDetail",
                field = "sale_money",
                title = "销售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };

            Entity.t_sys_grid_column_setting saleAmountCol = new Entity.t_sys_grid_column_setting
            {
                flag = "RptItemPayWayDetail",
                field = "sale_amount",
                title = "单据金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };


            Entity.t_sys_grid_column_setting payAmountCol = new Entity.t_sys_grid_column_setting
            {
                flag = "RptItemPayWayDetail",
                field = "pay_amount",
                title = "付款金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = ""
            };
            #endregion
            Domain.Admin.Implement.OperGrantService operGrantSrv = new Domain.Admin.Implement.OperGrantService();
            // Works on the caller's list. supCol starts as a fresh object, so when no sup_name
            // column exists, Remove finds nothing and the list is unchanged. When several exist,
            // only the last one found is removed.
            if (!operGrantSrv.SupGrantFlag(operId))
            {
                Entity.t_sys_grid_column_setting supCol = new Entity.t_sys_grid_column_setting();
                foreach (var item in cols)
                {
                    if (item.field == "sup_name")
                    {
                        supCol = item;
                    }
                }
                cols.Remove(supCol);
            }
            // All adds all seven columns. Otherwise each right below adds its own group, and the
            // groups do not overlap, so no column is added twice. With none of these rights, no
            // price or amount column is added.
            List<Domain.Admin.Contract.PriceGrantType> grantType = operGrantSrv.GetPriceRights(operId);
            if (grantType.Contains(Domain.Admin.Contract.PriceGrantType.All))
            {
                cols.Add(pricePriceCol);
                cols.Add(priceVipPriceCol);
                cols.Add(priceSalePriceCol);
                cols.Add(priceSourcePriceCol);
                cols.Add(saleMoneyCol);
                cols.Add(saleAmountCol);
                cols.Add(payAmountCol);
            }
            else
            {
                // Source rights cover the sale and source prices and the three money columns.
                if (grantType.Contains(Domain.Admin.Contract.PriceGrantType.Source))
                {
                    cols.Add(priceSalePriceCol);
                    cols.Add(priceSourcePriceCol);
                    cols.Add(saleMoneyCol);
                    cols.Add(saleAmountCol);
                    cols.Add(payAmountCol);
                }
                if (grantType.Contains(Domain.Admin.Contract.PriceGrantType.CostPrice))
                {
                    cols.Add(pricePriceCol);
                }
                if (grantType.Contains(Domain.Admin.Contract.PriceGrantType.VipPrice))
                {
                    cols.Add(priceVipPriceCol);
                }
            }
        }
    }
}
