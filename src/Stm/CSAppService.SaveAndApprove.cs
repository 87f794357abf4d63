/*
 * Turns incoming master and detail DTOs into the sheet entities that the shared sheet base class
 * saves and approves, and fills the returned DTOs after each step. New sheets get a sheet number
 * drawn for the branch, while modify and approve paths copy the existing one from the DTO. Before
 * each save the master amount is totalled from the detail quantities and prices. Expression lists
 * tell the base class which master and detail columns a modify save or an approval may write.
 * Before approval, zero-quantity detail rows are dropped and the reduced sheet is validated and
 * saved as an update, and only then does the base approval run.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 组合拆分单服务
    /// </summary>
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>
    {
        /// <summary>
        /// Each service instance builds its own domain service objects here. CreateNewMaster uses
        /// _sheetNoSrv to draw new sheet numbers.
        /// </summary>
        private ICSSetting _csSetSrv = new CSSetting();
        private ISheetNoService _sheetNoSrv = new SheetNoService();
        private IOperGrantService _grantSrv = new OperGrantService();
        private IBranchService _branchSrv = new Domain.Bas.Implement.BranchService();
        private IPriceService _priceSrv = new PriceService();

        /// <summary>
        /// 构造
        /// </summary>
        public CSAppService()
            : base(new CSValidator())
        {
        }

        /// <summary>
        /// 得到校验器对象
        /// </summary>
        protected virtual ICSValidator Validator
        {
            // The cast works only if SheetValidator returns the CSValidator handed to the base
            // constructor. Any other validator type makes this getter throw InvalidCastException.
            get { return (ICSValidator)this.SheetValidator; }
        }

        /// <summary>
        /// 新单保存前事件
        /// <param name="master">新录入的单据主表实体</param>
        /// <param name="details">新录入的单据明细表实体列表</param>
        /// </summary>
        protected override void BeforeNewSave(t_im_comb_split_master master, List<t_im_comb_split_detail> details,
         string operId, string branchNo)
        {
            // The base pre-save step runs before the amount is computed, so any master changes it
            // makes are kept unless sheet_amt is set again below.
            base.BeforeNewSave(master, details, operId, branchNo);

            //计算单据总金额
            decimal? totAmt = 0;
            // Missing quantities or prices count as zero. For example, rows (qty 2, price 3.5) and
            // (qty null, price 4) give 7 + 0 = 7. An empty detail list leaves the amount at 0.
            details.ForEach(item => totAmt += (item.qty ?? 0) * (item.price ?? 0));
            master.sheet_amt = totAmt;
        }

        /// <summary>
        /// 修改单保存前事件
        /// <param name="master">新录入的单据主表实体</param>
        /// <param name="details">新录入的单据明细表实体列表</param>
        /// <param name="addedDetails">新增的单据明细表实体列表</param>
        /// <param name="deletedDetails">删除的单据明细表实体列表</param>
        /// <param name="updatedDetails">更新的单据明细表实体列表</param>
        /// </summary>
        protected override void BeforeUpdateSave(t_im_comb_split_master master, List<t_im_comb_split_detail> details,
        List<t_im_comb_split_detail> addedDetails,
        List<t_im_comb_split_detail> deletedDetails,
        List<t_im_comb_split_detail> updatedDetails,
        string operId, string branchNo)
        {
            // The modify path recomputes the total from the full details list, not only the added
            // or updated rows, so deleted rows no longer count.
            base.BeforeNewSave(master, details, operId, branchNo);

            //计算单据总金额
            decimal? totAmt = 0;
            // Uses the same null-as-zero rule as the new-save total, so a sheet gives the same
            // amount whether it is new or modified.
            details.ForEach(item => totAmt += (item.qty ?? 0) * (item.price ?? 0));
            master.sheet_amt = totAmt;
        }

        

        #region 新增录入保存

        /// <summary>
        /// 创建单据主表
        /// </summary>
        /// <param name="dto">单据主表传递对象</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">营业点编号</param>
        protected override t_im_comb_split_master CreateNewMaster(CSMasterDTO dto, string operId, string branchNo)
        {
            // With no DTO, null goes back to the base class instead of an entity.
            if (dto == null) return null;

            // Only the fields set below are filled. Amount and print count are left to
            // BeforeNewSave and the database.
            t_im_comb_split_master csMaster = new t_im_comb_split_master();          

            // 组合拆分单主表前端录入字段
            ///库区
            csMaster.branch_no = dto.branch_no;
            ///备注
            csMaster.memo = dto.memo;
            ///有效期
            csMaster.valid_date = dto.valid_date;
            ///捆绑商品编码
            csMaster.item_no = dto.item_no;
            ///捆绑商品数量
            csMaster.qty = dto.qty;
            //将捆绑商品进价，传给成分商品价格
            csMaster.price = dto.price;
            ///捆绑商品条码
            csMaster.item_barcode = dto.item_barcode;
            ///成分商品生产日期
            csMaster.produce_date = dto.produce_date;
            ///单据日期
            csMaster.oper_date = dto.oper_date;
            ///操作员编号       
            csMaster.oper_id = operId;
            ///操作日期       
            csMaster.time_stamp = dto.time_stamp;
            ///单据号
            csMaster.sheet_no = _sheetNoSrv.GetSheetNo("CS", branchNo);

            // 后台自动填写的字段
            ///操作营业点编号
            csMaster.branch_flag = branchNo;
            ///审核标志
            csMaster.approve_flag = ApproveFlag.NotApproved;                   
            ///供应商编码
            csMaster.db_no = dto.db_no;
            ///单据类型编码:CS
            csMaster.trans_no = "CS";
            // The sheet number is drawn from the sheet number service with the "CS" prefix and the
            // caller's branch. trans_no gets the same prefix, and approve_flag starts as not
            // approved.
            csMaster.confirmFlag = dto.confirmFlag;

            return csMaster;
        }

        /// <summary>
        /// 创建修改单据主表
        /// </summary>
        /// <param name="dto">单据主表传递对象</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">营业点编号</param>
        protected override t_im_comb_split_master CreateUpdateMaster(CSMasterDTO dto, string operId, string branchNo)
        {
            // Builds a fresh entity rather than loading the stored row. The sheet number comes
            // from the DTO, and approve_flag is reset to not approved.
            t_im_comb_split_master csMaster = new t_im_comb_split_master();
            csMaster.sheet_no = dto.sheet_no;
            csMaster.branch_no = dto.branch_no;
            csMaster.db_no = dto.db_no;
            csMaster.item_no = dto.item_no;  
            csMaster.valid_date = dto.valid_date;
            csMaster.qty = dto.qty;
            csMaster.price = dto.price;
            csMaster.item_barcode = dto.item_barcode;          
            csMaster.produce_date = dto.produce_date;
            csMaster.memo = dto.memo;
            csMaster.time_stamp = dto.time_stamp;
            csMaster.approve_flag = ApproveFlag.NotApproved;
            csMaster.confirmFlag = dto.confirmFlag;
                  
            // oper_id, branch_flag and trans_no stay unset here. Which columns reach the database
            // is governed by GetMasterUpdateProperties.
            return csMaster;           
        }

        /// <summary>
        /// 处理要返回的主表记录类
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        protected override void DealNewReturnMasterDTO(CSMasterDTO mstDTO, t_im_comb_split_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the values produced during saving (sheet number, timestamp, computed amount,
            // print count) back to the caller's DTO.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;

            //获取商品货类保存在dto中，供界面判断价格是否可输入和汇总是否可使用
            t_bd_item_info item = this.Repository.t_bd_item_info.FirstOrDefault(x => x.item_no == master.item_no);
            if (item != null)
                mstDTO.stock_type = item.stock_type;
            
        }

        /// <summary>
        /// 处理要返回的修改记录类
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        protected override void DealUpdateReturnMasterDTO(CSMasterDTO mstDTO, t_im_comb_split_master master,
             string operId, string operName, string branchNo, string branchName)
        {
            // On modify, only the modifier name and timestamp are sent back. The amount recomputed
            // in BeforeUpdateSave is not copied to the DTO.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 创建明细对象
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_im_comb_split_detail CreateDetail(string sheetNo, CSDetailDTO dto)
        {
            // Each detail is tied to the parent sheet through the sheetNo argument, not through
            // any sheet number the DTO may carry.
            t_im_comb_split_detail csDetail = new t_im_comb_split_detail();
            //由界面输入的明细属性
            //明细id
            csDetail.flow_id = dto.flow_id;
            //行id
            csDetail.row_id = dto.row_id;
            //商品编号
            csDetail.item_no = dto.item_no;
            //备注
            csDetail.memo = dto.memo;            
            //单据id
            csDetail.sheet_no = sheetNo;
            ////保质期
            csDetail.valid_date = dto.valid_date;
            // The quantity fields are crossed. The entity qty takes dto.real_qty, and hide_qty
            // takes dto.qty. CheckQty relies on this pairing.
            csDetail.produce_date = dto.produce_date;
            //商品条码
            csDetail.item_barcode = dto.item_barcode;
            //成分商品数量            
            csDetail.qty = dto.real_qty;
            //成分商品分解数量,隐藏字段
            csDetail.hide_qty = dto.qty;
            //单价      
            csDetail.price = dto.price;

            // price is copied as given, and BeforeNewSave and BeforeUpdateSave multiply it by qty
            // (the real quantity) for the sheet amount.
            return csDetail;
        }

        #endregion


        #region 修改保存

        //为了进行修改，导入修改需要的关键字段
        ///// <summary>
        ///// 修改保存时可以修改的主表字段
        ///// </summary>
        ///// <returns></returns>
        protected override List<Expression<Func<t_im_comb_split_master, object>>> GetMasterUpdateProperties()
        {
            // Lists the master columns given to the base as writable on a modify save. sheet_amt
            // is included so the recomputed total can be stored, while approve_flag, oper_id and
            // time_stamp are not in the list.
            List<Expression<Func<t_im_comb_split_master, object>>> uFields
               = new List<Expression<Func<t_im_comb_split_master, object>>>();
            uFields.Add(e => e.branch_no);	//库区
            uFields.Add(e => e.memo);	//备注
            uFields.Add(e => e.sheet_amt);	//单据金额
            uFields.Add(e => e.work_date);	//制单时间
            uFields.Add(e => e.item_no);	//捆绑商品编码
            uFields.Add(e => e.qty);	//捆绑商品数量
            uFields.Add(e => e.price);	//捆绑商品单价
            uFields.Add(e => e.valid_date);	//保质期
            uFields.Add(e => e.produce_date);	//生产日期
            uFields.Add(e => e.item_barcode);	//捆绑商品条码

            return uFields;
        }

        /// <summary>
        /// 修改保存时可以修改的明细字段
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_comb_split_detail, object>>> GetDetailUpdateProperties()
        {
            // Detail columns writable on a modify save. hide_qty and row_id are not in this list.
            List<Expression<Func<t_im_comb_split_detail, object>>> uFields
                = new List<Expression<Func<t_im_comb_split_detail, object>>>();

            uFields.Add(d => d.flow_id);
            uFields.Add(d => d.sheet_no);//单据号
            uFields.Add(d => d.item_no);	//成份商品编码
            uFields.Add(d => d.memo);	//备注
            uFields.Add(d => d.valid_date);	//保质期
            uFields.Add(d => d.qty);	//成分商品数量
            uFields.Add(e => e.price);//单价
            uFields.Add(d => d.item_barcode);	//成份商品条码
            uFields.Add(d => d.produce_date);	//生成日期

            return uFields;
        }

        #endregion


        #region 新增修改后保存

        /// <summary>
        /// 新增保存后的处理
        /// </summary>
        /// <param name="master">主表实体类</param>
        /// <param name="details">明细类列表</param>
        /// <param name="operId">操作员编码</param>
        /// <param name="err">保存中的错误提示信息</param>
        protected override bool AfterNewSave(t_im_comb_split_master master, List<t_im_comb_split_detail> details,
            string operId, string branchNo, ref string err)
        {
            // Adds nothing to the base post-save step and passes its result and err straight
            // through.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 修改保存后的处理
        /// </summary>
        /// <param name="master">主表实体类</param>
        /// <param name="details">新录入的单据明细表实体列表</param>
        /// <param name="addedDetails">新增的单据明细表实体列表</param>
        /// <param name="deletedDetails">删除的单据明细表实体列表</param>
        /// <param name="updatedDetails">更新的单据明细表实体列表</param>
        /// <param name="operId">操作员编码</param>
        /// <param name="err">保存中的错误提示信息</param>
        protected override bool AfterUpdateSave(t_im_comb_split_master master, List<t_im_comb_split_detail> details,
            List<t_im_comb_split_detail> addedDetails, List<t_im_comb_split_detail> deletedDetails, List<t_im_comb_split_detail> updatedDetails,
            string operId, string branchNo, ref string err)
        {
            // Also just passes through to the base step with all three change lists unchanged.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 检查捆绑数量，成分单位以及数量的相等性
        /// </summary>
        /// <returns></returns>
        private bool CheckQty(t_im_comb_split_master master, IList<t_im_comb_split_detail> details, ref string err)
        {
            // Collects the item numbers of every detail whose quantity breaks the ratio, so one
            // message can name them all.
            string errStr = string.Empty;
            int count = details.Count();
            for (int i = 0; i < count; i++)
            {
                var detail = details[i];
                decimal tempQty;///检查数量
                // The expected component quantity is the bundle quantity times the per-bundle
                // quantity. For example, master qty 3 and hide_qty 2 must give detail qty 6. Null
                // values count as 0, and a null detail qty never equals the computed decimal, so
                // such a row is flagged.
                tempQty = (master.qty ?? 0) * (detail.hide_qty ?? 0);
                if (tempQty != detail.qty)
                {
                    errStr = errStr + detail.item_no + ",";
                }
            }

            if (!string.IsNullOrEmpty(errStr))
            {
                // Substring drops the trailing comma. For example, "A,B," becomes "A,B". This
                // branch runs only when at least one item was appended, so the length is at least
                // 2.
                err = "成分商品[" + errStr.Substring(0, errStr.Length - 1) + "]数量异常,与实际成分商品数量不一致" + "" + ",请注意!";
                return false;
            }
            return true;
        }

        /// <summary>
        /// 将商品属性为捆绑商品的商品转换为成分商品
        /// </summary>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_comb_split_master master, List<t_im_comb_split_detail> details, ref string err)
        {

            // Gathers the detail item numbers so the item lookup can be filtered by them in a
            // single query.
            var itemNos = (from c in details
                           select c.item_no).ToList<string>();
            // The Contains filter and the combine_sta == "1" condition are composed into the
            // query, which runs when ToList is called.
            var itemQuery = from r in this.Repository.t_bd_item_info where itemNos.Contains(r.item_no) select r;
            itemQuery = itemQuery.Where(i => i.combine_sta == "1");
            List<t_bd_item_info> item = itemQuery.ToList<t_bd_item_info>();

            //转换捆绑商品时弹出信息，查看哪些品为捆绑
            if (item != null && item.Count > 0)
            {
                //查询出捆绑的商品
                string itemNo = "";
                // Joins the matched item numbers with commas. The Trim below removes the trailing
                // one.
                foreach (t_bd_item_info items in item)
                {
                    itemNo = itemNo + items.item_no + ",";
                }
                //提示是哪个商品在捆绑
                if (!string.IsNullOrEmpty(itemNo))
                {
                    // err is set here only as a notice listing the bundle items. The method still
                    // returns true.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品!", itemNo.Trim(new char[] { ',' }));
                }

                /******** 执行存储 *********/
                SqlParameter[] prams = { 
                                         new SqlParameter("@sheet_no", SqlDbType.VarChar,20)
                                       };
                // The sheet number is trimmed before being passed to the 20-character varchar
                // parameter. A null sheet_no would throw here.
                prams[0].Value =master.sheet_no.Trim();
                // The stored procedure dbo.pr_pm_combitem receives only the sheet number. The row
                // count it returns is not checked.
                int result = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", prams);

                // Returns true on both branches, so callers cannot tell from the result whether
                // any bundle items were found.
                return true;
            }
            else
            {
                // No bundle items among the details means no procedure call and err left
                // untouched.
                return true;
            }
        }

        #endregion

        #region 审核

        /// <summary>
        /// 创建单据主表审核，需要什么新增什么吧
        /// </summary>
        /// <param name="dto">单据主表传递对象</param>
        /// <param name="operId">操作员编号</param>
        /// <param name="branchNo">营业点编号</param>
        protected override t_im_comb_split_master
            CreateApproveMaster(CSMasterDTO dto, string operId, string branchNo)
        {
            // As in CreateNewMaster, a null DTO yields null.
            if (dto == null) return null;
            // Fills the fields the approval needs, setting confirm_man to the approving operator.
            // Only the columns in GetMasterApproveProperties are listed as writable at approval.
            t_im_comb_split_master csMaster = new t_im_comb_split_master();
            csMaster.sheet_no = dto.sheet_no;
            csMaster.branch_no = dto.branch_no;          
            csMaster.branch_flag = branchNo;
            csMaster.time_stamp = dto.time_stamp;

            csMaster.qty = dto.qty;
            csMaster.item_barcode = dto.item_barcode;
            csMaster.confirm_man = operId;
            // work_date takes the server's local clock at the moment the approve entity is built.
            csMaster.work_date = System.DateTime.Now;

            ///审核标志
            csMaster.approve_flag = ApproveFlag.Approved;
            csMaster.item_no = dto.item_no;
            csMaster.valid_date = dto.valid_date;
            csMaster.produce_date = dto.produce_date;
            csMaster.confirmFlag = dto.confirmFlag;
            // approve_flag is set to Approved here, before BeforeApprove runs, so an error there
            // still leaves this in-memory entity marked approved.
            return csMaster;
        }

        /// <summary>
        /// 处理要返回的主表记录类,要扣掉的单据流水的操作        
        /// </summary>
        protected override void DealApproveReturnMasterDTO(CSMasterDTO mstDTO, t_im_comb_split_master master, string operId,
            string operName, string branchNo, string branchName)
        {
            // Returns the approval time and approver to the caller, and isApproved tells the
            // client the sheet is now approved.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;           
            mstDTO.time_stamp = master.time_stamp;

            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 可以审核时可以修改的主表字段
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_comb_split_master, object>>> GetMasterApproveProperties()
        {
            // The approval step writes only these three master columns, so quantity or item
            // changes in the DTO are not stored by approval.
            return new List<Expression<Func<t_im_comb_split_master, object>>>()
            {
                e => e.approve_flag, //审核标志
                e => e.confirm_man,  //确认人
                e => e.work_date //制单时间
            };
        }

        /// <summary>
        /// 在审核之前对单据效验是否超库存，限价的相关检查,将'qty'为0的商品删除
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_im_comb_split_master master, List<t_im_comb_split_detail> details, string operId, string branchNo, ref string err)
        {
            // Any exception from the removal, validation or save below ends up as its message in
            // err and a false result, instead of propagating.
            try
            {
                //在保存之前，去除明细中的数量为零的记录
                List<t_im_comb_split_detail> delDetails = details.Where(x => x.qty == 0).ToList();
                // x.qty == 0 is false for a null qty, so rows with no quantity stay in the list.
                if (delDetails != null && delDetails.Count > 0)
                {
                    foreach (var detail in delDetails)
                    {
                        // Removing from the caller's list means the base approval and later steps
                        // see only the remaining rows.
                        details.Remove(detail);
                    }

                    // A sheet whose every row had zero quantity cannot be approved, so it stops
                    // here with an error.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // The removed rows are passed in the deleted-detail position of the
                    // update-save validation, with no added or updated rows.
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(
                        master, details, null, null, delDetails, ref err, null))
                    {
                        return false;
                    }                  

                    // Persists the removal before approving, so the stored details match the
                    // reduced list the base approval works on.
                    if (!this.SaveUpdate(master, details, null, delDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                   
                }
                // The base approval runs whether or not any rows were removed, and it runs only
                // after a successful update save.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Only the exception message is kept, and the stack trace is not recorded.
                err = ex.Message;
                return false;
            }
        }

        #endregion
    }
}
