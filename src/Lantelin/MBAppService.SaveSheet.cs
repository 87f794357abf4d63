/*
 * Builds the master records for sheets of type "MB" and states which master and detail columns the
 * service updates. It also hands detail items flagged as combined to a stored procedure. New
 * sheets get a freshly generated sheet number and the calling operator. Updated sheets keep the
 * number and operator carried in the DTO. Both kinds start as not approved with order status Not.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Lantelin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MBAppService
    {

        /// <summary>
        /// 报货单验证接口对象
        /// </summary>
        protected virtual IMBValidator Validator
        {
            // Casts the base class's SheetValidator to IMBValidator, so any other validator type
            // throws InvalidCastException here.
            get { return (IMBValidator)base.SheetValidator; }
        }



        #region 抽象成员实现


        protected override t_ms_sheet_master CreateNewMaster(MBMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master instead of an exception.
            if (dto == null)
                return null;

            t_ms_sheet_master master = new t_ms_sheet_master();

            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;

            master.bom_branch_no = dto.bom_branch_no;

            //单据传
            master.trans_flag = "";
            master.trans_no = "MB";
            master.db_no = "+";

            master.oper_date = dto.oper_date;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            // The sheet number is generated from the logged-in branch passed as branchNo, not from
            // dto.branch_no, so the two branches can differ.
            master.sheet_no = _sheetNoSrv.GetSheetNo("MB", branchNo);

            master.branch_flag = "";
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            
            return master;
        }

        /// <summary>
        /// 创建更新的主单对象。
        /// </summary>
        /// <param name="dto">主单数据传输对象。</param>
        /// <param name="operId">操作员Id。</param>
        /// <param name="branchNo">登陆门店编号。</param>
        /// <returns>根实体对象。</returns>
        protected override t_ms_sheet_master CreateUpdateMaster(MBMasterDTO dto, string operId, string branchNo)
        {
            // dto is dereferenced without a check and must not be null. The operId and branchNo
            // parameters are not read; operator and sheet number come from the DTO.
            t_ms_sheet_master master = new t_ms_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;
            master.memo = dto.memo;
            master.bom_branch_no = dto.bom_branch_no;
            //单据传
            master.trans_flag = "";
            master.trans_no = "MB";
            master.db_no = "+";
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            master.sheet_no = dto.sheet_no;
            master.branch_flag = "";
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            return master;
        }




        /// <summary>
        /// Lists the master columns this service offers for update. Fields set in
        /// CreateUpdateMaster but absent here, such as approve_flag, order_status or oper_id, are
        /// outside this list.
        /// </summary>
        protected override List<Expression<Func<t_ms_sheet_master, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_ms_sheet_master, object>>>
            {
                m => m.branch_no,
                m => m.memo,
                m => m.db_no,
                m => m.order_man,
                m => m.sheet_amt
            };
        }

        /// <summary>
        /// Lists the detail columns offered for update, including sheet_no and the quantity, price
        /// and amount fields.
        /// </summary>
        protected override List<Expression<Func<t_ms_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_ms_sheet_detail, object>>>
            {
                d => d.item_no,
                d => d.large_qty,
                d => d.memo,
                d => d.order_qty,
                d => d.orgi_price,
                d => d.produce_date,
                d => d.real_qty,
                d => d.sale_price,
                d => d.sheet_no,
                d => d.sub_amt,
                d => d.tax,
                d => d.valid_price
            };
        }

        
        /// <summary>
        /// Looks up which detail item numbers are marked combine_sta "P" in t_bd_item_info and
        /// hands only that case to the stored procedure. msg is assigned only when such items
        /// exist, and the method always returns true. For example, with details A, B and C where
        /// only B is flagged, msg names B and the procedure runs once.
        /// </summary>
        private bool AutoProcessToComponent(t_ms_sheet_master master, List<t_ms_sheet_detail> details, ref string msg)
        {
            //调用存储过程实现自动转换成份商品出库
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            List<string> combineItemNos = this.Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no).ToList();
            // The procedure runs a single time for the whole sheet, however many flagged items
            // were found.
            if (combineItemNos != null && combineItemNos.Count > 0)
            {
                string itemNoStr = string.Join(",", combineItemNos.ToArray());
                msg = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品出库!", itemNoStr);
                SqlParameter[] parms = {
                                           new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                                           new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20)
                                       };
                // master.sheet_no must be non-null; Trim strips surrounding whitespace before it
                // is sent as a 20-character varchar.
                parms[0].Value = master.sheet_no.Trim();
                // The temp sheet number is passed as an empty string.
                parms[1].Value = string.Empty;
                this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no", parms);
            }
            return true;

        }
        #endregion
    }
}
