/*
 * Saves division-of-goods data for a barcode and item pair, deletes it again, and turns it into
 * transfer sheets. SaveDetail maps detail DTOs to entities and builds a master from the first DTO.
 * SaveUpdate then writes chosen columns of the details and then the master, all inside one
 * database transaction. DeleteDetail removes the detail rows and then the master rows for a
 * barcode and item with positional SQL parameters. TransferDOSheet and CommitDOSheetByTempTable
 * wrap CreateDOSheet and CreateSheet in a transaction. Those two group rows by receiving branch,
 * sum bt_qty per item, pass each group to DOAppService.SaveSheet, and record failed branches in
 * invalidList and invalidMsg.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ISHOP4.BLL;
using System.Data;
using System.Transactions;
using System.Web;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DivisionOfGoodsGuideAppService
    {
        #region 新建

        /// <summary>
        /// Returns the result of the save. If SaveUpdate reports false, it returns before Commit,
        /// so the transaction is disposed without committing.
        /// </summary>
        public bool SaveDetail(List<DivisionOfGoodsDetailDTO> detDTOs)
        {
            bool returnResult = true;

            using (var tran = this.Repository.Database.BeginTransaction())
            {
                try
                {
                    if (detDTOs == null)
                        throw new ArgumentNullException("detDTOs");

                    // One detail entity is built per DTO, so an empty list gives no details.
                    List<t_im_divisionofgoods_detail> details = detDTOs.Select(d=> CreateDetail(d)).ToList();
                    // The master's keys come from the first DTO. On an empty list FirstOrDefault
                    // yields null and CreateUpdateMaster throws NullReferenceException, which the
                    // catch rolls back and rethrows.
                    t_im_divisionofgoods_master master = CreateUpdateMaster(detDTOs.FirstOrDefault());
                    
                    // Details are written before the master, because SaveUpdate saves them in that
                    // order.
                    if (!this.SaveUpdate(master, details))
                    {
                        return false;
                    }

                    tran.Commit();
                }
                catch (Exception ex)
                {
                    // Rolling back here undoes the detail and master saves made by SaveUpdate on
                    // this transaction together.
                    tran.Rollback();
                    throw ex;
                }
                finally 
                {
                    if (tran != null)
                        tran.Dispose();
                }
                return returnResult;
            }
        }

        /// <summary>
        /// Copies the key fields plus branch and quantity into a new entity. Of these,
        /// GetDetailUpdateProperties names bt_qty as the column SaveUpdate updates.
        /// </summary>
        public t_im_divisionofgoods_detail CreateDetail(DivisionOfGoodsDetailDTO dto)
        {
            t_im_divisionofgoods_detail entity = new t_im_divisionofgoods_detail()
            {
                 flow_id = dto.flow_id,
                 item_no = dto.item_no,
                 barcode_no = dto.barcode_no,
                 branch_no = dto.branch_no,
                 bt_qty = dto.bt_qty
            };

            return entity;
        }

        /// <summary>
        /// status is set to the literal "1" whatever the DTO holds, and no oper_date is copied.
        /// Only the first DTO's barcode_no and item_no reach the master.
        /// </summary>
        public t_im_divisionofgoods_master CreateUpdateMaster(DivisionOfGoodsDetailDTO dto)
        {

            t_im_divisionofgoods_master entity = new t_im_divisionofgoods_master()
            {
                barcode_no = dto.barcode_no, 
                item_no = dto.item_no,
                status = "1" 
            };

            return entity;
        }

        /// <summary>
        /// The detail step is skipped when the list is null or empty, but the master update always
        /// runs. Each step calls Repository.Save on its own, so details are flushed first.
        /// </summary>
        public bool SaveUpdate(t_im_divisionofgoods_master master,List<t_im_divisionofgoods_detail> details)
        {
            if (details != null && details.Count > 0)
            {
                // The expression list limits UpdateProperties to the bt_qty column of each detail.
                var detUpdateProperties = this.GetDetailUpdateProperties();
                this.Repository.UpdateProperties<t_im_divisionofgoods_detail>(details, detUpdateProperties);
                Repository.Save();
            }
            
            // Restricts the master update to status, item_no and barcode_no.
            var updateProperties = this.GetMasterUpdateProperties();
            this.Repository.UpdateProperties<t_im_divisionofgoods_master>(master, updateProperties);
            Repository.Save();

            return true;
        }

        /// <summary>
        /// Lists the master columns SaveUpdate writes. Adding a column here makes it part of every
        /// master update.
        /// </summary>
        protected List<Expression<Func<t_im_divisionofgoods_master, object>>> GetMasterUpdateProperties()
        {
            return new List<Expression<Func<t_im_divisionofgoods_master, object>>> 
                { 
                    e => e.status, 
                    e => e.item_no,
                    e => e.barcode_no
                };
        }

        /// <summary>
        /// Lists the detail columns SaveUpdate writes, currently just bt_qty.
        /// </summary>
        protected List<Expression<Func<t_im_divisionofgoods_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<Expression<Func<t_im_divisionofgoods_detail, object>>> 
                { 
                    e => e.bt_qty
                };
        }

        #endregion

        #region 修改

        /// <summary>
        /// A null master throws before any transaction starts. Database errors are caught instead:
        /// the transaction rolls back, err receives the message, and the method returns false.
        /// </summary>
        public bool DeleteDetail(DivisionOfGoodsOrderDTO master, ref string err)
        {
            if (master == null)
                throw new ArgumentNullException("master"); 
            
            bool returnResult = true;

            using (var tran = this.Repository.Database.BeginTransaction())
            {
                try
                {
                    // The helper returns SQL with {0} and {1} placeholders, which
                    // ExecuteSqlCommand binds in order to barcode_no and item_no.
                    string SQLDelete = this.GetDeleteDetailSql(master.barcode_no, master.item_no);
                    this.Repository.Database.ExecuteSqlCommand(SQLDelete, master.barcode_no, master.item_no);

                    // The master rows are deleted after their details, in the same transaction, so
                    // both deletes commit or roll back together.
                    string SQLDeleteMaster = this.GetDeleteMasterSql(master.barcode_no, master.item_no);
                    this.Repository.Database.ExecuteSqlCommand(SQLDeleteMaster, master.barcode_no, master.item_no);

                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    err = ex.Message;

                    return false;
                }
                finally
                {
                    if (tran != null)
                        tran.Dispose();
                }
            }
        }

        protected string GetDeleteDetailSql(string barcodeNo, string itemNo)
        {
            string tableName = "t_im_divisionofgoods_detail";
            // The doubled braces survive string.Format as single braces. The result is "DELETE
            // FROM t_im_divisionofgoods_detail WHERE barcode_no={0} and item_no = {1}", ready for
            // parameter binding.
            string sql = string.Format("DELETE FROM {0} WHERE barcode_no={{0}} and item_no = {{1}}", tableName);
            return sql;
        }

        protected string GetDeleteMasterSql(string barcodeNo, string itemNo)
        {
            string tableName = "t_im_divisionofgoods_master";
            // Builds the same statement against the master table, with the same parameter order.
            string sql = string.Format("DELETE FROM {0} WHERE barcode_no={{0}} and item_no = {{1}}", tableName);
            return sql;
        }
      
        /// <summary>
        /// Copies the status and oper_date given by the DTO, unlike CreateUpdateMaster, which fixes
        /// status to "1".
        /// </summary>
        public t_im_divisionofgoods_master CreateMaster(DivisionOfGoodsOrderDTO dto)
        {
            t_im_divisionofgoods_master entity = new t_im_divisionofgoods_master()
            {
                barcode_no = dto.barcode_no,
                item_no = dto.item_no,
                status = dto.status,
                oper_date = dto.oper_date

            };

            return entity;
        }

        public List<t_im_divisionofgoods_detail> GetDetails(DivisionOfGoodsOrderDTO dto)
        {
            List<t_im_divisionofgoods_detail> details;

            // ToList runs the query at once and returns an empty list when no row matches.
            details = Repository.t_im_divisionofgoods_detail.Where(t => t.barcode_no == dto.barcode_no && t.item_no == dto.item_no).ToList();

            return details;
        }

        #endregion

        #region 分货相关
 
        /// <summary>
        /// 原始调拨单（存储结构，1调入机构不一定对应一条调拨单；2分开rt记录，单据的结构不对）
        /// </summary>
        public bool TransferDOSheet(List<DivisionOfGoodsOrderDTO> master,
            string operId,
            string operName,
            string loginBranchNo,
            string loginBranchName,
            ref string err,
            ref List<string> invalidList,
            ref List<string> invalidMsg)
        {
            // Commit happens before invalidList is checked. Sheets saved for branches that
            // succeeded stay committed even when others failed, and false signals that partial
            // result. invalidList must be non-null, because Any is called on it.
            if (master == null)
                throw new ArgumentNullException("master");

            bool returnResult = true;

            using (var tran = this.Repository.Database.BeginTransaction())
            {
                try
                {
                    //创建调拨单
                    CreateDOSheet(master,
                        operId,
                        operName,
                        loginBranchNo,
                        loginBranchName, 
                        ref err,
                        ref invalidList, 
                        ref invalidMsg);

                    tran.Commit();
                    if (invalidList.Any())
                    {
                        return false;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    err = ex.Message;
                    
                    return false;
                }
                finally
                {
                    if(tran!=null)
                        tran.Dispose();
                }
            }
        }

        /// <summary>
        /// 改进后的执行（直接存储动态表信息）
        /// </summary>
        public bool CommitDOSheetByTempTable(List<dyNamicDetailsDTO> master,
            string operId,
            string operName,
            string loginBranchNo,
            string loginBranchName,
            ref string err,
            ref List<string> invalidList,
            ref List<string> invalidMsg)
        {
            // Follows the same flow as TransferDOSheet, but works from dynamic-table rows through
            // CreateSheet rather than re-reading stored detail rows.
            if (master == null)
                throw new ArgumentNullException("master");

            bool returnResult = true;

            using (var tran = this.Repository.Database.BeginTransaction())
            {
                try
                {
                    //创建调拨单
                    CreateSheet(master,
                     operId,
                     operName,
                     loginBranchNo,
                     loginBranchName,
                     ref err,
                     ref invalidList,
                     ref invalidMsg);

                    tran.Commit();
                    if (invalidList.Any())
                    {
                        return false;
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    err = ex.Message;

                    return false;
                }
                finally
                {
                    if(tran!=null)
                        tran.Dispose();
                }


            }
        }
        /// <summary>
        /// 原始调拨单创建单据
        /// </summary>
        public void CreateDOSheet(List<DivisionOfGoodsOrderDTO> detDto,
            string operId,
            string operName,
            string loginBranchNo,
            string loginBranchName, 
            ref string err, 
            ref List<string> invalidList, 
            ref List<string> invalidMsg
            )
        {
            #region 
            //查询条码表
            List<t_im_divisionofgoods_detail> QryList = new List<t_im_divisionofgoods_detail>();
            DOAppService doAps = new DOAppService();
            // Reloads the stored detail rows for each barcode and item pair. If the same pair
            // appears twice in detDto, its rows are added twice and their quantities later count
            // double.
            foreach (var item in detDto)
            {
                string barcodeNo = item.barcode_no;
                string itemNo = item.item_no;
                var result = Repository.t_im_divisionofgoods_detail.Where(t => t.barcode_no == barcodeNo && t.item_no == itemNo).ToList();
                QryList.AddRange(result);
            }

            //按公司分组
            List<DOMasterDTO> mastList = new List<DOMasterDTO>();
            foreach (var item in QryList)
            {
                // Takes the first six characters of the barcode, so a barcode shorter than six
                // characters throws ArgumentOutOfRangeException.
                string dBranchNo = item.barcode_no.Substring(0, 6);
                string branchNo = item.branch_no.Trim();
                  // Collects every gathered row for this receiving branch across all barcodes,
                  // comparing trimmed branch numbers.
                  List<t_im_divisionofgoods_detail> itemList = QryList.Where(t => t.branch_no.Trim() == branchNo).ToList();
   
                  // The shipping stock number is characters 2 to 5 of that prefix plus "01". For
                  // example, a prefix "AB1234" gives "123401".
                  string stockNo=dBranchNo.Substring(2,4)+"01";
                // Only the first row seen for a branch builds and saves a sheet. Later rows for
                // that branch skip this block, so the stock number comes from that first row's
                // barcode.
                if (mastList.Where(t => t.d_branch_no == branchNo).Count() <= 0)
                {
                    DOMasterDTO mast = new DOMasterDTO();
                    mast.branch_no = stockNo;
                    mast.d_branch_no = branchNo;
                    mast.oper_id = operId;
                    mast.branch_flag = loginBranchNo;
                    mast.oper_date = DateTime.Now;
                    mast.order_man = operId;
                    mast.memo = "-出自分货向导生成";
                    mastList.Add(mast);

                    //单据明细 按照条码去重
                    List<DODetailDTO> detl = new List<DODetailDTO>();
                    foreach (var titem in itemList)
                    {
                        string itemcode = titem.item_no;
                        // Builds one detail line per item_no. real_qty sums bt_qty with null
                        // counted as 0, so rows of 3, null and 2 give 5.
                        if (detl.Where(t => t.item_no == itemcode).Count() <= 0)
                        {
                            DODetailDTO det = new DODetailDTO();
                            det.item_no = itemcode;
                            det.real_qty = itemList.Where(m => m.item_no == itemcode).Sum(m => m.bt_qty ?? 0);

                            detl.Add(det);
                        }
                    }

                    // Copies the header's branches, operator and date onto each line so they match
                    // the sheet they belong to.
                    detl.ForEach(m =>
                    {
                        m.branch_no = mast.branch_no;
                        m.d_branch_no = mast.d_branch_no;
                        m.oper_id = mast.oper_id;
                        m.oper_date = mast.oper_date;
                    });

                    FocusHelper helper = new FocusHelper();

                    // The three further empty lists are passed as SaveSheet's other detail
                    // collections, and err is passed by reference so SaveSheet can report a
                    // message.
                    DOMasterDTO result = doAps.SaveSheet(mast, detl, new List<DODetailDTO>(), new List<DODetailDTO>()
                        , new List<DODetailDTO>(), operId, operName, loginBranchNo, loginBranchName, ref err);
                    // A null result records "prefix|branch" together with the current err. The
                    // loop then goes on with the remaining branches.
                    if (result == null)
                    {
                        invalidList.Add(dBranchNo + "|" + branchNo);
                        invalidMsg.Add(err);
                    }
                }
            }
            #endregion
        }


        /// <summary>
        /// 新建
        /// 从动态表创建
        /// </summary>
        public void CreateSheet(List<dyNamicDetailsDTO> detDto,
            string operId,
            string operName,
            string loginBranchNo,
            string loginBranchName, 
            ref string err, 
            ref List<string> invalidList,
            ref List<string> invalidMsg
            )
        {
            //按公司分组
            List<DOMasterDTO> mastList = new List<DOMasterDTO>();
            List<dyNamicDetailsDTO> detTemp = new List<dyNamicDetailsDTO>();
            // Distinct runs on untrimmed branch numbers. The trimmed check below then merges
            // values such as "B1" and "B1 " into one sheet.
            List<string> branch = detDto.Select(t => t.branch_no).Distinct().ToList();
            string StockBranchNo = "";
            // Every sheet ships from the first row's d_branch_no, whatever the other rows hold.
            if (detDto.FirstOrDefault() != null) StockBranchNo = detDto.FirstOrDefault().d_branch_no;//终端
            string stockNo = string.Empty;//配送公司库房

            // An empty d_branch_no leaves stockNo empty. Otherwise a value such as "1234 " becomes
            // "123401".
            if (!string.IsNullOrEmpty(StockBranchNo))
                stockNo = StockBranchNo.Trim() + "01";
            DOAppService doAps = new DOAppService();
            foreach (string Branchitem in branch)
            {
                if (mastList.Where(t => t.d_branch_no == Branchitem.Trim()).Count() <= 0)
                {
                    DOMasterDTO mast = new DOMasterDTO();
                    mast.branch_no = stockNo;
                    mast.d_branch_no = Branchitem.Trim();
                    mast.oper_id = operId;
                    mast.branch_flag = loginBranchNo;
                    mast.oper_date = DateTime.Now;
                    mast.order_man = operId;
                    mast.memo = "-出自分货向导生成";
                    mastList.Add(mast);

                    //单据明细 按照条码去重
                    List<DODetailDTO> detl = new List<DODetailDTO>();
                    // Gathers all rows for this branch by trimmed comparison, so merged branch
                    // spellings feed one sheet.
                    List<dyNamicDetailsDTO> itemList = detDto.Where(t => t.branch_no.Trim() == Branchitem.Trim()).ToList();
                    foreach (var titem in itemList)
                    {
                        string itemcode = titem.item_no;
                        if (detl.Where(t => t.item_no == itemcode).Count() <= 0)
                        {
                            DODetailDTO det = new DODetailDTO();
                            det.item_no = itemcode;
                            // Sums bt_qty per item, counting null as 0, just as CreateDOSheet
                            // does.
                            det.real_qty = itemList.Where(m => m.item_no == itemcode).Sum(m => m.bt_qty ?? 0);

                            detl.Add(det);
                        }
                    }

                    detl.ForEach(m =>
                    {
                        m.branch_no = mast.branch_no;
                        m.d_branch_no = mast.d_branch_no;
                        m.oper_id = mast.oper_id;
                        m.oper_date = mast.oper_date;
                    });

                    FocusHelper helper = new FocusHelper();
                    //Save
                    DOMasterDTO result= doAps.SaveSheet(mast, detl, new List<DODetailDTO>(), 
                        new List<DODetailDTO>(), new List<DODetailDTO>(), operId, operName, 
                        loginBranchNo, loginBranchName, ref err);
                    if (result == null)
                    {
                        // Failures are keyed by the shared stock branch and the trimmed receiving
                        // branch, with the message SaveSheet left in err.
                        invalidList.Add(StockBranchNo + "|" + Branchitem.Trim());
                        invalidMsg.Add(err);
                    }
                }
            }
        }
        #endregion
    }
}
