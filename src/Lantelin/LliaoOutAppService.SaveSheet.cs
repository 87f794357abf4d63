/*
 * Builds material-out sheets for a partial application service: it turns master and detail DTOs
 * into sheet entities, recomputes line amounts before an update is saved, and names the columns an
 * update may write. New masters get a fresh sheet number from the sheet-number service under the
 * "ME" prefix, while update masters reuse the DTO's number. AutoProcessToComponent finds sheet
 * items whose combine_sta is "P" and, if any exist, runs a stored procedure on the sheet and sets
 * a message listing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Lantelin;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Lantelin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoOutAppService
    {


        /// <summary>
        /// The validator goes to the base constructor, and the Validator property below reads it
        /// back through base.SheetValidator.
        /// </summary>
        public LliaoOutAppService(): base(new LliaoOutValidator())
        {
            _LliaoOutSetSrv = new LliaoOutSetting();
            _sheetNoSrv = new SheetNoService();
            _operGrant = new OperGrantService();
        }

        protected virtual Domain.Lantelin.Contract.ILliaoOutValidator Validator
        {
            get
            {
                // The as cast gives null, rather than throwing, if the stored validator does not
                // implement ILliaoOutValidator.
                return base.SheetValidator as Domain.Lantelin.Contract.ILliaoOutValidator;
            }
        }


        protected override void BeforeUpdateSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, List<t_ms_sheet_detail> addedDetails, List<t_ms_sheet_detail> deletedDetails, List<t_ms_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists become empty ones, so the loops below do not throw and
            // the base receives empty lists; deletedDetails and details are passed on unchecked.
            if (addedDetails == null) { addedDetails = new List<t_ms_sheet_detail>(); }
            if (updatedDetails == null) { updatedDetails = new List<t_ms_sheet_detail>(); }
            foreach (var detail in details)
            {
                // Missing price or quantity counts as zero, so price 2.5 and quantity 4 give 10,
                // and a null quantity gives 0.
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            foreach (var detail in addedDetails)
            {
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            foreach (var detail in updatedDetails)
            {
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            }
            // The base runs after the amounts are recomputed, so it sees the new sub_amt values.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        protected override t_ms_sheet_master CreateNewMaster(LliaoOutMasterDTO dto, string operId, string branchNo)
        {
            t_ms_sheet_master masterNew = null;
            // A null DTO yields null before any sheet number is drawn.
            if (dto == null) { return masterNew; }
            masterNew = new t_ms_sheet_master();
            { masterNew.branch_no = dto.branch_no; masterNew.d_branch_no = dto.bom_branch_no; masterNew.order_man = dto.order_man; masterNew.memo = dto.memo; masterNew.bom_branch_no = dto.bom_branch_no; masterNew.trans_flag = ""; masterNew.trans_no = "ME"; masterNew.db_no = "-"; masterNew.oper_date = dto.oper_date; masterNew.oper_id = operId; masterNew.time_stamp = dto.time_stamp; };
            // The number uses the caller's branchNo rather than dto.branch_no.
            masterNew.sheet_no = _sheetNoSrv.GetSheetNo("ME", branchNo);
            { masterNew.branch_flag = ""; masterNew.approve_flag = Domain.Core.ApproveFlag.NotApproved; masterNew.order_status = Domain.Core.OrderStatus.Not; };
            return masterNew;
        }

        protected override t_ms_sheet_master CreateUpdateMaster(LliaoOutMasterDTO dto, string operId, string branchNo)
        {
            // There is no null check here, so a null DTO throws; oper_id and sheet_no come from
            // the DTO, not from the operId parameter.
            t_ms_sheet_master masterUpd = new t_ms_sheet_master();
            { masterUpd.branch_no = dto.branch_no; masterUpd.d_branch_no = dto.bom_branch_no; masterUpd.order_man = dto.order_man; masterUpd.memo = dto.memo; masterUpd.bom_branch_no = dto.bom_branch_no; masterUpd.trans_flag = ""; masterUpd.trans_no = "ME"; masterUpd.db_no = "-"; masterUpd.oper_date = dto.oper_date; masterUpd.oper_id = dto.oper_id; masterUpd.time_stamp = dto.time_stamp; masterUpd.sheet_no = dto.sheet_no; masterUpd.branch_flag = ""; masterUpd.approve_flag = Domain.Core.ApproveFlag.NotApproved; masterUpd.order_status = Domain.Core.OrderStatus.Not; };
            return masterUpd;
        }



        protected override t_ms_sheet_detail CreateDetail(string sheetNo, LliaoOutDetailDTO dto)
        {
            t_ms_sheet_detail detail = new t_ms_sheet_detail();
            { detail.flow_id = dto.flow_id; detail.row_id = dto.row_id; detail.item_no = dto.item_no; detail.large_qty = dto.large_qty; detail.sale_price = dto.sale_price; detail.memo = dto.memo; detail.real_qty = dto.real_qty; detail.sheet_no = sheetNo; detail.produce_date = dto.produce_date.HasValue ? dto.produce_date.GetValueOrDefault() : DateTime.Now; detail.sub_amt = dto.sub_amt; detail.tax = dto.tax; detail.branch_no = dto.branch_no; detail.bom_no = dto.bom_no; detail.valid_price = dto.price; };
            return detail;
        }

        /// <summary>
        /// Returns the master columns, as property expressions, that are handed to the base for an
        /// update.
        /// </summary>
        protected override List<Expression<Func<t_ms_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_ms_sheet_master, object>>> exps = new List<Expression<Func<t_ms_sheet_master, object>>>();
            exps.Add(e => e.branch_no);
            exps.Add(e => e.memo);
            exps.Add(e => e.db_no);
            exps.Add(e => e.order_man);
            exps.Add(e => e.sheet_amt);
            exps.Add(e => e.sheet_amt);
            return exps;
        }

        /// <summary>
        /// Returns the detail columns, as property expressions, that are handed to the base for an
        /// update.
        /// </summary>
        protected override List<Expression<Func<t_ms_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_ms_sheet_detail, object>>> exps = new List<Expression<Func<t_ms_sheet_detail, object>>>();
            exps.Add(e => e.item_no);
            exps.Add(e => e.large_qty);
            exps.Add(e => e.memo);
            exps.Add(e => e.order_qty);
            exps.Add(e => e.orgi_price);
            exps.Add(e => e.produce_date);
            exps.Add(e => e.real_qty);
            exps.Add(e => e.sale_price);
            exps.Add(e => e.sheet_no);
            exps.Add(e => e.sub_amt);
            exps.Add(e => e.tax);
            exps.Add(e => e.valid_price);
            return exps;
        }

        private bool AutoProcessToComponent(t_ms_sheet_master master, List<t_ms_sheet_detail> details, ref string msg)
        {
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            // The query is only composed here; itemNos.Contains becomes an IN list, and the
            // database is hit at ToList below.
            IQueryable<string> autoProcessItemNos = from i in this.Repository.t_bd_item_info
                                                    where i.combine_sta == "P" && itemNos.Contains(i.item_no)
                                                    select i.item_no;

            List<string> list = autoProcessItemNos.ToList<string>();
            if (list != null && list.Count > 0)
            {
                string itemNoStr = string.Join(",", list.ToArray());
                // Matching item numbers are comma-joined into the message, so items A1 and B2
                // appear as A1,B2.
                msg = String.Format("商品【{0}】是自动加工商品，将被转换成成分商品出库!", itemNoStr);

                SqlParameter[] pars = new SqlParameter[] {
                        new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20),
                        new SqlParameter("@tempsheet_no", System.Data.SqlDbType.VarChar, 20)};
                // The sheet number is trimmed to fit the varchar(20) parameter; the second
                // parameter is sent empty.
                pars[0].Value = master.sheet_no.Trim();
                pars[1].Value = String.Empty;

                // The affected-row count is stored but not read.
                int count = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no", pars);

                // Returns true whether or not any item matched; msg is left unchanged when none
                // did.
                return true;
            }
            return true;
        }
    }
}
