/*
 * Extends the partial UIAppService for warehouse sheets. It lists the detail columns an update
 * writes and hands post-update work to the base class. It also converts items on a sheet whose
 * combine_sta is "1" (bundled) or "P" (auto-processed) by running a stored procedure keyed on the
 * sheet number. The stop flow builds a minimal master with Stop status, limits the write to three
 * columns, then copies the new state back into the returned DTO.
 */
namespace EVMETOR.ESHOP5.Application.Wsm
{
    using Domain.Core;
    using Entity;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Data;
    using System.Data.Entity.Infrastructure;
    using System.Data.SqlClient;
    using System.Transactions;

    public partial class UIAppService
    {

        /// <summary>
        /// Each expression names one t_wm_sheet_detail column that this override supplies for a
        /// detail update, so columns left out of the list are not part of it.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_wm_sheet_detail, object>>> properties = new List<Expression<Func<t_wm_sheet_detail, object>>>();
            properties.Add(e => e.item_no);
            properties.Add(e => e.large_qty);
            properties.Add(e => e.memo);
            properties.Add(e => e.order_qty);
            properties.Add(e => e.orgi_price);
            properties.Add(e => e.num1);
            properties.Add(e => e.valid_price);

            properties.Add(e => e.real_qty);
            properties.Add(e => e.row_id);
            properties.Add(e => e.sale_price);
            properties.Add(e => e.send_qty);
            properties.Add(e => e.sheet_no);
            properties.Add(e => e.sub_amt);
            properties.Add(e => e.tax);
            properties.Add(e => e.memo1);
            properties.Add(e => e.memo2);
            properties.Add(e => e.produce_date);
            properties.Add(e => e.valid_date);
            properties.Add(e => e.item_barcode);
            properties.Add(e => e.cost_price);

            return properties;
        }

        protected override bool AfterUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails,
          List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // No extra post-update work here; all arguments, including err, go to the base
            // implementation unchanged.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 捆绑转成分到入库单
        /// </summary>
        public bool CombineStaToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            // Duplicate item numbers in details do not repeat rows, because the query filters
            // t_bd_item_info rather than joining it.
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            // Only items whose combine_sta is exactly "1" match; the Contains on the local list is
            // sent to the database as part of the query.
            List<string> combItemNos = this.Repository.t_bd_item_info
                .Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no))
                .Select(i => i.item_no)
                .ToList();
            if (combItemNos != null && combItemNos.Count > 0)
            {
                // Builds a string such as "A,B,", and Trim(',') then gives "A,B" for the message.
                string combineItem = "";
                foreach (string item in combItemNos)
                {
                    combineItem += item + ",";
                }
                if (!string.IsNullOrEmpty(combineItem))
                {
                    // err carries a notice listing the matched items, yet the method still returns
                    // true, so callers cannot use the return value to tell whether a conversion
                    // ran.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品入库!", combineItem.Trim(','));
                }

                // master.sheet_no must not be null because it is trimmed here. The parameter is
                // VarChar(20).
                SqlParameter[] parameters = { 
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20) { Value = master.sheet_no.Trim() }
                };
                // The procedure runs only when at least one item on the sheet matched.
                int result = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_combitem @sheet_no", parameters);
            }
            // Returns true on every path, including when no items matched.
            return true;
        }

        /// <summary>
        /// 自动加工到出库单
        /// </summary>
        public bool AutoProcessToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            // Same flow as CombineStaToComponent, but it matches combine_sta "P" and calls a
            // different procedure.
            List<string> combItemNos = this.Repository.t_bd_item_info
                .Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no))
                .Select(i => i.item_no)
                .ToList();
            if (combItemNos != null && combItemNos.Count > 0)
            {
                string combineItem = "";
                foreach (string item in combItemNos)
                {
                    combineItem += item + ",";
                }
                if (!string.IsNullOrEmpty(combineItem))
                {
                    err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品出库!", combineItem.Trim(','));
                }

                // @tempsheet_no is always passed as an empty string.
                SqlParameter[] parameters = { 
                    new SqlParameter("@sheet_no", SqlDbType.VarChar, 20) { Value = master.sheet_no.Trim() },
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20) { Value = "" }
                };
                int result = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_autoprocess_combitem @sheet_no,@tempsheet_no", parameters);
            }
            return true;
        }

        #region 停用/恢复

        /// <summary>
        /// A null dto yields null. Otherwise only the key, time_stamp, modifier fields and Stop
        /// status are filled, and every other property keeps its default.
        /// </summary>
        protected override t_wm_sheet_master CreateStopMaster(RIMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            return new t_wm_sheet_master()
            {
                sheet_no = dto.sheet_no
                ,
                time_stamp = dto.time_stamp
                   ,
                modified_id = operId
                   ,
                modified_date = DateTime.Now
                   ,
                order_status = OrderStatus.Stop
            };
        }

        /// <summary>
        /// Only these three columns are written for a stop. sheet_no and time_stamp are set on the
        /// entity in CreateStopMaster but are not in this list.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterStopProperties()
        {
            List<Expression<Func<t_wm_sheet_master, object>>> properties = new List<Expression<Func<t_wm_sheet_master, object>>>();

            properties.Add(e => e.order_status);
            properties.Add(e => e.modified_date);
            properties.Add(e => e.modified_id);

            return properties;
        }

        /// <summary>
        /// Marks the DTO as stopped and copies the modify date and time_stamp from master, so the
        /// caller sees the values held after the stop.
        /// </summary>
        protected override void DealStopReturnMasterDTO(RIMasterDTO mstDTO, t_wm_sheet_master master, string operId
            , string operName, string branchNo, string branchName)
        {
            mstDTO.isStop = true;
            mstDTO.modify_date = master.modified_date;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        #endregion

    }
}
