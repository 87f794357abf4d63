/*
 * Overrides a base sheet service's save, approve and stop hooks for
 * t_pm_sheet_master/t_pm_sheet_detail, and adds item price lookups. After a save, and before an
 * approval, it checks whether any detail item is flagged combine_sta "1" in t_bd_item_info. If one
 * is, it runs the stored procedure pr_pm_combitem on the whole sheet. For approve and stop it
 * builds a partial master from the DTO, names the columns the base should write, and then copies
 * the written values back into the returned DTO.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class YXAppService

    {
        /// <summary>
        /// 单据保存的后置事件
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails,
            List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // The combine step runs before the base after-save hook, and a false result skips the
            // base hook. Unlike in BeforeApprove, nothing here catches a database exception, so
            // one thrown by the stored procedure leaves this method.
            if (!CombineStaToComponent(master, details, ref err)) return false;
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 转换捆绑商品为成分商品
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string msg)
        {
            // Duplicate item numbers are kept, which does no harm in the Contains filter below. An
            // empty details list yields no matches, so the procedure is not run.
            var itemNos = details.Select(e => e.item_no).ToList();
            // Only items whose combine_sta is exactly "1" count. The Contains over the in-memory
            // list is sent to the database as an IN filter on item_no.
            var query = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var itemNolist = query.ToList();
            //转换捆绑商品为成分商品
            if (itemNolist != null && itemNolist.Count > 0)
            {
                // Builds a comma list for the message, so matched items A01 and B02 give
                // "A01,B02".
                var itemNoStr = string.Join(",", itemNolist.ToArray());
                // msg is filled even though the method still returns true, so the caller receives
                // this notice through its ref err string.
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品!", itemNoStr);
                // The sheet number is passed as VarChar(20). It is trimmed first, so a null
                // sheet_no would throw here.
                var parameters = new SqlParameter[] { new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20) };
                parameters[0].Value = master.sheet_no.Trim();
                // Only the sheet number is passed, so the procedure works on the whole sheet
                // rather than on the matched item list.
                this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", parameters);
            }
            return true;
        }


        /// <summary>
        /// 创建审核单据的函数
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_pm_sheet_master CreateApproveMaster(YXMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives a null master, and it is left to the caller to handle that.
            if (dto == null) return null;
            var master = new t_pm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.supcust_no = dto.sup_no;
            master.valid_date = dto.valid_date;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            // Only confirm_man, work_date and approve_flag are new approval data. The copied
            // fields, time_stamp among them, just carry the DTO's values along.
            master.confirm_man = operId;
            // Uses local server time, and DealApproveReturnMasterDTO later copies this same value
            // back into the DTO.
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }


        /// <summary>
        /// 设置主单DTO的审核信息
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealApproveReturnMasterDTO(YXMasterDTO mstDTO, t_pm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The DTO takes work_date and time_stamp from the master built for approval, so the
            // client sees the values that were saved.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }


        /// <summary>
        /// 获取单据审核时要更新字段
        /// </summary>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> GetMasterApproveProperties()
        {
            // Names the columns written on approval. It matches the three fields
            // CreateApproveMaster sets, so a new approval field must be added both there and here.
            var properties = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.work_date);
            return properties;
        }




        /// <summary>
        /// 单据审核的前置事件
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Any exception from the combine procedure or from the base hook becomes err with a
            // false result, instead of propagating.
            try
            {
                if (!CombineStaToComponent(master, details, ref err)) return false;
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }





        /// <summary>
        /// 单据审核的后置事件
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Pure pass-through that adds no purchase-specific step after approval.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }


        /// <summary>
        /// 创建作废单据的函数
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_pm_sheet_master CreateStopMaster(YXMasterDTO dto, string operId, string branchNo)
        {
            // Mirrors CreateApproveMaster, except that it stamps modified_id, modified_date and
            // order_status Stop instead of the approval fields.
            if (dto == null) return null;
            var master = new t_pm_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.supcust_no = dto.sup_no;
            master.valid_date = dto.valid_date;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.modified_id = operId;
            master.modified_date = DateTime.Now;
            master.order_status = OrderStatus.Stop;
            return master;
        }

        /// <summary>
        /// 获取单据作废时要更新字段
        /// </summary>
        /// <returns></returns>
        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> GetMasterStopProperties()
        {
            // Matches the three fields set in CreateStopMaster and must be kept in step with it.
            var properties = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>>();
            properties.Add(e => e.order_status);
            properties.Add(e => e.modified_date);
            properties.Add(e => e.modified_id);
            return properties;
        }


        /// <summary>
        /// 设置主单DTO的作废信息
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="master"></param>
        protected override void DealStopReturnMasterDTO(YXMasterDTO mstDTO, t_pm_sheet_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            // Marks the DTO as stopped and copies the modify date and time_stamp from the master,
            // so the caller sees the stored values.
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 获取主单DTO,无需重写,可根据自身有点重写
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        protected override YXMasterDTO GetMasterDTO(t_pm_sheet_master master)
        {
            return new YXMasterDTO
            {
            };
        }

        public override List<t_pm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Matches sheet_no exactly without trimming. Ordering by row_id keeps the detail rows
            // in their entry order.
            return this.Repository.t_pm_sheet_detail.Where(p => p.sheet_no == sheetNo).OrderBy(t => t.row_id).ToList();
        }



        //获取近效期进价
        public List<PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Throws if the key supplyNo is missing. A present value must be a string or null, or
            // the cast fails.
            string supplyNo = (string)queryParams["supplyNo"];
            List<PriceDTO> list = base.GetValidPrice(branchNo, supplyNo, itemNos);
            return list;
        }

        //获取既定方案内的供应链成本价的扩展方法（baseInfo.js）
        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo,
            Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The same key and cast rules apply to loginBranchNo. Note that the base overload
            // takes itemNos first, then the to-branch and from-branch numbers.
            string operBranchNo = (string)queryParams["loginBranchNo"];
            List<PriceDTO> list = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, operBranchNo);
            return list;
        }


        public override void UpdatePriceInfoForReferenceInfo(EVMETOR.ESHOP5.Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key gives an empty string. Because branchNo and supplyNo are declared
            // dynamic, the GetValidPrice call below is bound at run time.
            dynamic branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            dynamic supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            // Asks for the valid purchase price of this single item from the given branch and
            // supplier.
            List<PriceDTO> priceList = GetValidPrice(branchNo, supplyNo, new List<string> { obj.item_no });

            // A second lookup for the same item, run for the login branch with the argument "2".
            // Its first result fills sale_price.
            List<PriceDTO> purPriceList = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");

            // Only the first entry of each list is used. When a list is empty, the matching price
            // field on obj keeps its old value.
            if (priceList.Any())
            {
                obj.price = priceList.First().price;
            }
            if (purPriceList.Any())
            {
                obj.sale_price = purPriceList.First().price;
            }



        }
    }
}
