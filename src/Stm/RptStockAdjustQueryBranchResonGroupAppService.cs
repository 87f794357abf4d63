/*
 * Builds a grouped stock-adjustment report from approved sheets whose trans_no is 'OO'. Detail
 * lines are totalled per four-character branch prefix and per reason, with outbound ('-') and
 * inbound ('+') quantities and amounts kept apart, plus tax-exclusive and tax amounts.
 * GetSqlString fills the {0} slot of a fixed SELECT with optional LIKE filters, branch-visibility
 * clauses and brand or category data-right clauses. GetParams supplies the @ parameters those
 * filters name, so the two must agree on which condition keys are present. The grid column control
 * adds the amount and tax columns only for operators who hold a price-viewing right.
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

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 报损统计表_门店分组原因分类应用服务
    /// </summary>

    public class RptStockAdjustQueryBranchResonGroupAppService : BaseGroupReportAppService<RptStockAdjustQueryBranchResonGroupDTO>
    {

        /// <summary>
        /// Returns the full report SQL. Filter values stay in parameters declared by GetParams.
        /// Branch numbers, the granted branch list and data-right lists are written straight into
        /// the text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder sql = new StringBuilder();

            // reason comes from t_bd_base_code with type_no 'oo' and falls back to '无' when no
            // code matches. Outbound lines are negated: a '-' line with real_qty 3 and valid_price
            // 10 gives Creal_qty -3 and Csub_amt -30, and adds -3 and -30 to real_qty and sub_amt.
            // A net amount of 100 at purchase_tax 0.13 gives not_tax_inPrice 87 and
            // purchase_tax_amt 13. Grouping also uses reason_no and purchase_tax, so one branch
            // and reason can yield several rows. Literal braces cannot appear in this text because
            // string.Format fills {0}.
            sql.Append(@"SELECT 
                        left(m.branch_no,4) as branch_no,h.branch_name,
                        reason=isnull((select code_name from t_bd_base_code where type_no='oo' and code_id=isnull(m.reason_no,'')),'无'),
                        --a.item_no,b.item_name,b.item_subno,b.item_size,b.unit_no,
                        SUM(case when m.db_no='-' then (a.real_qty*-1) else 0 end) as Creal_qty, --出库数量
                        SUM(case when m.db_no='-' then (a.real_qty*(a.valid_price*-1)) else 0 end) as Csub_amt, --出库金额
                        SUM(case when m.db_no='+' then a.real_qty else 0 end) as Rreal_qty, --入库数量
                        SUM(case when m.db_no='+' then (A.real_qty*(A.valid_price)) else 0 end) as Rsub_amt, --入库金额
                        SUM((case when m.db_no='-' then a.real_qty*-1 else 0 end) + (case when m.db_no='+' then a.real_qty else 0 end)) as real_qty,--汇总数量
                        sum((case when m.db_no='-' then (A.real_qty*(A.valid_price*-1)) else 0 end) + (case when m.db_no='+' then (A.real_qty*(A.valid_price)) else 0 end)) as sub_amt, --汇总金额
                        (sum(((case when m.db_no='-' then (A.real_qty*(A.valid_price*-1)) else 0 end) + (case when m.db_no='+' then (A.real_qty*(A.valid_price)) else 0 end))*(1-isnull(b.purchase_tax,0)))) AS not_tax_inPrice,
                        isnull(b.purchase_tax,0) as purchase_tax,
                        (sum(((case when m.db_no='-' then (A.real_qty*(A.valid_price*-1)) else 0 end) + (case when m.db_no='+' then (A.real_qty*(A.valid_price)) else 0 end))*isnull(b.purchase_tax,0))) as purchase_tax_amt
                        FROM 
                        t_im_sheet_detail a,
                        t_im_sheet_master m,
                        t_bd_item_info b,
                        t_bd_branch_info h
                        WHERE a.sheet_no = m.sheet_no and
                              a.item_no = b.item_no and  
                              left(m.branch_no,4)= h.branch_no and 
                              m.approve_flag = 1 and
	                          m.trans_no = 'OO'
	                          and m.work_date between @beginDate and @endDate 
                              {0}
                              group by left(m.branch_no,4),h.branch_name,m.reason_no,b.purchase_tax");
            // Every fragment added here starts with AND, so it extends the WHERE clause right
            // after the date range.
            StringBuilder sb = new StringBuilder();

            // A filter is added only when its key exists and the trimmed value is not empty.
            // GetParams applies the same test before it adds the matching parameter, so if one
            // test changes the other must change too, or the SQL names an undeclared parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND m.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_no like @item_no");
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                sb.Append(" AND m.order_man like @order_man ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_clsno like @item_clsno ");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_brand like @item_brand ");
            }

            //门店操作屏蔽其他门店数据
            string areaBranchs = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips every branch restriction below; all other operators are
            // limited according to how they logged in. areaBranchs is computed for everyone but is
            // only used in the area-login case.
            if (currentOperId != "1001")//此操作员不受区域影响
            {
                // For an area login, the granted branch list goes verbatim into IN(...). Rows are
                // further limited to branches whose header is '0000' and whose trade_type is not
                // '1'.
                if (isAreaLogin)
                {
                    sb.Append(string.Format(@" AND left(m.branch_no,4) IN({0}) and h.branch_header='0000' and h.trade_type!='1' ", areaBranchs));
                }
                else
                {
                    // A login at branch "0000" without the super grant sees the same header
                    // '0000', non-'1' trade_type branches; with the super grant, no branch clause
                    // is added.
                    if (currentBranchNo == "0000")
                    {
                        IOperGrantService os = new OperGrantService();
                        bool superGrant = os.SuperGrant_flag(currentOperId);
                        if (!superGrant)
                        {
                            sb.Append(@"  and h.branch_header='0000' and h.trade_type!='1'  ");
                        }
                    }
                    else
                    {
                        // Single quotes are doubled because the branch number is pasted into SQL
                        // string literals. A value such as A'B becomes A''B, so it stays one
                        // literal.
                        string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
                        // A header branch sees every branch it heads, and also itself when its own
                        // trade_type is '1'. Any other branch sees only rows whose first four
                        // branch characters equal its number.
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            //检索门店，如果权限是配货中心则查看管辖的门店销售情况
                            sb.Append(@" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + @"' or ( trade_type='1' and branch_no='" + safeBranchNo + @"')) ");
                        }
                        else
                        {
                            sb.Append(@" and left(m.branch_no,4) = '" + safeBranchNo + @"' ");
                        }
                    }
                }
            }

            //加入品牌和大中类权限过滤
            //start
            DataRightType scope;
            string rightData;
            // Data-right filtering applies only when UsePriceDataAuthorization is on. Then an
            // operator without a grant gets AND 1=2, which returns no rows. An operator with a
            // grant is filtered by scope; a scope other than Brand or Category adds nothing.
            bool isOn = this.UsePriceDataAuthorization();
            bool exop = this.CheckDataGrant(currentOperId, out scope, out rightData);
            if (isOn)
            {
                if (exop)
                {
                    if (scope == DataRightType.Brand)
                    {
                        // If the brand level setting is "1", item_brand must appear in the list
                        // exactly. Otherwise either the first two or the first one characters of
                        // the brand may match. rightData is inserted verbatim, so it has to be a
                        // ready SQL value list.
                        string sBitValue = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);//品牌层级设置
                        if (sBitValue == "1")//一级品牌
                        {
                            sb.AppendFormat(" AND (b.item_brand IN({0})) ", rightData);
                        }
                        else//二级品牌
                        {
                            sb.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", rightData);
                        }
                    }
                    else if (scope == DataRightType.Category)
                    {
                        // Category rights match on the first two or first one characters of
                        // item_clsno. For example, a right for class "1" admits "10" and "12", and
                        // a right for "10" admits "1001".
                        sb.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", rightData);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }

            //end
            string sql_executed = string.Format(sql.ToString(), sb);
            return sql_executed;
        }

        /// <summary>
        /// Aggregates for the totals row, applied to the grouped columns. purchase_tax is left out
        /// because summing rates gives no meaningful figure; the \r\n and spaces inside the string
        /// are only whitespace in the SQL.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(Creal_qty) AS Creal_qty,SUM(Csub_amt) AS Csub_amt,SUM(Rreal_qty) AS Rreal_qty,SUM(Rsub_amt) AS Rsub_amt,SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt,\r\n                     SUM(not_tax_inPrice) AS not_tax_inPrice,SUM(purchase_tax_amt) AS purchase_tax_amt";
        }

        /// <summary>
        /// Maps each totalled column to its aggregate. The keys must match the aliases in
        /// GetSumSqlString and the DTO property names.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                 {"Creal_qty", new SumExpression("SUM(Creal_qty)")},
                 {"Csub_amt", new SumExpression("SUM(Csub_amt)")},
                 {"Rreal_qty", new SumExpression("SUM(Rreal_qty)")},
                 {"Rsub_amt", new SumExpression("SUM(Rsub_amt)")},
                 {"real_qty", new SumExpression("SUM(real_qty)")},
                 {"sub_amt", new SumExpression("SUM(sub_amt)")},
                 {"not_tax_inPrice", new SumExpression("SUM(not_tax_inPrice)")},
                 {"purchase_tax_amt", new SumExpression("SUM(purchase_tax_amt)")},
            };
        }

        /// <summary>
        /// Groups on the output columns branch_no and reason, not on the SQL's reason_no.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string>()
            {
                "branch_no","reason"
            };
        }

        /// <summary>
        /// No extra order-by fields; sorting falls back to GetDefaultSort or the caller's sort.
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            List<string> orderByFields = new List<string>();
            return orderByFields;
        }

        /// <summary>
        /// The default order lists branches first, then reasons within each branch.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no,reason";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> parameters = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);//开始时间默认值
            DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                if (d != null)
                    beginDate = d.Value;
            }
            parameters.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                if (d != null)
                {
                    DateTime d1 = d.Value;
                    DateTime now = DateTime.Now;
                    // If the end date is today or later and a time point was passed, that time
                    // becomes the upper bound. Otherwise the bound is 23:59:59 of the chosen day.
                    // For example, yesterday becomes yesterday at 23:59:59, and today with no time
                    // passed becomes today at 23:59:59.
                    if (DateTime.Compare(d1, now.Date) >= 0 && time != null)
                        endDate = time.Value;
                    else
                        endDate = d.Value.AddHours(23).AddMinutes(59).AddSeconds(59);

                }
            }
            parameters.Add(new SqlParameter("@endDate", endDate));

            // A trailing % turns each filter into a prefix match. For example, branch_no "01"
            // matches "0101" and "0199".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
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

        /// <summary>
        /// Passes everything to the base query unchanged, including the time point that GetParams
        /// uses for the end bound.
        /// </summary>
        public override List<RptStockAdjustQueryBranchResonGroupDTO> Query(Dictionary<int, object> mapping, int? pageIndex, int? pageSize, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            return base.Query(mapping, pageIndex, pageSize, sort, asc, conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo, time);//报表加入时间点查询
        }
    }

    /// <summary>
    /// 报损统计表_门店分组原因分类DTO
    /// </summary>
    public class RptStockAdjustQueryBranchResonGroupDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 调整原因
        /// </summary>
        public string reason { get; set; }
        /// <summary>
        /// 出库数量(-)
        /// </summary>
        public decimal? Creal_qty { get; set; }
        /// <summary>
        /// 入库数量(+)
        /// </summary>
        public decimal? Rreal_qty { get; set; }
        /// <summary>
        /// 汇总数量(-)+(+)
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 出库金额(-)
        /// </summary>
        public decimal? Csub_amt { get; set; }
        /// <summary>
        /// 入库金额(+)
        /// </summary>
        public decimal? Rsub_amt { get; set; }
        /// <summary>
        /// 汇总金额(-)+(+)
        /// </summary>
        public decimal? sub_amt { get; set; }
        /// <summary>
        /// 不含税汇总金额
        /// </summary>
        public decimal? not_tax_inPrice { get; set; }
        /// <summary>
        /// 税率
        /// </summary>
        public decimal? purchase_tax { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal? purchase_tax_amt { get; set; }
    }

    /// <summary>
    /// Runs the base column handling first, then appends this report's price-bearing columns to
    /// cols according to the operator's price rights.
    /// </summary>
    public class RptStockAdjustQueryBranchResonGroupGridColumnCtrl : BaseGridColumnCtrl
    {
        public override void DealColumnsWithOperRights(string operId, List<EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting> cols)
        {
            base.DealColumnsWithOperRights(operId, cols);
            #region 定义涉及到价格的列
            OperGrantService opSrv = new OperGrantService();
            // Each column carries this report's flag, and its field names a DTO property.
            // purchase_tax uses the rate formatter; the others use amount.
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting dg_detail_Csub_amt = new EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting
            {
                flag = "RptStockAdjustQueryBranchResonGroup",
                field = "Csub_amt",
                title = "出库金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting dg_detail_Rsub_amt = new EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting
            {
                flag = "RptStockAdjustQueryBranchResonGroup",
                field = "Rsub_amt",
                title = "入库金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting dg_detail_sub_amt = new EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting
            {
                flag = "RptStockAdjustQueryBranchResonGroup",
                field = "sub_amt",
                title = "汇总金额",
                width = 79,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting dg_detail_not_tax_inPrice = new EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting
            {
                flag = "RptStockAdjustQueryBranchResonGroup",
                field = "not_tax_inPrice",
                title = "不含税汇总金额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting dg_detail_purchase_tax = new EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting
            {
                flag = "RptStockAdjustQueryBranchResonGroup",
                field = "purchase_tax",
                title = "税率",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "rate",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };
            EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting dg_detail_purchase_tax_amt = new EVMETOR.ESHOP5.Entity.t_sys_grid_column_setting
            {
                flag = "RptStockAdjustQueryBranchResonGroup",
                field = "purchase_tax_amt",
                title = "税额",
                width = 120,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 13,
                operId = ""
            };

            // AllowViewPrice and AllowViewSecondPrice add the same six columns. An operator
            // holding neither right gets no amount or tax columns.
            List<PriceGrantType> priceGrants = opSrv.GetPriceRights(operId);
            if (priceGrants.Contains(PriceGrantType.AllowViewPrice))
            {
                cols.Add(dg_detail_Csub_amt);
                cols.Add(dg_detail_Rsub_amt);
                cols.Add(dg_detail_sub_amt);
                cols.Add(dg_detail_not_tax_inPrice);
                cols.Add(dg_detail_purchase_tax);
                cols.Add(dg_detail_purchase_tax_amt);
            }
            else if (priceGrants.Contains(PriceGrantType.AllowViewSecondPrice))
            {
                cols.Add(dg_detail_Csub_amt);
                cols.Add(dg_detail_Rsub_amt);
                cols.Add(dg_detail_sub_amt);
                cols.Add(dg_detail_not_tax_inPrice);
                cols.Add(dg_detail_purchase_tax);
                cols.Add(dg_detail_purchase_tax_amt);
            }
            #endregion
        }

    }


}
