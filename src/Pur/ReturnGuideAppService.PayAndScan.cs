/*
 * Handles purchase returns: turning imported rows into detail lines, settling a refund after
 * approval, paging a sheet's details and resolving a scanned code into a detail line.
 * RefreshImportDetailDTO reads the mapped columns, then works out large quantity, amounts, tax and
 * margin from them. PayMoneyAfterApprove creates a receipt/payment master and detail for a return
 * sheet and saves them in one transaction. In that transaction it marks them approved and adds the
 * amount to the sheet's paid_amt. GetScanDetail converts the code through ItemConvert and
 * fresh-PLU parsing, queries and validates candidates, then fills price and promotion data into a
 * DTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货模块-采购退货业务
    /// </summary>
    public partial class ReturnGuideAppService

    {

        /// <summary>
        /// 依据导入列映射关系刷新单明细
        /// </summary>
        /// <param name="d">待刷新的单明细</param>
        /// <param name="columnMaps">列映射继承</param>
        /// <param name="importData">导入数据</param>
        protected override void RefreshImportDetailDTO(ReturnGuideDetailDTO d,
            List<ImportColumnMap> columnMaps, System.Data.DataRow importData)
        {
            // Price is reset first, so a mapping without a price column leaves price, and so
            // sub_amt, at zero instead of a stale value.
            d.price = 0;
            foreach (var item in columnMaps)
            {
                switch (item.dest)
                {
                    case "send_qty":
                        // Quantities are added, not replaced: with an existing send_qty of 2 and a
                        // cell of 3 the result is 5, and several map entries for the same target
                        // are summed.
                        d.send_qty = d.send_qty.TryDec() + SIConverter.TryDec(importData[item.source]);
                        break;
                    case "real_qty":
                        d.real_qty = d.real_qty.TryDec() + SIConverter.TryDec(importData[item.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[item.source]);
                        break;
                    case "item_barcode":
                        // A barcode is kept only for stock_type "P"; every other stock type gets
                        // an empty barcode.
                        d.item_barcode = d.stock_type == "P" ?
                            SIConverter.TryStr(importData[item.source]).Trim() : String.Empty;
                        break;
                    case "produce_date":
                        d.produce_date = SIConverter.TryDateTime(importData[item.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[item.source]);
                        break;
                }
            }
            // box_conn_qty is compared as the string "0"; otherwise large_qty is real_qty over
            // spec, with a null spec treated as 1, e.g. 24 / 12 = 2.
            if (d.box_conn_qty == "0")
            {
                d.large_qty = decimal.Zero;
            }
            else
            {
                d.large_qty = d.real_qty.GetValueOrDefault() / d.spec.GetValueOrDefault(1);
            }
            d.sub_amt = d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault();
            d.sale_total = d.sale_price.GetValueOrDefault() *
                    (d.real_qty.GetValueOrDefault() + d.send_qty.GetValueOrDefault());
            // Extracts the tax contained in a tax-inclusive amount: sub_amt 113 at tax 0.13 gives
            // 113 × 0.13 / 1.13 = 13.
            d.tax_amt = d.sub_amt.GetValueOrDefault() * d.tax.GetValueOrDefault() / (1 + d.tax.GetValueOrDefault());
            var tmpSaleTotal = d.sale_total.GetValueOrDefault();
            // Margin rate on the sale total; a zero total divides by 1 instead. Example:
            // sale_price 10, real 8, send 2 gives 100; price 6 gives sub_amt 48; rate (100 − 48) /
            // 100 = 0.52.
            d.avg_rate = (tmpSaleTotal - d.sub_amt.GetValueOrDefault()) / (tmpSaleTotal == 0 ? 1 : tmpSaleTotal);
        }

        /// <summary>
        /// 审核后进行资金结算，采购退款不属于批次计算时适用
        /// </summary>
        /// <param name="sheet_no">退单单号</param>
        /// <param name="pay_type">支付方式 1全额退回 2部分退回</param>
        /// <param name="pay_way">资金方式</param>
        /// <param name="pay_money">退回金额</param>
        /// <param name="operId">操作人</param>
        /// <param name="err">异常消息</param>
        /// <param name="payMoney">自动计算的退回金额</param>
        /// <returns>成功与否</returns>
        public bool PayMoneyAfterApprove(string sheet_no, string pay_type, string pay_way, decimal pay_money,
            string operId, ref string err, out decimal payMoney)
        {
            // Every early-return and failure path reports zero.
            payMoney = 0;
            // Only a partial refund (any pay_type other than "1") needs a positive pay_money; a
            // full refund ignores it.
            if (pay_type != "1" && pay_money <= 0)
                return false;
            var returnOrder = this.Repository.t_pm_sheet_master.SingleOrDefault(t => t.sheet_no == sheet_no);
            if (returnOrder == null)
                return false;

            // The new "RP" number is taken for the return sheet's branch before any record is
            // written.
            var newSheetNo = this._sheetNoSrv.GetSheetNo("RP", returnOrder.branch_no);

            var recpayMaster = new t_fm_recpay_master()
            {
                sheet_no = newSheetNo,
                trans_no = "RP",
                supcust_no = returnOrder.supcust_no,
                settle_date = returnOrder.pay_date,
                is_bysheet = "1",
                pay_way = pay_way,
                approve_flag = "0",
                oper_id = operId,
                oper_date = DateTime.Now,
                flag_post = "0"
            };
            var recpayDetail = new t_fm_recpay_detail()
            {
                sheet_no = newSheetNo,
                voucher_no = returnOrder.sheet_no,
                discount = 1,
                chr_selected = "1",
                coin_no = "RMB"
            };
            // Full refund copies the return sheet's sheet_amt into master and detail; otherwise
            // pay_money is used for all three amounts.
            if (pay_type == "1")
            {
                recpayMaster.sheet_amt = returnOrder.sheet_amt;
                recpayDetail.sheet_amt = returnOrder.sheet_amt;
                recpayDetail.sheet_amt_native = returnOrder.sheet_amt;
            }
            else
            {
                recpayMaster.sheet_amt = pay_money;
                recpayDetail.sheet_amt = pay_money;
                recpayDetail.sheet_amt_native = pay_money;
            }
            // Both saves share one transaction, so the new records, their approval and the
            // paid_amt change commit or roll back together.
            using (var transaction = this.Repository.Database.BeginTransaction())
            {
                try
                {
                    this.Repository.Add<t_fm_recpay_master>(recpayMaster);
                    this.Repository.Add<t_fm_recpay_detail>(recpayDetail);
                    this.Repository.Save();

                    // Approval fields are set on the already saved master; the second Save
                    // persists them together with paid_amt.
                    recpayMaster.approve_flag = "1";
                    recpayMaster.confirm_man = operId;
                    recpayMaster.work_date = DateTime.Now;

                    // Null amounts count as zero: paid 50 plus a 30 refund gives 80.
                    returnOrder.paid_amt = (returnOrder.paid_amt ?? 0) + (recpayMaster.sheet_amt ?? 0);
                    this.Repository.Save();

                    transaction.Commit();

                    payMoney = recpayMaster.sheet_amt.Value;
                    return true;
                }
                catch (Exception ex)
                {
                    // On any exception nothing is kept; the message is passed back through err and
                    // payMoney stays zero.
                    transaction.Rollback();
                    err = ex.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// 获取实体单据的明细分页列表
        /// </summary>
        /// <param name="sheetNo">单据号</param>
        /// <param name="branchNo">分店号</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页尺寸</param>
        /// <param name="total">总数</param>
        /// <returns>实体单据的明细列表</returns>
        public List<ReturnGuideDetailDTO> GetDetails(string sheetNo, string branchNo,
            int? pageIndex, int? pageSize, out int total)
        {
            // A null pageIndex or pageSize skips its range check and is passed on to
            // GetInnerDetails unchanged.
            if (string.IsNullOrEmpty(sheetNo))
                throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && pageIndex.Value < 0)
                throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0)
                throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            List<ReturnGuideDetailDTO> details = new List<ReturnGuideDetailDTO>();
            // total is filled by GetInnerDetails.
            var trueDetails = GetInnerDetails(sheetNo, pageIndex, pageSize, out total);
            var dtoDetails = GetDetailDTO(trueDetails, branchNo);
            // The caller always receives a list, empty when no DTOs were produced.
            if (dtoDetails != null && dtoDetails.Any())
            {
                details.AddRange(dtoDetails);
            }
            return details;
        }


        /// <summary>
        /// 商品组合拆分转换
        /// </summary>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public string ItemConvert(string itemNo)
        {
            string result = itemNo;
            // Looks for an item with combine_sta "4" whose combsplit row lists the given code as
            // item_no, linked through comb_item_no; the first such item replaces the code,
            // otherwise the input is returned unchanged.
            var itemNos = (from i in Repository.t_bd_item_info
                           join c in Repository.t_bd_item_combsplit
                           on i.item_no equals c.comb_item_no
                           select new { i, c }).Where(h => h.i.combine_sta == "4" && h.c.item_no == itemNo).Select(h => h.i.item_no).ToList();

            if (itemNos.Any())
            {
                result = itemNos.First();
            }

            return result;
        }

        public override int GetScanDetail(string stockNo, string itemNo, decimal? count,
            Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo,
            out ReturnGuideDetailDTO detailDTO, ref string msg)
        {
            // Combination conversion runs before the fresh-code check, so the prefix test sees the
            // converted code.
            itemNo = ItemConvert(itemNo);
            detailDTO = null;

            #region 判断是否拣货

            // The fresh-code prefix comes from the "pos_plu_freshno" system setting, with the
            // given default.
            string fresh = this.sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");
            string pluno = "";
            bool isfresh = false;
            bool isWeighing = false;
            decimal cash = 0;
            decimal weight = 0;

            // A code starting with the prefix is parsed for PLU number, weighing flag, cash and
            // weight; itemNo is replaced only when the parse marks it fresh.
            if (!String.IsNullOrEmpty(fresh) && itemNo.StartsWith(fresh))
            {
                this.FreshItemParse(fresh, itemNo.Trim(), out pluno, out isfresh, out isWeighing, out cash, out weight);
                if (isfresh == true)//是生鲜
                {
                    itemNo = pluno;
                }
            }

            #endregion 判断是否拣货
            var keys = new List<string>() { itemNo };
            // A non-empty requirePlace switches to the place-aware item query.
            var requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");
            // The "discount" parameter is applied later as the multiplier num1.
            var num = Convert.ToString(dicQueryParams.ContainsKey("discount") ? dicQueryParams["discount"] : "");
            //扫描查询entityquery
            var query = string.IsNullOrEmpty(requirePlace) ?
                GetInQueryableItems(stockNo, curOperId, keys)
                : GetInQueryableItemsWithPlaces(stockNo, curOperId, keys);
            //whereQuery
            var whereQueries = CreateScanWhereExpr(dicQueryParams);
            if (whereQueries != null && whereQueries.Count > 0)
            {
                foreach (var whereQ in whereQueries)
                {
                    // Each extra expression narrows the query further, so all conditions must
                    // hold.
                    query = query.Where(whereQ);
                }
            }
            var queryResult = query.ToList();
            //验证
            List<InnerItemInfo> filteredItems;
            // A result of 0 from validation ends the scan with 0 and no DTO.
            int validateResult = ValidateItems(queryResult, itemNo, out filteredItems, ref msg);
            if (validateResult == 0)
            {
                return 0;
            }
            //找出第一个（按商品条码/商品货号排序）
            DistinctInnerItemInfo firstDII = GetFirstItem(itemNo, filteredItems, null);

            // For a weighing PLU the parsed weight replaces the caller's count.
            if (isfresh && isWeighing)//判断是否是称重PLU
            {
                count = weight;
            }


            if (firstDII != null)
            {
                //填充价格
                CompletePriceInfo(firstDII, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(firstDII); //填充促销、限定促销价格名称、类型名称
                if (!string.IsNullOrEmpty(num)) //设置倍数
                {
                    // Convert.ToDecimal throws on a non-numeric value.
                    firstDII.num1 = Convert.ToDecimal(num);
                }

                detailDTO = Convert2TDetailDTO(firstDII);
                // real_qty takes the count, which is the parsed weight for weighing PLUs.
                detailDTO.real_qty = count;

                // Fresh handling receives the parsed cash and flags after the quantity is set.
                FreshDeatil(detailDTO, isfresh, cash, isWeighing);
                //附加其它信息
                RefreshScanDetailDTO(detailDTO);

                // 1 means detailDTO is filled; both 0 paths leave it null.
                return 1;
            }
            // The message shows the code after combination and PLU conversion, not the raw scan.
            msg = "商品【" + itemNo + "】不存在！";
            return 0;
        }

    }
}
