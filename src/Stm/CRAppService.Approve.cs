/*
 * Handles approval of check sheets (master plus detail rows), with two private helpers that switch
 * bundle or auto-process items to component items through stored procedures. The helpers collect
 * the sheet's item numbers, look up which of them carry a matching combine_sta, put a notice in
 * err and run a procedure keyed by the sheet number. BeforeApprove drops zero-quantity rows,
 * validates and saves the reduced sheet, then defers to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService
    {
        #region 捆绑分解成分商品

        /// <summary>
        /// 捆绑商品转成分商品
        /// </summary>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_check_master master, List<t_im_check_detail> details, ref string err)
        {
            #region 是捆绑商品转换成成分商品

            // Only the item numbers are needed, because the item table decides which rows are
            // bundle items.
            var itemNos = details.Select(e => e.item_no).ToList();

            // The filter is built here but not run until ToList on the next line, which turns the
            // Contains list into a SQL membership test.
            var tempItemNos = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var procItemNos = tempItemNos.ToList();
            if (procItemNos != null && procItemNos.Count > 0)
            {

                // Joins the matches with a trailing comma: items A01 and B02 give "A01,B02,", and
                // the Trim below cuts this to "A01,B02".
                string proItemNos = "";
                foreach (var itemNo in procItemNos)
                {
                    proItemNos += itemNo + ",";
                }

                if (!String.IsNullOrEmpty(proItemNos))
                {
                    // err here holds a notice, not a failure; the method still returns true after
                    // setting it.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品盘点!", proItemNos.Trim(new char[] { ',' }));
                }

                SqlParameter[] parameters = new[] 
                {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar,20),
                    new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20),
                    new SqlParameter("@trans_no",SqlDbType.VarChar,2) ,
                     new SqlParameter("@addsql",SqlDbType.VarChar),
                    };

                // The sheet number is trimmed to fit the 20-character parameter; the temp sheet
                // number and the extra SQL are passed empty and the transaction code is fixed as
                // "CR".
                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;
                parameters[2].Value = "CR";
                parameters[3].Value = "";

                // The affected-row count is kept in result but not checked, so the method returns
                // true whatever the procedure reports.
                int result = Repository.Database.ExecuteSqlCommand("exec dbo.pr_im_combitem @sheet_no,@tempsheet_no,@trans_no,@addsql", parameters);
                return true;
            }

            // With no bundle items among the rows, no procedure runs and err keeps its incoming
            // value.
            return true;
            #endregion
        }
        #endregion

        #region 自动加工商品转成分商品
        /// <summary>
        /// 自动加工商品转成分商品
        /// </summary>
        /// <returns></returns>
        private bool AutoProcessToComponent(t_im_check_master master, List<t_im_check_detail> details, ref string err)
        {
            #region 是自动加工商品转换成成分商品

            var itemNos = details.Select(e => e.item_no).ToList();

            // Same lookup as the bundle case, but it matches combine_sta "P".
            var tempItemNos = Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var procItemNos = tempItemNos.ToList();
            if (procItemNos != null && procItemNos.Count > 0)
            {

                string proItemNos = "";
                foreach (var itemNo in procItemNos)
                {
                    proItemNos += itemNo + ",";
                }

                if (!String.IsNullOrEmpty(proItemNos))
                {
                    err = string.Format("商品[{0}]是自动加工商品，将被转换成成分商品盘点!", proItemNos.Trim(new char[] { ',' }));
                }

                SqlParameter[] parameters = new[] 
                {
                    new SqlParameter("@sheet_no", SqlDbType.VarChar,20),
                    new SqlParameter("@tempsheet_no",SqlDbType.VarChar,20),
                    new SqlParameter("@trans_no",SqlDbType.VarChar,2) ,
                    new SqlParameter("@addsql",SqlDbType.VarChar),
                    };


                parameters[0].Value = master.sheet_no.Trim();
                parameters[1].Value = string.Empty;
                parameters[2].Value = "CR";
                parameters[3].Value = "";

                // Runs the auto-process procedure with the same four parameters as the bundle
                // case.
                int result = Repository.Database.ExecuteSqlCommand("exec dbo.pr_im_autoprocess_combitem @sheet_no,@tempsheet_no,@trans_no,@addsql", parameters);

                return true;
            }

            return true;
            #endregion
        }
        #endregion

        #region 审核



        /// <summary>
        /// Supplies the base approval logic with three master properties: approve flag, confirming
        /// person and work date.
        /// </summary>
        protected override List<Expression<Func<t_im_check_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_im_check_master, object>>>
            {
                (e) => e.approve_flag, 
                (e) => e.confirm_man, 
                (e) => e.work_date
            };
        }

        /// <summary>
        /// 审核前，如果有数量为0的行（如通过存货自动生成有的Qty为0），则自动去掉为0数量的数据，然后再进行审核
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_im_check_master master, List<t_im_check_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Rows count as empty only when real_qty is exactly 0. Copying them into a
                // separate list lets the loop below remove them from details safely.
                var delDetailList = details.Where(x => x.real_qty == 0).ToList();
                if (null != delDetailList && delDetailList.Count > 0)
                {
                    foreach (var item in delDetailList)
                    {
                        details.Remove(item);
                    }
                    // If every row had zero quantity, nothing is left to approve and approval
                    // stops.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    // The reduced sheet is validated and saved with the removed rows passed along,
                    // so the stored sheet matches what is approved.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, delDetailList, ref err, null))
                        return false;
                    if (!this.SaveUpdate(master, details, null, delDetailList, null, operId, branchNo, ref err))
                    {
                        return false;
                    }

                }

                // Reached directly when no row had zero quantity; otherwise only after the save
                // succeeded.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception becomes the error text and a false result instead of propagating.
                err = ex.Message;
                return false;
            }
        }

        protected override bool AfterApprove(t_im_check_master master, List<t_im_check_detail> details, string operId, string branchNo, ref string err)
        {
            // Adds nothing of its own and passes straight through to the base behaviour.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #endregion


    }
}
