/*
 * Handles approval of the wholesale sales sheet. Before approval it removes zero-quantity detail
 * rows, stamps each remaining row with an average cost and keeps a copy of it in an origin table.
 * It then saves the sheet, runs component combination and, if system settings enable them,
 * automatic processing and a check-sheet comparison, then runs the base approval. After approval
 * it copies approval fields into the client DTO and lists the master columns that approval
 * touches. It also answers sheet-number and voucher-detail queries used for importing.
 */
namespace EVMETOR.ESHOP5.Application.Wsm
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Application.GARRITIX;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Common.Contract;
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Transactions;

    public partial class SOAppService
    {
        /// <summary>
        /// 处理返回给客户端的单据主表DTO
        /// </summary>
        /// <param name="mstDTO">审核完成后的单据主表DTO</param>
        /// <param name="master">单据主表实体</param>
        protected override void DealApproveReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId,
                                                             string operName, string branchNo, string branchName)
        {
            // Values come from the master entity after approval, while the confirmer comes from
            // the operator arguments; branchNo and branchName are not used here.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
            mstDTO.sheet_amt = master.sheet_amt;
        }

        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterApproveProperties()
        {
            // Returns three member expressions, boxed to object, naming the master columns that
            // approval sets: approve_flag, confirm_man and work_date.
            var properties = new List<Expression<Func<t_wm_sheet_master, object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.work_date);
            return properties;
        }

        protected override bool BeforeApprove(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Only rows where both real_qty and send_qty are 0 are taken out, and they are
                // removed from the caller's own list, so the caller sees the shortened list too.
                var detailsArr = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                if (null != detailsArr && detailsArr.Count > 0)
                {
                    foreach (var item in detailsArr)
                    {
                        var specialItem = item;
                        details.Remove(specialItem);
                    }

                    // If every row was zero, for example two rows that are both 0/0, the list ends
                    // up empty and approval stops with this message.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // The removed rows go to validation and then to SaveUpdate. Any failure stops
                    // approval with err as set by those calls.
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, detailsArr, ref err, null))
                    {
                        return false;
                    }

                    if (!this.SaveUpdate(master, details, null, detailsArr, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                //更新成本--保存到批发单原始商品表
                var originInfos = new List<t_wm_sheet_detail_origin>();
                foreach (var item in details)
                {
                    var specialItem = item;
                    //商品只取一个即可
                    var cost_price = GetAvgCost(new List<string>() { specialItem.item_no }, master.branch_no).First().price;
                    specialItem.cost_price = cost_price;
                    // order_qty and come_num start at 0, and every other field copies the detail
                    // row with its new cost.
                    var detail_origin = new t_wm_sheet_detail_origin()
                    {
                        flow_id = specialItem.flow_id,
                        row_id = specialItem.row_id,
                        item_no = specialItem.item_no,
                        large_qty = specialItem.large_qty,
                        order_qty = 0,
                        come_num = 0,
                        memo = specialItem.memo,
                        real_qty = specialItem.real_qty,
                        send_qty = specialItem.send_qty,
                        sheet_no = specialItem.sheet_no,
                        sub_amt = specialItem.sub_amt,
                        tax = specialItem.tax,
                        valid_price = specialItem.valid_price,
                        sale_price = specialItem.sale_price,
                        orgi_price = specialItem.orgi_price,
                        num1 = specialItem.num1,
                        cost_price = cost_price,
                        package_ratio = specialItem.package_ratio,
                        produce_date = specialItem.produce_date,
                        item_barcode = specialItem.item_barcode,
                        valid_date = specialItem.valid_date
                    };
                    originInfos.Add(detail_origin);
                }

                // Origin rows are added before the second SaveUpdate. Here the full details list
                // is passed in a different argument slot than in the first call, and it carries
                // the updated cost prices.
                Repository.Add(originInfos);
                if (!this.SaveUpdate(master, details, null, null, details, operId, branchNo, ref err))
                {
                    return false;
                }

                if (!this.CombineStaToComponent(master, details, ref err))
                {
                    return false;
                }

                // The setting defaults to "0", and only the exact string "1" enables automatic
                // processing.
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true) == "1")//根据系统设置，判断是否启用自动组装/拆零
                {
                    if (!this.AutoProcessToComponent(master, details, ref err))
                    {
                        return false;
                    }
                }

                //批发销售单审核前必须复核且复核和批发销售单相同
                if (sysSetSrv.GetSystemValByVarId("so_check", "0", true) == "1")
                {
                    // This runs only when so_check is "1". A missing, different or unapproved
                    // check sheet blocks approval.
                    if (!this.ValidateContrast(master, details, ref err))
                    {
                        return false;
                    }
                }

                // The base check runs only after every earlier step has succeeded.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception becomes a false result with its message in err, so callers only
                // ever see the bool and err.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 验证批发销售单是否已经复核
        /// </summary>
        public bool ValidateContrast(t_wm_sheet_master master, IList<t_wm_sheet_detail> details, ref string msg)
        {
            t_im_sheet_master t_im_sheet_master;
            var ssNo = string.Empty;
            ssNo = master.sheet_no;
            //获取批发销售复核单据
            t_im_sheet_master = Repository.t_im_sheet_master.Where(t => t.voucher_no == ssNo).FirstOrDefault();
            if (t_im_sheet_master == null)
            {
                msg = "批发销售单审核前必须复核，请先做复核单！";
                return false;
            }
            else
            {
                var dcmappsrv = new CHAppService();
                // ContrastSheet may set msg itself, but on a mismatch msg is overwritten with a
                // message that names the check sheet.
                if (!dcmappsrv.ContrastSheet(t_im_sheet_master.sheet_no, ssNo, ref msg))
                {
                    //存在差异 提示
                    msg = string.Format("复核单{0}存在差异，请修改复核单或批发销售单！", t_im_sheet_master.sheet_no);
                    return false;
                }
                else
                {
                    //如果复核没有审核 就提示
                    if (t_im_sheet_master.approve_flag != "1")
                    {
                        msg = string.Format("批发销售单{0}已做复核单{1}，请先审核复核单！", ssNo, t_im_sheet_master.sheet_no);
                        return false;
                    }
                    else
                    {
                        //同时满足这些 就返回true
                        return true;
                    }
                }
            }
        }

        public List<PriceDTO> GetValidBasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The supplyNo key must be present, or the dictionary indexer throws
            // KeyNotFoundException. A value that is not a string fails at runtime through the
            // dynamic cast.
            var supplyNo = (string)(dynamic)queryParams["supplyNo"];
            var itemPrices = this.GetBasePrice(branchNo, supplyNo, itemNos);
            return itemPrices;
        }
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_wm_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {
            // A null filter list is replaced with a new one. Otherwise the caller's list is
            // appended to and keeps the added filters.
            queryExp = queryExp ?? new List<Expression<Func<t_wm_sheet_master, bool>>>();
            // A null sheetType adds no trans_no restriction.
            queryExp.Add(m => sheetType == null || m.trans_no == sheetType);
            queryExp.Add(m => m.approve_flag == "1");
            // Only approved masters with SeasonalOrder "0" are listed.
            queryExp.Add(m => m.SeasonalOrder == "0");//过滤掉季节性订货 季节性订货单本身就带出了一笔应付款 批发补录走订货界面形成二笔应付款

            var whs = Repository.Query(queryExp, m => m.sheet_no, false, pageIndex, pageSize, out total);
            var whsDTO = Convert2SheetNoDTO(whs);
            return whsDTO;
        }
        public override List<SODetailDTO> ImportVoucherOrderDetails(string voucherNo, string sheetType, int? pageIndex, int? pageSize, out int total)
        {
            #region 参数校验
            if (string.IsNullOrEmpty(voucherNo))
                throw new ArgumentNullException("voucherNo");
            if (string.IsNullOrEmpty(sheetType))
                throw new ArgumentNullException("sheetType");
            // Paging arguments are optional, but when given, pageIndex must be at least 0 and
            // pageSize at least 1.
            if (pageIndex.HasValue && pageIndex.Value < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && pageSize.Value <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));
            #endregion
            var details = new List<SODetailDTO>();
            total = 0;
            // Only "WO" reads rows from t_order_bill_weixin whose sheet_no matches the voucher.
            // Any other type is delegated to the base overload, which does not take sheetType.
            if (sheetType == "WO")
            {
                var queryExp = new List<Expression<Func<t_order_bill_weixin, bool>>>();
                queryExp.Add(d => d.sheet_no == voucherNo);

                // flow_id is cast to decimal? so that it fits the nullable sort-key type this
                // query expects.
                var entities = Repository.Query(queryExp, d => (decimal?)d.flow_id, true, pageIndex, pageSize, out total);
                var dtos = ConvertVoucher2DetailDTO(entities);
                // A null or empty conversion leaves details empty, while total still holds the
                // count from the query.
                if (null != dtos && dtos.Count > 0)
                {
                    details.AddRange(dtos);
                }
            }
            else
            {
                return base.ImportVoucherOrderDetails(voucherNo, pageIndex, pageSize, out total); 
            }
            return details;
        }
    }
}
