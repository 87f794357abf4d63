/*
 * Builds the T-SQL text for an item lookup list scoped to one branch. It first probes the barcode
 * table to decide whether the item filter should also search barcodes. It then concatenates a
 * select, capped at the configured page size, that joins item info with classes, brands,
 * suppliers, branch prices, summed branch stock, the branch trade type and, optionally, a storage
 * place. Filters from the query dictionary, GetExtraWhereSQL and GetAuthorizationSQL follow "where
 * 1 = 1". The returned string refers to @branchno and @itemno, so whoever runs it must bind both
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
  /// <summary>
  /// 订仓单应用层Service
  /// </summary>
    public partial class DYAppService
    {
        /// <summary>
        /// Returns SQL text only and executes nothing beyond the barcode probe. stockNo must be at
        /// least four characters long, because its first four characters are cut out for the branch
        /// price join.
        /// </summary>
        protected override string GetItemsByBaseWhereSQL(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // A missing "itemNo" key becomes an empty string, which later skips both the barcode
            // probe and the item filter.
            var queryitemno = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;

            bool isItemByBarcode = false;

            // The barcode probe uses the untrimmed input, while the 13-character test further down
            // trims it first.
            if (!String.IsNullOrEmpty(queryitemno))
            {
                t_bd_item_barcode tepTIBB = null;

                //精确查询
                if (isItemExactMatch)
                {
                    //商品过滤
                    tepTIBB = this.Repository.t_bd_item_barcode.FirstOrDefault(e => e.item_barcode == queryitemno);
                }
                else
                {
                    //商品过滤
                    tepTIBB = this.Repository.t_bd_item_barcode.FirstOrDefault(e => e.item_barcode.Contains(queryitemno));
                }

                // Any matching barcode row is enough. It only widens the later non-13-character,
                // non-Chinese filters to also search t_bd_item_barcode.
                if (tepTIBB != null)
                {
                    isItemByBarcode = true;
                }
            }

            string reqPlace = "true";
            int pageSize;
            // The page size becomes the top(n) row limit, so results beyond it are never returned.
            pageSize = _sysSetSrv.PopPageSizeSet();


            var sql = new StringBuilder();
            sql.Append(" select top(" + pageSize + ")");
            sql.Append(" isnull(ic.item_clsname,'') as item_clsname,isnull(ibr.item_brandname,'') as item_brandname,");
            sql.Append(" ii.item_no,ii.item_name,ii.item_subno,ii.item_size,ii.price as item_price,ii.item_sup_flag,ii.item_rem,ii.item_supcust,ii.item_clsno,ii.item_brand,ii.unit_no,ii.package_ratio," );
			sql.Append(" ii.pro_code1,ii.pro_code2,ii.pro_code3,ii.pro_code4,ii.pro_code5,ii.pro_code6,isnull(ii.pro_code7,'') as pro_code7,isnull(ii.pro_code8,'') as pro_code8,isnull(ii.pro_code9,'') as pro_code9,ii.purchase_spec,ii.shipment_spec,ii.combine_sta,ii.item_stock,ii.status,ii.try_flag,ii.product_area,ii.box_conn_qty,");
            sql.Append(" ISNULL(bp.branch_no,'') as branch_no,");
            // The branch price row wins when it exists. Without one, branches whose trade_type is
            // '8' get 0 instead of the item's own price; base_price and sale_price below follow
            // the same rule.
            sql.Append(" ISNULL(bp.price,case bi.trade_type when '8' then 0 else ii.price end) as price,");
            sql.Append(" ISNULL(bp.scheme_price,ii.scheme_price) as scheme_price,ISNULL(bp.vip_price,ii.vip_price) as vip_price,ISNULL(bp.vip_price2,ii.vip_price2) as vip_price2,ISNULL(bp.vip_price3,ii.vip_price3) as vip_price3,ISNULL(bp.vip_price4,ii.vip_price4) as vip_price4,ISNULL(bp.vip_price5,ii.vip_price5) as vip_price5,");
            sql.Append(" ISNULL(bp.base_price1,ii.base_price1) as base_price1,ISNULL(bp.base_price2,ii.base_price2) as base_price2,ISNULL(bp.base_price3,ii.base_price3) as base_price3,ISNULL(bp.base_price4,ii.base_price4) as base_price4,ISNULL(bp.base_price5,ii.base_price5) as base_price5,ISNULL(bp.base_price6,ii.base_price6) as base_price6,ISNULL(bp.base_price7,ii.base_price7) as base_price7,ISNULL(bp.base_price8,ii.base_price8) as base_price8,");
            sql.Append(" ISNULL(bp.base_price,case bi.trade_type when '8' then 0 else ii.base_price end) as base_price,ISNULL(bp.sale_price,case bi.trade_type when '8' then 0 else ii.sale_price end) as sale_price,");
            // reqPlace is set non-empty above, so this choice depends on send_open_branch. The
            // else branch emits empty place columns so the result keeps the same column set either
            // way.
            if(!string.IsNullOrEmpty(reqPlace) && send_open_branch)
                sql.Append(" st.place_no,st.place_name,");
            else
                sql.Append(" '' as place_no,'' as place_name,");
            sql.Append(" ISNULL(bs.stock_qty,0) as stock_qty,");
			sql.Append(" ii.build_date, ");
			// The current day is formatted as yyyy-MM-dd and embedded as a literal. The two calls
			// differ only in the '1' or '0' flag, aliased purchase_tax and sale_tax.
			sql.Append(" dbo.fn_get_item_tax(ii.item_no, @branchno, '" + System.DateTime.Today.ToString("yyyy-MM-dd") + "','1',ii.purchase_tax,ii.sale_tax) as purchase_tax, dbo.fn_get_item_tax(ii.item_no, @branchno, '" + System.DateTime.Today.ToString("yyyy-MM-dd") + "','0',ii.purchase_tax,ii.sale_tax) as sale_tax,");
            sql.Append(" ISNULL(bp.sale_flag,ii.sale_flag) as sale_flag,");
            sql.Append(" ii.valid_days,ii.main_supcust,ISNULL(bs.avg_cost,0) as avg_cost,");
            sql.Append(" sup.sup_name,");
			sql.Append(" ii.not_sale_days,ii.stock_type");
            sql.Append(" from t_bd_item_info ii");
            sql.Append(" left join t_bd_item_cls ic on ic.item_clsno = ii.item_clsno");
            sql.Append(" left join t_bd_item_brand ibr on ibr.item_brand = ii.item_brand");
            sql.Append(" left join t_bd_supcust_info sup on sup.supcust_no = ii.main_supcust");
            // Single quotes are doubled so the four-character branch code stays one SQL string
            // literal. For example, stockNo "0001X" joins prices for branch "0001".
            sql.Append(" left join t_pc_branch_price bp on bp.item_no = ii.item_no and bp.branch_no = '" + stockNo.Substring(0, 4).Replace("'", "''") + "'");

            // When NeedGoodOpenBranch is false, stock is summed over every branch whose first four
            // characters equal @branchno. When it is true, only the exact branch_no counts.
            // avg_cost is a plain average of the per-branch rows.
            if (!NeedGoodOpenBranch)
            {
                sql.Append(" left join (select item_no,sum(stock_qty) as stock_qty,avg(avg_cost) as avg_cost from t_im_branch_stock ibs where left(ibs.branch_no,4) = @branchno group by item_no) bs on bs.item_no = ii.item_no");           
            }
            else
            {
                sql.Append(" left join (select item_no,sum(stock_qty) as stock_qty,avg(avg_cost) as avg_cost from t_im_branch_stock ibs where ibs.branch_no = @branchno group by item_no) bs on bs.item_no = ii.item_no");
            }
            // The derived table has at most one row, and the join condition 1 = 1 attaches that
            // same trade_type to every item. If no branch matches, trade_type is null and the '8'
            // price cases fall to ii values.
            sql.Append(" left outer join (SELECT top(1) trade_type FROM t_bd_branch_info WHERE substring(branch_no,1,4) = @branchno) AS bi on 1 = 1");

            if(!string.IsNullOrEmpty(reqPlace) && send_open_branch)
            {
                // For each item that has a stock target with a place at @branchno, picks the
                // single place with the lowest status. The branch test also treats both values
                // being null as a match.
                sql.Append(" LEFT OUTER JOIN  (SELECT [Limit1].[item_no] AS [item_no3], [Limit1].[place_no] AS [place_no], [Limit1].[place_name] AS [place_name]");
                sql.Append("     FROM   (SELECT "); 
                sql.Append("     [Distinct1].[item_no] AS [item_no]");
                sql.Append("     FROM ( SELECT DISTINCT "); 
                sql.Append("     [Extent6].[item_no] AS [item_no]");
                sql.Append("     FROM  [dbo].[t_im_stock_target] AS [Extent6]"); 
                sql.Append("     INNER JOIN [dbo].[t_bd_item_place] AS [Extent7] ON [Extent6].[place_no] = [Extent7].[place_no]");
                sql.Append("     WHERE (([Extent6].[branch_no] = @branchno) AND ( NOT ([Extent6].[branch_no] IS NULL OR @branchno IS NULL))) OR (([Extent6].[branch_no] IS NULL) AND (@branchno IS NULL))");
                sql.Append("     )  AS [Distinct1] ) AS [Project3]"); 
                sql.Append("     CROSS APPLY  (SELECT TOP (1) [Project4].[item_no] AS [item_no], [Project4].[place_no] AS [place_no], [Project4].[place_name] AS [place_name]"); 
                sql.Append("     FROM ( SELECT "); 
                sql.Append("     [Extent8].[item_no] AS [item_no], "); 
                sql.Append("     [Extent9].[place_no] AS [place_no], "); 
                sql.Append("     [Extent9].[place_name] AS [place_name],"); 
                sql.Append("     [Extent9].[status] AS [status]"); 
                sql.Append("     FROM  [dbo].[t_im_stock_target] AS [Extent8]"); 
                sql.Append("     INNER JOIN [dbo].[t_bd_item_place] AS [Extent9] ON [Extent8].[place_no] = [Extent9].[place_no]");
                sql.Append("     WHERE ((([Extent8].[branch_no] = @branchno) AND ( NOT ([Extent8].[branch_no] IS NULL OR @branchno IS NULL))) OR (([Extent8].[branch_no] IS NULL) AND (@branchno IS NULL))) AND ([Project3].[item_no] = [Extent8].[item_no])");
                sql.Append("     )  AS [Project4]"); 
                sql.Append("     ORDER BY [Project4].[status] ASC ) AS [Limit1] ) AS st ON ii.[item_no] = st.[item_no3]");
            }

            // The always-true predicate lets every later condition start with "and".
            sql.Append(" where 1 = 1 ");
            //判断是否过滤存量为0商品
            if (dicQueryParams.ContainsKey("filterNonStock") && !string.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString()) && SIConverter.TryBool(dicQueryParams["filterNonStock"]))
            {
                // Items without a stock row have a null bs.stock_qty, which fails "<> 0" in SQL.
                // This filter therefore drops them too, although the select list reports them as
                // 0.
                sql.Append(" and bs.stock_qty <> 0");
            }
			
			    
            // The extra filters go in before the authorization filter, and both precede the item
            // filter.
            sql.Append(GetExtraWhereSQL(dicQueryParams));

            sql.Append(GetAuthorizationSQL(curOperId));

            if (!string.IsNullOrEmpty(queryitemno))
            {
                // A trimmed 13-character input without Chinese is treated as a code. It is matched
                // exactly against four columns, whatever isItemExactMatch says, and the barcode
                // table is not searched.
                if (queryitemno.Trim().Length == 13 && !SIConverter.IsHasChinese(queryitemno))
                {
                    sql.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno or ii.item_supcust = @itemno or ii.item_rem = @itemno)");
                }
                else
                {
                    if (isItemExactMatch)
                    {
                        // Input containing Chinese is matched only against item_name.
                        if (SIConverter.IsHasChinese(queryitemno))
                        {
                            sql.Append(" and (ii.item_name = @itemno)");
                        }
                        else
                        {
                            // The barcode subquery is added only when the earlier probe found a
                            // barcode. Otherwise the filter stays on the item's own four code
                            // columns.
                            if (isItemByBarcode)
                            {
                                sql.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno or ii.item_supcust = @itemno or ii.item_rem = @itemno or ii.item_no in (select item_no from t_bd_item_barcode where item_barcode = @itemno))");
                            }
                            else
                            {
                                sql.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno or ii.item_supcust = @itemno or ii.item_rem = @itemno)");
                            }
                        }
                    }
                    else
                    {
                        // The fuzzy branches use "like" with no wildcards in the SQL, so any
                        // wildcards must already be in the @itemno value.
                        if (SIConverter.IsHasChinese(queryitemno))
                        {
                            sql.Append(" and (ii.item_name like @itemno)");
                        }
                        else
                        {
                            if (isItemByBarcode)
                            {
                                sql.Append(" and (ii.item_no like @itemno or ii.item_subno like @itemno or ii.item_supcust like @itemno or ii.item_rem like @itemno or ii.item_no in (select item_no from t_bd_item_barcode where item_barcode like @itemno))");
                            }
                            else
                            {
                                sql.Append(" and (ii.item_no like @itemno or ii.item_subno like @itemno or ii.item_supcust like @itemno or ii.item_rem like @itemno)");
                            }
                        }                        
                    }
                }
            }


            // The text still contains the @branchno and @itemno placeholders. @itemno is
            // referenced only when an item number was supplied.
            return sql.ToString();
        }

    }

}
