/*
 * Builds and parameterizes the SQL for a brand-level profit report on transferred goods, and
 * declares a per-store, per-item row DTO that the service in this file does not use. GetSqlString
 * unions store sales-flow rows with approved warehouse sheet rows into a derived table. It
 * aggregates that table by brand, then applies the item, supplier, branch-permission and
 * data-grant filters. GetParams supplies the @ parameters the SQL refers to, using the same
 * presence checks, so each optional clause has a matching parameter. GetSumSqlString and
 * GetDefaultSort name columns produced by the outer brand query.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{ 
    /// <summary>
    /// 调拨商品毛利统计（门店按商品查）DetailDTO类
    /// </summary>
    public class RptTransferProfitBranchItemDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        /// <summary>
        /// The amount fields are nullable decimals, so a missing value stays null instead of
        /// becoming zero.
        /// </summary>
        public decimal? sale_qty { get; set; }

        public decimal? source_amt { get; set; }

        public decimal? sale_amt { get; set; }

        public decimal? profit_amt { get; set; }

        public string item_clsname { get; set; }

        public string item_brandname { get; set; }

    }

    /// <summary>
    /// 调拨商品毛利统计（商品按品牌查）SearchAppService类
    /// </summary>
    public class RptTransferProfitBrandAppService : BaseReportAppService<RptTransferProfitBrandDTO>
    {
        /// <summary>
        /// 获取是否使用后置机数据库(允许使用历史数据)
        /// </summary>
        protected override bool ReportUseHisdb
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Assembles three layers: two inner aggregations joined by UNION ALL, an outer per-brand
        /// aggregation, and a WHERE clause built separately and substituted into a {0} placeholder
        /// at the end.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        
        {
            //条件参数过滤
            string disfilter = conditions.Keys.Contains("DisFilter") ? conditions["DisFilter"].ToObject<string>() : "0";    //0：不过滤0毛利的记录,1：过滤掉
            // Doubles single quotes so the value can sit inside the quoted SQL literals below; a
            // missing or null value becomes an empty string.
            disfilter = (disfilter ?? "").Replace("'", "''");
            //查询语句sql
            StringBuilder subSql = new StringBuilder();
            // The opening parenthesis turns the whole union into a derived table that the outer
            // query reads as alias A.
            subSql.Append("(");


            subSql.Append(" SELECT A.item_no,left(A.branch_no,4) as branch_no,branch_name,");
            subSql.Append(" isnull(sum(sale_amt),0) as sale_amt,isnull(sum(source_amt),0) as source_amt,isnull(sum(sale_qnty),0) as sale_qnty ");

            subSql.Append(" from ( ");
            // Signs depend on sell_way: 'B' negates amount, cost and quantity; 'C' keeps cost and
            // quantity but counts zero sale amount. For example, sale_money 50 with sell_way 'B'
            // gives sale_amt -50.
            subSql.Append(@" SELECT A.item_no,left(A.branch_no,4) as branch_no,B.branch_name,
                                        isnull(case sell_way when 'C' then 0 when 'B' then (sale_money*(-1)) else sale_money end,0) as sale_amt,
                                        isnull(case sell_way when 'C' then (source_price*sale_qnty) when 'B' then (source_price*sale_qnty*(-1)) else (source_price*sale_qnty) end,0) as source_amt,
                                        isnull(case sell_way when 'B' then (sale_qnty*(-1)) else sale_qnty end,0) as sale_qnty  
                                from t_rm_saleflow A left join t_bd_branch_info B on left(A.branch_no,4)=B.branch_no 
                             ");
            // The 1=1 lets every optional filter start with "and".
            subSql.Append(" where 1=1 ");
            subSql.Append(" and A.oper_date between @adt_from AND @adt_to ");
            // Each optional filter uses the same key-present and non-blank test as GetParams, so
            // the clause is only added when its parameter exists.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                subSql.Append(" and A.branch_no like @as_branch_no ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                subSql.Append(" and B.branch_clsno like @as_branch_clsno ");
            }
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                subSql.Append(" and item_no like @as_item_no ");
            }
            subSql.Append(" )A ");
            subSql.Append(" where 1=1 ");
            // Drops inner rows whose amount, cost and quantity are all zero before grouping.
            subSql.Append(" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            // disfilter '1' keeps only rows where cost minus sale is nonzero, '0' keeps every row,
            // and any other value makes the condition false for every row.
            subSql.AppendFormat(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", disfilter);
            subSql.Append(" group by item_no,left(branch_no,4),branch_name  ");

            // UNION ALL: a sales row and a sheet row with identical item, branch, name
            // and totals are both kept.
            subSql.Append(" union all ");
            // Second source: warehouse sheet lines, grouped the same way so their columns line up
            // with the sales-flow branch for the union.
            subSql.Append("SELECT A.item_no,left(A.branch_no,4) as branch_no,branch_name,");
            subSql.Append(" isnull(sum(sale_amt),0) as sale_amt,isnull(sum(source_amt),0) as source_amt,isnull(sum(sale_qnty),0) as sale_qnty ");

            // Quantity is real_qty plus send_qty, with a null send_qty counting as 0, and cost is
            // orgi_price times that quantity; 'RI' sheets negate all three. For example, real_qty
            // 3, send_qty null and orgi_price 2 give quantity 3 and cost 6, or -3 and -6 for 'RI'.
            subSql.Append(@" from (
                                        select A.item_no,left(B.branch_no,4) as branch_no,C.branch_name,
                                            isnull(case B.trans_no when 'RI' then isnull((sub_amt*(-1)),0) else sub_amt end,0) as sale_amt,
                                            isnull(case B.trans_no when 'RI' then isnull((orgi_price*(real_qty+isnull(send_qty,0))*(-1)),0) else (orgi_price*(real_qty+isnull(send_qty,0))) end,0) as source_amt,
                                            isnull(case B.trans_no when 'RI' then isnull(((real_qty+isnull(send_qty,0))*(-1)),0) else (real_qty+isnull(send_qty,0)) end,0) as sale_qnty 
                                         from t_wm_sheet_detail A inner join t_wm_sheet_master B on A.sheet_no=B.sheet_no       left join t_bd_branch_info C on left(B.branch_no,4)=C.branch_no  
                                   
             ");
            subSql.Append(" where 1=1 ");
            // Only approved sheets of type 'RI' or 'SO' within the work_date range are counted.
            subSql.Append(" and B.work_date between @adt_from and @adt_to and B.approve_flag='1' and B.trans_no in ('RI','SO') ");
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))//门店
            {
                subSql.Append(" and B.branch_no like @as_branch_no ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))//门店地区 
            {
                subSql.Append(" and C.branch_clsno like @as_branch_clsno  ");
            }
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                subSql.Append(" and A.item_no like @as_item_no ");
            }
            subSql.Append(" )A");
            subSql.Append(" where 1=1 ");
            subSql.Append(" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            subSql.AppendFormat(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", disfilter);
            subSql.Append("  group by A.item_no,left(A.branch_no,4),A.branch_name ");

            // Closes the derived table opened at the start of subSql.
            subSql.Append(" )");

            //外层查询

            StringBuilder orginalSql = new StringBuilder();
            orginalSql.Append("SELECT B.item_brand,C.item_brandname as item_brandname,");
            orginalSql.Append(" sum(A.sale_amt) as sale_amt,");
            // Profit is cost minus sale, and sale_qnty is renamed sale_qty to match the brand DTO
            // and the sum columns.
            orginalSql.Append("(sum(A.source_amt)-sum(A.sale_amt)) as profit_amt,sum(A.sale_qnty) as sale_qty,sum(A.source_amt) as source_amt ");

            // The inner join to item info drops items that have no item record. The supplier is
            // the store-specific main supplier when one exists, otherwise the item's main
            // supplier. Rows whose supplier is not a flag-'S' supcust are dropped.
            orginalSql.AppendFormat(@" from {0} A 
                               INNER join t_bd_item_info B on A.item_no=B.item_no 
                               left join t_bd_item_brand C on  B.item_brand = C.item_brand 
                               LEFT JOIN t_bd_branch_mainsup AS bb ON bb.branch_no = a.branch_no AND bb.item_no=a.item_no
						       INNER JOIN t_bd_supcust_info cc ON cc.supcust_no=ISNULL(bb.supcust_no,b.main_supcust) AND cc.supcust_flag='S' ", subSql.ToString());

            // A literal placeholder, not formatted here; string.Format fills it with the WHERE
            // clause just before returning, so it sits between FROM and GROUP BY.
            orginalSql.Append(" {0}");
            orginalSql.Append(" GROUP BY B.item_brand,C.item_brandname");

            string orginalGroupSql = orginalSql.ToString();
            
            //附加条件
            StringBuilder extSql = new StringBuilder();

            // These filters refer to outer aliases b and cc, so they only work in the outer WHERE.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                extSql.Append(" and b.item_clsno like @as_item_cls");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                extSql.Append(" and b.item_brand like @as_item_brand");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                extSql.Append(" and cc.supcust_no like @as_sup_no");
            }
            // The zero and disfilter checks are repeated on the union rows in the outer query,
            // after the per-source grouping.
            extSql.Append(" and (A.source_amt <> 0 or A.sale_qnty<>0 or A.sale_amt <> 0 )");
            extSql.AppendFormat(" and ((('{0}' = '1' and (A.source_amt-A.sale_amt)<> 0) or '{0}'='0'))", disfilter);
            //数据权限
            var extGrantIn = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            extSql.Append(extGrantIn);
            //加载数据权限，通过商品授权取得商品授权语句
            DataRightType rightType;
            string dataGrantString;
            bool isUsePriceData = UsePriceDataAuthorization();//提货/配送是否使用数据权限
            bool hasDataGrant = CheckDataGrant(currentOperId, out rightType, out dataGrantString);

            // Item-level grants apply only when price-data authorization is on. In that case, with
            // no grant nothing is returned, and Brand or Class grants add a prefix or code filter.
            // Other right types add no clause.
            if (isUsePriceData)
            {
                if (hasDataGrant)
                {
                     
                    if (rightType == DataRightType.Brand)
                    {

                        var brandOneLevel6Bitsize = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0", true);//品牌是否一级六位长度
                        // With the setting "1" (default "0"), the full brand code must be in the
                        // granted list. Otherwise the first two or first one characters are
                        // matched against it.
                        if (brandOneLevel6Bitsize == "1")
                        {
                            extSql.AppendFormat(" AND (B.item_brand IN({0})) ", dataGrantString);
                        }
                        else
                        {
                            //兼容一级品牌是1-2位机构码
                            extSql.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", dataGrantString);
                        }
                    }
                    else if (rightType == DataRightType.Class)
                    {
                        // Class grants match the first two or first one characters of the item
                        // class code.
                        extSql.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", dataGrantString);
                    }
                }
                else
                {
                    // 1=2 yields an empty result when authorization is required but the operator
                    // has no grant.
                    extSql.Append(" AND 1=2");
                }
            }
            // extSql always contains the nonzero filter, so in practice a WHERE clause is always
            // produced.
            string orderBySql = extSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", extSql.ToString()) : "";

            string finalSql = string.Format(orginalGroupSql, orderBySql);
            return finalSql;
        }

        /// <summary>
        /// 增加查询求和语句(如果有求和,则需要返回的首要条件是求和语句)
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // These column names match the aliases the outer brand query produces.
            return @"SUM(sale_qty) AS sale_qty,SUM(source_amt) AS source_amt,SUM(sale_amt) AS sale_amt,SUM(profit_amt) AS profit_amt";
        }

        /// <summary>
        /// 重写默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // item_brand is an output column of the outer query.
            return "item_brand";
        }

        /// <summary>
        /// 添加参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> paramters = new List<System.Data.SqlClient.SqlParameter>();

            //开始日期参数
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            // These open-ended defaults stand in when no begin or end date is supplied or it does
            // not parse.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            DateTime? dattime;

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                dattime = conditions["beginDate"].ToObject<DateTime?>();
                if (dattime.HasValue)
                    beginDate = dattime.Value;
            }
            paramters.Add(new SqlParameter("@adt_from", beginDate));

            //截止日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                dattime = conditions["endDate"].ToObject<DateTime?>();
                if (dattime.HasValue)
                {
                    DateTime selectEndDate = dattime.Value;
                    // If the chosen end day is today or later and a time was passed in, that time
                    // becomes the upper bound. Otherwise the bound is the end of the chosen day.
                    if (DateTime.Compare(selectEndDate, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // A past day D becomes D 23:59:59, so the whole day falls inside BETWEEN.
                        endDate = dattime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            paramters.Add(new SqlParameter("@adt_to", endDate));

            //门店编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {

                // The trailing % makes LIKE match codes that start with the entered text; the same
                // parameter serves both union branches.
                paramters.Add(new SqlParameter("@as_branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            

            #region 添加商品条件

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramters.Add(new SqlParameter("@as_item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                string supNo = conditions["sup_no"].ToObject<string>().Trim();

                #region 带[]的方括号时 特别处理

                // A value of the form "[code]name" is cut to the text between the brackets and
                // matched exactly. For example, "[S01]Acme" gives "S01".
                if (supNo.IndexOf('[') == 0 && supNo.Contains('[') && supNo.Contains(']'))//带[]的供应商信息
                {
                    supNo = supNo.Substring(1, supNo.IndexOf(']') - 1);
                    paramters.Add(new SqlParameter("@as_sup_no", supNo));//精确匹配这种类型
                }
                else//其他情况like模糊匹配
                {
                    // Any other supplier text is matched as a prefix.
                    paramters.Add(new SqlParameter("@as_sup_no", supNo + "%"));
                }
                #endregion
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramters.Add(new SqlParameter("@as_item_cls", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            #endregion
            #region 门店地区
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paramters.Add(new SqlParameter("@as_branch_clsno", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            #endregion
            #region 商品条形码
            if (conditions.Keys.Contains("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramters.Add(new SqlParameter("@as_item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            #endregion
            // Parameters are added only for non-blank conditions, mirroring the clauses
            // GetSqlString appends.
            return paramters;
        }
    }
}
