/*
 * Hooks into the base sheet service's save and approve steps for one kind of stock-out sheet. The
 * two property lists tell the base class which master and detail columns are written when a sheet
 * is updated. After a new or updated sheet is saved, two stored procedures convert bundled items
 * and auto-processed items into their component items, unless the voucher number contains "SO";
 * the base hook runs only if those conversions succeed. Approval checks pass every sheet, and
 * after approval the returned DTO is filled from the master and the approving operator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class CHAppService

    {
        /// <summary>
        /// Each entry selects one master column, and the list is handed to the base class. A column
        /// left out here is not among those the base class receives for a master update.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> properties = new List<Expression<Func<t_im_sheet_master, object>>>();
            properties.Add(e => e.branch_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.order_man);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.supcust_no);
            properties.Add(e => e.pay_date);
            properties.Add(e => e.work_date);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.voucher_no);
            properties.Add(e => e.sale_way);
            properties.Add(e => e.d_branch_no);
            return properties;
        }

        /// <summary>
        /// Selects the detail columns handed to the base class for detail updates, in the same way
        /// as the master list above.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_detail, object>>> properties = new List<Expression<Func<t_im_sheet_detail, object>>>();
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
            properties.Add(e => e.valid_date);
            properties.Add(e => e.tax);
            properties.Add(e => e.valid_price);
            properties.Add(e => e.item_barcode);
            return properties;
        }

        /// <summary>
        /// A voucher number containing "SO" skips both conversions and goes straight to the base
        /// hook. Otherwise the bundle conversion runs first and then, if the system setting is on,
        /// the auto-process conversion; if either returns false, the base hook is never called.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            bool isWork = true;
            if(!string.IsNullOrEmpty(master.voucher_no))
            {

                // Case-sensitive match anywhere in the string: "SO0001" and "XSO12" both skip the
                // conversions, while "so12" does not.
                int i = master.voucher_no.IndexOf("SO");
                if(i!=-1)
                {
                    isWork = false;
                }
            }
            if (isWork)
            {
                //当日价调，处理成分商品的拆解
                if (!CombineStaToComponent(master, details, ref err))
                    return false;


                //查询是否开启自动加工功能
                string isOpenAutoProcess = this.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true);
                // The setting defaults to "0" when it is not configured, and only an exact "1"
                // turns auto-processing on.
                if (isOpenAutoProcess == "1")
                {
                    //自动加工商品处理成分商品的拆解
                    if (!AutoProcessToComponent(master, details, ref err))
                        return false;
                }
            }

            // Reached when the conversions were skipped or both succeeded.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }
        /// <summary>
        /// Same flow as AfterNewSave. The conversions get the full details list, and the added,
        /// deleted and updated lists are only passed on to the base hook.
        /// </summary>
        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            bool isWork = true;
            if (!string.IsNullOrEmpty(master.voucher_no))
            {

                // Uses the same "SO" test as the new-save path, so a sheet behaves the same
                // whether it is created or edited.
                int i = master.voucher_no.IndexOf("SO");
                if (i != -1)
                {
                    isWork = false;
                }
            }
            if (isWork)
            {
                //当日价调，处理成分商品的拆解
                if (!CombineStaToComponent(master, details, ref err))
                    return false;


                //查询是否开启自动加工功能
                string isOpenAutoProcess = this.sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0", true);
                if (isOpenAutoProcess == "1")
                {
                    //自动加工商品处理成分商品的拆解
                    if (!AutoProcessToComponent(master, details, ref err))
                        return false;
                }
            }

            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        
        /// <summary>
        /// 将已保存的商品成份化直营出库单据中的捆绑商品分拆成其下成份商品的出库数据
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details,
                                                  ref string msg)
        {
            //主表中明细中相关联成份商品的捆绑商品编号
            var itemNos = details.Select(e => e.item_no).ToList();
            // Finds which of the sheet's item numbers are bundled items (combine_sta "1"). The
            // in-memory list is turned into an IN filter on the item table.
            var result = from i in this.Repository.t_bd_item_info
                         where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                         select i.item_no;
            var ret = result.ToList();
            // ToList never returns null, so only the count matters here. With no bundled items,
            // msg is left unchanged and the method returns true without touching the database.
            if (ret != null && ret.Count > 0)
            {
                string bande = string.Join(",", ret.ToArray());     //返回捆绑商品
                // msg carries this notice back through the caller's err, even though the method
                // still reports success.
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品出库!", bande);
                //通知捆绑商品变成成份商品
                SqlParameter[] sqlParams = new SqlParameter[]{
                                                new SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20),
                                                new SqlParameter("@tempsheet_no",System.Data.SqlDbType.VarChar,20)
                                         };
                // Trimmed so that padding does not stop the procedure from matching the sheet; the
                // parameter holds at most 20 characters.
                sqlParams[0].Value = master.sheet_no.Trim();
                sqlParams[1].Value = string.Empty;

                // The procedure receives only the sheet number, so it works from the rows stored
                // under that number, not from the in-memory details.
                int x = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_combitem @sheet_no,@tempsheet_no", sqlParams);

                //检查单据是否存在
                var masters = from m in this.Repository.t_im_sheet_master.AsNoTracking()
                              where m.sheet_no == master.sheet_no
                              select m;
                // Read with AsNoTracking, so the row comes from the database after the procedure
                // ran, not from an entity the context already holds.
                var curMaster = masters.FirstOrDefault();
                if (curMaster != null)
                {
                    //更新单据的时间戳,否则在重新保存成份商品单据时因时间戳不同导致出错
                    master.time_stamp = curMaster.time_stamp;
                }
            }
            // Returns true whatever the procedure did; a database error surfaces as an exception
            // from ExecuteSqlCommand, not as false.
            return true;
        }

        /// <summary>
        /// 将已保存的商品成份化直营出库单据中自动加工商品的其下成份商品的出库数据加工转换给成份商品
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool AutoProcessToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {
            //主子表中明细中相关联成份商品的自动加工商品编号
            var itemNos = details.Select(e => e.item_no).ToList();
            // Same lookup as the bundle case, but selects items marked combine_sta "P".
            var result = from i in this.Repository.t_bd_item_info
                         where i.combine_sta == "P" && itemNos.Contains(i.item_no)
                         select i.item_no;
            var ret = result.ToList();
            if (ret != null && ret.Count > 0)
            {
                string bande = string.Join(",", ret.ToArray());     //返回自动加工商品
                // Overwrites any notice set by the bundle conversion, so err holds only the last
                // message.
                msg = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品出库!", bande);
                //通知自动先加工商品变成成份商品
                SqlParameter[] sqlParams = new SqlParameter[]{
                                                new SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20),
                                                new SqlParameter("@tempsheet_no",System.Data.SqlDbType.VarChar,20)
                                         };
                sqlParams[0].Value = master.sheet_no.Trim();
                sqlParams[1].Value = string.Empty;

                // Unlike the bundle path, the sheet's time_stamp is not re-read after this
                // procedure.
                int x = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no", sqlParams);
            }
            return true;
        }


        /// <summary>
        /// Every sheet passes this check. sheet_no must be at least two characters long, or
        /// Substring throws before any result is returned.
        /// </summary>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details,
                                               string operId, string branchNo, ref string err)
        {
            //状态检查
            SqlParameter[] sqlParams = new SqlParameter[]{
                                                new SqlParameter("@sheet_id",System.Data.SqlDbType.VarChar,2),
                                                new SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20)
                                         };
            // The first two characters act as the sheet type, e.g. "CH00012" gives "CH".
            sqlParams[0].Value = master.sheet_no.Substring(0, 2);
            sqlParams[1].Value = master.sheet_no;

            if (master.sheet_no.Substring(0, 2) == "CH")
            {
                return true;
            }
            return true;
        }

        /// <summary>
        /// 处理审核后返回的主表数据
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealApproveReturnMasterDTO(CHMasterDTO mstDTO, t_im_sheet_master master, string operId, 
            string operName,string branchNo, string branchName)
        {
            // Copies the approved master's work date and time_stamp onto the DTO and stamps the
            // approving operator's id and name, so the caller gets the post-approval state.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        
    }
}
