/*
 * Adds behaviour to the RIAppService partial class for a master/detail sheet: it overrides
 * base-class hooks for updating and stopping a sheet, and adds two methods that turn flagged items
 * into component items through stored procedures. The two conversion methods read item records
 * matching the detail item numbers, put a notice in err, and run a procedure keyed only by the
 * trimmed sheet number. Stopping builds a small master holding the sheet number, timestamp,
 * operator, time and Stop status, limits the written master columns to status and modification
 * fields, and copies the outcome back into the returned DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Wsm
{
	/// <summary>
	/// 批发进货单
	/// </summary>
	public partial class RIAppService
	{

		#region Property
		/// <summary>
		/// Each expression names one detail column for the base class's update step; a new detail
		/// column has to be added here to be among the columns this list returns.
		/// </summary>
		protected override List<Expression<Func<t_wm_sheet_detail, object>>> GetDetailUpdateProperties()
		{
			List<Expression<Func<t_wm_sheet_detail, object>>> properties = new List<Expression<Func<t_wm_sheet_detail, object>>>();
			properties.Add(t => t.item_no);
			properties.Add(e => e.large_qty);
			properties.Add(e => e.memo);
			properties.Add(e => e.order_qty);
			properties.Add(e => e.orgi_price);
			properties.Add(e => e.num1);
			properties.Add(e => e.valid_price);
			properties.Add(e => e.real_qty);
			properties.Add(e => e.row_id);
			properties.Add(e=>e.sale_price);
			properties.Add(e=>e.send_qty);
			properties.Add(e=>e.sheet_no);
			properties.Add(e=>e.sub_amt);
			properties.Add(e=>e.tax);
			properties.Add(e => e.memo1);
			properties.Add(e => e.memo2);
			properties.Add(e => e.produce_date);
			properties.Add(e => e.valid_date);
			properties.Add(e => e.item_barcode);
			properties.Add(e => e.cost_price);
			return properties;
		}
        
        protected override bool AfterUpdateSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, List<t_wm_sheet_detail> addedDetails, List<t_wm_sheet_detail> deletedDetails, List<t_wm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            // Passes every argument to the base unchanged, so the result and any text in err come
            // from the base implementation.
            return base.AfterUpdateSave(master, details, addedDetails,deletedDetails,updatedDetails,operId, branchNo, ref err);
        }
        
        #endregion

        #region 捆绑和自动加工分解成成分商品
        /// <summary>
        /// 进货单商品中含有带捆绑属性的商品，保存时商品档案捆绑属性带出，将商品拆分为成分商品
        /// </summary>
        /// <param name="master">主表信息</param> 
        /// <param name="details">明细表信息</param>
        public bool CombineStaToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            // The details list is used only to decide whether the procedure runs; the procedure
            // itself receives just the sheet number.
            List<string> itemNos = details.Select(e => e.item_no).ToList();

            // Only item records whose combine_sta is "1" count as bundles here;
            // AutoProcessToComponent does the same check with "P".
            var query = from i in Repository.t_bd_item_info
                        where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                        select i.item_no;

            List<string> itmlist = query.ToList();
            // When no detail item is a bundle, no procedure runs and err is left as it was; the
            // method returns true either way.
            if (itmlist != null && itmlist.Count > 0)
            {
                string itemstr = "";
                foreach (string str in itmlist)
                {
                    // For bundle items A and B this builds "A,B,", and the Trim(',') below removes
                    // the trailing comma to give "A,B".
                    itemstr = itemstr + str + ",";
                }
                /// 添加信息提示
                if (!string.IsNullOrEmpty(itemstr))
                {
                    // err carries a notice rather than a failure, because the method still returns
                    // true after setting it.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品入库!", itemstr.Trim(','));
                }

                SqlParameter[] parameters = { new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20) };
                // Trim is called on sheet_no directly, so a null sheet number throws here; the
                // parameter is declared as VarChar of length 20.
                parameters[0].Value = master.sheet_no.Trim();

                int execResult = Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_combitem @sheet_no", parameters);
            }
            return true;
        }

        /// <summary>
        /// 自动加工单商品中含有带自动加工属性的商品，保存时商品档案自动加工属性带出，将商品拆分为成分商品
        /// </summary>
        /// <param name="master">主表信息</param> 
        /// <param name="details">明细表信息</param>
        public bool AutoProcessToComponent(t_wm_sheet_master master, List<t_wm_sheet_detail> details, ref string err)
        {
            List<string> itemNos = details.Select(e => e.item_no).ToList();

            var query = from i in Repository.t_bd_item_info
                        where i.combine_sta == "P" && itemNos.Contains(i.item_no)
                        select i.item_no;

            List<string> itmlist = query.ToList();
            // Same flow as CombineStaToComponent, but the notice says the items leave stock as
            // components and a second procedure parameter is passed.
            if (itmlist != null && itmlist.Count > 0)
            {
                string itemstr = "";
                foreach (string str in itmlist)
                {
                    itemstr = itemstr + str + ",";
                }
                /// 添加信息提示
                if (!string.IsNullOrEmpty(itemstr))
                {
                    err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品出库!", itemstr.Trim(','));
                }

                //暂存商品转换成成分商品生成的临时出入库单编号，暂时后面用不到，预留
                SqlParameter[] parameters = { new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar, 20), new SqlParameter("@tempsheet_no", System.Data.SqlDbType.VarChar, 20) };
                parameters[0].Value = master.sheet_no.Trim();
                // The procedure also receives @tempsheet_no, passed here as an empty string.
                parameters[1].Value = "";
                int execResult = Repository.Database.ExecuteSqlCommand("exec dbo.pr_wm_autoprocess_combitem @sheet_no,@tempsheet_no", parameters);
            }
            return true;
        }
        #endregion

		#region Stop
        protected override t_wm_sheet_master CreateStopMaster(RIMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master, and nothing else is built.
            if (dto == null) return null;
            // time_stamp is copied unchanged from the DTO, and modified_date takes the server's
            // current local time.
            t_wm_sheet_master master = new t_wm_sheet_master()
                                    {
                                        sheet_no = dto.sheet_no,
                                        time_stamp = dto.time_stamp,
                                        modified_id = operId,
                                        modified_date = DateTime.Now,
                                        order_status = OrderStatus.Stop
                                    };
            return master;
        }
        /// <summary>
        /// Only these three master columns are written for a stop; sheet_no and time_stamp are set
        /// on the master but are not in this list.
        /// </summary>
        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterStopProperties()
        {
            List<Expression<Func<t_wm_sheet_master, object>>> properties 
                = new List<Expression<Func<t_wm_sheet_master, object>>>();
            properties.Add(e => e.order_status);
            properties.Add(e => e.modified_date);
            properties.Add(e => e.modified_id);
            return properties;
        }
        /// <summary>
        /// The modification date and timestamp are read from the master passed in, while the
        /// operator id and name come from the arguments.
        /// </summary>
        protected override void DealStopReturnMasterDTO(RIMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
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
