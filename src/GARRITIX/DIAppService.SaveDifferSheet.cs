/*
 * Reconciles a received sheet against the sheet named in its voucher_no and writes difference
 * sheets where quantities differ, and separately copies detail prices into branch price rows.
 * SaveDifferSheet loads the referenced sheet and its details and compares them with the received
 * details by item number, barcode and quantity. It collects the surplus on each side into two
 * lists, saves each non-empty list as a new sheet through SaveNewByDiffer, flags both source
 * masters, and appends the new sheet numbers to err. AutoUpdateBranchPrice stages a price-only
 * update per matching t_pc_branch_price row and saves once, and both methods return false with the
 * exception message in err on failure.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;

namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    public partial class DIAppService
    {
        /// <summary>
        /// Returns true without writing anything when voucher_no is empty, when it starts with
        /// "MD", or when no line differs. On success err is appended to, while on exception it is
        /// overwritten.
        /// </summary>
        private bool SaveDifferSheet(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err, FocusHelper focus = null)
        {
            try
            {
                string DOSheetNo = master.voucher_no;
                string DiSheetNo = master.sheet_no;
                // References starting with "MD", the prefix passed here when creating difference
                // masters, are not reconciled.
                if (!string.IsNullOrEmpty(DOSheetNo) && !DOSheetNo.StartsWith("MD"))
                {
                    // doMater is used without a null check, so a missing referenced sheet throws
                    // and is reported through the catch block.
                    t_im_sheet_master doMater= Repository.t_im_sheet_master.Where(c => c.sheet_no == DOSheetNo).FirstOrDefault();
                    var DOdetails = GetDetailBySheetNo(DOSheetNo);
                    string tempbranch_no = master.branch_no;
                    string d_tempbranch_no = master.d_branch_no;
                    // The branch fields are switched to the referenced sheet's values only around
                    // the two CreateNewMasterByDiffer calls, so both new masters are built with
                    // those branches; the received master's own values are put back right after.
                    master.branch_no = doMater.branch_no;
                    master.d_branch_no = doMater.d_branch_no;
                    t_im_sheet_master masterByO = CreateNewMasterByDiffer(master, operId, branchNo, "MD", "-");
                    var differDetaill = DOdetails.Select(c => c).ToList();
                    // Anonymous objects compare by value in Except, so two rows match only when
                    // trimmed item_no, trimmed barcode (null taken as "") and real_qty are all
                    // equal.
                    var diffOMap = differDetaill.Select(c=> new { item_no = c.item_no.Trim(), item_barcode = string.IsNullOrEmpty(c.item_barcode)?"":c.item_barcode.Trim(), real_qty = c.real_qty }).ToList();
                    t_im_sheet_master masterByI = CreateNewMasterByDiffer(master, operId, branchNo, "MD", "+");
                    var differDetailsByO = DOdetails.Select(c => c).ToList();
                    var differDetailsByI = details.Select(c => c).ToList();
                    var diffIMap = differDetailsByI.Select(c => new { item_no = c.item_no.Trim(), item_barcode = string.IsNullOrEmpty(c.item_barcode) ? "" : c.item_barcode.Trim(), real_qty = c.real_qty }).ToList();
                    master.branch_no = tempbranch_no;
                    master.d_branch_no = d_tempbranch_no;
                    // For example, referenced item A with qty 10 and received A with qty 7 do not
                    // match, so A appears in exceptItems.
                    var exceptItems = diffOMap.Except(diffIMap).ToList();
                    List<t_im_sheet_detail> exceptDetails = new List<t_im_sheet_detail>();
                    List<string> exceptItemNo = exceptItems.Select(o => o.item_no.Trim()).ToList();
                    // Rows are picked by item number alone, so every referenced row of an item
                    // that differs in any barcode or quantity is checked again below.
                    exceptDetails = differDetaill.Where(c => exceptItemNo.Exists(d => d == c.item_no.Trim())).ToList();
                    var byOList = new List<t_im_sheet_detail>();
                    foreach (var doItem in exceptDetails)
                    {
                        // Barcodes are compared untrimmed here, and two empty or null barcodes
                        // count as a match.
                        var diItem = differDetailsByI.Where(c => c.item_no.Trim() == doItem.item_no.Trim() && ((string.IsNullOrEmpty(c.item_barcode) && string.IsNullOrEmpty(doItem.item_barcode)) || (c.item_barcode == doItem.item_barcode))).FirstOrDefault();
                        if (diItem != null)
                        {
                            // The lifted comparison is false when either quantity is null. Only
                            // the excess is kept: referenced 10 against received 7 sets real_qty
                            // to 3 on the referenced detail entity itself, while received 7 or
                            // more drops the row.
                            if (doItem.real_qty > diItem.real_qty && doItem.real_qty != null && diItem.real_qty != null)
                            {
                                doItem.real_qty = doItem.real_qty - diItem.real_qty;
                                byOList.Add(doItem);
                            }
                        }
                        else
                        {
                            // A referenced row with no received counterpart goes into the list
                            // with its full quantity.
                            byOList.Add(doItem);
                        }
                    }
                    // Mirror pass for the received side: received 12 against referenced 10 leaves
                    // 2, and received rows missing from the reference go in whole.
                    var exceptByIItems = diffIMap.Except(diffOMap).ToList();
                    List<t_im_sheet_detail> exceptByIDetails = new List<t_im_sheet_detail>();
                    exceptItemNo = exceptByIItems.Select(o => o.item_no.Trim()).ToList();
                    exceptByIDetails = differDetailsByI.Where(c => exceptItemNo.Exists(d => d == c.item_no.Trim())).ToList();
                    var byIList = new List<t_im_sheet_detail>();
                    foreach (var diItem in exceptByIDetails)
                    {
                        var doItem = differDetaill.Where(c => c.item_no.Trim() == diItem.item_no.Trim() && ((string.IsNullOrEmpty(c.item_barcode) && string.IsNullOrEmpty(diItem.item_barcode)) || (c.item_barcode == diItem.item_barcode))).FirstOrDefault();
                        if (doItem != null)
                        {
                            if (diItem.real_qty > doItem.real_qty && diItem.real_qty != null && diItem.real_qty != null)
                            {
                                diItem.real_qty = diItem.real_qty - doItem.real_qty;
                                byIList.Add(diItem);
                            }
                        }
                        else
                        {
                            byIList.Add(diItem);
                        }
                        
                    }
                    string createMaster = string.Empty;
                    if (byOList.Count()>0)
                    {
                         // The Select zeroes recive_qty on each entity as a side effect, and
                         // ToList forces it to run.
                         var  ddd = byOList.Select(c => {c.recive_qty = 0; return c;  }).ToList();
                        masterByO.memo = "入库单" + master.sheet_no + "调入差异生成";
                        bool rt= SaveNewByDiffer(masterByO,ddd, operId,branchNo,ref  err);
                        if (!rt)
                        {
                            return false;
                        }
                        createMaster = masterByO.sheet_no;
                    }
                    if (byIList.Count() > 0)
                    {
                        var ddd = byIList.Select(c => { c.recive_qty = 0; return c; }).ToList();
                        masterByI.memo = "入库单" + master.sheet_no + "调入差异生成";
                        // If this save fails, the method returns false, but a sheet already saved
                        // for byOList just before is not undone here.
                        bool rt = SaveNewByDiffer(masterByI, ddd, operId, branchNo, ref err);
                        if (!rt)
                        {
                            return false;
                        }
                        createMaster = masterByI.sheet_no;
                    }
                  
                    if (byOList.Count() > 0 || byIList.Count() > 0)
                    {
                        // Only the fields listed by GetMasterApproveFiledProperties are written
                        // for the referenced master.
                        doMater.md_flag = ApproveFlag.Approved;
                        List<Expression<Func<t_im_sheet_master, object>>> masterApproveFiledNames = GetMasterApproveFiledProperties();
                        Repository.UpdateProperties(doMater, masterApproveFiledNames);
                        Repository.Save();


                     // doMater is reused for the received master, looked up by its own sheet
                     // number, and its md_flag is set to "0".
                     doMater = Repository.t_im_sheet_master.Where(c => c.sheet_no == DiSheetNo).FirstOrDefault();
                     doMater.md_flag = "0";
                     masterApproveFiledNames = GetMasterApproveFiledProperties();
                     Repository.UpdateProperties(doMater, masterApproveFiledNames);
                     Repository.Save();
                        // The trailing comma is trimmed when only the first sheet exists: "A,"
                        // becomes "A", while both sheets give "A,B".
                        string createMasterno = "";
                        if (byOList.Count() > 0)
                            createMasterno = masterByO.sheet_no + ",";
                        if (byIList.Count() > 0)
                            createMasterno = createMasterno+masterByI.sheet_no;
                        err +="生成的差异单单号为：<br/>"+ createMasterno.TrimEnd(',');

                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        private bool AutoUpdateBranchPrice(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err, FocusHelper focus = null)
        {
            try
            {
                // Substring throws when d_branch_no is shorter than four characters, and the catch
                // block turns that into false.
                string d_branch_no = master.d_branch_no.Substring(0, 4).Trim();
                // A destination branch whose first four characters are "0000" gets no price
                // changes.
                if (d_branch_no == "0000")
                {
                    return true;
                }
                for (int i = 0; i < details.Count; i++)
                {
                    string item_no = details[i].item_no.Trim();
                    // Items with no price row for this branch are skipped rather than created.
                    t_pc_branch_price branchPrice = Repository.t_pc_branch_price.Where(c => c.branch_no == d_branch_no && c.item_no== item_no).FirstOrDefault();
                    if (branchPrice == null)
                    {
                        continue;
                    }
                    // A null valid_price writes 0 as the branch price.
                    branchPrice.price = details[i].valid_price ?? 0;
                    List<Expression<Func<t_pc_branch_price, object>>> masterApproveFiledNames = GetPcBranchPriceFiledProperties();

                    Repository.UpdateProperties(branchPrice, masterApproveFiledNames);


                }
                // The staged updates are all saved in one call after the loop.
                Repository.Save();
                return true;
            } catch (Exception exception)
            {
                err = exception.Message;
                return false;
            }
        }
        /// <summary>
        /// Limits UpdateProperties to the price column, so other fields of the branch price row are
        /// not written.
        /// </summary>
        protected List<Expression<Func<t_pc_branch_price, object>>> GetPcBranchPriceFiledProperties()
        {
            return new List<Expression<Func<t_pc_branch_price, object>>>
            {
              (e=>e.price)
            };
        }
    }
}
