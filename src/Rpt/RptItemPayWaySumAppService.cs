/*
 * Builds the SQL text and parameter list for a report that totals sales per item and payment way,
 * spreading each receipt's payments over its item lines. GetSqlString turns the conditions
 * dictionary into AND fragments and fills them into the query. GetParams reads the same dictionary
 * into SqlParameters. The two must be kept in step: every fragment that names an @parameter needs
 * an entry added under the same test, or the query would reference an undeclared variable.
 * GetSumSqlString gives the total expression, GetDefaultSort the row order, and the operator,
 * branch and area arguments decide supplier visibility and the branch, class and brand scopes.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Application.Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using System.Data.SqlClient;
    using EVMETOR.ESHOP5.Domain.Bas.Contract;
    using EVMETOR.ESHOP5.Domain.Bas.Implement;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using System.Text;
    using EVMETOR.ESHOP5.Entity;

    /// <summary>
    /// RptItemPayWaySumAppService
    /// </summary>
    public class RptItemPayWaySumAppService : BaseReportAppService<RptItemPayWaySumDTO>
    {

        /// <summary>
        /// 获取sql语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool supVisible = false;
            BranchService BranchSrv = new BranchService();
            // The supplier name is shown when the current branch is "0000" or the branch service
            // returns "1" for it. The "0000" test comes first, so the service is not called for
            // that branch. When neither holds, the query puts the literal '****' in sup_name.
            if (currentBranchNo == "0000" || BranchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                supVisible = true;
            }
            // Placeholder {0} is the sup_name expression and {1} is the WHERE clause. Each receipt
            // line's signed sale money is divided by the receipt's signed sale total and
            // multiplied by the signed payment, so a payment is spread over items in proportion to
            // their money. Example: items of 30 and 70 on a 100 receipt paid 60 cash and 40 card
            // give the first item 18 cash and 12 card. Sell way 'B' flips the sign. On payflow,
            // 'C' makes the multiplier zero, and 'D' negates only the payment.
            const string SQL_STRING_FORMAT = @"
		select aa.item_no,aa.item_subno,aa.item_name,aa.item_size,aa.unit_no,aa.price,aa.vip_price,aa.sale_price,(case SUM(aa.sale_qnty) when 0 then 0 else SUM(aa.sale_money)/SUM(aa.sale_qnty) end) as avg_price,
		aa.pay_way,aa.pay_name,SUM(aa.assign_amount) as assign_amount,aa.supcust_no,aa.sup_name,aa.item_clsno,aa.item_clsname,aa.item_brand,aa.item_brandname from (
		select
         a.item_no,c.item_subno,c.item_name,c.item_size,c.unit_no,h.price,h.vip_price,h.sale_price,
         case a.sell_way when 'A' then a.sale_qnty when 'B' then -a.sale_qnty when 'C' then a.sale_qnty else a.sale_qnty end as sale_qnty,
         case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money when 'C' then a.sale_money else a.sale_money end as sale_money,
         b.pay_way,i.pay_name,
         convert(numeric(12,2),(case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money when 'C' then a.sale_money else a.sale_money end)  
		 /(case b.sell_way when 'A' then b.sale_amount when 'B' then -b.sale_amount when 'C' then b.sale_amount else b.sale_amount end )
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
		 {1}
		 ) aa
		 group by aa.item_no,aa.item_subno,aa.item_name,aa.item_size,aa.unit_no,aa.price,aa.vip_price,aa.sale_price,aa.pay_way,aa.pay_name,
		 aa.supcust_no,aa.sup_name,aa.item_clsno,aa.item_clsname,aa.item_brand,aa.item_brandname"; ;

            // Collects the AND fragments for the inner query. Each key is used only when it is
            // present and non-blank after trimming, which is the same test GetParams applies
            // before it adds the parameter.
            StringBuilder filter = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The CAST comparison is true only when @endDate has no time part. In that case
                // the DATEADD branch widens the bound to anything before the next midnight. When a
                // time is given, only the plain <= bound applies.
                filter.Append(" AND (a.oper_date <= @endDate OR (@endDate = CAST(@endDate AS date) AND a.oper_date < DATEADD(day, 1, @endDate))) ");
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The LIKE filters become prefix matches because GetParams appends '%' to their
                // values. For example, "0001" matches every flow number that starts with 0001.
                filter.Append(" AND a.flow_no LIKE @sheet_no ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch filtering is on the sale line. The price, and through it the supplier, is
                // joined on the first four characters of a.branch_no, so branches sharing those
                // characters read the same price row.
                filter.Append(" AND a.branch_no LIKE @branch_no ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND c.item_no LIKE @item_no ");
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Unlike the other LIKE filters, item_name gets '%' on both sides in GetParams, so
                // it matches text anywhere in the name.
                filter.Append(" AND c.item_name LIKE @item_name ");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                filter.Append(" AND c.item_clsno LIKE @item_clsno ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The system value (default "0") chooses exact or prefix matching on the brand.
                // GetParams reads the same value so that the parameter's form matches the operator
                // chosen here.
                String brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    filter.Append(" AND c.item_brand = @item_brand ");
                }
                else
                {
                    filter.Append(" AND c.item_brand LIKE @item_brand ");
                }

            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Supplier filtering uses h.supcust_no from the branch price row, not the supplier
                // table. Sale lines without a price row are dropped whenever this filter is set.
                filter.Append(" AND h.supcust_no LIKE @supcust_no ");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                filter.Append(" AND a.oper_id LIKE @oper_id ");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                filter.Append(" AND a.sale_man LIKE @sale_man ");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND a.card_no LIKE @card_no ");
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // sell_way is matched exactly, so only lines of that sell way are kept, and the
                // sign handling in the query still applies to them.
                filter.Append(" AND a.sell_way=@sell_way ");
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Compares characters 5 to 8 of the flow number with the given value, so
                // "ABCD1234XY" yields "1234".
                filter.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no ");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                filter.Append(" AND a.item_barcode LIKE @item_barcode ");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                filter.Append(" AND j.branch_clsno LIKE @branch_clsno ");
            }
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()))
            {
                // The value "cx" selects lines with a non-empty plan_no and needs no parameter,
                // which is why GetParams skips @specType for it. Any other value is compared
                // exactly with spec_flag.
                if (conditions["specType"].ToObject<string>().Trim() == "cx")
                {
                    filter.Append(" AND LEN(ISNULL(a.plan_no, '')) > 0");
                }
                else
                {
                    filter.Append(" AND a.spec_flag=@specType");
                }
            }
            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                // rdm_no is a column of the payment row, so this filter keeps only the payment
                // lines that match. Items are still allocated against the whole receipt total in
                // b.sale_amount.
                filter.Append(" AND b.rdm_no like @rdm_no");
            }
            if (conditions.ContainsKey("vip_mobile") && !string.IsNullOrEmpty(conditions["vip_mobile"].ToObject<string>().Trim()))
            {
                // The VIP table is joined through the payment row's card_id. A LIKE on its columns
                // is never true when the left join finds no match, so these two filters also drop
                // receipts without a VIP record.
                filter.Append(" AND d.mobile like @vip_mobile");
            }
            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                filter.Append(" AND d.vip_name like @vip_name");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Unlike the VIP filters, card_id is compared on the sale line and matched
                // exactly.
                filter.Append(" AND a.card_id = @card_id ");
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // Since each sale line is repeated for every payment row of its receipt, this
                // keeps only the share allocated to the chosen payment way.
                filter.Append(" AND b.pay_way = @pay_way");
            }
            // The three Grant calls receive the table alias and column so that their fragments
            // refer to the joined tables. The returned strings are appended as they are, after the
            // user filters.
            string permissionFilter_branch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            filter.Append(permissionFilter_branch);

            // Defaults to true when the key is missing or null. Only the string "1" keeps the
            // 'SHC' payment rows; any other value removes them.
            bool hasGiftCheckSum = conditions.ContainsKey("hasGiftCheckSum") && conditions["hasGiftCheckSum"] != null ? conditions["hasGiftCheckSum"].ToObject<string>() == "1" : true;
            if (!hasGiftCheckSum)
                filter.Append(" AND b.pay_way != 'SHC' ");

            string permissionFilter_class = GrantByClass("c", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            filter.Append(permissionFilter_class);

            string permissionFilter_brand = GrantByBrand("c", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            filter.Append(permissionFilter_brand);
            // Always appended, so the divisor in the allocation (the signed b.sale_amount) is
            // never zero. It also means the filter is never empty.
            filter.Append(" and b.sale_amount<>0");
            // The leading 1=1 lets every fragment begin with AND, whichever ones were added.
            string strFilter = filter.Length > 0 ? string.Format(" WHERE 1=1 {0}", filter.ToString()) : "";
            // Fills {0} and {1}. In the outer query avg_price is SUM(sale_money)/SUM(sale_qnty)
            // per item and payment way, and 0 when the signed quantities sum to zero. For example,
            // money 30 over quantity 3 gives 10.
            string strReturn = string.Format(SQL_STRING_FORMAT, supVisible ? "g.sup_name" : "'****'", strFilter);
            return strReturn;

        }

        /// <summary>
        /// 获取汇总sql语句
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The total expression refers to the assign_amount alias of the outer SELECT, so it
            // only adds up the allocated payment shares; quantities and money are not totalled
            // here.
            return @"SUM(assign_amount) AS assign_amount";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Adds parameters only under the same tests GetSqlString uses for its fragments, so
            // each @name in the built WHERE clause has exactly one SqlParameter.
            List<SqlParameter> listSearchParams = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {

                // If the conversion yields null, the fixed early date built next is used, so the
                // lower bound excludes nothing.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                    beginDateTime = (DateTime)beginDate;
                listSearchParams.Add(new SqlParameter("@beginDate", beginDateTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // If conversion gives null, 9999-01-01 is used as an open upper bound. A date
                // given without a time takes in the whole of that day.
                DateTime endDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    endDateTime = (DateTime)endDate;
                }
                listSearchParams.Add(new SqlParameter("@endDate", endDateTime));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' turns the LIKE in GetSqlString into a prefix match on the flow
                // number.
                listSearchParams.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Without '%' the brand value is used as typed, to suit the '=' fragment chosen by
                // the same setting.
                String brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                if (brand_one_level_6bit == "1")
                {
                    listSearchParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    listSearchParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }

            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is taken as a bracketed code:
                // "[S01]Acme" becomes "S01" and is used without '%', so LIKE matches that code
                // alone. Anything else, such as "S01", gets '%' and matches as a prefix.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    listSearchParams.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    listSearchParams.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                // Passed without '%' because it is compared with '=' against the four characters
                // taken from the flow number.
                listSearchParams.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Skipped for "cx", whose fragment uses no parameter.
            if (conditions.ContainsKey("specType") && !string.IsNullOrEmpty(conditions["specType"].ToObject<string>().Trim()) && conditions["specType"].ToObject<string>().Trim() != "cx")
            {
                listSearchParams.Add(new SqlParameter("@specType", conditions["specType"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("rdm_no") && !string.IsNullOrEmpty(conditions["rdm_no"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@rdm_no", conditions["rdm_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_mobile") && !string.IsNullOrEmpty(conditions["vip_mobile"].ToObject<string>().Trim()))
            {
                // Both VIP values are prefix matches, unlike item_name, which matches anywhere.
                listSearchParams.Add(new SqlParameter("@vip_mobile", conditions["vip_mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vip_name") && !string.IsNullOrEmpty(conditions["vip_name"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@vip_name", conditions["vip_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                listSearchParams.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }
            return listSearchParams;
        }
        protected override string GetDefaultSort()
        {
            // Sorts by item first, then by payment way, using column names of the outer SELECT.
            return "item_no,pay_way";
        }
    }
}
