/*
 * Approves, exports and totals purchase return sheets, whose export file name gets a
 * purchase-return prefix. Before approval, lines whose real and sent quantities are both zero are
 * dropped and the sheet is re-saved. Line amounts are then rechecked against price times quantity,
 * and their sum is compared with the master amount stored in the database. Detail reads join each
 * line to its item name. The export then reorders columns and fills in `item_supcust` from the
 * item table. A footer builder sums the detail quantities and amounts into one total row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.Entity;
using System.Data;
using EVMETOR.ESHOP5.Domain.Core;
using System.Web;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain;
using System.Net.Http;
using System.Net.Http.Headers;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService
    {
        /// <summary>
        /// Returns false with `err` set when any check fails, and calls the base hook only after
        /// every check passes. Any exception is turned into `err` holding the exception message.
        /// </summary>
        protected override bool BeforeApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                //剔除数量为0的需求 
                var delList = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                if (delList != null && delList.Count > 0)
                {
                    foreach (var item in delList)
                    {
                        details.Remove(item);
                    }
                    // If every line was removed there is nothing left to approve, so approval
                    // stops.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    //根据最新保存的数据，重新保存单据，避免客户端传过来的汇总金额不正确
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, delList, ref err))
                    {
                        return false;
                    }
                    if (!SaveUpdate(master, details, null, delList, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                //最新保存后重新检查单据金额是否正确
                decimal? sumSubAmt = 0;
                foreach (var item in details)
                {
                    //单据生成时价格是取整的 审核审核时重新校验金额是否一致
                    if (item.valid_price > 0)
                    {
                        // `diff` is how far the stored line amount is from price times quantity.
                        // Lines with no positive `valid_price` skip this check and are summed as
                        // stored.
                        decimal diff = item.sub_amt.GetValueOrDefault() - item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();

                        // The tolerance grows with quantity, at 0.00005 per unit. With a quantity
                        // of 10 it is 0.0005.
                        decimal calMin = item.real_qty.GetValueOrDefault() * 0.00005M;
                        if (Math.Abs(diff) > calMin)
                        {

                            // Recomputes the line amount when it drifts beyond tolerance. Example:
                            // valid_price 1.2345 and real_qty 3 give 3.7035. A stored 3.70 differs
                            // by 0.0035, which is more than the 0.00015 tolerance, so sub_amt
                            // becomes 3.7035.
                            item.sub_amt = decimal.Round(item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);
                        }
                    }

                    // Corrected amounts change only the in-memory lines passed on to the base
                    // hook. This method does not save them.
                    sumSubAmt = sumSubAmt + item.sub_amt;
                }
                //为后面CHECK  sheet_no

                var masterInDB = Repository.t_pm_sheet_master.Where(t => t.sheet_no == master.sheet_no).FirstOrDefault();


                // The tolerance is one cent. A stored 100.00 against a sum of 100.0035 passes,
                // while 100.02 fails.
                if (masterInDB != null && Math.Abs((masterInDB.sheet_amt - sumSubAmt).Value) > 0.01M)
                {
                    err = "单据金额" + masterInDB.sheet_amt + "与明细列表汇总金额" + sumSubAmt + "不相等，请尝试重新保存！";
                    return false;
                }
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }


        /// <summary>
        /// Approval follow-up is left to the base implementation unchanged.
        /// </summary>
        protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 还要查商品名称
        /// </summary>
        public override List<t_pm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // The details are read with a parameterized query, with the sheet number passed as
            // `@p0`.
            string strSql = "select * from t_pm_sheet_detail  where sheet_no=@p0 ";
            List<t_pm_sheet_detail> list = Repository.Database.SqlQuery<t_pm_sheet_detail>(strSql.ToString(), sheetNo).ToList();
            List<string> itemNos = list.Select(c => c.item_no).ToList();
            string strItemNos = "";
            List<object> itemParams = new List<object>();
            foreach (var itemNo in itemNos)
            {
                // This builds positional placeholders that match the order of `itemParams`. Two
                // items give `@p0,@p1`, bound to the two trimmed item numbers.
                strItemNos = strItemNos + "@p" + itemParams.Count + ",";
                itemParams.Add(itemNo.ToString().Trim());
            }
            strItemNos = strItemNos.TrimEnd(',');
            // A sheet with no lines returns an empty list before an `IN ()` query with no values
            // is built.
            if (itemParams.Count == 0)
            {
                return new List<t_pm_sheet_detail>();
            }
            string itemSql = $"select item_no ,item_name from t_bd_item_info  where item_no in ({strItemNos}) ";
            List<ROItemAddDTO> item = Repository.Database.SqlQuery<ROItemAddDTO>(itemSql.ToString(), itemParams.ToArray()).ToList();
            // This is an inner join, so a detail whose `item_no` has no row in the item query is
            // left out of the result. Each output line copies the detail fields and adds
            // `item_name`.
            List<t_pm_sheet_detail> newlist = list.Join(item, i => i.item_no, e => e.item_no, (i, e) => new t_pm_sheet_detail()
            {
                flow_id = i.flow_id,
                sheet_no = i.sheet_no,
                item_no = i.item_no,
                row_id = i.row_id,
                order_qty = i.order_qty,
                large_qty = i.large_qty,
                real_qty = i.real_qty,
                send_qty = i.send_qty,
                orgi_price = i.orgi_price,
                valid_price = i.valid_price,
                sub_amt = i.sub_amt,
                tax = i.tax,
                sale_price = i.sale_price,
                come_num = i.come_num,
                memo = i.memo,
                produce_date = i.produce_date,
                item_barcode = i.item_barcode,
                valid_date = i.valid_date,
                item_name = e.item_name
            }).ToList();
            return newlist;
        }

        /// <summary>
        /// Fills the caller's table with the sheet's detail lines for export. It returns false with
        /// `error` set when the sheet number is blank or no lines are found.
        /// </summary>
        public override bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }
            List<t_pm_sheet_detail> details = GetDetailBySheetNo(sheetNo.Trim());
            if (details.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            // Merge adds the converted detail columns and rows into `dt`, which the caller owns.
            dt.Merge(details.ToDataTable());
            // The export column order becomes `item_no`, `item_name`, `large_qty`, `real_qty`,
            // `valid_price`, `sub_amt`, `tax`, `memo`. Any other columns follow after these.
            dt.Columns["item_no"].SetOrdinal(0);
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
            {
                // An existing `item_supcust` column is reused, so calling this on a table that
                // already has it does not add a duplicate.
                DataColumn itemSupcust = new DataColumn("item_supcust");
                if (!dt.Columns.Contains("item_supcust"))
                {
                    dt.Columns.Add(itemSupcust);
                }
                else
                {
                    itemSupcust = dt.Columns["item_supcust"];
                }
                List<string> itemNos = new List<string>();

                foreach (DataRow row in dt.Rows)
                {
                    // This collects each distinct, non-blank item number so that one database
                    // query covers all rows.
                    if (row["item_no"] != null &&
                        !string.IsNullOrWhiteSpace(row["item_no"].ToString()) && !itemNos.Contains(row["item_no"].ToString())) itemNos.Add(row["item_no"].ToString());
                }
                // Only name, number and `item_supcust` are read from the item table for the
                // collected numbers.
                var list = Repository.t_bd_item_info.Where(p => itemNos.Contains(p.item_no))
                    .Select(p => new
                    {
                        p.item_name,
                        p.item_no,
                        p.item_supcust
                    }).ToList();

                if (list != null && list.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        if (row["item_no"] != null && !string.IsNullOrWhiteSpace(row["item_no"].ToString()))
                        {
                            var item = list.FirstOrDefault(p => p.item_no == row["item_no"].ToString());
                            // The supplier value is written only when the matching item has a
                            // non-blank name. Otherwise the cell keeps its previous value.
                            if (item != null && !string.IsNullOrWhiteSpace(item.item_name))
                            {
                                row["item_supcust"] = item.item_supcust;
                            }
                        }
                    }
                }
            }
            return true;
        }


        #region 重写修改名导出表格名称

        /// <summary>
        /// The base file name is kept and the purchase-return prefix is put in front of it.
        /// </summary>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string result = base.GenerateItemDetailsExportFileName(sheetNo);
            result = "采购退货" + result;
            return result;
        }
        #endregion
        /// <summary>
        /// Always returns exactly one footer row, with the total label stored in `item_no`.
        /// </summary>
        public override List<RODetailDTO> GetFooterDTO(List<RODetailDTO> details)
        {
            List<RODetailDTO> footers = new List<RODetailDTO>();

            if (details != null && details.Count > 0)
            {
                decimal largeQty = 0;
                decimal realQty = 0;
                decimal sendQty = 0;
                decimal subAmt = 0;
                decimal saleTotal = 0;
                decimal taxAmt = 0;
                decimal notTaxAmt = 0;
                decimal sendAmt = 0;
                foreach (RODetailDTO detail in details)
                {
                    // Null values count as zero in each of the eight sums.
                    largeQty += detail.large_qty.GetValueOrDefault(0);
                    realQty += detail.real_qty.GetValueOrDefault(0);
                    sendQty += detail.send_qty.GetValueOrDefault(0);
                    subAmt += detail.sub_amt.GetValueOrDefault(0);
                    saleTotal += detail.sale_total.GetValueOrDefault(0);
                    taxAmt += detail.tax_amt.GetValueOrDefault(0);
                    notTaxAmt += detail.not_tax_amt.GetValueOrDefault(0);
                    sendAmt += detail.send_amt.GetValueOrDefault(0);
                }
                var footerRow = new RODetailDTO();


                footerRow.item_no = "合计";
                footerRow.large_qty = largeQty;
                footerRow.real_qty = realQty;
                footerRow.send_qty = sendQty;
                footerRow.sub_amt = subAmt;
                footerRow.sale_total = saleTotal;
                footerRow.tax_amt = taxAmt;
                footerRow.not_tax_amt = notTaxAmt;
                footerRow.send_amt = sendAmt;

                footers.Add(footerRow);
            }

            // For null or empty details, a label-only row is returned, so the grid still shows a
            // footer.
            if (footers.Count == 0)
            {
                var footerRow = new RODetailDTO();
                footerRow.item_no = "合计";
                footers.Add(footerRow);
            }
            return footers;

        }

        /// <summary>
        /// Item entry reuses the base where-expressions built from the query parameters, without
        /// extra filters.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
    }
}
