/*
 * Builds a purchase report that totals approved purchase-in ('PI') and return ('RO') sheet lines
 * for each two-character top-level item class and each effective tax rate. It also decides which
 * money columns the report grid shows. GetSqlString fills a grouped SELECT with a WHERE clause
 * built from the request conditions, the operator's branch grants and the operator's data-right
 * grants. GetParams tests the same condition keys in the same way and binds the named parameters,
 * so a filter that uses a parameter must be added in both methods or the query names a parameter
 * that was never declared. GetSumSqlString and GetDefaultSort work on the SELECT's column aliases,
 * and the DTO has one property per alias. The grid-column class adds columns according to the
 * operator's price grants.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Base.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Supplies only the SQL text, totals expression, parameters and default sort for the report;
    /// the base class is given the DTO type that matches the SELECT aliases.
    /// </summary>
    public class RptPurchaseItemQueryBigClassAppService : BasePurchaseReportAppService<RptPurchaseItemQueryBigClassDTO>
    {

        /// <summary>
        /// Returns the template below with its {0} replaced by " WHERE 1=1" and the appended AND
        /// clauses. Condition values are never put into the SQL text; only the granted-branch and
        /// granted-goods lists are inserted as they stand.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Every measure is signed so that RO lines subtract. Example PI line: real_qty 10,
            // valid_price 11.3, tax 0.13, sale_price 15. This gives sub_amt 113, sub_amt_tax
            // 113*0.13/1.13 = 13, sub_amt_notax 113/1.13 = 100, plus_amt 10*(15-11.3) = 37 and
            // sale_amt 113+37 = 150. The same line as RO gives -113, -13, -100, -37 and -150. The
            // tax rate is the line's tax when it is above zero, otherwise the item's purchase_tax.
            // That expression is also grouped on, so one class can produce several rows, one per
            // rate.
            string sqlTemplate = @"
SELECT  t_bd_item_cls.item_clsno,
        t_bd_item_cls.item_clsname,
        (CASE WHEN ISNULL(b.tax,0)<=0 then t_bd_item_info.purchase_tax ELSE b.tax END) as tax,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty ELSE 0 END) AS pi_qty ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty ELSE 0 END) * -1 AS return_qty ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.real_qty * valid_price ELSE 0 END) AS pi_amt ,
        SUM(CASE c.trans_no WHEN 'RO' THEN b.real_qty * valid_price ELSE 0 END) * -1 AS return_amt ,
        SUM(CASE c.trans_no WHEN 'PI' THEN b.send_qty ELSE -b.send_qty END) AS give_qty ,
        SUM(CASE WHEN ISNULL(b.tax,0)<=0 THEN
           (CASE WHEN c.trans_no = 'PI' THEN b.real_qty * b.valid_price * t_bd_item_info.purchase_tax / ( 1 + t_bd_item_info.purchase_tax )
                                         WHEN c.trans_no = 'RO'
                                         THEN b.real_qty * b.valid_price * t_bd_item_info.purchase_tax / ( 1 + t_bd_item_info.purchase_tax ) * -1
                                         ELSE 0
                                    END)
            ELSE (CASE WHEN c.trans_no = 'PI' THEN b.real_qty * b.valid_price * b.tax / ( 1 + b.tax )
                             WHEN c.trans_no = 'RO'
                             THEN b.real_qty * b.valid_price * b.tax / ( 1 + b.tax ) * -1
                             ELSE 0
                        END) END) AS sub_amt_tax ,
        --不含税金额(如果是采购，采购统计表无进项税则取商品进项税)
        SUM
        (
			CASE WHEN c.trans_no='PI' 
				 THEN 
					CASE WHEN ISNULL(b.tax,0)<=0 THEN ISNULL(b.valid_price*b.real_qty/(1 + t_bd_item_info.purchase_tax),0)
						 ELSE ISNULL(b.valid_price*b.real_qty/(1 + b.tax),0) END
			     WHEN c.trans_no = 'RO'
                 THEN (CASE WHEN ISNULL(b.tax,0)<=0 THEN ISNULL(b.valid_price*b.real_qty/(1 + t_bd_item_info.purchase_tax),0)*-1
						 ELSE ISNULL(b.valid_price*b.real_qty/(1 + b.tax),0)*-1 END) 
                 ELSE 0 END
        ) AS sub_amt_notax,
        SUM(CASE WHEN c.trans_no = 'PI'
                 THEN b.real_qty * ( b.sale_price - b.valid_price )
                 WHEN c.trans_no = 'RO'
                 THEN b.real_qty * ( b.sale_price - b.valid_price ) * -1
                 ELSE 0
            END) AS plus_amt ,
        ( SUM(CASE c.trans_no
                WHEN 'PI' THEN ISNULL(b.real_qty, 0)
                ELSE -ISNULL(b.real_qty, 0)
              END) + SUM(CASE c.trans_no
                           WHEN 'PI' THEN ISNULL(b.send_qty, 0)
                           ELSE -ISNULL(b.send_qty, 0)
                         END) ) AS sub_qty ,
        SUM(( CASE c.trans_no
                WHEN 'PI' THEN b.real_qty
                ELSE -b.real_qty
              END ) * b.valid_price) AS sub_amt ,
        SUM(( CASE c.trans_no
                WHEN 'PI' THEN b.real_qty
                ELSE -b.real_qty
              END ) * b.valid_price)
        + SUM(CASE WHEN c.trans_no = 'PI'
                   THEN b.real_qty * ( b.sale_price - b.valid_price )
                   WHEN c.trans_no = 'RO'
                   THEN b.real_qty * ( b.sale_price - b.valid_price ) * -1
                   ELSE 0
              END) AS sale_amt
FROM    
t_bd_supcust_info a with(nolock)
INNER JOIN t_pm_sheet_master c with(nolock) ON a.supcust_no = c.supcust_no
INNER JOIN t_pm_sheet_detail b with(nolock) ON b.sheet_no = c.sheet_no
LEFT JOIN t_bd_item_info with(nolock) ON t_bd_item_info.item_no = b.item_no
LEFT JOIN t_bd_item_cls with(nolock) ON t_bd_item_cls.item_clsno=LEFT(t_bd_item_info.item_clsno,2)
{0}
   GROUP BY t_bd_item_cls.item_clsno,t_bd_item_cls.item_clsname,(CASE WHEN ISNULL(b.tax,0)<=0 then t_bd_item_info.purchase_tax ELSE b.tax END)";
            StringBuilder searchCondition = new StringBuilder();
            // This base filter is always present, so only approved PI and RO sheets are read. It
            // also means the length test before the WHERE is built is always true.
            searchCondition.Append(@"AND ( c.trans_no = 'PI' OR c.trans_no = 'RO' )
		                     AND c.approve_flag = '1'");
            // Each optional filter is added only when its key exists and its trimmed value is not
            // empty. GetParams repeats exactly this test before adding the parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                searchCondition.Append(" AND c.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                searchCondition.Append(" AND c.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends '%' to the value, so this LIKE is a prefix match on the branch
                // code.
                searchCondition.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                searchCondition.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // This is an exact comparison with no wildcard, so it narrows the result to PI
                // lines only or RO lines only.
                searchCondition.Append(" AND c.trans_no =@sheet_type");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // This filter matches a prefix of the item's full class code, not only the
                // two-character code used for grouping.
                searchCondition.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                searchCondition.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                searchCondition.Append(" AND c.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                searchCondition.Append(" AND c.order_man LIKE @order_man");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Keeps sheets whose first four branch characters appear among the branch codes of
                // branches whose class starts with the given area.
                searchCondition.Append(@" AND LEFT(c.branch_no,4) IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno like @branch_area ) ");
            }

            // The returned text goes as-is inside IN(...), so it has to be a list already written
            // as SQL values. Operator "1001" skips this restriction. Any other operator with no
            // granted branches gets "1=2", which makes the result empty.
            string user_branch_No = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(user_branch_No))
                    searchCondition.Append(" AND left(c.branch_no,4) IN(" + user_branch_No + ")");
                else
                    searchCondition.Append(" AND 1=2");
            }
            #region 权限控制
            // These filters apply only when price data authorization is switched on. When it is on
            // and the operator has no grant, "1=2" empties the result. A Brand grant matches the
            // full brand code when the system value is "1", otherwise the brand's first one or two
            // characters. An ItemClass grant matches the first one or two class characters. Any
            // other grant type adds no filter. The goods list is inserted as it stands.
            var grantType = default(DataRightType);
            var goods = "";
            var hasPriceDataAuthorization = this.UsePriceDataAuthorization();
            var isGranted = CheckDataGrant(currentOperId, out grantType, out goods);
            if (hasPriceDataAuthorization)
            {
                if (isGranted)
                {
                    if (grantType == DataRightType.Brand)
                    {
                        var sys_brand_6bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                        if (sys_brand_6bit == "1")
                            searchCondition.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", goods);
                        else { searchCondition.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", goods); }
                    }
                    else if (grantType == DataRightType.ItemClass)
                    {
                        searchCondition.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", goods);
                    }
                }
                else
                {
                    searchCondition.Append(" AND 1=2");
                }
            }

            #endregion

            // Example: with only beginDate given, the clause reads " WHERE 1=1 AND ( c.trans_no =
            // 'PI' OR c.trans_no = 'RO' ) AND c.approve_flag = '1' AND c.work_date >= @beginDate
            // ".
            var sqlCondition = searchCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", searchCondition.ToString()) : "";
            // The template's only brace pair is {0}. Any literal brace added to the SQL would have
            // to be doubled for string.Format.
            string sqlString = string.Format(sqlTemplate, sqlCondition);

            return sqlString;
        }


        /// <summary>
        /// Totals every summable measure under the same alias names that GetSqlString produces, so
        /// renaming an alias there needs the same change here. The class columns and the tax rate
        /// are left out because they are not additive.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
                     SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
                     SUM(give_qty) AS give_qty,SUM(sub_amt_tax) AS sub_amt_tax,SUM(sub_amt_notax) AS sub_amt_notax,
                     SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
                     SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt";
        }


        /// <summary>
        /// Builds one parameter for each condition that passes the same non-empty test used in
        /// GetSqlString. The parameter names must match the placeholders appended there.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> paramers = new List<SqlParameter>();
            // The string is parsed again as a nullable DateTime. If that yields no value, the
            // lower bound falls back to 1900-01-01 00:00:00.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                var bTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                    bTime = beginDate.Value;
                paramers.Add(new SqlParameter("@beginDate", bTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The default upper bound is 9999-01-01 and is used when the parsed end date has
                // no value. An end date of today or later uses the supplied time as the cutoff,
                // when there is one. Otherwise the bound becomes that day at 23:59:59, so the
                // whole chosen day is included.
                DateTime dTime = new DateTime(9999, 1, 1, 0, 0, 0);
                DateTime tNow = DateTime.Now;
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate.HasValue)
                {
                    var datejm = endDate.Value;
                    if (DateTime.Compare(datejm, tNow.Date) >= 0 && time.HasValue)
                    {
                        dTime = time.Value;
                    }
                    else

                        dTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                    
                paramers.Add(new SqlParameter("@endDate", dTime));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramers.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The parameter is declared as varchar(40). The appended '%' counts toward that
                // length.
                SqlParameter param = new SqlParameter("@item_no", SqlDbType.VarChar, 40);
                param.Value = conditions["item_no"].ToObject<string>().Trim() + "%";
                paramers.Add(param);
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                paramers.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                paramers.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramers.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramers.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            //拼接查询条件
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Example: "[S001]" starts with '[' and contains ']', so the value becomes "S001"
                // and the SQL LIKE compares it with no trailing wildcard. Anything after the first
                // ']' is dropped. Plain "S001" becomes "S001%" and matches as a prefix.
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();

                //可含[],以指定条件组合检索
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    paramers.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                //默认模糊匹配供应商

                else { paramers.Add(new SqlParameter("@supcust_no", supcust_no + "%")); }
            }
            // The '%' makes the branch_clsno test in the subquery a prefix match on the area code.
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paramers.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            return paramers;
        }
        /// <summary>
        /// 判断指定编号和标志的供应商是否存在
        /// </summary>
        private bool checkSupplyNo(string supcust_no,string supcust_flag)
        {
            // The repository is used through DbContext to run raw SQL. Null arguments are sent as
            // empty strings. The method returns true as soon as at least one matching row exists.
            EvmetorRepository rep = new EvmetorRepository();
            var dbcontext = rep as System.Data.Entity.DbContext;
            string sqlStr = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var ents = dbcontext.Database.SqlQuery<t_bd_supcust_info>(sqlStr,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();
            if (ents.Count==0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Sorts by the class code alias produced by the SELECT.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }
    }




    /// <summary>
    /// Property names follow the SELECT aliases exactly. The numbers are nullable because SUM
    /// returns NULL when every value it adds is NULL. tax holds the grouped rate, not an amount.
    /// </summary>
    public class RptPurchaseItemQueryBigClassDTO : BaseReportDTO
    {
        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public Nullable<decimal> pi_qty { get; set; }

        public Nullable<decimal> return_qty { get; set; }

        public Nullable<decimal> pi_amt { get; set; }

        public Nullable<decimal> return_amt { get; set; }

        public Nullable<decimal> give_qty { get; set; }

        public Nullable<decimal> sub_amt_tax { get; set; }

        public Nullable<decimal> plus_amt { get; set; }

        public Nullable<decimal> sub_qty { get; set; }

        public Nullable<decimal> sub_amt { get; set; }

        public Nullable<decimal> sale_amt { get; set; }

        public Nullable<decimal> tax { get; set; }

        public Nullable<decimal> sub_amt_notax { get; set; }
    }

    /// <summary>
    /// Appends report money columns to the caller's list according to the operator's price grants.
    /// Each column definition carries this report's flag and an orderIndex that sets its position.
    /// </summary>
    public class RptPurchaseItemQueryBigClassGridColumnCtr : IGridColumnCtrl
    {
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            var col1 = new t_sys_grid_column_setting()
            {
                flag = "RptPurchaseItemQueryBigClass",
                field = "sale_price",
                title = "零售价",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "1",
                hidden = "0", 
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };

            // The orderIndex values place the columns in the grid. Here sub_amt sits at 4, ahead
            // of pi_amt at 6 and return_amt at 8.
            var col2 = new t_sys_grid_column_setting()
            {
                flag = "RptPurchaseItemQueryBigClass",
                field = "sub_amt",
                title = "小计金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex=4,
                operId = ""
            };

            var col3 = new t_sys_grid_column_setting()
            {
                flag = "RptPurchaseItemQueryBigClass",
                field = "pi_amt",
                title = "进货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex=6,
                operId = ""
            };

            var col4 = new t_sys_grid_column_setting()
            {
                flag = "RptPurchaseItemQueryBigClass",
                field = "return_amt",
                title = "退货金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex=8,
                operId = ""
            };

            var col5 = new t_sys_grid_column_setting()
            {
                flag = "RptPurchaseItemQueryBigClass",
                field = "sale_amt",
                title = "销售金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex=9,
                operId = ""
            };

            var col6 = new t_sys_grid_column_setting()
            {
                flag = "RptPurchaseItemQueryBigClass",
                field = "plus_amt",
                title = "进销差额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex=10,
                operId = ""
            };
            var col7 = new t_sys_grid_column_setting()
            {
                flag = "RptPurchaseItemQueryBigClass",
                field = "sub_amt_notax",
                title = "未税金额",
                width = 80,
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
            // The price grants decide which money columns are appended. HQCost adds all six.
            // ValidPri together with SuppPri adds the same set without the untaxed amount. SuppPri
            // alone adds the cost-side amounts and the untaxed amount. ValidPri alone adds only
            // sale_amt. With none of these grants, nothing is appended.
            OperGrantService op = new OperGrantService();
            var grants = op.GetPriceRights(operId);
            //查看总部成本，供应商成本，专柜成本

            if (grants.Contains(PriceGrantType.HQCost))
            {
                cols.Add(col2);
                cols.Add(col3);
                cols.Add(col4);
                cols.Add(col5);
                cols.Add(col6);
                cols.Add(col7);
            }
            //如果只查看供应商或专柜可售
            else if (grants.Contains(PriceGrantType.ValidPri) && grants.Contains(PriceGrantType.SuppPri)) {
                cols.Add(col2);
                cols.Add(col3);
                cols.Add(col4);
                cols.Add(col5);
                cols.Add(col6);
            }
            else
            {
                // In this branch at most one of SuppPri and ValidPri is held, since holding both
                // was handled above, so the two blocks never add columns together.
                if (grants.Contains(PriceGrantType.SuppPri))
                {
                    cols.Add(col2);
                    cols.Add(col3);
                    cols.Add(col4);
                    cols.Add(col7);
                }
                if (grants.Contains(PriceGrantType.ValidPri))
                {
                    cols.Add(col5);
                }
            }
        }
    }

}
