/*
 * Supplies the outbound-notice hooks that a generic master/detail business service base class
 * calls. One hook builds a sheet master entity from the incoming DTO, and another copies stored
 * values back into the DTO that is returned after creation. Two more list the master and detail
 * columns that an update may write. A private helper finds detail items flagged with combine_sta
 * "P", writes a message naming them and, when any exist, runs a stored procedure keyed by the
 * trimmed sheet number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.AutoMapper;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 出库通知单应用服务
    /// </summary>
    public partial class OOAppService : BaseBusinessAppService<OOMasterDTO, OODetailDTO, OOOrderDTO, OOItemDTO, t_im_sheet_master, t_im_sheet_detail>
    {


        /// <summary>
        /// Builds a new entity rather than loading one, so approval and order status always start
        /// as not approved and not ordered, whatever the DTO holds.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(OOMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            // The DTO field sup_no is stored as supcust_no.
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            // branch_flag takes the same DTO branch number as branch_no.
            master.branch_flag = dto.branch_no;
            master.reason_no = dto.reason_no;
            master.approve_flag = ApproveFlag.NotApproved;//审核标志初始化为未审核
            master.order_status = OrderStatus.Not;//订货标志初始化为未订货

            //多供应商出库
            master.db_no = dto.db_no;
            return master;
        }
        /// <summary>
        /// Returns the stored sheet number, time stamp, amount and print count to the caller,
        /// together with the current operator's id and name.
        /// </summary>
        protected override void DealNewReturnMasterDTO(OOMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        /// <summary>
        /// Names the master columns handed to the update; approve_flag, order_status and time_stamp
        /// are not in the list.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> pros = new List<Expression<Func<t_im_sheet_master, object>>>();
            pros.Add(e => e.branch_no);
            pros.Add(e => e.memo);
            pros.Add(e => e.db_no);
            pros.Add(e => e.order_man);
            pros.Add(e => e.sheet_amt);
            pros.Add(e => e.supcust_no);
            pros.Add(e => e.sheet_amt);//应付货款
            pros.Add(e => e.reason_no);
            return pros;
        }
        /// <summary>
        /// Names the detail columns handed to the update, including the keys sheet_no and item_no.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_detail, object>>> pros = new List<Expression<Func<t_im_sheet_detail, object>>>();
            pros.Add(e => e.item_no);
            pros.Add(e => e.large_qty);
            pros.Add(e => e.memo);
            pros.Add(e => e.order_qty);
            pros.Add(e => e.orgi_price);
            pros.Add(e => e.produce_date);
            pros.Add(e => e.real_qty);
            pros.Add(e => e.sale_price);
            pros.Add(e => e.sheet_no);
            pros.Add(e => e.sub_amt);
            pros.Add(e => e.valid_date);
            pros.Add(e => e.tax);
            pros.Add(e => e.item_barcode);
            pros.Add(e => e.valid_price);
            return pros;
        }


        #region 出库单新增时判断是否自动加工商品 并进行处理

        /// <summary>
        /// 如果是加工商品  则对加工商品进行转换
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool AutoProcessToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details,ref string msg)
        {
            //判断是否是自动加工商品
            List<string> itemNos = details.Select(e => e.item_no).ToList();

            // The query stays deferred until ToList; Contains over the in-memory list becomes a
            // set test in the database query.
            var ItemsQ= this.Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no);//自动加工商品明细
            List<string> ItemsList = ItemsQ.ToList();
            // When no item matches, msg is left as the caller passed it and no procedure runs.
            if (ItemsList != null && ItemsList.Count > 0)
            {
                // For example, matched items A01 and B02 give "A01,B02" inside the message
                // brackets.
                string strItemList = string.Join(",", ItemsList.ToArray());
                msg = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品出库!", strItemList);
               
                //转换成成分商品
                SqlParameter[] parameters = new SqlParameter[]{
                    new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
                    new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
                }; //定义参数
                // Trimming removes padding before the value goes into the 20-character parameter;
                // the second parameter is sent as an empty string.
                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;

                // Only the sheet number is sent to the procedure; the item list found above is
                // used for the message alone.
                int result = this.Repository.Database.ExecuteSqlCommand(
                    "exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no",
                     parameters);
                // Both paths return true, so a caller can tell that a conversion happened only
                // from msg.
                return true;
            }
            return true;
        }
        #endregion
    }
}
