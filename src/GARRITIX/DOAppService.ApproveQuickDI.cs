/*
 * Approves direct-transfer outbound sheets and turns an approved one into an inbound sheet of type
 * "DI" for the receiving branch. Before approval, zero-quantity rows are removed and the sheet is
 * re-saved, then base checks run. When _doSetSrv.DoCheck() is true, ValidateContrast also requires
 * a linked review sheet that shows no difference and is approved. After approval DealQuickDI runs
 * when GarritixFastIn is set, and CreateDIOrder calls it on demand after ruling out a duplicate DI
 * sheet and a wrong receiving branch. Private builders map the outbound master and rows into DI
 * entities and reprice the rows from the receiving branch's prices.
 */
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    #region 引用命名空间
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using EVMETOR.ESHOP5.Domain.Core;
    using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.Domain.Common.Contract;
    using EVMETOR.ESHOP5.Common;
    #endregion

    /// <summary>
    /// 直调出库单相关功能
    /// </summary>
    public partial class DOAppService

    {
        /// <summary>
        /// 获取主表审核参数
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            // Selects the master fields written on approval: approval flag, confirming operator,
            // work date, md_flag and order status.
            List<Expression<Func<t_im_sheet_master, object>>> List = new List<Expression<Func<t_im_sheet_master, object>>>();
            List.Add(e => e.approve_flag);
            List.Add(e => e.confirm_man);
            List.Add(e => e.work_date);
            List.Add(e => e.md_flag);
            List.Add(e => e.order_status);
            return (List);
        }

        /// <summary>
        /// 审核前
        /// </summary>
        /// <param name="master">主表Entity</param>
        /// <param name="details">明细表Entity列表</param>
        /// <param name="operId">操作人</param>
        /// <param name="branchNo">机构号</param>
        /// <param name="err">错误信息</param>
        /// <returns>true 成功；false 失败</returns>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details,
            string operId, string branchNo, ref string err)
        {
            try
            {
                //保存之前先去掉数量为0的行
                var toDel = details.Where(x => x.real_qty == 0).ToList();
                // The re-save below runs only when at least one row has a real quantity of zero;
                // otherwise the sheet goes straight to the base checks.
                if (toDel != null && toDel.Count > 0)
                {
                    foreach (var item in toDel)
                    {
                        // Rows are removed from the caller's own list, so every check below sees
                        // only the kept rows.
                        details.Remove(item);
                    }
                    // Example: rows with real quantities 5, 0 and 0 leave one row and approval
                    // continues; rows with 0 and 0 leave none and approval stops with this
                    // message.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return (false);
                    }
                    //业务验证  
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, toDel, ref err, null))
                    {
                        return false;
                    }
                    //保存单据
                    if (!SaveUpdate(master, details, null, toDel, null, operId, branchNo, ref err))
                    {
                        // The kept rows and the removed ones are both handed to SaveUpdate, so the
                        // stored sheet is rewritten without the zero rows before approval goes on;
                        // a failed save stops approval with err as set by the save.
                        return false;
                    }
                }
                //业务验证 
                if (!base.BeforeApprove(master, details, operId, branchNo, ref err))
                {
                    return false;
                }

                //验证直调出库单配货单差异
                if (this._doSetSrv.DoCheck())
                {
                    // The review-sheet check is switched on or off by _doSetSrv.DoCheck(); when it
                    // is off, approval needs no review sheet.
                    if (!ValidateContrast(master, details, ref err))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from pruning, saving or checking becomes a false result, with the
                // exception message placed in err.
                err = ex.Message;
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// 直调出库之前先验证是否需要先做配货单，并且已经复合，如果需要先复核配货单，则判断该配货单是否审核过
        /// 如果没有审核，则返回false
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool ValidateContrast(t_im_sheet_master master, IList<t_im_sheet_detail> details, ref string msg)
        {
                // The review sheet is the one whose voucher_no holds this outbound sheet's number;
                // the anonymous object only carries that number into the query, and its empty
                // first value is replaced before use.
                var sheetNos = new
                {
                    sheet_no=""
                };
                sheetNos = new
                {
                    sheet_no = master.sheet_no
                };
                //找到当前单据对应配货单
                t_im_sheet_master hchdmaster = Repository.t_im_sheet_master
                    .FirstOrDefault(t => t.voucher_no == sheetNos.sheet_no);
                // Checks run in a fixed order: missing review sheet, then a difference reported by
                // ContrastSheet, then an unapproved review sheet; the first failure sets msg and
                // ends the check.
                if (hchdmaster == null)
                {
                    msg = "直调出库前必须复核，请先做复核单！";
                    return false;
                }
                #region 验证配货单
                //配货单配货差异验证
                if (!_chAppSrv.ContrastSheet(hchdmaster.sheet_no, ref msg))
                {
                    // Whatever ContrastSheet wrote into msg is replaced here by a message naming
                    // the review sheet.
                    msg = string.Format("复核单{0}存在差异，请修改复核单或出库单！", hchdmaster.sheet_no);
                    return false;
                }
                //已经配货，验证配货单是否审核过
                if (hchdmaster.approve_flag != "1")
                {
                    // approve_flag is compared with the literal "1"; any other value, null
                    // included, counts as not approved.
                    msg = string.Format("直调出库单{0}已做复核单{1}，请先审核复核单！",sheetNos.sheet_no,hchdmaster.sheet_no);
                    return false;
                }
                #endregion
            
            return true;
        }

        /// <summary>
        /// 审核后处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // The result comes from base.AfterApprove alone; it runs whether or not GarritixFastIn
            // is set and whatever DealQuickDI returns, with err possibly already set by
            // DealQuickDI.
            if (GarritixFastIn)
            {
                this.DealQuickDI(master, details, operId, ref err);
            }
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 直调出库生成直调入库单
        /// </summary>
        /// <param name="sheetNo">直调出库单号</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">当前登录机构</param>
        /// <param name="msg">错误信息</param>
        /// <returns>true 成功；false 失败</returns>
        public bool CreateDIOrder(string sheetNo, string operId, string branchNo, ref string msg)
        {
            //查询直调入库是否已经生成过了，不能重复生成
            var sheetNos = new
            {
                sheetNo = sheetNo
            };
            
            // A DI sheet whose voucher_no equals the outbound number means the goods were already
            // received, so a second one is refused.
            var diMster = this.Repository.t_im_sheet_master
                .Where(a => a.trans_no == "DI" && a.voucher_no == sheetNos.sheetNo)
                .FirstOrDefault();
            if (diMster != null)
            {
                msg = "[" + sheetNos.sheetNo + "]出库单已做了直调入库单，不能重复收货！";
                return (false);
            }
            // Only an approved outbound master qualifies, while details are loaded by sheet number
            // alone; both must be found, with at least one detail row, to proceed.
            var master = this.Repository.t_im_sheet_master
                .Where(a => a.sheet_no == sheetNos.sheetNo && a.approve_flag == "1")
                .FirstOrDefault();
            var details = this.Repository.t_im_sheet_detail
               .Where(a => a.sheet_no == sheetNos.sheetNo)
               .ToList();
            if (master != null && details != null && details.Count > 0)
            {
                try
                {
                    // d_branch_no is trimmed but branchNo is compared as given, so a padded login
                    // branch number fails this match.
                    if (master.d_branch_no.Trim() != branchNo)
                    {
                        msg = "收货分店和当前登录机构不符，不能生成直调入库单！";
                        return (false);
                    }
                    // The master's work date is set to the current time before DealQuickDI, and
                    // CreateQuickDIMaster later copies it into oper_date.
                    master.work_date = DateTime.Now;
                    // Success is reported once DealQuickDI returns without throwing, whatever it
                    // writes into msg; any exception leads to the catch message below.
                    DealQuickDI(master, details, operId, ref msg);
                    return (true);
                }
                catch (Exception)
                {
                    msg = "生成直调出库单失败！请联系管理员！";
                    return (false);
                }
            }
            else
            {
                msg = "生成直调出库单失败！只有已审核的直调出库单才可生成，请核实！";
                return (false);
            }
        }

        /// <summary>
        /// 创建直调入库主表Entity
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        private t_im_sheet_master CreateQuickDIMaster(t_im_sheet_master master, string operId)
        {
            // Builds an unapproved DI master linked back to the outbound sheet through voucher_no.
            t_im_sheet_master diMaster = new t_im_sheet_master();
            diMaster.voucher_no = master.sheet_no.Trim();                                             //关联单号            
            diMaster.trans_no = "DI";                                                                 //交易类型            
            diMaster.db_no = "+";                                                                     //借贷方向对应的字符
            // The DI number is drawn from _sheetNoSrv for the trimmed receiving branch, before the
            // "01" extension applied below.
            diMaster.sheet_no = _sheetNoSrv.GetSheetNo("DI", master.d_branch_no.Trim()).Trim();
                                                                                                      //单号
            diMaster.approve_flag = ApproveFlag.NotApproved;                                          //审核标志
            diMaster.oper_id = operId;                                                                //操作人
            diMaster.oper_date = master.work_date;                                                    //服务器操作日期(手机上传日期)       
            diMaster.order_man = operId;                                                              //制单员
            // branch_flag takes the first four characters of the sending branch, so the trimmed
            // branch_no must have at least four characters or Substring throws.
            diMaster.branch_flag = master.branch_no.Trim().Substring(0, 4);                           //分店标识
            diMaster.sheet_amt = master.sheet_amt;                                                    //单据金额(自动计算，默认为0)
            diMaster.branch_no = master.branch_no.Trim();                                             //机构号
            // A four-character receiving branch gets "01" appended, so "0012" becomes "001201";
            // any other length is kept as trimmed.
            diMaster.d_branch_no = master.d_branch_no.Trim().Length == 4 ? master.d_branch_no.Trim()
                + "01" : master.d_branch_no.Trim();
            diMaster.memo = "总部快速生成单据";
            diMaster.order_status = "0";

            return (diMaster);
        }

        /// <summary>
        /// 创建直调入库明细Entity
        /// </summary>
        /// <param name="master">主表Entity</param>
        /// <param name="details">直调出库明细Entity列表</param>
        /// <returns>直调入库明细Entity列表</returns>
        private List<t_im_sheet_detail> CreateQuickDIDetail(t_im_sheet_master master, List<t_im_sheet_detail> details)
        {
            //取得商品扩展信息
            var itemNos = details.Select(e => e.item_no).ToList();
            // The item lookup uses the untrimmed item numbers, while the join below trims both
            // sides.
            var itemInfos = this.Repository.t_bd_item_info.Where(a => itemNos.Contains(a.item_no)).ToList();
            List<t_im_sheet_detail> detailList = new List<t_im_sheet_detail>();
            // Inner join: a row whose item has no t_bd_item_info record is dropped, and each
            // matching item-info record yields its own DI row. qty takes the shipped real_qty,
            // barcode joins item_class and item_age, and rows with real_qty 0 or less are filtered
            // out after the join.
            var query = details.Join(itemInfos, d => d.item_no.Trim(), i => i.item_no.Trim(), (d, i) => new t_im_sheet_detail
            {
                sheet_no = master.sheet_no.Trim(),                      //单据编号
                rowid = d.rowid,                                        //行号           
                trans_no = "DI",                                        //交易类型                            
                item_no = d.item_no.Trim(),                             //商品代码                           
                s_unit_no = d.s_unit_no,                                //订货单位代码     
                qty = d.real_qty,                                       //数量               
                s_qty = d.s_qty,                                        //订货数量
                real_qty = d.real_qty,                                  //收货数量                            
                price = d.price,                                        //货源单价  
                s_scale = d.s_scale,                                    //与配送单位的倍率关系     
                barcode = i.item_class + i.item_age                     //条码   
            }).ToList().Where(p => p.real_qty > 0);
            // The Where is deferred, so Any and the ToList below each run the filter over the
            // joined list.
            if (query.Any())                                           //如果取到数据
            {                             
                detailList.AddRange(query.ToList());                   //重新为detail赋值
                // Repricing happens only when rows remain; otherwise an empty list is returned.
                RefreshDIDetailPrice(master, detailList);               //刷新DI入库单商品的价格
            }
            return (detailList);
        }

        /// <summary>
        /// 刷新直调入库单明细的价格
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        protected void RefreshDIDetailPrice(t_im_sheet_master master,List<t_im_sheet_detail> details)
        {
            List<string> itemNosd = details.Select(p => p.item_no.Trim()).Distinct().ToList();
            // Prices are looked up for the DI master's d_branch_no, the receiving branch, with the
            // type argument "2".
            var salePrice = getItemPriceBase(itemNosd, master.d_branch_no, "2");
            // If no price comes back at all, every row keeps the outbound price; if any come back,
            // a row without a match is set to 0. Example: items A and B with only A priced at 3.5
            // give A 3.5 and B 0.
            if (salePrice.Any())
            {
                details.ForEach(d =>
                {
                    // The returned ItemNo is compared with the trimmed item number, and the first
                    // match wins.
                    var pInfo = salePrice.Where(p => p.ItemNo == d.item_no.Trim()).FirstOrDefault();
                    if (pInfo == null)
                    {
                        d.price = 0;
                    }
                    else
                    {
                        d.price = pInfo.Price;
                    }
                }
                );
            }
        }

        /// <summary>
        /// 创建直调入库主表Entity
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        private t_im_sheet_master CreateQuickApproveDIMaster(t_im_sheet_master master, string operId)
        {
            // Builds a partial master holding only keys, order_man and time_stamp from the
            // outbound sheet plus approval fields marking it approved by operId at the current
            // time.
            t_im_sheet_master diMaster = new t_im_sheet_master();
            diMaster.sheet_no = master.sheet_no.Trim();                       //单据编号            
            diMaster.branch_no = master.branch_no.Trim();                     //门店编号
            diMaster.d_branch_no = master.d_branch_no.Trim();                 //配送机构            
            diMaster.order_man = master.order_man;                            //制单人
            diMaster.time_stamp = master.time_stamp;                          //直调出库时间戳       
            diMaster.confirm_man = operId;
            diMaster.work_date = DateTime.Now;
            diMaster.approve_flag = ApproveFlag.Approved;
            return (diMaster);
        }

        /// <summary>
        /// 获取直调入库单主表审核参数
        /// </summary>
        /// <returns></returns>
        protected List<Expression<Func<t_im_sheet_master, object>>> GetDIMasterApproveProperties()
        {

            // These are the fields CreateQuickApproveDIMaster sets beyond keys, order_man and
            // time_stamp; unlike GetMasterApproveProperties, md_flag and order_status are left
            // out.
            List<Expression<Func<t_im_sheet_master, object>>> List = new List<Expression<Func<t_im_sheet_master, object>>>();
            List.Add(e => e.approve_flag);
            List.Add(e => e.confirm_man);
            List.Add(e => e.work_date);
            return (List);
        }
    }
}
