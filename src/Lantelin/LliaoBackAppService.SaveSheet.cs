/*
 * Builds and prepares the master and detail records of an "RE" sheet by overriding hooks of the
 * base sheet service. New and updated masters are mapped from the DTO with fixed transaction
 * markers, and detail DTOs are mapped row by row. Before an update is saved, each row's amount is
 * recomputed. The update-property lists name the columns written on update. After saving, stored
 * values such as the sheet number and time stamp are copied back into the returned DTO. A helper
 * finds detail items flagged for automatic processing and runs a stored procedure that turns them
 * into component items.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Lantelin.Implement;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class LliaoBackAppService
    {


        /// <summary>
        /// Casts the inherited SheetValidator, so it throws InvalidCastException if that validator
        /// is not an ILliaoBackValidator.
        /// </summary>
        protected virtual ILliaoBackValidator Validator
        {
            get
            {
                return (ILliaoBackValidator)this.SheetValidator;
            }
        }

        #region 重载


        /// <summary>
        /// Sets sub_amt to valid_price × real_qty on every row of details, addedDetails and
        /// updatedDetails, then defers to the base save; a null price or quantity counts as zero,
        /// e.g. price 2.5 and quantity 4 give 10, while a null price gives 0.
        /// </summary>
        protected override void BeforeUpdateSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, List<t_ms_sheet_detail> addedDetails, List<t_ms_sheet_detail> deletedDetails, List<t_ms_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists are swapped for empty ones so the loops and the base
            // call receive lists; details itself is enumerated directly and must not be null.
            if (addedDetails == null)
            {
                addedDetails = new List<t_ms_sheet_detail>();
            }
            if (updatedDetails == null)
            {
                updatedDetails = new List<t_ms_sheet_detail>();
            }
            foreach (var item in details)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            foreach (var item in addedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            foreach (var item in updatedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// Returns null for a null DTO; otherwise the sheet number comes from _sheetNoSrv with the
        /// "RE" prefix and the caller's branchNo, not the DTO's branch_no.
        /// </summary>
        protected override t_ms_sheet_master CreateNewMaster(LliaoBackMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            t_ms_sheet_master master = new t_ms_sheet_master();
            master.branch_no = dto.branch_no;
            // Both d_branch_no and bom_branch_no take the DTO's bom_branch_no.
            master.d_branch_no = dto.bom_branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.bom_branch_no = dto.bom_branch_no;
            master.trans_flag = "";
            master.trans_no = "RE";
            master.db_no = ("+");
            master.oper_date = dto.oper_date;
            // A new sheet records the calling operator, whereas CreateUpdateMaster keeps
            // dto.oper_id.
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.sheet_no = this._sheetNoSrv.GetSheetNo("RE", branchNo);
            master.branch_flag = "";
            // Every sheet built here starts as not approved with order status Not.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            return master;
        }

        protected override t_ms_sheet_master CreateUpdateMaster(LliaoBackMasterDTO dto, string operId, string branchNo)
        {
            t_ms_sheet_master master = new t_ms_sheet_master();
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.bom_branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.bom_branch_no = dto.bom_branch_no;
            master.trans_flag = "";
            master.trans_no = "RE";
            master.db_no = ("+");
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            // The existing sheet number is reused so the update addresses the stored sheet rather
            // than drawing a new number.
            master.sheet_no = dto.sheet_no;
            master.branch_flag = "";
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            return master;
        }

        /// <summary>
        /// Copies values set during the save (sheet number, time stamp, amount, print count) and
        /// the operator back into the DTO returned to the caller.
        /// </summary>
        protected override void DealNewReturnMasterDTO(LliaoBackMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        /// <summary>
        /// After an update only the modifier name and the new time stamp are returned.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(LliaoBackMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 转换新建表体数据
        /// </summary>
        protected override t_ms_sheet_detail CreateDetail(string sheetNo, LliaoBackDetailDTO dto)
        {
            t_ms_sheet_detail detail = new t_ms_sheet_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.large_qty = dto.large_qty;
            detail.sale_price = dto.sale_price;
            detail.memo = dto.memo;
            detail.real_qty = dto.real_qty;
            detail.sheet_no = sheetNo;
            // A missing production date defaults to the current local time.
            detail.produce_date = dto.produce_date ?? DateTime.Now;
            // Taken from the DTO here; rows passed to BeforeUpdateSave have it recomputed from
            // valid_price and real_qty.
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.branch_no = dto.branch_no;
            detail.bom_no = dto.bom_no;
            detail.valid_price = dto.valid_price;
            return detail;
        }

        /// <summary>
        /// 表头更新的字段
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, dynamic>>> GetMasterUpdateProperties()
        {
            // Lists the master columns named for the update; fields such as approve_flag, trans_no
            // and oper_date are not in the list.
            List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, dynamic>>> ps = new List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, dynamic>>>();
            ps.Add(e => e.branch_no);
            ps.Add(e => e.memo);
            ps.Add(e => e.db_no);
            ps.Add(e => e.order_man);
            ps.Add(e => e.sheet_amt);
            ps.Add(e => e.sheet_amt);
            return ps;
        }

        /// <summary>
        /// 表体更新的字段
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_ms_sheet_detail, dynamic>>> GetDetailUpdateProperties()
        {
            // Lists the detail columns named for the update, including order_qty and orgi_price,
            // which CreateDetail does not set.
            List<System.Linq.Expressions.Expression<Func<t_ms_sheet_detail, dynamic>>> ps = new List<System.Linq.Expressions.Expression<Func<t_ms_sheet_detail, dynamic>>>();
            ps.Add(e => e.item_no);
            ps.Add(e => e.large_qty);
            ps.Add(e => e.memo);
            ps.Add(e => e.order_qty);
            ps.Add(e => e.orgi_price);
            ps.Add(e => e.produce_date);
            ps.Add(e => e.real_qty);
            ps.Add(e => e.sale_price);
            ps.Add(e => e.sheet_no);
            ps.Add(e => e.sub_amt);
            ps.Add(e => e.tax);
            ps.Add(e => e.valid_price);
            return ps;
        }
        #endregion
        /// <summary>
        /// Looks up which detail item numbers have combine_sta "P" in t_bd_item_info; if any match,
        /// it writes a message naming them and runs dbo.pr_dm_autoprocess_combitem for the sheet,
        /// and if none match, msg is left as the caller passed it.
        /// </summary>
        private bool AutoProcessToComponent(t_ms_sheet_master master, List<t_ms_sheet_detail> details, ref string msg)
        {
            var itemNos = details.Select(e => e.item_no).ToList();
            // The query is deferred until ToList, and Contains over itemNos becomes a membership
            // filter on item_no in the database.
            var folwItem = this.Repository.t_bd_item_info
                .Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var autoItemList = folwItem.ToList();

            if (autoItemList != null && autoItemList.Count > 0)
            {
                // Items A1 and B2, for example, are listed as "A1,B2" inside the message.
                string agg = string.Join(",", autoItemList.ToArray());
                msg = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品出库!", agg);

                #region 通过存储过程将加工商品转化为成分商品
                SqlParameter[] sqlparm = {
                                      new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                                          new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20)
                                  };
                // The procedure gets the trimmed sheet number as a VarChar(20), so master.sheet_no
                // must not be null.
                sqlparm[0].Value = master.sheet_no.Trim();
                // The temporary sheet number parameter is always sent as an empty string.
                sqlparm[1].Value = string.Empty;
                int row = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no", sqlparm);
                #endregion
                return true;
            }
            return true;
        }
    }
}
