/*
 * Supplies the sheet-specific hooks the base service calls when updating and approving
 * t_wm_sheet_master and t_wm_sheet_detail records. These hooks return property lists naming the
 * columns an update or an approval writes, build the approved master from an SSMasterDTO, and copy
 * the approval results back onto that DTO. Two public methods compare the sheet's detail items
 * with t_bd_item_info by combine_sta. When any item matches, they put a notice naming those items
 * in err and run a stored procedure on the sheet number. Both return true whatever they find.
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class USAppService

    {
        /// <summary>
        /// Master columns written on update; time_stamp, oper_id and the approval fields are not in
        /// this list.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var l = new List<Expression<Func<t_wm_sheet_master, object>>>();
            l.Add(e => e.branch_no);
            l.Add(e => e.memo);
            l.Add(e => e.modified_date);
            l.Add(e => e.modified_id);
            l.Add(e => e.order_man);
            l.Add(e => e.sheet_amt);
            l.Add(e => e.supcust_no);
            l.Add(e => e.valid_date);
            l.Add(e => e.car_id);
            l.Add(e => e.discount);

            return l;
        }

        /// <summary>
        /// Detail columns written on update; the keys sheet_no and row_id are listed alongside the
        /// quantity, price and amount fields.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            var l = new List<Expression<Func<t_wm_sheet_detail, object>>>();
            l.Add(e => e.item_no);
            l.Add(e => e.large_qty);
            l.Add(e => e.memo);
            l.Add(e => e.order_qty);
            l.Add(e => e.orgi_price);
            l.Add(e => e.num1);
            l.Add(e => e.valid_price);
            l.Add(e => e.real_qty);
            l.Add(e => e.row_id);
            l.Add(e => e.sale_price);
            l.Add(e => e.send_qty);
            l.Add(e => e.sheet_no);
            l.Add(e => e.sub_amt);
            l.Add(e => e.tax);

            return l;
        }

        /// <summary>
        /// Adds no behaviour of its own: it passes every argument, including err by reference,
        /// straight to the base and returns its result.
        /// </summary>
        protected override bool AfterUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details,
                    List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails,
                    string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// Handles bundle items, whose combine_sta is "1". For example, if the details hold items
        /// A, B and C and only B is flagged, err names B and pr_wm_combitem runs once for the
        /// sheet.
        /// </summary>
        public bool CombineStaToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {


            // Matching is by membership only, so an item repeated across detail rows does not
            // change which items are found.
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            var data = this.Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            List<String> combItemList = data.ToList();
            if (combItemList != null && combItemList.Count > 0)
            {
                // Joins the matched item numbers with trailing commas; Trim(',') later turns
                // "A,B," into "A,B".
                string str = "";
                foreach (String s in combItemList)
                {
                    str += s + ",";
                }
                if (!string.IsNullOrEmpty(str))
                {
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品出库!", str.Trim(','));
                }


                var prarms = new[]{
                            new SqlParameter("@sheet_no", SqlDbType.VarChar,20),
                            new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
                            };
                // The sheet number is trimmed so that padding is not passed to the procedure;
                // @tempsheet_no is sent as an empty string.
                prarms[0].Value = master.sheet_no.Trim();
                prarms[1].Value = "";

                //商品捆绑成分商品的存储过程
                var row = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_combitem @sheet_no,@tempsheet_no", prarms);
            }

            // The result is true whether or not any item matched; err carries an informational
            // notice, not a failure.
            return true;
        }

        /// <summary>
        /// Same flow as CombineStaToComponent, but it selects items with combine_sta "P" and runs
        /// pr_wm_autoprocess_combitem instead.
        /// </summary>
        public bool AutoProcessToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {


            List<string> itemNos = details.Select(e => e.item_no).ToList();
            var data = this.Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            List<String> combItemList = data.ToList();
            if (combItemList != null && combItemList.Count > 0)
            {
                string str = "";
                foreach (String s in combItemList)
                {
                    str += s + ",";
                }
                if (!string.IsNullOrEmpty(str))
                {
                    err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品出库!", str.Trim(','));
                }


                var prarms = new[]{
                            new SqlParameter("@sheet_no", SqlDbType.VarChar,20),
                            new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20)
                            };
                prarms[0].Value = master.sheet_no.Trim();
                prarms[1].Value = "";

                //自动加工商品捆绑成分商品的存储过程
                var row = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_autoprocess_combitem @sheet_no,@tempsheet_no", prarms);
            }

            return true;
        }

        /// <summary>
        /// Returns null for a null dto. It maps cust_no to supcust_no and sale_man to order_man,
        /// stamps the current operator as confirm_man, takes work_date from the local clock, marks
        /// the sheet Approved and sets trans_no to "SS".
        /// </summary>
        protected override t_wm_sheet_master CreateApproveMaster(SSMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            return new t_wm_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                supcust_no = dto.cust_no,
                valid_date = dto.valid_date,
                order_man = dto.sale_man,
                car_id = dto.car_id,
                time_stamp = dto.time_stamp,
                oper_id = dto.oper_id,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                trans_no = "SS"
            };
        }

        /// <summary>
        /// Mirrors the approval onto the returned DTO: work_date and time_stamp come from the
        /// master, confirm_man and its name come from the operator, and isApproved is set to true.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(SSMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// Approval writes just these three columns, matching the values CreateApproveMaster sets.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterApproveProperties()
        {
            var l = new List<Expression<Func<t_wm_sheet_master, object>>>();
            l.Add(e => e.approve_flag);
            l.Add(e => e.confirm_man);
            l.Add(e => e.work_date);

            return l;
        }

    }
}
