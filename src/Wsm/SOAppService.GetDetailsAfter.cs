/*
 * Enriches sales-order detail rows after the base load: it computes per-line amounts, copies the
 * original quantities from the sheet named by the master's voucher_no, and, depending on two
 * settings, fills presale and pre-stock totals from raw SQL. The master is found from the first
 * row's sheet_no. One placeholder list is built and shared by both SQL queries. Each optional
 * source is loaded once, then matched to each row by item_no inside a single loop.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService
    {
 

        protected override void GetDetailsAfter(Dictionary<string, object> dicQueryParams, List<SODetailDTO> dtos)
        {
            base.GetDetailsAfter(dicQueryParams, dtos);

            if (dtos != null && dtos.Count > 0)
            {
                // Only the first row's sheet_no is used, so every row in dtos is treated as
                // belonging to that one sheet.
                string sheet_no = dtos.FirstOrDefault().sheet_no;
                var masterEn = Repository.t_wm_sheet_master.Where(a => a.sheet_no == sheet_no).FirstOrDefault();
                string voucher_no = string.Empty;
                if (masterEn != null)
                {
                    // voucher_no names the sheet whose lines supply the orgi_* quantities. It
                    // stays empty when no master is found, and then that lookup is skipped.
                    voucher_no = masterEn.voucher_no;
                }
                List<SODetailDTO> orgiList = new List<SODetailDTO>();
                // A missing "branchNo" becomes an empty string, which is bound to @p_branch_no in
                // both queries.
                string branchNo = dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"].TryStr() : "";


                //预定数量 
                var numNoList = dtos.Select(r => r.item_no).ToList();
                // Builds the IN-list placeholders. For 3 items this gives "@p_item_no0,
                // @p_item_no1 , @p_item_no2 ". The parameters added later use the same index, so
                // the names match. The list is never empty here because of the Count check above.
                System.Text.StringBuilder sbw = new StringBuilder();

                for (int i = 0; i < numNoList.Count; i++)
                {
                    var item = numNoList[i];
                    if (i == 0)
                    {
                        sbw.Append(string.Format(@"@p_item_no{0}", i));
                    }
                    else
                    {
                        sbw.Append(string.Format(@", @p_item_no{0} ", i));
                    }
                }

                List<PresellHelp> dic = new List<PresellHelp>();

                // When presale display is off, dic stays empty and presell_qty is left as loaded.
                if (_ssSetSrv.SODisplayPresale() == true)
                {
                    List<SqlParameter> sqlParameters = new List<SqlParameter>();
                    // Adds real plus send quantity over SO sheets of the branch whose order_status
                    // and approve_flag are null or '0', giving one row per item.
                    string sqlsw = string.Format(@"select  item_no, presell_qty = sum(isnull(dt.real_qty,0.00) + isnull(dt.send_qty,0.00)) 
                        from t_wm_sheet_master as mt 
                        inner join t_wm_sheet_detail as dt on dt.sheet_no = mt.sheet_no 
                        where mt.trans_no = 'SO' and mt.branch_no = @p_branch_no and (mt.order_status is null or mt.order_status = '0') and (mt.approve_flag is null or mt.approve_flag = '0')
                            and dt.item_no in ({0})
                        group by item_no ", sbw.ToString());
                    sqlParameters.Add(new SqlParameter("@p_branch_no", SqlDbType.VarChar, 6) { Value = branchNo });
                    for (int i = 0; i < numNoList.Count; i++)
                    {
                        // A null item_no is bound as an empty string, so it still fills its
                        // placeholder.
                        sqlParameters.Add(new SqlParameter("@p_item_no" + i, SqlDbType.VarChar) { Value = numNoList[i] ?? string.Empty });
                    }
                    dic = Repository.QueryReadUncommitted<PresellHelp>(sqlsw, sqlParameters.ToArray());
                }

                //预存库存
                List<PreStockHelp> dicPreStock = new List<PreStockHelp>();
                // Pre-stock runs only when the setting returns "1". Unlike the presale query, rows
                // with a null status or flag are excluded here. The real_qty of open DO sheets
                // from the t_im tables is added in.
                if (_ssSetSrv.PromptPreStockZero() == "1")
                {
                    List<SqlParameter> sqlParameters = new List<SqlParameter>();
                    string sqlsw = string.Format(@"SELECT t4.item_no, preStock_Qty = sum(t4.preStock_Qty)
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
                        GROUP BY t4.item_no", sbw.ToString());
                    sqlParameters.Add(new SqlParameter("@p_branch_no", SqlDbType.VarChar, 6) { Value = branchNo });
                    for (int i = 0; i < numNoList.Count; i++)
                    {
                        sqlParameters.Add(new SqlParameter("@p_item_no" + i, SqlDbType.VarChar) { Value = numNoList[i] ?? string.Empty });
                    }
                    dicPreStock = Repository.QueryReadUncommitted<PreStockHelp>(sqlsw, sqlParameters.ToArray());
                }

                if (!string.IsNullOrWhiteSpace(voucher_no))
                {
                    // Inner join with item info, so voucher lines without an item record are
                    // dropped. Quantities are net of come_num or order_qty and clamped at 0:
                    // send_qty 10 with come_num 4 gives 6, with 12 gives 0, and with null or 0
                    // gives 10. large_qty divides the same remaining real quantity by
                    // purchase_spec.
                    var det = Repository.t_wm_sheet_detail.Where(e => e.sheet_no == voucher_no)
                        .Join(Repository.t_bd_item_info, p => p.item_no, i => i.item_no, (p, i) => new SODetailDTO
                        {
                            item_no = p.item_no,   
                            send_qty = (p.come_num == null || p.come_num == 0) ? p.send_qty : (p.send_qty - p.come_num) <= 0 ? 0 : p.send_qty - p.come_num,//已送数量 
                            real_qty = (p.order_qty == null || p.order_qty == 0) ? p.real_qty : (p.real_qty - p.order_qty) <= 0 ? 0 : p.real_qty - p.order_qty,
                            large_qty = (p.order_qty == null || p.order_qty == 0) ? p.real_qty / i.purchase_spec : (p.real_qty - p.order_qty) <= 0 ? 0 : (p.real_qty - p.order_qty) / i.purchase_spec,
                        });
                    orgiList = det.ToList();
                }
                foreach (SODetailDTO dto in dtos)
                {
                    // Missing values count as 0. Quantity-based amounts use real_qty plus
                    // send_qty.
                    dto.sale_amt = dto.sale_price.GetValueOrDefault(0) * (dto.real_qty.GetValueOrDefault(0) + dto.send_qty.GetValueOrDefault(0));
                    // sub_amt is treated as tax-inclusive: with sub_amt 113 and tax 0.13, tax_amt
                    // is 13 and not_tax_amt is 100.
                    dto.tax_amt = dto.sub_amt.GetValueOrDefault(0) * dto.tax.GetValueOrDefault(0) / (1 + dto.tax.GetValueOrDefault(0));
                    dto.not_tax_amt = dto.sub_amt.GetValueOrDefault(0) / (1 + dto.tax.GetValueOrDefault(0));
                    dto.orgi_amt = dto.orgi_price.GetValueOrDefault(0) * (dto.real_qty.GetValueOrDefault(0) + dto.send_qty.GetValueOrDefault(0));
                    dto.send_amt = dto.valid_price.GetValueOrDefault(0) * dto.send_qty.GetValueOrDefault(0);
                    dto.total_qty = dto.real_qty.GetValueOrDefault(0) + dto.send_qty.GetValueOrDefault(0);
                    dto.untaxed_income = dto.sub_amt.GetValueOrDefault(0) / (1 + dto.tax.GetValueOrDefault(0));
                    // spec defaults to 1, so a missing spec leaves com_price equal to valid_price.
                    dto.com_price = dto.valid_price.GetValueOrDefault(0) * dto.spec.GetValueOrDefault(1);
                    dto.cost_amt = dto.cost_price.GetValueOrDefault(0) * (dto.real_qty.GetValueOrDefault(0) + dto.send_qty.GetValueOrDefault(0));
                    // Replaces a null cost_price with 0 after cost_amt has used it, so avg_amt and
                    // profit_per below see 0 rather than null.
                    dto.cost_price = dto.cost_price.GetValueOrDefault(0);
                    // Ratio of valid_price to sale_price, set to 0 when sale_price is null or 0.
                    dto.retail_price = dto.sale_price != 0 && dto.sale_price != null ? dto.valid_price / dto.sale_price.GetValueOrDefault(0) : 0;
                    // Uses lifted nullable arithmetic: a null sub_amt, real_qty or send_qty makes
                    // avg_amt null.
                    dto.avg_amt = dto.sub_amt - dto.cost_price * (dto.real_qty + dto.send_qty);
                    // The denominator is valid_price times real_qty. When it is 0 or null,
                    // profit_per is 0 instead of dividing.
                    dto.profit_per = dto.valid_price * dto.real_qty == 0 || dto.valid_price * dto.real_qty == null ? 0 : (dto.sub_amt - dto.cost_price *( dto.real_qty + dto.send_qty )) / (dto.valid_price * dto.real_qty);
                    // orgi_amt is always set above, so this is null only when sub_amt is null.
                    dto.discounted_amt = dto.orgi_amt - dto.sub_amt;

                    // If the voucher lists an item twice, only its first line is used.
                    var orgiDto = orgiList.FirstOrDefault(r => r.item_no == dto.item_no);
                    if (orgiDto != null)
                    {
                        dto.orgi_large_qty = orgiDto.large_qty;
                        dto.orgi_real_qty = orgiDto.real_qty;
                        dto.orgi_send_qty = orgiDto.send_qty;
                    }
                    if (dic != null && dic.Count > 0)
                    {
                        // The query groups by item_no, which gives at most one row per item, as
                        // SingleOrDefault requires.
                        var det = dic.Where(r => r.item_no == dto.item_no).SingleOrDefault();
                        if (det != null)
                        {
                            dto.presell_qty = det.presell_qty;
                        }
                    }
                    if (dicPreStock != null && dicPreStock.Count > 0)
                    {
                        // A row keeps its loaded preStock_Qty when its item has no pre-stock
                        // result.
                        var det = dicPreStock.FirstOrDefault(r => r.item_no == dto.item_no);
                        if (det != null)
                        {
                            dto.preStock_Qty = det.preStock_Qty;
                        }
                    }
                }
            }
        }
    }
}
