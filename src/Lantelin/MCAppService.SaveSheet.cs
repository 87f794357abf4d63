/*
 * Supplies the assembly-sheet ("MC") hooks for a shared master/detail save flow in the base class.
 * It turns DTOs into master and detail entities for new and updated sheets, recomputes detail
 * subtotals before a new save, and returns expression lists naming the master and detail columns
 * for updates. It also checks a sheet for items marked for automatic processing and, if any are
 * found, runs a stored procedure on that sheet. The constructor creates the sheet-number service
 * that CreateNewMaster relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Lantelin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.SqlClient;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    /// <summary>
    /// 组装拆卸业务的应用服务类
    /// </summary>
    public partial class MCAppService
    {
        /// <summary>
        /// 单据编码器
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        /// <summary>
        /// Passes an MCValidator to the base constructor and creates the setting, sheet-number and
        /// price services; CreateNewMaster calls _sheetNoSrv, so this must run first.
        /// </summary>
        public MCAppService()
            : base(new MCValidator())
        {
            _MCSetSrv = new MCSetting();
            _sheetNoSrv = new SheetNoService();
            _priceSrv = new PriceService();
        }

        /// <summary>
        /// The cast goes through object, so it compiles whatever SheetValidator's static type is; a
        /// validator that does not implement IMBValidator fails only at runtime with
        /// InvalidCastException.
        /// </summary>
        protected virtual IMBValidator Validator
        {
            get { return (IMBValidator)(object)SheetValidator; }
        }

        #region “新增”和“更新”操作钩子方法重写
        /// <summary>
        /// 新增单据之前的业务处理钩子
        /// </summary>
        /// <param name="master">新增单据的单据主对象</param>
        /// <param name="details">新增单据的单据明细表列表</param>
        /// <param name="operId">操作人编号</param>
        /// <param name="branchNo">操作人所属门店编号</param>
        protected override void BeforeNewSave(t_ms_sheet_master master, List<t_ms_sheet_detail> details, string operId, string branchNo)
        {
           
            // Overwrites any sub_amt copied from the DTO with valid_price × real_qty, treating
            // null as 0: price 2.5 and quantity 4 give 10, while a null price gives 0.
            foreach (t_ms_sheet_detail item in details)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() *
                        item.real_qty.GetValueOrDefault();
                // Every detail takes the master's branch, whatever branch its DTO carried.
                item.branch_no = master.branch_no;
            }
            // Called after the loop so the base hook sees the recomputed subtotals and branches.
            base.BeforeNewSave(master, details, operId, branchNo);
        }


        #endregion

        #region 新增和更新获取新主表对象的钩子重写

        /// <summary>
        /// A null DTO yields a null master. The sheet number comes from the "MC" prefix and the
        /// operator's branchNo, not dto.branch_no, and oper_id comes from the operId parameter.
        /// </summary>
        protected override t_ms_sheet_master CreateNewMaster(MCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            t_ms_sheet_master newMst = new t_ms_sheet_master();
            //组装
            newMst.comb_item_no = dto.bom_item_no;
            newMst.com_item_qty = dto.Com_item_qty;
            newMst.price = dto.price;
            newMst.branch_no = dto.branch_no;
            newMst.order_man = dto.order_man;
            newMst.memo = dto.memo;
            newMst.bom_branch_no = dto.bom_branch_no;
            newMst.trans_flag = "";
            newMst.trans_no = "MC";
            newMst.db_no = "+";
            newMst.oper_date = dto.oper_date;
            newMst.oper_id = operId;
            newMst.time_stamp = dto.time_stamp;
            newMst.sheet_no = _sheetNoSrv.GetSheetNo("MC", branchNo);
            newMst.approve_flag = ApproveFlag.NotApproved;
            newMst.order_status = OrderStatus.Not;
            newMst.branch_flag = "";
            return newMst;
        }

        /// <summary>
        /// Unlike CreateNewMaster, this has no null check, keeps the DTO's existing sheet_no and
        /// oper_id, and leaves comb_item_no, com_item_qty and price unset; the approval flag is
        /// reset to NotApproved.
        /// </summary>
        protected override t_ms_sheet_master CreateUpdateMaster(MCMasterDTO dto, string operId, string branchNo)
        {
            t_ms_sheet_master newMst = new t_ms_sheet_master();
            newMst.branch_no = dto.branch_no;
            newMst.order_man = dto.order_man;
            newMst.memo = dto.memo;
            newMst.bom_branch_no = dto.bom_branch_no;
            newMst.trans_flag = "";
            newMst.trans_no = "MC";
            newMst.db_no = "+";
            newMst.oper_date = dto.oper_date;
            newMst.oper_id = dto.oper_id;
            newMst.time_stamp = dto.time_stamp;
            newMst.sheet_no = dto.sheet_no;
            newMst.approve_flag = ApproveFlag.NotApproved;
            newMst.order_status = OrderStatus.Not;
            newMst.branch_flag = "";
            return newMst;
        }
        #endregion

        #region 新增、修改和查询后返回主表界面DTO前的钩子重写

        #endregion


        #region 创建新单据明细对象时的钩子
        protected override t_ms_sheet_detail CreateDetail(string sheetNo, MCDetailDTO dto)
        {
            t_ms_sheet_detail newdetail = new t_ms_sheet_detail();
            newdetail.flow_id = dto.flow_id;
            newdetail.row_id = dto.row_id;
            newdetail.item_no = dto.item_no;
            newdetail.large_qty = dto.large_qty;
            newdetail.sale_price = dto.sale_price;
            newdetail.memo = dto.memo;
            newdetail.real_qty = dto.real_qty;
            newdetail.sheet_no = sheetNo;
            // A missing production date defaults to the current local time.
            newdetail.produce_date = dto.produce_date.HasValue ? dto.produce_date.Value :
                DateTime.Now;

            newdetail.sub_amt = dto.sub_amt;
            newdetail.tax = dto.tax;
            newdetail.branch_no = dto.branch_no;
            newdetail.bom_no = dto.bom_no;
            // The DTO's price becomes valid_price, which BeforeNewSave uses to compute sub_amt on
            // a new save.
            newdetail.valid_price = dto.price;
            return newdetail;
        }
        #endregion
        #region 获取单据主表需要更新的属性集合

        /// <summary>
        /// Fields such as oper_date and bom_branch_no are set by CreateUpdateMaster but are not
        /// among the expressions returned here.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, Object>>> GetMasterUpdateProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, Object>>> properties = new List<System.Linq.Expressions.Expression<Func<t_ms_sheet_master, Object>>>();
            properties.Add(e => e.branch_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.db_no);
            properties.Add(e => e.order_man);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.sheet_amt);
            return properties;
        }
         #endregion

        #region 获取单据单据明细需要更新的属性集合
        /// <summary>
        /// branch_no, bom_no and flow_id, although filled by CreateDetail, are not among the
        /// returned detail expressions.
        /// </summary>
        protected override List<Expression<Func<t_ms_sheet_detail, Object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_ms_sheet_detail, Object>>> properties = new List<Expression<Func<t_ms_sheet_detail, Object>>>();
            properties.Add(e => e.item_no);
            properties.Add(e => e.large_qty);
            properties.Add(e => e.memo);
            properties.Add(e => e.order_qty);
            properties.Add(e => e.orgi_price);
            properties.Add(e => e.produce_date);
            properties.Add(e => e.real_qty);
            properties.Add(e => e.sale_price);
            properties.Add(e => e.sheet_no);
            properties.Add(e => e.sub_amt);
            properties.Add(e => e.tax);
            properties.Add(e => e.valid_price);
            return properties;
        }
        #endregion


        #region 判断单据中是否包含了存在自动加工关系的商品，如果有，给出提示
        /// <summary>
        /// msg is assigned only when a matching item is found; otherwise it keeps the caller's
        /// value.
        /// </summary>
        private bool AutoProcessToComponent(t_ms_sheet_master master, List<t_ms_sheet_detail> details, ref string msg)
        {
            //查询在商品信息表中被设置为自动加工的商品
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            // Matches only items whose combine_sta is "P" and whose number appears on the sheet;
            // the query runs against the database when ToList is called.
            var items = from i in Repository.t_bd_item_info
                        where i.combine_sta == "P" && itemNos.Contains(i.item_no)
                        select i.item_no;
            var itemlist = items.ToList();
            if (itemlist != null && itemlist.Count > 0)
            {
                // The message names every matched item, comma-joined, for example "A01,B02".
                string itemNoStr = string.Join(",", itemlist.ToArray());
                msg = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品出库!",
                    itemNoStr);

                // Both parameters are VarChar(20). sheet_no is trimmed before it is sent, so a
                // null sheet_no throws here, and tempsheet_no is always sent as an empty string.
                SqlParameter[] sqlparams = new SqlParameter[2];
                sqlparams[0] = new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20);
                sqlparams[1] = new SqlParameter("@tempsheet_no", System.Data.SqlDbType.VarChar, 20);
                sqlparams[0].Value = master.sheet_no.Trim();
                sqlparams[1].Value = string.Empty;

                int p = Repository.Database.ExecuteSqlCommand(@"exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no", sqlparams);
                return true;
            }
            return true;
        }
        #endregion

    }

}
