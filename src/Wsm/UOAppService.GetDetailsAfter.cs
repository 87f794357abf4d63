/*
 * Fills in the detail rows of a wholesale sheet after the base class has loaded them. It reads the
 * sheet's master record. Depending on two settings, it may run SQL queries that total pending
 * presale quantities and pending stock quantities per item for the branch. If the master names a
 * voucher, it loads that source sheet's remaining quantities. Each row then gets derived amounts
 * plus any matching lookup values. All work happens in place on the passed rows, and the two
 * queries share one item placeholder list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Wsm;
using System.Linq.Expressions;
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class UOAppService
    {

        /// <summary>
        /// Only the base call runs when dtos is null or empty; otherwise rows are modified in place
        /// and nothing is returned.
        /// </summary>
        protected override void GetDetailsAfter(Dictionary<string, object> dicQueryParams, List<SODetailDTO> dtos)
        {
            base.GetDetailsAfter(dicQueryParams, dtos);
            if (dtos != null && dtos.Count > 0)
            {
                // The sheet number comes from the first row only, so every row is treated as
                // belonging to the same sheet.
                var sheetNo = dtos.FirstOrDefault().sheet_no;
                var master = Repository.t_wm_sheet_master.Where(a => a.sheet_no == sheetNo).FirstOrDefault();
                // The master's voucher_no is used below as the sheet number of the source sheet
                // whose details are loaded.
                var returnSource = master.voucher_no; 

                var detaiLst = new List<SODetailDTO>();

                // A missing branchNo key falls back to an empty string, which is still sent as the
                // branch parameter.
                var thisbranchNo = dicQueryParams.ContainsKey("branchNo") ? SIConverter.TryStr(dicQueryParams["branchNo"]) : "";
                var ItemNos = dtos.Select(r => r.item_no).ToList();
                // Builds the IN-list placeholders by index; three items give "@p_item_0, @p_item_1
                // , @p_item_2 ". The guard above keeps this list from being empty.
                var sbItemNos = new StringBuilder();
                for (var i = 0; i < ItemNos.Count; i++)
                {
                    if (i == 0)
                    {
                        sbItemNos.Append(string.Format("@p_item_{0}", i));
                    }
                    else
                    {
                        sbItemNos.Append(string.Format(", @p_item_{0} ", i));
                    }
                }

                //获取预售数量
                List<PresellHelp> dic = new List<PresellHelp>();
                if (_ssSetSrv.SODisplayPresale())
                {
                    List<SqlParameter> parms = new List<SqlParameter>();
                    // Sums real plus send quantity over SO sheets of the branch whose order_status
                    // and approve_flag are null or '0', one row per item.
                    var sql = string.Format(@"select  item_no, presell_qty = sum(isnull(dt.real_qty,0.00) + isnull(dt.send_qty,0.00)) 
                        from t_wm_sheet_master as mt 
                        inner join t_wm_sheet_detail as dt on dt.sheet_no = mt.sheet_no 
                        where mt.trans_no = 'SO' and mt.branch_no = @p_branch_no and (mt.order_status is null or mt.order_status = '0') and (mt.approve_flag is null or mt.approve_flag = '0')
                            and dt.item_no in ({0})
                        group by item_no ", sbItemNos.ToString());
                    parms.Add(new SqlParameter("@p_branch_no", SqlDbType.VarChar, 6) { Value = thisbranchNo });
                    for (var i = 0; i < ItemNos.Count; i++)
                    {
                        // Parameter names must match the placeholder indexes built above; null
                        // item numbers are sent as empty strings.
                        parms.Add(new SqlParameter("@p_item_" + i, SqlDbType.VarChar) { Value = ItemNos[i] ?? string.Empty });
                    }
                    dic = Repository.QueryReadUncommitted<PresellHelp>(sql, parms.ToArray());
                }

                //如果门店启用负库存判断
                List<PreStockHelp> PreStock = new List<PreStockHelp>();
                if (_ssSetSrv.PromptPreStockZero() == "1")
                {
                    List<SqlParameter> parms = new List<SqlParameter>();
                    // Unlike the presale query, status and flag must equal '0' exactly, so nulls
                    // are excluded. DO sheets from the im tables are added counting only real_qty,
                    // and UNION ALL keeps both sources' rows before summing.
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
                        GROUP BY t4.item_no", sbItemNos.ToString());
                    // Each named parameter appears in both halves of the union but is added only
                    // once.
                    parms.Add(new SqlParameter("@p_branch_no", SqlDbType.VarChar, 6) { Value = thisbranchNo });
                    for (var i = 0; i < ItemNos.Count; i++)
                    {
                        parms.Add(new SqlParameter("@p_item_" + i, SqlDbType.VarChar) { Value = ItemNos[i] ?? string.Empty });
                    }
                    PreStock = Repository.QueryReadUncommitted<PreStockHelp>(sql, parms.ToArray());
                }

                //如果原单话 整个单据退仓 带出明细
                if (!string.IsNullOrWhiteSpace(returnSource))
                {
                    // Remaining quantities are clamped at zero, for example real 10 and order 4
                    // gives 6, while real 3 and order 5 gives 0; large_qty divides that remainder
                    // by purchase_spec. The inner join drops items absent from item info.
                    detaiLst = this.Repository.t_wm_sheet_detail.Where(e => e.sheet_no == returnSource)
                                .Join(this.Repository.t_bd_item_info, p => p.item_no, i => i.item_no, (p, i) => new SODetailDTO
                                {
                                    item_no = p.item_no,
                                    send_qty = p.come_num == null ? p.send_qty : ((p.send_qty - p.come_num) <= 0 ? 0 : (p.send_qty - p.come_num)),
                                    real_qty = p.order_qty == null ? p.real_qty : ((p.real_qty - p.order_qty) <= 0 ? 0 : (p.real_qty - p.order_qty)),
                                    large_qty = (p.order_qty == null ? p.real_qty : ((p.real_qty - p.order_qty) <= 0 ? 0 : (p.real_qty - p.order_qty))) / i.purchase_spec,
                                }).ToList();
                }

                foreach (var d in dtos)
                {
                    var item = d;
                    
                    
                    // Quantity-based amounts use real plus send quantity; sale_price 5, real 2 and
                    // send 1 give sale_amt 15.
                    d.sale_amt = item.sale_price.GetValueOrDefault(0) * (item.real_qty.GetValueOrDefault(0) + item.send_qty.GetValueOrDefault(0));
                    // sub_amt is treated as tax-inclusive: sub 113 at tax 0.13 gives tax_amt 13
                    // and not_tax_amt 100.
                    d.tax_amt = (item.sub_amt.GetValueOrDefault(0) * item.tax.GetValueOrDefault(0)) / (1 + item.tax.GetValueOrDefault(0));
                    d.not_tax_amt = item.sub_amt.GetValueOrDefault(0) / (1 + item.tax.GetValueOrDefault(0));
                    d.orgi_amt = item.orgi_price.GetValueOrDefault(0) * (item.real_qty.GetValueOrDefault(0) + item.send_qty.GetValueOrDefault(0));
                    d.send_amt = item.valid_price.GetValueOrDefault(0) * item.send_qty.GetValueOrDefault(0);
                    d.total_qty = item.real_qty.GetValueOrDefault(0) + item.send_qty.GetValueOrDefault(0);
                    d.untaxed_income = item.sub_amt.GetValueOrDefault(0) / (1 + item.tax.GetValueOrDefault(0));
                    // spec defaults to 1, so a missing spec leaves com_price equal to valid_price.
                    d.com_price = item.valid_price.GetValueOrDefault(0) * (item.spec.GetValueOrDefault(1));
                    d.cost_amt = item.cost_price.GetValueOrDefault(0) * (item.real_qty.GetValueOrDefault(0) + item.send_qty.GetValueOrDefault(0));
                    d.cost_price =  item.cost_price.GetValueOrDefault(0);

                    // A zero sale_price yields 0; otherwise the result is the ratio valid_price /
                    // sale_price.
                    d.retail_price = item.sale_price.GetValueOrDefault(0) == 0 ? item.sale_price.GetValueOrDefault(0) : (item.valid_price / item.sale_price.GetValueOrDefault(0));
                    // These lines use lifted nullable arithmetic, so any null operand makes the
                    // result null instead of zero.
                    d.avg_amt = item.sub_amt - (item.cost_price * (item.real_qty + item.send_qty));
                    // The divisor counts only real_qty, not send_qty. A null product compares as
                    // not equal to 0, so the division runs and yields null.
                    d.profit_per = (item.valid_price * item.real_qty != 0) ? ((item.sub_amt - (item.cost_price * (item.real_qty + item.send_qty))) / (item.valid_price * item.real_qty)) : 0;
                    d.discounted_amt = item.orgi_amt - item.sub_amt;

                    //关检退仓 退出明细
                    var detail = detaiLst.FirstOrDefault(r => r.item_no == item.item_no);
                    // Rows with no match in the source sheet keep their orgi_ fields untouched.
                    if (detail != null )
                    {
                        d.orgi_large_qty = detail.large_qty;
                        d.orgi_real_qty = detail.real_qty;
                        d.orgi_send_qty = detail.send_qty;
                    }

                    if (dic != null && dic.Count > 0)
                    {
                        // The query groups by item_no, so at most one row can match.
                        var presell = dic.SingleOrDefault(r => r.item_no == item.item_no);
                        if (presell != null)
                        {
                            d.presell_qty = presell.presell_qty;
                        }
                    }

                    if (PreStock != null && PreStock.Count > 0)
                    {
                        // Rows without a pending-stock total keep their existing preStock_Qty.
                        var ps = PreStock.FirstOrDefault(r => r.item_no == item.item_no);
                        if (ps != null)
                        {
                            d.preStock_Qty = ps.preStock_Qty;
                        }
                    }
                }
            }
        }
    
    }
}
