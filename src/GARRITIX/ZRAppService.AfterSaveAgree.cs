/*
 * Adds save and approval hooks for zm sheets on top of the base service. After a new or updated
 * sheet is saved, any detail item flagged combine_sta "1" causes the stored procedure
 * dbo.pr_zm_combitem to run for the whole sheet, and err is given a notice while the save still
 * counts as successful. Property lists choose which columns the base update and approve logic
 * writes. AgreeOrDisagreeSheet lets only branch "0000" write sp_flag inside a transaction, then
 * runs AfterAgree and DealAgreeReturnMasterDTO before returning the caller's DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using System.Data;
using System.Data.Entity.Migrations;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class ZRAppService
    {
        /// <summary>
        /// Each lambda selects one t_zm_sheet_detail column, and this override returns them as the
        /// detail columns to write on update.
        /// </summary>
        protected override List<Expression<Func<t_zm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_zm_sheet_detail, object>>> properties = new List<Expression<Func<t_zm_sheet_detail, object>>>();
            properties.Add(e => e.item_no);
            properties.Add(e => e.large_qty);
            properties.Add(e => e.memo);
            properties.Add(e => e.orgi_price);
            properties.Add(e => e.produce_date);
            properties.Add(e => e.real_qty);
            properties.Add(e => e.row_id);
            properties.Add(e => e.sale_price);
            properties.Add(e => e.send_qty);
            properties.Add(e => e.sheet_no);
            properties.Add(e => e.sub_amt);
            properties.Add(e => e.tax);
            properties.Add(e => e.valid_price);
            properties.Add(e => e.valid_date);
            properties.Add(e => e.produce_date);
            properties.Add(e => e.item_barcode);
            return properties;
        }

        protected override bool AfterNewSave(t_zm_sheet_master master, List<t_zm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // The combine step runs before the base hook, so the base hook is reached only when
            // the combine step reports success.
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_zm_sheet_master master, List<t_zm_sheet_detail> details, List<t_zm_sheet_detail> addedDetails, List<t_zm_sheet_detail> deletedDetails, List<t_zm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// Returns true whether or not combined items are found; when they are, err carries a
        /// notice, so callers may see true together with a non-empty err.
        /// </summary>
        private bool CombineStaToComponent(t_zm_sheet_master master, List<t_zm_sheet_detail> details, ref string err)
        {
            // An empty details list gives an empty itemNos, so the query matches nothing and no
            // procedure runs.
            var itemNos = details.Select(e => e.item_no).ToList();
            // Only items whose item_info row has combine_sta exactly "1" and whose item_no appears
            // in the sheet's details are selected.
            var q4 = from i in Repository.t_bd_item_info
                     where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                     select i.item_no;

            List<string> itemlist = q4.ToList();
            if (itemlist != null && itemlist.Count > 0)
            {
                // Builds a comma-joined list: for items A01 and B02, itemStr becomes "A01,B02,"
                // and the Trim below turns it into "A01,B02".
                string itemStr = "";
                foreach (var item in itemlist)
                {
                    itemStr += item + ",";
                }
                if (!string.IsNullOrEmpty(itemStr))
                {
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品出库!", itemStr.Trim(new char[] { ',' }));
                }
                // The sheet number is trimmed and sent as a 20-character VarChar parameter.
                SqlParameter[] parameters = { 
                                                new SqlParameter("@sheet_no", SqlDbType.VarChar,20){ Value = master.sheet_no.Trim() }
                                            };

                // The procedure is called once with the sheet number, not once per combined item,
                // so it works on the whole sheet.
                int isok = this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_zm_combitem @sheet_no", parameters);
                return true;
            }
            else
            {
                return true;
            }

        }



        /// <summary>
        /// Only these three master columns are included when the base approve logic writes the
        /// master.
        /// </summary>
        protected override List<Expression<Func<t_zm_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_zm_sheet_master, object>>> properties = new List<Expression<Func<t_zm_sheet_master, object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.work_date);
            return properties;
        }


        /// <summary>
        /// Lists only sp_flag, the single column that agree or disagree changes.
        /// </summary>
        protected List<Expression<Func<t_zm_sheet_master, object>>> CreateAgreeOrDisAgreeHQApproveProperties()
        {
            List<Expression<Func<t_zm_sheet_master, object>>> properties = new List<Expression<Func<t_zm_sheet_master, object>>>();
            properties.Add(e => e.sp_flag);
            return properties;
        }





        public ZRMasterDTO AgreeOrDisagreeSheet(string loginBranchNo, string operId, string operName, ZRMasterDTO mstDTO, bool isAreaOper, ref string error)
        {
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(loginBranchNo)) throw new ArgumentNullException("loginBranchNo");
            // Any branch other than "0000" gets null back with error left unchanged, so callers
            // cannot tell this case from other null returns by the message.
            if (!"0000".Equals(loginBranchNo))//只有登陆点号是总部才允许审批
                return null;
            else
            {
                // The entity is built before the state check, so the check reads mstDTO.sp_flag,
                // not the built entity.
                t_zm_sheet_master mst = CreateAgreeOrDisagreeApproveMaster(mstDTO, operId, loginBranchNo);
                // A sheet whose sp_flag is "0" is rejected with a message; other values go on to
                // ValidateBeforeAgree.
                if (mstDTO.sp_flag == "0")
                {
                    error = "单据在待审批状态下才可以进行同意和不同意操作！";
                    return null;
                }
                if (!ValidateBeforeAgree(mstDTO, ref error))
                {
                    return null;
                }
                List<Expression<Func<t_zm_sheet_master, object>>> properties = new List<Expression<Func<t_zm_sheet_master, object>>>();                
                properties.Add(e => e.sp_flag);                

                if (properties.Count > 0)
                {
                    // The sp_flag update and the Save share one transaction, so a failure rolls
                    // back and the post-agree steps below are skipped.
                    using (var transaction = this.Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            Repository.UpdateProperties(mst, properties);
                            Repository.Save();
                            transaction.Commit();
                        }
                        catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                        {
                            // A concurrency conflict gets its own message telling the user to
                            // reopen the sheet; other exceptions pass their message on through
                            // error.
                            transaction.Rollback();
                            error = "此单据已被其它用户修改，请重新打开！";
                            return null;
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            error = ex.Message;
                            return null;
                        }
                    }
                    //在产生审批记录前操作其它东西,例如库存
                    if (!AfterAgree(mst, operId, mstDTO, ref error)) return null;
                    //生成返回的DTO之前，对返回的审批记录进行特定处理
                    DealAgreeReturnMasterDTO(mstDTO, mst, operId, operName);
                    // The returned object is the same mstDTO passed in, after
                    // DealAgreeReturnMasterDTO has processed it.
                    return mstDTO;
                }
                else
                {
                    return null;
                }
            }

        }

    }
}
