/*
 * Builds the detail lines of one sheet for display, adding item attributes, stock figures and
 * reference quantities to each line. The sheet's master row supplies the two branch numbers, and a
 * system setting decides whether the other branch's stock may be shown. Two StringBuilders are
 * then filled: one with the stock common table expressions and one with the main select, whose
 * columns and joins depend on the same flags. The combined text runs as a single parameterised
 * query, and the rows are post-processed in memory. That step computes amounts, adjusts dyqty from
 * QueryDY, fills on_the_way_stock, and copies quantities from the sheet named in voucher_no.
 */
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Text;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DYAppService
    {
        public List<DYDetailDTO> GetDetailBySql(string sheet_no)
        {
            // A sheet number with no master row has no lines.
            var vMasterData = this.Repository.t_pm_sheet_master.Where(a => a.sheet_no == sheet_no).FirstOrDefault();
            if (vMasterData == null)
                return new List<DYDetailDTO>();
            var dBranchNo = vMasterData.d_branch_no;
            var branchNo = vMasterData.branch_no;
            // Only the value "1" enables it; a missing setting falls back to "0", which counts as
            // off.
            var Look_Other_Stock =_sysSetSrv.GetSystemValByVarId("Look_Other_Stock", "0", true) == "1";

            var look_stock = true;
            // Other-branch stock stays visible unless the setting is off and neither branch starts
            // with "0000". For example, with the setting at "0", branches "0101" and "0102" hide
            // it, while "0000" and "0102" still show it.
            if (!Look_Other_Stock && !dBranchNo.Trim().StartsWith("0000") && !branchNo.Trim().StartsWith("0000"))
            {
                look_stock = false;
            }

            // 判断是否开门店
            var ExistsOpenBranch = true;

            // Collects branches with trade_type "6" whose trimmed number starts with either sheet
            // branch. This is a prefix match, so branch "0102" also picks up "010203".
            var open_branch_nos = this.Repository.t_bd_branch_info.Where(x => (x.branch_no.Trim().StartsWith(dBranchNo) || x.branch_no.Trim().StartsWith(branchNo)) && x.trade_type == "6")
                .Select(x => new BranchDTO
                {
                    id = x.branch_no,
                }).Select(e => e.id).ToList();

            // The branch_no length sets how many leading characters identify a branch in the stock
            // roll-up. With branchNo "0102" the length is 4, so stock rows for "010201" and
            // "010202" are summed under "0102".
            var lendth = branchNo.Length;
            // 商品线别库存缓存
            var sbStock = new StringBuilder();
            // The leading semicolon ends any preceding statement, which a WITH clause requires.
            // This builder must come first in the final text because the select refers to its
            // expressions.
            sbStock.AppendLine(";with stockQty as (");
            sbStock.AppendLine("select branch_no=LEFT(s.branch_no," + lendth + "),s.item_no,stock_qty=SUM(ISNULL(s.stock_qty,0)) from t_im_branch_stock s ");
            // The destination branch is cut to the same length as branch_no. It therefore matches
            // only when d_branch_no has that prefix length.
            sbStock.Append("where LEFT(branch_no," + lendth + ") in (@branch_no,@d_branch_no)");
            sbStock.AppendLine("group by LEFT(s.branch_no," + lendth + "),s.item_no");
            sbStock.AppendLine(")");

            if (ExistsOpenBranch && send_open_branch)
            {
                sbStock.AppendLine(",imStock as(");
                sbStock.AppendLine("select * from (");
                sbStock.AppendLine("	SELECT ");
                // Numbers each item's places by status and then place_no, and the outer filter
                // keeps row 1. Each item therefore gets a single place even when it has several
                // stock targets.
                sbStock.AppendLine("	  ROW_NUMBER() OVER(PARTITION BY a.item_no order by a.item_no, p.status, a.place_no) ");
                sbStock.AppendLine("		AS RowNo,");
                sbStock.AppendLine("	item_no = a.item_no,");
                sbStock.AppendLine("	place_no = p.place_no,");
                sbStock.AppendLine("	place_name = p.place_name,");
                sbStock.AppendLine("	branch_no = a.branch_no,");
                sbStock.AppendLine("	status = p.status");
                sbStock.AppendLine("	from t_im_stock_target a");
                // The place lookup is limited to the sheet's source branch, passed as @branch_no.
                sbStock.AppendLine("	inner join t_bd_item_place p on a.place_no = p.place_no and a.branch_no = @branch_no " );
                sbStock.AppendLine("	)t");
                sbStock.AppendLine("where t.RowNo=1");
                sbStock.AppendLine(")");
            }
            // 调拨单
            var sb = new StringBuilder();
            sb.AppendLine("select ");
            sb.AppendLine("flow_id = d.flow_id,");
            sb.AppendLine("branch_no = m.branch_no,");
            sb.AppendLine("d_branch_no = m.d_branch_no,");
            sb.AppendLine("item_no = d.item_no,");
            sb.AppendLine("item_name = i.item_name,");
            sb.AppendLine("item_size = i.item_size,");
            sb.AppendLine("item_subno = i.item_subno,");
            sb.AppendLine("item_rem = i.item_rem,");
            sb.AppendLine("item_supcust = i.item_supcust,");
            sb.AppendLine("pro_code1=ISNULL(b1.code_name,''),");
            sb.AppendLine("pro_code2=ISNULL(b2.code_name,''),");
            sb.AppendLine("pro_code3=ISNULL(b3.code_name,''),");
            sb.AppendLine("pro_code4=ISNULL(b4.code_name,''),");
            sb.AppendLine("pro_code5=ISNULL(b5.code_name,''),");
            sb.AppendLine("pro_code6=ISNULL(b6.code_name,''),");
            sb.AppendLine("pro_code7=ISNULL(b7.code_name,''),");
            sb.AppendLine("pro_code8=ISNULL(b8.code_name,''),");
            sb.AppendLine("pro_code9=ISNULL(b9.code_name,''),");
            sb.AppendLine("package_ratio = i.package_ratio,");
            sb.AppendLine("item_price = i.price,");
            sb.AppendLine("spec = i.purchase_spec,");
            sb.AppendLine("unit_no = i.unit_no,");
            sb.AppendLine("real_qty = d.real_qty,");
            sb.AppendLine("row_id = d.row_id,");
            sb.AppendLine("sheet_no = d.sheet_no,");
            sb.AppendLine("large_qty = d.large_qty,");
            sb.AppendLine("memo = d.memo,");
            sb.AppendLine("sale_price = d.sale_price,");
            sb.AppendLine("send_qty = d.send_qty,");
            sb.AppendLine("sub_amt = d.sub_amt,");
            sb.AppendLine("tax = ISNULL(d.tax,0.00),");
            sb.AppendLine("price = d.valid_price,");
            sb.AppendLine("valid_date = d.valid_date,");
            sb.AppendLine("item_barcode = d.item_barcode,");
            sb.AppendLine("produce_date = d.produce_date,");
            // These four start at zero and are overwritten later from the voucher sheet's lines.
            // Items not found there keep zero.
            sb.AppendLine("po_large_qty = 0.00,");
            sb.AppendLine("po_real_qty = 0.00,");
            sb.AppendLine("po_send_qty = 0.00,");
            sb.AppendLine("po_price = 0.00,");
            sb.AppendLine("my_stock=ISNULL(ss.stock_qty,0.00),");

            // When other-branch stock is hidden, both columns are constant zero and the sd join is
            // left out. Both conditions must stay in step, because these expressions refer to sd.
            if (look_stock)
            {
                sb.AppendLine("other_stock=ISNULL(sd.stock_qty,0.00),");
                sb.AppendLine("dyqty=ISNULL(sd.stock_qty,0.00),");
            }
            else
            {
                sb.AppendLine("other_stock=0.00,");
                sb.AppendLine("dyqty=0.00,");
            }

            // Place columns exist only when imStock is declared. Without it, the result has no
            // place columns.
            if (ExistsOpenBranch && send_open_branch)
            {
                sb.AppendLine("place_no = ISNULL(iss.place_no,''),");
                sb.AppendLine("place_name = ISNULL(iss.place_name,''),");
            }



            sb.AppendLine("product_area = i.product_area,");
            sb.AppendLine("item_brandname = b.item_brandname,");
            sb.AppendLine("item_clsno = i.item_clsno,");
            sb.AppendLine("item_clsname = cls.item_clsname,");
            sb.AppendLine("main_supcust = i.main_supcust,");
            sb.AppendLine("main_supcustname = ISNULL(sup.sup_name,''),");
            sb.AppendLine("box_conn_qty = i.box_conn_qty");
            sb.AppendLine("from t_pm_sheet_detail d");
            sb.AppendLine("inner join t_pm_sheet_master m on d.sheet_no = m.sheet_no");
            sb.AppendLine("inner join t_bd_item_info i on d.item_no = i.item_no");
            sb.AppendLine("inner join t_bd_item_brand b on i.item_brand = b.item_brand");
            sb.AppendLine("inner join t_bd_item_cls cls on i.item_clsno = cls.item_clsno");
            // stockQty groups by the cut branch prefix, so this join matches because m.branch_no
            // is the same branchNo whose length set the cut.
            sb.AppendLine("left join stockQty ss on ss.item_no = d.item_no and ss.branch_no = m.branch_no");

            if (look_stock)
            {
                sb.AppendLine("left join stockQty sd on sd.item_no = d.item_no and sd.branch_no = m.d_branch_no");
            }


            sb.AppendLine("left join t_bd_base_code b1 on b1.code_id = i.pro_code1 and b1.type_no = 'S1'");
            sb.AppendLine("left join t_bd_base_code b2 on b2.code_id = i.pro_code2 and b2.type_no = 'S2'");
            sb.AppendLine("left join t_bd_base_code b3 on b3.code_id = i.pro_code3 and b3.type_no = 'S3'");
            sb.AppendLine("left join t_bd_base_code b4 on b4.code_id = i.pro_code4 and b4.type_no = 'S4'");
            sb.AppendLine("left join t_bd_base_code b5 on b5.code_id = i.pro_code5 and b5.type_no = 'S5'");
            sb.AppendLine("left join t_bd_base_code b6 on b6.code_id = i.pro_code6 and b6.type_no = 'S6'");
            sb.AppendLine("left join t_bd_base_code b7 on b7.code_id = i.pro_code7 and b7.type_no = 'S7'");
            sb.AppendLine("left join t_bd_base_code b8 on b8.code_id = i.pro_code8 and b8.type_no = 'S8'");
            sb.AppendLine("left join t_bd_base_code b9 on b9.code_id = i.pro_code9 and b9.type_no = 'S9'");
            sb.AppendLine("left join t_bd_supcust_info sup on sup.supcust_flag = 'S' and i.main_supcust = sup.supcust_no");
            if (send_open_branch)
            {
                // This join needs the imStock expression, which the stock builder declares only
                // under this flag. ExistsOpenBranch is set to true above, so the two conditions
                // agree.
                sb.AppendLine("left join imStock iss on iss.item_no = i.item_no");
            }
            sb.AppendLine("where d.sheet_no=@sheet_no");

            var parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@sheet_no", sheet_no));
            parameters.Add(new SqlParameter("@branch_no", branchNo));
            // A null destination branch is sent as DBNull, because SqlParameter needs a database
            // null rather than a C# null.
            parameters.Add(new SqlParameter("@d_branch_no", (object)dBranchNo ?? DBNull.Value));



            // Both builders are joined into one batch and run once with all three parameters.
            var dylist = Repository.QueryReadUncommitted<DYDetailDTO>(sbStock.ToString() + sb.ToString(), parameters.ToArray());

            


            var stocks = new List<KTStockModel>();
            // Every row comes from the same sheet, so the first row's d_branch_no stands for all
            // of them. Items are de-duplicated before the lookup.
            if (DYqty && dylist != null && dylist.Count > 0)
            {
                var itemNos = dylist.Select(p => p.item_no).ToList();
                var disItems = itemNos.Distinct().ToList();
                stocks = QueryDY(dylist[0].d_branch_no, disItems);
            }
            var stockArrivals = new List<OntheWayStockModel>();
            if (_onTheWayQty && dylist != null && dylist.Count > 0)
            {
                var itemNos = dylist.Select(p => p.item_no).Distinct().ToList();
                stockArrivals = QueryOntheWayStock(branchNo, itemNos);
            }

            // Per-line amounts are worked out here from nullable fields, with each missing value
            // treated as zero.
            foreach (var d in dylist)
            {
                // 计算行金额
                d.sale_total = d.sale_price.GetValueOrDefault()
                             * (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
                // Takes the tax out of a tax-inclusive amount. Example: sub_amt 113 at tax 0.13
                // gives 113 × 0.13 / 1.13 = 13.
                d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (d.tax.GetValueOrDefault() + 1);
                var saleTotal = d.sale_total.GetValueOrDefault();
                // The margin is (sale_total − sub_amt) / sale_total, so 150 and 120 give 0.2. A
                // zero sale_total divides by 1 instead, which yields −sub_amt.
                d.avg_rate = (saleTotal - d.sub_amt.GetValueOrDefault()) / (saleTotal == 0 ? 1 : saleTotal);
                if (stocks != null && stocks.Count > 0)
                {
                    var stk = stocks.Where(p => p.item_no == d.item_no && p.branch_no == d.d_branch_no).FirstOrDefault();
                    if (stk != null)
                    {
                        // Subtracts the QueryDY figure from other_stock. When other-branch stock
                        // is hidden, other_stock is zero, so the result is the negated figure.
                        d.dyqty = d.other_stock - stk.dyqty;
                    }
                }
                if (stockArrivals.Count > 0)
                {
                    // Matches by item only, taking the first arrival entry for that item.
                    var stkRiv = stockArrivals.Where(p => p.item_no == d.item_no).FirstOrDefault();
                    if (stkRiv != null)
                    {
                        d.on_the_way_stock = stkRiv.on_the_way_stock;
                    }
                }
            }

            #region 叫货单
            var voucher_no = string.Empty;
            voucher_no = vMasterData.voucher_no;

            // voucher_no on the master names another sheet whose lines supply the po_* reference
            // quantities.
            if (dylist != null && dylist.Count > 0 && !string.IsNullOrWhiteSpace(voucher_no))
            {
                //出货单明细表
                var iquery = Repository.t_pm_sheet_detail.Where(r => r.sheet_no == voucher_no);
                if (iquery.Any())
                {
                    // The sheet's lines are loaded once and then matched in memory for every
                    // result row.
                    var similar = iquery.ToList();
                    foreach (var d in dylist)
                    {
                        if (similar.Any(r => r.item_no == d.item_no))
                        {
                            // When an item appears on several voucher lines, the one with the
                            // lowest row_id is used.
                            var detail = similar.Where(r => r.item_no == d.item_no).OrderBy(r => r.row_id).First();
                            d.po_large_qty = detail.large_qty;
                            d.po_real_qty = detail.real_qty;
                            d.po_send_qty = detail.send_qty;
                            d.po_price = detail.valid_price;
                        }
                    }
                }
            }
            #endregion

            return dylist;
        }
    }
}
