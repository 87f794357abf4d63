using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    ///  鲜奶订奶单应用层服务操作类
    /// </summary>
    public partial class MMAppService : BaseBusinessAppService<MMMasterDTO, MMDetailDTO, MMOrderDTO, MMItemDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        private MMValidator _mmValidator = new MMValidator();
        /// <summary>
        /// _ssSetSrv backs every settings property further down (PromptPriceBelowCost, SOBySS,
        /// PayAfterApprove, SSValidDay, AutoCalcPrice, SODisplayPresale). Each property asks this
        /// service again on every get, and this class caches none of the values.
        /// </summary>
        private ISSSetting _ssSetSrv;
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSetSrv;
        private IPOSetting _poSetSrv;
        private IOperGrantService _grantSrv;

        /// <summary>
        ///  鲜奶订奶单应用层服务类防止
        /// </summary>
        public MMAppService()
            : base(new MMValidator())
        {
            // The constructor creates each collaborator directly, so every MMAppService instance
            // owns its own settings, sheet-number, system-setting, purchase-setting and grant
            // service objects.
            _ssSetSrv = new SSSetting();
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
            _poSetSrv = new POSetting();
            _grantSrv = new OperGrantService();
        }

        #region 重写父类虚方法

        /// <summary>
        /// 重写父类虚方法
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo)
        {
            // Recomputes every line amount as price times quantity before the base save runs, with
            // a missing price or quantity counted as zero, so any sub_amt the client sent is
            // discarded. For example, valid_price 3.5 and real_qty 4 give 14, and a null price
            // with real_qty 4 gives 0.
            foreach (var item in details)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            // The base call comes after the loop so the base save logic sees the recomputed
            // sub_amt values rather than the client's.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        protected override void BeforeUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null change lists are replaced with empty ones so the loops below cannot throw. The
            // base method then receives these empty lists instead of null.
            if (addedDetails == null)
            {
                addedDetails = new List<t_wm_sheet_detail>();
            }

            if (updatedDetails == null)
            {
                updatedDetails = new List<t_wm_sheet_detail>();
            }

            // All three lists are recomputed because a row may arrive in any of them. The
            // recomputation gives the same result however often it runs, so a row that appears in
            // more than one list is harmless. Deleted rows are left untouched because they are not
            // saved.
            foreach (t_wm_sheet_detail detail in details)
            {
                var item = detail;
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }

            foreach (t_wm_sheet_detail detail in addedDetails)
            {
                var item = detail;
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }

            foreach (t_wm_sheet_detail detail in updatedDetails)
            {
                var item = detail;
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }

            // The base receives the possibly replaced empty lists built at the top of this method,
            // not the caller's nulls.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// 创建商品录入页面条件表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item entry, the select panel, handheld scanning and data import all delegate to
            // CreateBaseWhereExpr, so a change to that filter affects all four screens at once.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 填充单价信息
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // A direct cast is used here, so a missing supplyNo key throws and a non-string value
            // fails the cast. The list overload of CompletePriceInfo instead falls back to an
            // empty string.
            string supplyNo = (string)queryParams["supplyNo"];
            // Each of the three lookups is made for this single item. The "2" argument is passed
            // to getItemPriceBase in the same form as in the other price lookups of this class.
            var validPrice = GetBasePrice(stockNo, supplyNo, new List<string>() { item.item_no });
            var salePrice = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");
            var avgCost = GetAvgCost(new List<string>() { item.item_no }, stockNo);

            // Only the first entry of each result is used. When a lookup returns nothing, the
            // matching field on the item keeps its previous value instead of being cleared.
            if (validPrice.Any())
            {
                item.base_price = validPrice.First().price;
            }
            if (salePrice.Any())
            {
                item.sale_price = salePrice.First().price;
            }
            if (avgCost.Any())
            {
                item.avg_cost = avgCost.First().price;
            }
        }

        /// <summary>
        /// 创建选择面板页面的条件表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            //创建查询条件
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 填充单价信息
        /// </summary>
        public override void CompletePriceInfo(List<MMDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // The batch overload makes one lookup per price source for all items together, then
            // matches the results back to each row by item_no.
            var itemNos = items.Select(p => p.item_no).ToList();
            // A missing supplyNo key yields an empty supplier number instead of an exception.
            var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "");
            var priceLst = GetBasePrice(stockNo, supplyNo, itemNos);
            var costPriceLst = GetAvgCost(itemNos, stockNo);
            var salePriceLst = getItemPriceBase(itemNos, stockNo, "2");

            // First(...) throws InvalidOperationException if any lookup has no entry for a row's
            // item_no, unlike the single-item overload, which leaves fields unset. orgi_price is
            // copied from valid_price before the amounts are computed. The nullable
            // multiplications make an amount null when either operand is null. Example: real_qty
            // 2, valid_price 5, sale price 6 and cost 4 give orgi_amt 10, sale_amt 12 and cost_amt
            // 8.
            items.ForEach(p =>
            {
                p.base_price = priceLst.First(s => s.item_no == p.item_no).price;
                p.orgi_price = p.valid_price;
                p.orgi_amt = p.real_qty * p.orgi_price;
                p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
                p.sale_amt = p.real_qty * p.sale_price;
                p.cost_price = costPriceLst.First(s => s.item_no == p.item_no).price;
                p.cost_amt = p.real_qty * p.cost_price;
            });
        }

        /// <summary>
        /// 创建扫描手持机页面的条件表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            //创建查询条件
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 刷新明细行的数据
        /// </summary>
        /// <param name="d"></param>
        /// <param name="bFreshItem"></param>
        /// <param name="decFreshAmt"></param>
        /// <param name="bFreshWgt"></param>
        protected override void FreshDeatil(MMDetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // Both branches below overwrite this first null-as-zero value. The else branch uses
            // lifted multiplication, so a null price or quantity ends up as a null sub_amt there.
            d.sub_amt = (d.valid_price ?? 0m) * (d.real_qty ?? 0m);

            // The fixed-amount path runs only when bFreshItem is set and the amount is positive; a
            // zero, negative or null amount falls to the else branch. With bFreshWgt, price is
            // derived from amount and quantity: amount 12 and qty 4 give price 3. Otherwise
            // quantity is derived from amount and price: amount 12 and price 3 give qty 4. A zero
            // divisor yields 0, and a null divisor yields null, because null == 0 is false.
            if (bFreshItem && (decFreshAmt ?? 0m) > 0)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    d.valid_price = d.real_qty == 0 ? 0m : d.sub_amt / d.real_qty;
                }
                else
                {
                    d.real_qty = d.valid_price == 0 ? 0m : d.sub_amt / d.valid_price;
                }
            }
            else
            {
                d.sub_amt = d.real_qty * d.valid_price;
            }
        }

        /// <summary>
        /// 刷新合并的商品行的数据
        /// </summary>
        /// <param name="d"></param>
        /// <param name="bFreshItem"></param>
        /// <param name="decFreshAmt"></param>
        /// <param name="bFreshWgt"></param>
        protected override void FreshItem(MMItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            // Applies the same rules as FreshDeatil, but to merged item rows. Both methods need
            // the same edits to keep detail rows and merged rows consistent.
            d.sub_amt = (d.valid_price ?? 0m) * (d.real_qty ?? 0m);

            if (bFreshItem && (decFreshAmt ?? 0m) > 0)
            {
                d.sub_amt = decFreshAmt;
                if (bFreshWgt)
                {
                    d.valid_price = d.real_qty == 0 ? 0m : d.sub_amt / d.real_qty;
                }
                else
                {
                    d.real_qty = d.valid_price == 0 ? 0m : d.sub_amt / d.valid_price;
                }
            }
            else
            {
                d.sub_amt = d.real_qty * d.valid_price;
            }
        }

        /// <summary>
        /// 创建导入数据的条件表达式
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            //创建查询条件
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 根据单据编号获取该单据主表数据
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override List<MMMasterDTO> GetMasterDTOBySheetNo(string sheetNo)
        {
            // Wraps the single sheet number in a list for GetMasters, so the result is a list that
            // may hold zero entries when no master matches.
            var m1 = GetMasters(new List<string>() { sheetNo });
            return m1;
        }


        /// <summary>
        /// 表体合计
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<MMDetailDTO> GetFooterDTO(List<MMDetailDTO> details)
        {
            // Always returns exactly one footer row, labelled through CardId. Null values count as
            // zero. cost_price is summed like the amounts, so the footer shows a sum of unit costs
            // rather than an average. For example, rows with real_qty 2 and 3 and sub_amt 10 and
            // null give a footer real_qty of 5 and sub_amt of 10.
            List<MMDetailDTO> resultList = new List<MMDetailDTO>();
            decimal total_large_qty = 0m;
            decimal total_real_qty = 0m;
            decimal total_send_qty = 0m;
            decimal total_total_qty = 0m;
            decimal total_stock_qty = 0m;
            decimal total_sub_amt = 0m;
            decimal total_sale_amt = 0m;
            decimal total_tax_amt = 0m;
            decimal total_orgi_amt = 0m;
            decimal total_send_amt = 0m;
            decimal total_untaxed_income = 0m;
            decimal total_cost_price = 0m;
            decimal total_cost_amt = 0m;

            // For a null or empty list this block is skipped. The fallback further down then adds
            // a footer that has only the label and leaves every total at its default value instead
            // of zero.
            if (details != null && details.Count > 0)
            {
                foreach (MMDetailDTO item in details)
                {
                    total_large_qty += item.large_qty ?? 0m;
                    total_real_qty += item.real_qty ?? 0m;
                    total_send_qty += item.send_qty ?? 0m;
                    total_total_qty += item.total_qty ?? 0m;
                    total_stock_qty += item.stock_qty ?? 0m;
                    total_sub_amt += item.sub_amt ?? 0m;
                    total_sale_amt += item.sale_amt ?? 0m;
                    total_tax_amt += item.tax_amt ?? 0m;
                    total_orgi_amt += item.orgi_amt ?? 0m;
                    total_send_amt += item.send_amt ?? 0m;
                    total_untaxed_income += item.untaxed_income ?? 0m;
                    total_cost_price += item.cost_price ?? 0m;
                    total_cost_amt += item.cost_amt ?? 0m;
                }

                MMDetailDTO footerDTO = new MMDetailDTO();
                // The label goes into the CardId column, so the grid shows it in the member card
                // column.
                footerDTO.CardId = "合计";
                footerDTO.large_qty = total_large_qty;
                footerDTO.real_qty = total_real_qty;
                footerDTO.send_qty = total_send_qty;
                footerDTO.total_qty = total_total_qty;
                footerDTO.stock_qty = total_stock_qty;
                footerDTO.sub_amt = total_sub_amt;
                footerDTO.sale_amt = total_sale_amt;
                footerDTO.tax_amt = total_tax_amt;
                footerDTO.orgi_amt = total_orgi_amt;
                footerDTO.send_amt = total_send_amt;
                footerDTO.untaxed_income = total_untaxed_income;
                footerDTO.cost_price = total_cost_price;
                footerDTO.cost_amt = total_cost_amt;
                resultList.Add(footerDTO);
            }

            if (resultList.Count == 0)
            {
                MMDetailDTO footerDTO = new MMDetailDTO();
                footerDTO.CardId = "合计";
                resultList.Add(footerDTO);
            }

            return resultList;
        }


        /// <summary>
        ///  处理新增保存后订奶单主表的返回结果
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealNewReturnMasterDTO(MMMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies server-assigned values back into the returned DTO: the sheet number, the
            // time_stamp and the amounts computed during save. The client must hold this
            // time_stamp, because CreateUpdateMaster and CreateStopMaster send dto.time_stamp back
            // with the next update or stop.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 生成订奶送货扩展表
        /// </summary>
        /// <param name="detDtos"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public List<t_wm_sheet_detail_extension> CreateExtensionDetail(List<MMDetailDTO> detDtos, List<t_wm_sheet_detail> details)
        {
            // Null input on either side produces an empty list. Each DTO then takes the flow_id of
            // the saved detail with the same row_id, using the first match. A DTO without a match
            // keeps its own flow_id and still gets an extension row.
            if (detDtos == null || details == null)
                return new List<t_wm_sheet_detail_extension>();

            detDtos.ForEach(u =>
            {
                var d = details.FirstOrDefault(n => n.row_id == u.row_id);
                if (d == null)
                    return;
                u.flow_id = d.flow_id;
            });

            // Builds one extension row per DTO, carrying the member card, name, address, delivery
            // time, area and plan, and keyed by the flow_id taken from the saved detail.
            // BindDetailDtos later joins details back to these rows on flow_id.
            var list = detDtos.Select(u => new t_wm_sheet_detail_extension
            {
                flow_id = u.flow_id,
                vip_card_id = u.CardId,
                vip_name = u.VipName,
                vip_address = u.VipAddress,
                delivery_time_name = u.DeliveryTimeName,
                delivery_time = u.DeliveryTime,
                area_id = u.AreaId,
                area_name = u.AreaName,
                plan_id = u.plan_id
            }).ToList();

            return list;
        }

        /// <summary>
        /// 处理修改保存后订奶单主表的返回结果
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealUpdateReturnMasterDTO(MMMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The master carries only the modifier's id, so the modifier's name is taken from the
            // operName argument.
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
        }

        /// <summary>
        /// 根据订奶单主表DTO创建订奶单主表
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_wm_sheet_master CreateUpdateMaster(MMMasterDTO dto, string operId, string branchNo)
        {
            // Builds the update master from the client DTO. modified_date comes from the server
            // clock, and approve_flag is reset to NotApproved on every update. The delivery area
            // id is stored in the master's other field, and pay_way, order_man and the remaining
            // listed fields are copied as they are.
            return new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                memo = dto.memo,
                valid_date = dto.valid_date,
                pay_date = dto.pay_date,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                approve_flag = ApproveFlag.NotApproved,
                pay_way = dto.pay_way,
                other1 = dto.other1,
                order_man = dto.order_man,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                other = dto.deliveryAreaId
            };
        }



        /// <summary>
        /// 根据订奶单主表DTO创建作废的订奶单主表
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_wm_sheet_master CreateStopMaster(MMMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master. Otherwise the stop master carries only the key,
            // time_stamp, modifier and OrderStatus.Stop.
            if (dto == null)
                return null;

            return new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                time_stamp = dto.time_stamp,
                modified_id = operId,
                modified_date = DateTime.Now,
                order_status = OrderStatus.Stop
            };
        }

        /// <summary>
        /// 处理作废保存后订奶单主表的返回值
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealStopReturnMasterDTO(MMMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // isStop is set to true here regardless of master contents, and the modifier id and
            // name come from the arguments.
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 根据点菜信息更新价格信息
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The purchase price is looked up for the branchNo taken from the query parameters,
            // while the sale price uses loginBranchNo. A missing key becomes an empty string, and
            // an empty lookup result leaves the price unchanged.
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "");
            var lst = GetValidPrice(branchNo, supplyNo, new List<string> { obj.item_no });
            var sellList = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");

            if (lst.Any())
            {
                obj.price = lst.First().price;
            }

            if (sellList.Any())
            {
                obj.sale_price = sellList.First().price;
            }
        }

        /// <summary>
        /// 更新库存信息
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // The local named supplyNo holds the branchNo query value, or an empty string when
            // that key is absent. That value is the location passed to the stock lookup.
            var supplyNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "");
            obj.stock_qty = getBranchStockQty(obj.item_no, supplyNo);
        }


        /// <summary>
        ///	创建订奶单明细表
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_wm_sheet_detail CreateDetail(string sheetNo, MMDetailDTO dto)
        {
            // New rows always start with order_qty and come_num at 0. The sub_amt copied here is
            // replaced by price times quantity whenever these rows pass through BeforeNewSave or
            // BeforeUpdateSave.
            return new t_wm_sheet_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                order_qty = 0,
                come_num = 0,
                memo = dto.memo,
                real_qty = dto.real_qty,
                send_qty = dto.send_qty,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_price = dto.valid_price,
                sale_price = dto.sale_price,
                orgi_price = dto.orgi_price,
                num1 = dto.num1,
                item_barcode = dto.item_barcode,
                produce_date = dto.produce_date,
                valid_date = dto.valid_date,
                cost_price = dto.cost_price,
                package_ratio = dto.package_ratio
            };
        }

        #endregion 重写父类虚方法

        #region 为action页面方法提供支持

        /// <summary>
        /// 获取基价单价
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemNos"></param>
        /// <returns></returns>
        public List<Domain.Common.Contract.PriceDTO> GetValidBasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The cast throws when supplyNo is missing. branchNo is passed as the location
            // argument to GetBasePrice, in the position where CompletePriceInfo passes stockNo.
            string supplyNo = (string)queryParams["supplyNo"];
            var resList = base.GetBasePrice(branchNo, supplyNo, itemNos);
            return resList;
        }

        /// <summary>
        /// 低于成本价提示
        /// </summary>
        public bool PromptPriceBelowCost
        {
            get
            {
                // Each read goes through the settings service, so a change to the setting shows up
                // on the next access to this property.
                return _ssSetSrv.PromptPriceBelowCost();
            }
        }

        /// <summary>
        /// 获取门店收银设定-订奶bool型结果
        /// </summary>
        public bool SOBySS
        {
            get
            {
                return _ssSetSrv.SOBySS();
            }
        }

        /// <summary>
        /// 订奶单审核后才可付款
        /// </summary>
        public bool PayAfterApprove
        {
            get
            {
                return _ssSetSrv.PayAfterApprove();
            }
        }


        /// <summary>
        /// 订奶单货约定送货日期
        /// </summary>
        public int SSValidDay
        {
            get
            {
                // Returns the number of days from the settings service, read fresh on every
                // access.
                return _ssSetSrv.SSValidDay();
            }
        }

        /// <summary>
        /// 订奶自动计算价格
        /// </summary>
        public bool AutoCalcPrice
        {
            get
            {
                return _ssSetSrv.AutoCalcPrice();
            }
        }

        /// <summary>
        /// 订奶是否显示预售价
        /// </summary>
        public bool SODisplayPresale
        {
            get
            {
                return _ssSetSrv.SODisplayPresale();
            }
        }
        #endregion

        #region 取得订奶单明细

        /// <summary>
        /// 拼接会员订单明细表和订奶扩展表数据为订奶表数据
        /// </summary>
        /// <param name="details">会员录单明细数据</param>
        /// <param name="extensionDetails">订奶扩展表数据</param>
        /// <param name="warehouseNo">库存</param>
        /// <returns>订奶表数据</returns>
        private List<MMDetailDTO> BindDetailDtos(IQueryable<t_wm_sheet_detail> details, IQueryable<t_wm_sheet_detail_extension> extensionDetails, string warehouseNo)
        {
            // Turns saved detail rows plus their extension rows into display DTOs, then fills item
            // info and stock for each row.
            List<MMDetailDTO> result = new List<MMDetailDTO>();

            // Both queries run once here. The per-row matching that follows works on in-memory
            // lists and makes a linear scan of the extension list for each detail.
            var detailList = details.ToList();
            var extensionDetailList = extensionDetails.ToList();

            detailList.ForEach(u =>
            {
                // A detail row with no extension row of the same flow_id is dropped from the
                // result entirely. When several extension rows share a flow_id, the first one is
                // used. A null plan_id becomes 0 in the DTO.
                var extensionDetail = extensionDetailList.FirstOrDefault(n => n.flow_id == u.flow_id);
                if (extensionDetail == null)
                    return;

                result.Add(new MMDetailDTO
                {
                    DeliveryTime = extensionDetail.delivery_time,
                    DeliveryTimeName = extensionDetail.delivery_time_name,

                    plan_id = extensionDetail.plan_id.GetValueOrDefault(),
                    CardId = extensionDetail.vip_card_id,
                    VipName = extensionDetail.vip_name,
                    VipAddress = extensionDetail.vip_address,
                    AreaId = extensionDetail.area_id,
                    AreaName = extensionDetail.area_name,

                    valid_date = u.valid_date,
                    valid_price = u.valid_price,
                    sale_price = u.sale_price,
                    send_qty = u.send_qty,
                    cost_price = u.cost_price,
                    num1 = u.num1,
                    orgi_price = u.orgi_price,
                    produce_date = u.produce_date,
                    item_barcode = u.item_barcode,
                    package_ratio = (int?)u.package_ratio,

                    item_no = u.item_no,
                    tax = u.tax,
                    large_qty = u.large_qty,
                    real_qty = u.real_qty,
                    sub_amt = u.sub_amt,
                    memo = u.memo,
                    flow_id = u.flow_id,
                    row_id = u.row_id
                });
            });


            //获取配送时间点集合
            CompleteItemInfo(ref result);

            //填充库存
            CompleteItemStock(ref result, warehouseNo);

            //返回
            return result;
        }


        /// <summary>
        /// 获取配送时间信息
        /// </summary>
        /// <param name="DetailDtos">配送时间点集合</param>
        /// <param name="deliveryTimes">鲜奶套餐订奶配送时间信息数据</param>
        public void CompleteDeliveryTimeInfo(ref List<MMDetailDTO> DetailDtos, List<t_rm_vip_delivery_time> deliveryTimes)
        {
            // A left join on plan_id, so rows without a delivery-time record are kept; for those,
            // the row keeps the delivery time it already had. A plan_id that matches several
            // records yields one row per match. The list is rebuilt, which is why it is passed by ref.
            DetailDtos = (from dto in DetailDtos
                          join deliveryTimeinto in deliveryTimes on dto.plan_id equals deliveryTimeinto.plan_id into a
                          from deliveryTimeFrom in a.DefaultIfEmpty()
                          select new MMDetailDTO
                          {
                              // On a match, DeliveryTimeName is rebuilt from the enum description
                              // of delivery_time; otherwise the row keeps its old time and name.
                              // Every other field is copied by name, so a new MMDetailDTO property
                              // must be added to this list or it resets to its default here.
                              DeliveryTime = deliveryTimeFrom == null ? dto.DeliveryTime : deliveryTimeFrom.delivery_time,
                              DeliveryTimeName = deliveryTimeFrom == null ? dto.DeliveryTimeName : deliveryTimeFrom.delivery_time.GetEnumDescription(),
                              plan_id = dto.plan_id,
                              CardId = dto.CardId,
                              VipName = dto.VipName,
                              VipAddress = dto.VipAddress,
                              AreaId = dto.AreaId,
                              AreaName = dto.AreaName,
                              valid_date = dto.valid_date,
                              valid_price = dto.valid_price,
                              sale_price = dto.sale_price,
                              sale_amt = dto.sale_amt,
                              send_qty = dto.send_qty,
                              cost_price = dto.cost_price,
                              cost_amt = dto.cost_amt,
                              send_amt = dto.send_amt,
                              stock_type = dto.stock_type,
                              not_sale_days = dto.not_sale_days,
                              num1 = dto.num1,
                              total_qty = dto.total_qty,
                              orgi_price = dto.orgi_price,
                              orgi_amt = dto.orgi_amt,
                              orgi_large_qty = dto.orgi_large_qty,
                              orgi_real_qty = dto.orgi_real_qty,
                              orgi_send_qty = dto.orgi_send_qty,
                              item_clsno = dto.item_clsno,
                              item_clsname = dto.item_clsname,
                              item_brand = dto.item_brand,
                              item_brandname = dto.item_brandname,
                              main_supcust = dto.main_supcust,
                              product_area = dto.product_area,
                              produce_date = dto.produce_date,
                              item_barcode = dto.item_barcode,
                              stock_qty = dto.stock_qty,
                              base_price = dto.base_price,
                              valid_days = dto.valid_days,
                              place_no = dto.place_no,
                              place_name = dto.place_name,
                              package_ratio = dto.package_ratio,
                              untaxed_income = dto.untaxed_income,
                              item_no = dto.item_no,
                              item_subno = dto.item_subno,
                              item_rem = dto.item_rem,
                              item_supcust = dto.item_supcust,
                              item_name = dto.item_name,
                              item_size = dto.item_size,
                              unit_no = dto.unit_no,
                              item_price = dto.item_price,
                              spec = dto.spec,
                              tax = dto.tax,
                              pro_code1 = dto.pro_code1,
                              pro_code2 = dto.pro_code2,
                              pro_code3 = dto.pro_code3,
                              pro_code4 = dto.pro_code4,
                              pro_code5 = dto.pro_code5,
                              pro_code6 = dto.pro_code6,
                              large_qty = dto.large_qty,
                              real_qty = dto.real_qty,
                              price = dto.price,
                              sub_amt = dto.sub_amt,
                              tax_amt = dto.tax_amt,
                              memo = dto.memo,
                              combine_sta = dto.combine_sta,
                              flow_id = dto.flow_id,
                              row_id = dto.row_id
                          }).ToList();
        }

        /// <summary>
        /// 填充库存
        /// </summary>
        /// <param name="DetailDtos"></param>
        /// <param name="warehouseNo"></param>
        public void CompleteItemStock(ref List<MMDetailDTO> DetailDtos, string warehouseNo)
        {
            // Rows are updated in place with one stock lookup per row, so n rows cost n calls, and
            // a repeated item_no is looked up again each time.
            DetailDtos.ForEach(d =>
            {
                //填充库存
                d.stock_qty = getBranchStockQty(d.item_no, warehouseNo);
            });
        }

        #endregion 取得订奶单明细
    }
}
