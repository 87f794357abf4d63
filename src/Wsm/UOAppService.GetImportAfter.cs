/*
 * After store order detail rows are imported, fills in their prices and derived amounts and,
 * depending on two settings, attaches presale and pending-stock quantities for the importing
 * branch. GetImportAfter builds one quoted item-number list that both quantity queries share.
 * Unless the import template maps valid_price itself, it prices rows from GetBasePrice scaled by
 * the Discount parameter, then computes totals for every row. GetScanDetailWhereSql returns extra
 * conditions for a scan-detail query, each clause beginning with "and" so it can follow existing
 * conditions.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 门店订货
    /// </summary>
    public partial class UOAppService
    {
        /// <summary>
        /// Changes the rows in ret in place and does nothing when ret is null or empty.
        /// </summary>
        protected override void GetImportAfter(Dictionary<string, object> dicQueryParams, List<EVMETOR.ESHOP5.Application.Core.ImportColumnMap> columnMaps, List<SODetailDTO> ret)
        {
            if (ret != null && ret.Count > 0)
            {
                // Missing branchNo or supplyNo keys become empty strings. The branch is used by
                // both quantity queries and by GetBasePrice.
                string curBranchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
                string curSupplyNo = dicQueryParams.ContainsKey("supplyNo") ? Convert.ToString(dicQueryParams["supplyNo"]) : "";

                //3.特殊逻辑处理
                //3.1.导入模版中有有效价格，则不需要再取计算销售价并赋值
                bool isValidPriceNull = columnMaps != null && columnMaps.Exists(m => m.dest == "valid_price"),
                        isQtyAllowNull = columnMaps != null && columnMaps.Exists(m => m.dest == "num1");
                // When the template maps valid_price, the pricing block below is skipped. When it
                // maps num1, the imported num1 is kept instead of being replaced by the discount.
                var item_noList = ret.Select(r => r.item_no).ToList();
                StringBuilder sbInStr = new StringBuilder();
                // Builds a comma-separated list of quoted item numbers for the SQL IN clause,
                // doubling single quotes and turning null numbers into ''. Items A and O'K give
                // 'A', 'O''K'.
                for (int i = 0; i < item_noList.Count; i++)
                {
                    string item_no = (item_noList[i] ?? "").Replace("'", "''");
                    if (i == 0)
                    {
                        sbInStr.Append(string.Format("'{0}'", item_no));
                    }
                    else
                    {
                        sbInStr.Append(string.Format(", '{0}' ", item_no));
                    }
                }

                List<PresellHelp> presellResult = new List<PresellHelp>();
                // Presale quantity sums real_qty and send_qty on SO sheets for the branch whose
                // order_status and approve_flag are null or '0'.
                if (this._ssSetSrv.SODisplayPresale())
                {
                    var parameters = new List<SqlParameter>();
                    var preSql = string.Format(@"select  item_no, presell_qty = sum(isnull(dt.real_qty,0.00) + isnull(dt.send_qty,0.00)) 
                        from t_wm_sheet_master as mt 
                        inner join t_wm_sheet_detail as dt on dt.sheet_no = mt.sheet_no 
                        where mt.trans_no = 'SO' and mt.branch_no = @p_branch_no and (mt.order_status is null or mt.order_status = '0') and (mt.approve_flag is null or mt.approve_flag = '0')
                            and dt.item_no in ({0})
                        group by item_no ", sbInStr.ToString());
                    // The branch parameter is declared as VarChar of length 6.
                    parameters.Add(new SqlParameter("@p_branch_no", System.Data.SqlDbType.VarChar, 6) { Value = curBranchNo });
                    presellResult = Repository.QueryReadUncommitted<PresellHelp>(preSql, parameters.ToArray());
                }
                List<PreStockHelp> preStockResult = new List<PreStockHelp>();
                // Pending stock sums SO real and send quantities plus DO real_qty. Here
                // order_status and approve_flag must equal '0', so unlike the presale query,
                // sheets with null values are excluded.
                if (_ssSetSrv.PromptPreStockZero() == "1")//0只提示(默认),1强制订货(不提示)
                {
                    var parameters = new List<SqlParameter>();
                    var sql = string.Format(@"SELECT t4.item_no, preStock_Qty = sum(t4.preStock_Qty)
                        FROM (
                                SELECT dt.item_no, preStock_Qty = (isnull(dt.real_qty,0.00) + isnull(dt.send_qty,0.00)) 
                                FROM t_wm_sheet_master AS mt
                                INNER JOIN t_wm_sheet_detail AS dt ON mt.sheet_no = dt.sheet_no
                                WHERE (mt.trans_no = 'SO') AND (mt.branch_no = @p_branch_no) AND ( mt.order_status = '0') AND (mt.approve_flag = '0')
                                    and dt.item_no in ({0})
                                UNION ALL
                                SELECT dt.item_no, preStock_Qty = dt.real_qty
                                FROM t_im_sheet_master AS mt
                                INNER JOIN t_im_sheet_detail AS dt ON mt.sheet_no = dt.sheet_no
                                WHERE (mt.trans_no = 'DO') AND (mt.branch_no = @p_branch_no) AND (mt.order_status = '0') AND (mt.approve_flag = '0')
                                    and dt.item_no in ({0})
                            ) AS t4
                        GROUP BY t4.item_no", sbInStr.ToString());
                    parameters.Add(new SqlParameter("@p_branch_no", System.Data.SqlDbType.VarChar, 6) { Value = curBranchNo });
                    preStockResult = Repository.QueryReadUncommitted<PreStockHelp>(sql, parameters.ToArray());
                }
                if (!isValidPriceNull)
                {
                    var disColName = "Discount";
                    // A missing Discount, or one outside the range (0, 1], becomes 1. A value of
                    // 0.85 is kept, while 1.2 or -0.5 becomes 1.
                    decimal dis = dicQueryParams.ContainsKey(disColName) ? SIConverter.TryDec(dicQueryParams[disColName]) : 1m;
                    if (dis <= 0m || dis > 1m)
                        dis = 1m;

                    var price = GetBasePrice(curBranchNo, curSupplyNo, item_noList);
                    foreach (var d in ret)
                    {
                        if (!isQtyAllowNull)
                        {
                            // Without a num1 column, every row's num1 is overwritten with the
                            // discount, so the discount drives valid_price.
                            d.num1 = dis;
                        }
                        if (price != null && price.Count > 0)
                        {
                            // Rows with no entry from GetBasePrice keep their imported prices and
                            // sub_amt.
                            var prie = price.Find(m => m.item_no == d.item_no);
                            if (prie != null)
                            {
                                var origPrice = prie.price;
                                // A num1 of null or 0 means no discount. With price 10 and num1
                                // 0.9, valid_price is 9 and base_price is 10; real_qty 3 then
                                // gives sub_amt 27.
                                if (d.num1 == null || d.num1 == 0)
                                {
                                    d.valid_price = origPrice;
                                    d.base_price = origPrice;
                                }
                                else
                                {
                                    d.valid_price = origPrice * d.num1;
                                    d.base_price = origPrice;
                                }
                                d.sub_amt = (d.valid_price ?? 0) * (d.real_qty ?? 0);
                            }
                        }
                    }
                }

                foreach (var d in ret)
                {
                    PresellHelp pre = null;
                    PreStockHelp preStock = null;
                    // Runs for every row whether or not it was priced above. Null inputs count as
                    // 0, and a null spec counts as 1.
                    d.orgi_price = d.base_price ?? 0;
                    d.sale_amt = (d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
                    // Treats sub_amt as including tax at rate tax. With sub_amt 113 and tax 0.13,
                    // tax_amt is 13 and not_tax_amt is 100.
                    d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
                    d.not_tax_amt = (d.sub_amt ?? 0) / (1 + (d.tax ?? 0));
                    d.orgi_amt = (d.orgi_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0));
                    d.send_amt = (d.valid_price ?? 0) * (d.send_qty ?? 0);
                    d.total_qty = (d.real_qty ?? 0) + (d.send_qty ?? 0);
                    d.com_price = (d.valid_price ?? 0) * (d.spec ?? 1);
                    // Holds the ratio of valid_price to sale_price, or 0 when sale_price is null
                    // or 0.
                    d.retail_price = (d.sale_price ?? 0) == 0 ? 0 : (d.valid_price ?? 0) / (d.sale_price ?? 0);
                    if (presellResult != null && presellResult.Count > 0)
                    {
                        // The grouped query returns one row per item_no. SingleOrDefault would
                        // throw if the list held two matches.
                        pre = presellResult.SingleOrDefault(a => a.item_no == d.item_no);
                        if (pre != null)
                        {
                            d.presell_qty = pre.presell_qty;
                        }
                    }
                    if (preStockResult != null && preStockResult.Count > 0)
                    {
                        // Rows with no pending-stock result keep their existing preStock_Qty.
                        preStock = preStockResult.FirstOrDefault(a => a.item_no == d.item_no);
                        if (preStock != null)
                        {
                            d.preStock_Qty = preStock.preStock_Qty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 扫描明细的过滤条件：排除停售商品，只取季节性商品，可选过滤零库存商品
        /// </summary>
        protected override string GetScanDetailWhereSql(Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            var where = new StringBuilder();
            where.Append(" and( not rs.sale_flag in( '1', '2' ) ) ");
            where.Append(" AND rs.SeasonalGoods ='1' ");
            
            // A missing or blank filterNonStock leaves zero-stock items in the result; otherwise
            // TryBool decides whether they are filtered out.
            if (dicQueryParams.ContainsKey("filterNonStock")
                && !string.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString()))
            {
                if (SIConverter.TryBool(dicQueryParams["filterNonStock"]))
                {
                    where.Append(" and rs.stock_qty != 0 ");
                }
            }
            return where.ToString();
        }
    }
}
