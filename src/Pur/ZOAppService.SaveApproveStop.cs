/*
 * Supplies the sheet-specific save, approve and stop hooks of the ZO transfer sheet by overriding
 * members of a base service. After a new or updated save, any bundle items among the detail rows
 * cause the dbo.pr_zm_combitem stored procedure to run for the sheet number. Before approval, rows
 * whose real and send quantities are both zero are dropped and the sheet is saved again. Line
 * amounts are then recomputed, and their sum is checked against the stored master amount. Approve
 * and stop each build a partial master from the DTO, name the master columns they may write, and
 * copy the results back onto the DTO.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;


namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 调拨单(水吧转货)应用服务。
    /// </summary>
    public partial class ZOAppService
    {
        /// <summary>
        /// 明细单可更新字段
        /// </summary>
        protected override List<Expression<Func<t_zm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // Columns are named by lambda rather than by string, so renaming an entity property
            // breaks the build instead of silently leaving it out of this list.
            var properties = new List<Expression<Func<t_zm_sheet_detail, object>>>();
            properties.Add(e => e.item_no);
            properties.Add(e => e.large_qty);
            properties.Add(e => e.memo);
            properties.Add(e => e.item_barcode);
            //增加生产日期修改功能
            properties.Add(e => e.produce_date);
            properties.Add(e => e.real_qty);
            properties.Add(e => e.row_id);
            properties.Add(e => e.sale_price);
            properties.Add(e => e.send_qty);
            properties.Add(e => e.sheet_no);
            properties.Add(e => e.sub_amt);
            properties.Add(e => e.tax);
            properties.Add(e => e.valid_price);
            return properties;
        }

        /// <summary>
        /// 保存后:转换捆绑商品的处理
        /// 
        /// 如果单据包含捆绑商品将转换成成分商品(如果有)
        /// </summary>
        protected override bool AfterNewSave(t_zm_sheet_master master, List<t_zm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Bundle conversion runs before the base hook, and a false result stops the base call.
            // When bundle items exist, err comes back holding a notice even though the call
            // succeeded.
            if (!this.CombineStaToComponent(master, details, ref err)) return false;

            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_zm_sheet_master master, List<t_zm_sheet_detail> details, List<t_zm_sheet_detail> addedDetails, List<t_zm_sheet_detail> deletedDetails, List<t_zm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // The full details list is passed, not just the added or updated rows, so an edit
            // re-runs conversion for every bundle item still on the sheet.
            if (!this.CombineStaToComponent(master, details, ref err)) return false;

            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 成分处理,如果是捆绑商品且数量不能等于0,则成分商品数量为捆绑商品*(明细该商品数量除价格)
        /// </summary>
        private bool CombineStaToComponent(t_zm_sheet_master master, List<t_zm_sheet_detail> details, ref string msg)
        {
            //{获取所有捆绑商品}
            var itemNos = details.Select(e => e.item_no).ToList();
            // Finds which detail item numbers are flagged combine_sta "1" in the item table.
            // Contains on the local list becomes an IN filter, so duplicate item numbers in the
            // details do not duplicate the results.
            IQueryable<string> q = from i in Repository.t_bd_item_info
                                   where i.combine_sta == "1"
                                    && itemNos.Contains(i.item_no)
                                   select i.item_no;
            var itemNosList = q.ToList();
            if (itemNosList != null && itemNosList.Count > 0)
            {
                // Every bundle item found is listed in the message, for example "A01,B02".
                var itemStrs = string.Join(",", itemNosList.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品!", itemStrs);

                var paras = new SqlParameter[]
                {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20)
                };
                // The sheet number is trimmed to fit the 20-character VarChar parameter; a null
                // sheet_no throws here.
                paras[0].Value = master.sheet_no.Trim();

                //*存储过程:pr_zm_combitem , @sheet_no=单据编号 
                //功能:如果是捆绑商品且数量不能等于0,则成分商品数量为捆绑商品*(明细该商品数量除价格)
                this.Repository.Database.ExecuteSqlCommand(@"exec dbo.pr_zm_combitem @sheet_no", paras);
            }

            // The shown path returns true whether or not any bundle items were found.
            return true;
        }

        /// <summary>
        /// 创建保存审核单头表。注意不需要处理时间戳
        /// </summary>
        protected override t_zm_sheet_master CreateApproveMaster(ZOMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master, leaving the caller to handle the absent entity.
            if (dto == null) return null;
            var master = new t_zm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.supcust_no = dto.sup_no;
            master.valid_date = dto.valid_date;
            master.order_man = dto.order_man;
            // The DTO's time stamp is carried over unchanged, so the master holds the version the
            // client last saw.
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            master.trans_no = "ZO";
            return master;
        }

        /// <summary>
        /// 处理审核返回的dto
        /// </summary>
        protected override void DealApproveReturnMasterDTO(ZOMasterDTO mstDTO, t_zm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        /// <summary>
        /// 审核单头可更新属性
        /// </summary>
        protected override List<Expression<Func<t_zm_sheet_master, object>>> GetMasterApproveProperties()
        {
            // Only these three master columns are named for the approval write; the other values
            // set in CreateApproveMaster are not in this list.
            var properties = new List<Expression<Func<t_zm_sheet_master, object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.work_date);
            return properties;
        }
        /// <summary>
        /// 审核前：
        /// 1.移除实收数量和发货数量都为0的明细行，并保存修改后的单据
        /// 2.重新计算明细金额，并与单头金额比较，相差超过1分时不能审核
        /// </summary>
        protected override bool BeforeApprove(t_zm_sheet_master master, List<t_zm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            //1.处理审核前数据回传
            try
            {
                //数量为0的行数据不在明细单中，加到删除明细单中
                var delItems = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                // Removal works on the caller's list, so the caller also sees the trimmed details
                // after this method returns.
                if (delItems != null && delItems.Count > 0)
                {
                    foreach (var item in delItems)
                    {
                        details.Remove(item);        //从原单中移除此行记录
                    }
                    // If every row had zero quantities, approval is refused rather than saving an
                    // empty sheet.
                    if (!(details.Count > 0))
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, delItems, ref err))
                    {
                        return false;
                    }

                    // The removed rows are passed to the update save so they are deleted from
                    // storage before the amount check reads the master.
                    if (!this.SaveUpdate(master, details, null, delItems, null, operId, branchNo, ref err)) return false;
                }
                //2.0重新计算总金额,金额不合理时修复

                //2.1计算明细单子的商品金额
                Nullable<decimal> amtSum = 0;
                foreach (var item in details)
                {
                    Nullable<decimal> sms;

                    // Rows with a null or non-positive valid_price keep their stored sub_amt.
                    // Example: price 2.5, real_qty 4 and sub_amt 9.9 give bb 10 and limit 0.0002;
                    // the gap of 0.1 exceeds the limit, so sub_amt becomes 10.0000.
                    if (item.valid_price > 0)
                    {
                        decimal subAmt = item.sub_amt.GetValueOrDefault();
                        decimal bb = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
                        //如果重新计算的金额于之前的金额相差
                        decimal limitAmt = item.real_qty.GetValueOrDefault() * (decimal)0.00005;
                        if (Math.Abs(subAmt - bb) > limitAmt)
                        {
                            item.sub_amt = Math.Round(item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault(), 4, MidpointRounding.AwayFromZero);//采购的金额保留4位小数
                        }
                    }
                    // A null sub_amt makes the nullable sum null, and the later .Value call then
                    // throws into the catch below.
                    sms = amtSum + item.sub_amt;
                    amtSum = sms;
                }

                //2.2与头表单头金额进行比较,误差不大于1分时可以忽略
                var mst = this.Repository.t_zm_sheet_master.Where(t => t.sheet_no == master.sheet_no).FirstOrDefault();
                if (mst != null)
                {
                    // A gap of up to one cent is tolerated; for example, a stored 100.00 against a
                    // summed 100.008 passes.
                    if (Math.Abs((mst.sheet_amt - amtSum).Value) > (decimal)0.01)
                    {
                        err = string.Format("单据金额{0}与明细列表汇总金额{1}不相等，请尝试重新保存！", mst.sheet_amt, amtSum);
                        return false;    //不通过
                    }
                }

                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception, including a failed save, becomes the error text and a refusal to
                // approve.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 审核后
        /// </summary>
        protected override bool AfterApprove(t_zm_sheet_master master, List<t_zm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // No ZO-specific work is added after approval.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// 创建保存终止单头表。注意不需要处理时间戳
        /// </summary>
        protected override t_zm_sheet_master CreateStopMaster(ZOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var master = new t_zm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.supcust_no = dto.sup_no;
            master.valid_date = dto.valid_date;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;

            // The stop master records who stopped it and when, instead of the approval fields.
            master.modified_id = operId;
            master.modified_date = DateTime.Now;
            master.order_status = OrderStatus.Stop;
            return master;
        }
        /// <summary>
        /// 终止单可更新属性
        /// </summary>
        protected override List<Expression<Func<t_zm_sheet_master, object>>> GetMasterStopProperties()
        {
            var properties = new List<Expression<Func<t_zm_sheet_master, object>>>();

            // Only the status and modification columns are named for the stop write.
            properties.Add(e => e.order_status);
            properties.Add(e => e.modified_date);
            properties.Add(e => e.modified_id);
            return properties;
        }
        /// <summary>
        /// 处理终止返回的dto
        /// </summary>
        protected override void DealStopReturnMasterDTO(ZOMasterDTO mstDTO, t_zm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The DTO is flagged as stopped, and the modifier's id and name are echoed back.
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

    }
}
