/*
 * Checks a sheet before approval and fills a DataTable with its detail rows for export. Before
 * approving, it checks the master's sp_flag when ColdChainApproval is on. It then removes and
 * saves away detail rows whose real and send quantities are both zero, recalculates line amounts
 * that drift from price times quantity, and compares their sum with the stored sheet amount before
 * deferring to the base check. Export reads detail rows by sheet number through
 * GetDetailBySheetNo, merges them into the caller's DataTable, orders the main columns and fills
 * an item_supcust column from the item table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 直配退货
    /// </summary>
    public partial class ZRAppService
    {

        /// <summary>
        /// 验证审核
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_zm_sheet_master master, List<t_zm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Any exception thrown by the checks, the save or the query is caught below and
            // returned as false, with its message in err.
            try
            {

                var isApproval = this.ColdChainApproval;
                // The flag checks apply only when ColdChainApproval is true; any other sp_flag
                // value, or a false setting, falls through to the quantity handling.
                if (isApproval && "0".Equals(master.sp_flag))
                {
                    err = "此单没有进行总部审批，无法进行审核操作！";
                    return false;
                }
                else if (isApproval && "2".Equals(master.sp_flag))
                {
                    err = "此单总部审批结果为不同意，无法进行审核操作！";
                    return false;
                }
                //可能存在制单后删除明细行，再执行审核操作，表头金额总计会和汇总的明细实际金额不符，执行审核后导致实付金额与已实付金额不符报错
                //此处改为在审核前将明细数量为0的明细行先删除，再进行审核验证

                var deleteData = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                if (deleteData != null && deleteData.Count > 0)
                {
                    foreach (var item in deleteData)
                    {
                        details.Remove(item);
                    }
                    // If every row had zero quantities, approval stops here and the removal is not
                    // saved.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    //验证后保存
                    if (!base.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, deleteData, ref err))
                    {
                        return false;
                    }
                    if (!base.SaveUpdate(master, details, null, deleteData, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                // Running total of line amounts. It is nullable, so one line with a null sub_amt
                // makes the total null; the difference on the compare line is then null,
                // Convert.ToDecimal turns it into 0, and the amount check passes.
                decimal? cal_sub_amt = 0;
                foreach (var d in details)
                {
                    // Lines with a zero, negative or null valid_price keep their stored sub_amt,
                    // but they still count in the total.
                    if (d.valid_price > 0)
                    {
                        // The tolerance grows with quantity at 0.00005 per unit. With valid_price
                        // 1.2345 and real_qty 10, the product is 12.345 and the tolerance is
                        // 0.0005, so a stored 12.35 (off by 0.005) is rewritten to 12.345. With
                        // real_qty zero or below, the tolerance is zero or below, so any line that
                        // reaches here with a negative quantity is rewritten.
                        decimal deci = d.sub_amt.GetValueOrDefault() - d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
                        decimal deci2 = d.real_qty.GetValueOrDefault() * 0.00005M;
                        if (Math.Abs(deci) > deci2)
                        {
                            // Rounds to four places with midpoints away from zero; valid_price
                            // 0.33335 times real_qty 1 gives 0.33335, which is stored as 0.3334.
                            d.sub_amt = decimal.Round(d.valid_price.GetValueOrDefault() * d.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                        }
                    }
                    cal_sub_amt = cal_sub_amt + d.sub_amt;
                }

                // The sum is checked against the master row as stored in the repository, not
                // against the passed master; if no stored row has this sheet number, the check is
                // skipped.
                t_zm_sheet_master u = Repository.t_zm_sheet_master.Where(t => t.sheet_no == master.sheet_no).FirstOrDefault();

                // The tolerance is 0.01: a stored 100.00 against a summed 100.005 passes, while a
                // summed 100.02 fails.
                if (u != null && Math.Abs(Convert.ToDecimal(u.sheet_amt - cal_sub_amt)) > 0.01M)
                {
                    err = "单据金额" + u.sheet_amt + "与明细列表汇总金额" + cal_sub_amt + "不相等，请尝试重新保存！";
                    return false;
                }

                // The base approval checks run only after every local check has passed.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_zm_sheet_master master, List<t_zm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Adds nothing after approval beyond the base behaviour.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }





        public override List<t_zm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {

            // The sheet number is bound as parameter @p0 rather than joined into the text.
            string sql = "select * from t_zm_sheet_detail where sheet_no=@p0 ";

            List<t_zm_sheet_detail> detail = Repository.Database.SqlQuery<t_zm_sheet_detail>(sql.ToString(), sheetNo).ToList();

            // This is an inner join on item_no, so detail rows with no matching item record are
            // dropped. Only the listed fields are copied into the new objects, and any other
            // detail fields keep their defaults.
            var adapterr = detail.Join(
                this.Repository.t_bd_item_info,
                i => i.item_no,
                e => e.item_no,
                (i, e) => new t_zm_sheet_detail
                {
                    flow_id = i.flow_id,
                    sheet_no = i.sheet_no,
                    item_no = i.item_no,
                    row_id = i.row_id,
                    large_qty = i.large_qty,
                    real_qty = i.real_qty,
                    send_qty = i.send_qty,
                    orgi_price = i.orgi_price,
                    valid_price = i.valid_price,
                    sub_amt = i.sub_amt,
                    tax = i.tax,
                    sale_price = i.sale_price,
                    memo = i.memo,
                    produce_date = i.produce_date,
                    item_barcode = i.item_barcode,
                    valid_date = i.valid_date,
                }
                ).ToList();

            return adapterr;
        }

        public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            // The trimmed sheet number serves both the blank check and the lookup.
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            //查询数据
            List<t_zm_sheet_detail> details = GetDetailBySheetNo(sheetNo.Trim());
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }
            // Rows and columns are merged into the caller's table, so rows already in dt stay and
            // count in the row check below.
            dt.Merge(details.ToDataTable());

            // Columns move in order to rising positions, so columns already placed stay put; a
            // missing column leaves its slot to whatever column sits there.
            if (dt.Columns.Contains("item_no")) dt.Columns["item_no"].SetOrdinal(0);
            if (dt.Columns.Contains("item_name")) dt.Columns["item_name"].SetOrdinal(1);
            if (dt.Columns.Contains("large_qty")) dt.Columns["large_qty"].SetOrdinal(2);
            if (dt.Columns.Contains("real_qty")) dt.Columns["real_qty"].SetOrdinal(3);
            if (dt.Columns.Contains("valid_price")) dt.Columns["valid_price"].SetOrdinal(4);
            if (dt.Columns.Contains("sub_amt")) dt.Columns["sub_amt"].SetOrdinal(5);
            if (dt.Columns.Contains("tax")) dt.Columns["tax"].SetOrdinal(6);
            if (dt.Columns.Contains("memo")) dt.Columns["memo"].SetOrdinal(7);

            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }


            if (dt != null && dt.Columns.Contains("item_no"))
            {//存在商品编码的情况下再读取该列

                DataColumn column = new DataColumn("item_supcust");

                // An existing item_supcust column is reused and its values overwritten, since
                // DataTable rejects a second column with the same name.
                if (!dt.Columns.Contains("item_supcust"))
                {
                    dt.Columns.Add(column);

                }
                else
                {
                    column = dt.Columns["item_supcust"];
                }

                // Collects each distinct, non-blank item number so the item table is queried once
                // for all rows.
                List<string> itemNos = new List<string>();
                foreach (DataRow row in dt.Rows)
                {
                    if (row["item_no"] != null && !string.IsNullOrWhiteSpace(row["item_no"].ToString())
                        && !itemNos.Contains(row["item_no"].ToString()))
                        itemNos.Add(row["item_no"].ToString());
                }

                var acc = base.Repository.t_bd_item_info
                    .Where(p => itemNos.Contains(p.item_no))
                    .Select(p => new { item_name = p.item_name, item_no = p.item_no, item_supcust = p.item_supcust })
                    .ToList();

                if (acc != null && acc.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        if (row["item_no"] != null && !string.IsNullOrWhiteSpace(row["item_no"].ToString()))
                        {
                            var q = acc.FirstOrDefault(p => p.item_no == row["item_no"].ToString());
                            // A row gets item_supcust only when the matched item has a non-blank
                            // item_name; otherwise the row's value is left as it was.
                            if (q != null && !string.IsNullOrWhiteSpace(q.item_name))
                            {
                                row["item_supcust"] = q.item_supcust;
                            }
                        }
                    }
                }
            }
            return true;
        }







        /// <summary>
        /// Item-entry filters are exactly the base filter expressions built from the query
        /// parameters.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }


    }
}
