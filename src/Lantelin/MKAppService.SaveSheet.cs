/*
 * Maps MK sheet DTOs onto t_ms_sheet_master and t_ms_sheet_detail entities for insert and update,
 * names the columns an update writes, and hands sheets holding combined items to a stored
 * procedure. The overrides fill hooks of the base service. CreateNewMaster requests a new sheet
 * number from _sheetNoSrv, while CreateUpdateMaster keeps the DTO's sheet_no and oper_id.
 * AutoProcessToComponent looks up the detail items flagged with combine_sta "P" and, if any match,
 * sets msg and passes the sheet number to dbo.pr_dm_autoprocess_combitem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Lantelin.Contract;
using EVMETOR.ESHOP5.Domain.Lantelin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Data.SqlClient;
using System.Data.Entity.Infrastructure;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Lantelin
{
    public partial class MKAppService
    {





        protected override t_ms_sheet_master CreateNewMaster(MKMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master before any sheet number is requested;
            // CreateUpdateMaster has no such check.
            if (dto == null)
                return null;

            var master = new t_ms_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;

            master.memo = dto.memo;

            master.bom_branch_no = dto.bom_branch_no;
            master.trans_flag = "";

            master.trans_no = "MK";
            master.db_no = "-";
            master.oper_date = dto.oper_date;
            // The operator comes from the operId argument here, whereas the update path takes
            // dto.oper_id.
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            // The number is requested with prefix "MK" and the branchNo argument, not
            // dto.branch_no.
            master.sheet_no = _sheetNoSrv.GetSheetNo("MK", branchNo);
            master.branch_flag = "";
            // Create and update both reset the sheet to NotApproved with order status Not.
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            return master;
        }

        protected override t_ms_sheet_master CreateUpdateMaster(MKMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_ms_sheet_master();
            master.branch_no = dto.branch_no;
            master.order_man = dto.order_man;

            master.memo = dto.memo;

            master.bom_branch_no = dto.bom_branch_no;
            master.trans_flag = "";

            master.trans_no = "MK";
            master.db_no = "-";
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            // Reusing the DTO's sheet number keeps the update on the same sheet.
            master.sheet_no = dto.sheet_no;
            master.branch_flag = "";
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            return master;
        }


        protected override void DealUpdateReturnMasterDTO(MKMasterDTO mstDTO, t_ms_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Only modify_name and time_stamp are refreshed on the returned DTO.
            mstDTO.modify_name = operName; ;
            mstDTO.time_stamp = master.time_stamp;
        }

        protected override t_ms_sheet_detail CreateDetail(string sheetNo, MKDetailDTO dto)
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
            // A missing produce_date falls back to the current local time.
            detail.produce_date = dto.produce_date ?? DateTime.Now;
            detail.sub_amt = dto.sub_amt;
            detail.tax = dto.tax;
            detail.branch_no = dto.branch_no;

            detail.bom_no = dto.bom_no;
            // The DTO's price field is stored as valid_price.
            detail.valid_price = dto.price;


            return detail;
        }





        /// <summary>
        /// Lists the master columns named for update; approve_flag, order_status, oper_id and
        /// time_stamp are not among them.
        /// </summary>
        protected override List<Expression<Func<t_ms_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var res = new List<Expression<Func<t_ms_sheet_master, object>>>();
            res.Add(e => e.branch_no);
            res.Add(e => e.memo);


            res.Add(e => e.db_no);
            res.Add(e => e.order_man);
            res.Add(e => e.sheet_amt);

            res.Add(e => e.oper_date);

            res.Add(e => e.sheet_amt);
            return res;
        }

        /// <summary>
        /// Lists the detail columns named for update; flow_id, row_id, branch_no and bom_no are not
        /// among them.
        /// </summary>
        protected override List<Expression<Func<t_ms_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            var res = new List<Expression<Func<t_ms_sheet_detail, object>>>();
            res.Add(e => e.item_no);
            res.Add(e => e.large_qty);
            res.Add(e => e.memo);



            res.Add(e => e.order_qty);
            res.Add(e => e.orgi_price);

            res.Add(e => e.produce_date);
            res.Add(e => e.real_qty);

            res.Add(e => e.sale_price);
            res.Add(e => e.sheet_no);

            res.Add(e => e.sub_amt);
            res.Add(e => e.tax);

            res.Add(e => e.valid_price);
            return res;
        }

        /// <summary>
        /// 自动处理成分商品出库
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        bool AutoProcessToComponent(t_ms_sheet_master master, List<t_ms_sheet_detail> details, ref string msg)
        {
            // Duplicate item numbers make no difference, since they are only tested with Contains.
            var itemNos = details.Select(e => e.item_no).ToList();

            // Contains over the in-memory list becomes an IN filter in the query, matching only
            // items whose combine_sta is "P".
            var combItemQmarQuery = 
                from item in Repository.t_bd_item_info
                where item.combine_sta == "P" && itemNos.Contains(item.item_no)
                select item.item_no;

            List<string> combItemLst = combItemQmarQuery.ToList();
            // When no item matches, msg keeps its incoming value and the procedure is not run.
            if (combItemLst != null && combItemLst.Count > 0)
            {
                // For matched items A01 and B02 the joined text is "A01,B02".
                string strCombinedItem = string.Join(",", combItemLst.ToArray());
                msg = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品出库!", strCombinedItem);

                SqlParameter[] param =
                {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar,20),
                    new SqlParameter("@tempsheet_no", SqlDbType.VarChar,20)
                          
                };
                // The sheet number is trimmed to fit the VarChar(20) parameter; the temp sheet
                // number is passed as an empty string.
                param[0].Value = master.sheet_no.Trim();
                param[1].Value = string.Empty;

                int i = Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no", param);

                // Both paths return true, so only msg tells whether combined items were found.
                return true;
            }
            return true;
        }
    }
}
