/*
 * Hooks into the base sheet service's save and approve pipeline for these sheets. After a new or
 * updated save, any detail item marked as a combined item (combine_sta "1") makes the stored
 * procedure dbo.pr_dm_combitem rework the sheet in the database, and the sheet's time_stamp is
 * reloaded. Before approval, rows with a real quantity of exactly zero are dropped and the sheet
 * is re-saved. After approval, when the head-office fast-receive flag is on, DealQuickDI runs, and
 * CreateQuickDIMaster builds a "DI" sheet header that points back to the approved sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.GARRITIX.Contract;
using EVMETOR.ESHOP5.Domain.GARRITIX.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Data.SqlClient;
using System.Data;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class MDAppService

    {
        /// <summary>
        /// MDValidator is handed to the base class; the two services created here back
        /// GarritixFastIn and the numbering in CreateQuickDIMaster.
        /// </summary>
        public MDAppService()
            : base(new MDValidator())
        {
            _mdSetSrv = new MDSetting();
            _sheetNoSrv = new SheetNoService();

        }
        /// <summary>
        /// 总店快速收货标志
        /// </summary>
        public bool GarritixFastIn { get { return (_mdSetSrv.GetFastInFlag(false) == "1"); } }







        /// <summary>
        /// Maps a DTO row straight onto a detail entity; the sheet number comes from the argument,
        /// not the DTO, and dto.price is stored as valid_price.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, MDDetailDTO dto)
        {
            var det = new t_im_sheet_detail();
            det.flow_id = dto.flow_id;
            det.row_id = dto.row_id;
            det.item_no = dto.item_no;
            det.large_qty = dto.large_qty;
            det.sale_price = dto.sale_price;
            det.memo = dto.memo;
            det.real_qty = dto.real_qty;
            det.sheet_no = sheetNo;
            det.item_barcode = dto.item_barcode;
            det.produce_date = dto.produce_date;
            det.sub_amt = dto.sub_amt;
            det.tax = dto.tax;
            det.valid_date = dto.valid_date;
            det.valid_price = dto.price;
            return det;
        }

        /// <summary>
        /// The combined-item conversion runs before the base save logic, and a false result stops
        /// the base step from running.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
                return false;

            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Only the full detail list is checked for combined items; the added, deleted and updated
        /// lists go unchanged to the base step.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
                return false;

            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 捆绑商品转成份商品
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        private bool CombineStaToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {
            var itemNos = details.Select(e => e.item_no).ToList();
            // Only items flagged combine_sta "1" whose number appears among the details are
            // returned, so repeated item numbers in the details do not matter.
            IQueryable<string> results = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            List<string> item_no = results.ToList();
            if (item_no != null && item_no.Count > 0)
            {
                // For items "A" and "B" the message names "A,B"; msg is set even though the method
                // still returns true.
                string strno = string.Join(",", item_no.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品出库!", strno);
                SqlParameter[] parms = new SqlParameter[]{new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                                        new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20)};

                // The sheet number is trimmed to fit the VarChar(20) parameter, and the temp sheet
                // parameter is passed as an empty string.
                parms[0].Value = master.sheet_no.Trim();
                parms[1].Value = string.Empty;
                var retVal = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", parms);
                //查询单据时间戳
                var mater = this.Repository.t_im_sheet_master.AsNoTracking().FirstOrDefault(e => e.sheet_no == master.sheet_no);
                if (mater != null)
                {
                    master.time_stamp = mater.time_stamp;
                }

                return true;
            }


            // With no combined items nothing is run and msg is left as it was.
            return true;
        }


        /// <summary>
        /// Only these columns are marked for the approval write, with the md_flag and order_status
        /// set in CreateApproveMaster.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            // The approval write is limited to these five master columns.
            var ppts = new List<Expression<Func<t_im_sheet_master, object>>>();
            ppts.Add(e => e.approve_flag);
            ppts.Add(e => e.confirm_man);
            ppts.Add(e => e.work_date);
            ppts.Add(e => e.md_flag);
            ppts.Add(e => e.order_status);
            return ppts;
        }

        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // real_qty is nullable: rows with null are kept and only rows equal to 0 are
                // removed, so quantities {0, null, 3} leave two rows.
                var ddetails = details.Where(x => x.real_qty == 0 && x.real_qty != null).ToList();
                if (ddetails != null && ddetails.Count > 0)
                {
                    //清除明细中商品实出数量为零的记录
                    foreach (var d in ddetails)
                    {
                        // Rows are removed from the caller's list, so the base approval and
                        // AfterApprove see the trimmed details.
                        details.Remove(d);
                    }
                    // If every row had zero quantity, approval is refused.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    else
                    {
                        // The removed rows go in the deleted-details position, so validation and
                        // SaveUpdate treat them as deletions.
                        if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, ddetails, ref err, null))
                            return false;
                        if (!SaveUpdate(master, details, null, ddetails, null, operId, branchNo, ref err))
                            return false;
                    }

                }
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception becomes the error text and a false result instead of being thrown.
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // The flag is on only when the setting reads "1"; otherwise no quick receipt is made.
            if (GarritixFastIn)
            {
                DealQuickDI(master, details, operId, ref err);
            }

            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 创建快速收货单据
        /// </summary>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        private t_im_sheet_master CreateQuickDIMaster(t_im_sheet_master master, string operId)
        {
            var diMaster = new t_im_sheet_master();
            // voucher_no links the new receipt back to the approved sheet.
            diMaster.voucher_no = master.sheet_no;
            diMaster.trans_no = "DI";
            diMaster.db_no = "+";
            // The number is drawn for the "DI" type under the approved sheet's d_branch_no.
            diMaster.sheet_no = _sheetNoSrv.GetSheetNo("DI", master.d_branch_no);
            diMaster.approve_flag = ApproveFlag.NotApproved;
            diMaster.oper_id = operId;
            diMaster.oper_date = master.oper_date;
            diMaster.order_man = operId;
            // Takes the first four characters of branch_no, so "00010203" gives "0001"; a
            // branch_no shorter than four characters makes Substring throw.
            diMaster.branch_flag = master.branch_no.Substring(0, 4);
            diMaster.sheet_amt = master.sheet_amt;
            diMaster.branch_no = diMaster.branch_flag;
            // Appends "01" to the source d_branch_no, e.g. "0002" becomes "000201".
            diMaster.d_branch_no = master.d_branch_no + "01";//配送中心的门店号
            diMaster.memo = "总部快速生成单据";
            return diMaster;
        }
    }
}
