/*
 * Implements the store stock-count sheet (PD) on top of the generic sheet service: entity builders
 * for new, edited and approved headers, column lists for partial updates, return-DTO mapping, sort
 * keys, delete SQL, footers and printing. SaveCheckNo saves a new header and runs pr_im_check_init
 * in one transaction to generate its detail rows. BeforeApprove drops rows counted as zero, saves
 * that change, then hands over to the base approval. Item searches share screening rules, and the
 * refresh methods recompute large_qty, sub_amt and tax_amt from quantity, spec, price and tax.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The type arguments fix the header DTO, detail DTO and order DTO, and the header and detail
    /// entity types the base service works with.
    /// </summary>
    public class PDAppService : BaseSheetAppService<PDMasterDTO, PDDetailDTO, PDOrderDTO, t_im_check_init, t_im_check_sum>
    {

        private IPDSetting _pdSetSrv;
        /// <summary>
        /// Sheet-number source used by CreateNewMaster, which SaveCheckNo also calls for new
        /// sheets.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        public PDAppService()
            : base(new PDValidator())
        {
            _pdSetSrv = new PDSetting();
            _sheetNoSrv = new SheetNoService();
        }

        protected virtual IPDValidator Validator
        {
            // Throws InvalidCastException if SheetValidator does not implement IPDValidator. The
            // constructor supplies a PDValidator as that object.
            get { return (IPDValidator)SheetValidator; }
        }
        #region BaseSheetAppService Abstract
        protected override t_im_check_init CreateNewMaster(PDMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives a null header rather than an exception.
            if (dto == null)
                return null;
            t_im_check_init entity = new t_im_check_init();

            entity.branch_no = dto.branch_no;
            entity.memo = dto.memo;
            entity.check_cls = dto.check_cls;
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
            entity.time_stamp = dto.time_stamp;
            entity.oper_range = dto.oper_range;
            // Draws a "PD" number for the login branch. branch_flag keeps that login branch, while
            // branch_no is the branch named in the DTO.
            entity.sheet_no = _sheetNoSrv.GetSheetNo("PD", branchNo);
            entity.branch_flag = branchNo;
            // New sheets start unapproved; CreateApproveMaster is where Approved is set.
            entity.approve_flag = ApproveFlag.NotApproved;
            entity.trans_no = "PD";
            return entity;
        }
        protected override t_im_check_init CreateUpdateMaster(PDMasterDTO dto, string operId, string branchNo)
        {
            // Carries only the key, time_stamp and a reset approve_flag; GetMasterUpdateProperties
            // decides which header columns are written.
            t_im_check_init entity = new t_im_check_init();
            entity.sheet_no= dto.sheet_no;
            entity.time_stamp = dto.time_stamp;
            entity.approve_flag = ApproveFlag.NotApproved;
            entity.branch_no = dto.branch_no;
            return entity;
        }
        protected override void DealNewReturnMasterDTO(PDMasterDTO mstDTO, t_im_check_init master, string operId, string operName, string branchNo, string branchName)
        {
            // Returning the generated sheet_no lets the client address the sheet it just created.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        protected override void DealUpdateReturnMasterDTO(PDMasterDTO mstDTO, t_im_check_init master, string operId, string operName, string branchNo, string branchName)
        {
            // After an update the client receives only the modifier name and the entity's
            // time_stamp.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        protected override t_im_check_sum CreateDetail(string sheetNo, PDDetailDTO dto)
        {
            // The row takes the sheetNo argument as its sheet number; quantities in the DTO are
            // not copied to the entity.
            t_im_check_sum entity = new t_im_check_sum();
            entity.item_no = dto.item_no;
            entity.flow_id = dto.flow_id;
            entity.row_id = dto.row_id;
            entity.memo = dto.memo;
            entity.sheet_no = sheetNo;
            entity.process_status = dto.process_status;
            return entity;
        }
        protected override List<System.Linq.Expressions.Expression<Func<t_im_check_init, object>>> GetMasterUpdateProperties()
        {
            // Only approve_flag and confirm_man are listed for a header update.
            return new List<System.Linq.Expressions.Expression<Func<t_im_check_init, object>>>
            {
                e => e.approve_flag,
                e => e.confirm_man
            };
        }
        protected override List<System.Linq.Expressions.Expression<Func<t_im_check_sum, object>>>
            GetDetailUpdateProperties()
        {
            // Detail updates list memo and process_status only.
            return new List<System.Linq.Expressions.Expression<Func<t_im_check_sum, object>>>
            {
                e => e.memo,
                e => e.process_status
            };
        }
        protected bool AfterNewSave(t_im_check_init master
            , List<t_im_check_sum> details
            , string operId
            , string branchNo
            , ref string err)
        {
            // Passes every argument straight to the base implementation and returns its result.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected bool AfterUpdateSave(t_im_check_init master
            , List<t_im_check_sum> details
            , List<t_im_check_sum> addedDetails
            , List<t_im_check_sum> deletedDetails
            , List<t_im_check_sum> updatedDetails
            , string operId
            , string branchNo
            , ref string err)
        {
            // Forwards the full set of changed-row lists unchanged to the base implementation.
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 捆绑商品转换成成份商品
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_check_init master, List<t_im_check_sum> details, ref string err)
        {
            // Collects the item numbers on the sheet; duplicates do no harm because they are only
            // used in a Contains test.
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            // Looks up which of those items are marked as bundles (combine_sta "1") in the item
            // table.
            IQueryable<string> combineItem = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            List<string> combineList = combineItem.ToList();
         
            string combine_item = "";
            // With no bundle on the sheet the method returns true without opening a transaction or
            // calling the procedure.
            if (combineList != null && combineList.Count > 0)
            {
                foreach (string s in combineList)
                {
                    // For bundles A1 and B2 this builds "A1,B2,", and Trim(',') below turns it
                    // into "A1,B2" for the message.
                    combine_item += s + ",";
                }
                if (!string.IsNullOrEmpty(combine_item))
                {
                    // err keeps this list on the successful path as well, so the caller gets it
                    // even when the method returns true.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品!", combine_item.Trim(','));
                }
            }
            else
            {
                return true;
            }
            // The procedure call runs in its own transaction, committed only after the call
            // returns without an exception.
            using (DbContextTransaction tran = Repository.Database.BeginTransaction())
            {
                try
                {
                    SqlParameter[] parms = {
					new SqlParameter("@sheet_no", SqlDbType.VarChar,20)
				    };
                    // The sheet number is trimmed and sent as a varchar(20) parameter rather than
                    // spliced into the SQL text.
                    parms[0].Value = master.sheet_no.Trim();

                    // dbo.pr_pm_combitem is given only the sheet number and works on that sheet's
                    // rows in the database.
                    int i = Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", parms); //循环修改商品
                    tran.Commit();
                    return true;
                }
                catch (SqlException e)
                {
                    // A SqlException raised inside pr_pm_combitem with State 1 is turned into err
                    // with a prompt to set things up and save again; the transaction is rolled
                    // back and false returned.
                    if (e.Procedure.Equals("pr_pm_combitem") && e.State == 1)
                    {
                        err = e.Message + "请设置后重新保存!";
                        tran.Rollback();
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Any non-SQL exception rolls back and returns false with its message in err.
                    err = ex.Message;
                    tran.Rollback();
                    return false;
                }
            }
            return true;
        }
        #endregion

        protected override t_im_check_init CreateApproveMaster(PDMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            // Carries the key, time_stamp, approver, approval time and Approved flag;
            // GetMasterApproveProperties names the columns written.
            t_im_check_init master = new t_im_check_init();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }

        protected override void DealApproveReturnMasterDTO(PDMasterDTO mstDTO, t_im_check_init master, string operId, string operName, string branchNo, string branchName)
        {
            // The approval time comes from the entity so the client shows the same work_date that
            // was stored.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            // isApproved is set to true outright once approval has gone through.
            mstDTO.isApproved = true;
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_im_check_init, object>>> GetMasterApproveProperties()
        {
            // Approval writes exactly approve_flag, confirm_man and work_date.
            return new List<System.Linq.Expressions.Expression<Func<t_im_check_init, object>>>
            {
                e => e.approve_flag
                , e => e.confirm_man
                , e => e.work_date
            };
        }
        /// <summary>
        /// 审核前处理方法
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected bool BeforeApprove(t_im_check_init master, List<t_im_check_sum> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Selects rows whose check_qty has a value equal to 0. Rows with a null check_qty
                // stay on the sheet.
                List<t_im_check_sum> delDetail = details.Where(x => x.check_qty == 0 && x.check_qty.HasValue).ToList();
                if (delDetail != null && delDetail.Count > 0)
                {
                    foreach (t_im_check_sum del in delDetail)
                    {
                        // Removal changes the caller's list, so after this method returns, details
                        // no longer holds the zero rows.
                        details.Remove(del);
                    }
                    // If every row was zero, approval stops with an error; for example, three rows
                    // all counted 0 leave an empty list and return false.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    else
                    {
                        // The trimmed sheet is validated before anything is written, with
                        // delDetail passed alongside the remaining rows; a failed check leaves the
                        // database unchanged.
                        if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, delDetail, ref err, null))
                        {
                            return false;
                        }
                        // Persists the removal by saving the remaining rows with delDetail among
                        // the changed lists and null for the others. For example, five rows with
                        // two zeros save three rows and delete two.
                        if (!SaveUpdate(master, details, null, delDetail, null, operId, branchNo, ref err))
                        {
                            return false;
                        }
                    }

                } 
                // The base approval runs on the trimmed list, and also runs directly when no row
                // was zero.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception during trimming, validation, saving or base approval becomes err
                // and false.
                err = ex.Message;
                return false;
            }
        }
        protected bool AfterApprove(t_im_check_init master
            , List<t_im_check_sum> details
            , string operId
            , string branchNo
            , ref string err)
        {
            // Forwards unchanged to the base approval follow-up.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        #region BaseSheetService Abstract

        protected override PDMasterDTO GetMasterDTO(t_im_check_init master)
        {
            // Returns an empty DTO; nothing from master is mapped into it.
            return new PDMasterDTO();
        }

        protected override System.Linq.Expressions.Expression<Func<t_im_check_sum, object>> CreateDetailOrderByExpression(string order)
        {
            // The base expression is the fallback for a null, empty or unlisted order name.
            var orderBy = base.CreateDetailOrderByExpression(order);

            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "item_no":
                        // Wrapping the column in an anonymous type keeps the lambda's result a
                        // reference type. This avoids a boxing conversion to object in the
                        // expression tree that the query provider has to translate.
                        orderBy = e => new { e.item_no };
                        break;
                    case "balance_qty":
                        orderBy = e => new { e.balance_qty };
                        break;
                    case "stock_qty":
                        orderBy = e => new { e.stock_qty };
                        break;
                    case "check_qty":
                        orderBy = e => new { e.check_qty };
                        break;
                    default:
                        break;
                }
            }
            return orderBy;
        }
        protected override Func<PDDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // This variant sorts DTOs in memory, so returning a value such as balance_qty directly
            // as object is enough.
            var orderBy = base.CreateDetailDTOOrderBy(order);

            if (!string.IsNullOrEmpty(order))
            {
                // For example, "stock_qty" sorts by the DTO's stock_qty, while any other name
                // keeps the base key.
                switch (order)
                {
                    case "item_no":
                        orderBy = e => e.item_no;
                        break;
                    case "balance_qty":
                        orderBy = e => e.balance_qty;
                        break;
                    case "stock_qty":
                        orderBy = e => e.stock_qty;
                        break;
                    case "check_qty":
                        orderBy = e => e.check_qty;
                        break;
                    default:
                        break;
                }
            }
            return orderBy;
        }
        #endregion
        #region 验证约束相关方法
        public List<t_im_check_sum> GetDetailBySheetNo(string sheetNo)
        {
            // Matches sheet_no exactly; a value with trailing spaces only matches rows stored the
            // same way.
            return Repository.t_im_check_sum.Where(p => p.sheet_no == sheetNo).ToList();
        }
        public void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {

        }
        public void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {

        }
        protected override string GetDeleteDetailSql(string sheetNo)
        {
            string deleteSql = base.GetDeleteDetailSql(sheetNo);
            string tableName = "t_im_check_detail";
            // Runs the base delete first, then removes t_im_check_detail rows of every
            // t_im_check_master sheet whose check_no is this number. Quotes are doubled and null
            // becomes an empty string, so PD'01 is written as 'PD''01'.
            return String.Format("{2}; DELETE FROM {0} where sheet_no in (select sheet_no from t_im_check_master where check_no='{1}')", tableName, (sheetNo ?? string.Empty).Replace("'", "''"), deleteSql);
        }
        protected override string GetDeleteMasterSql(string sheetNo)
        {
            string deleteSql = base.GetDeleteMasterSql(sheetNo);
            string tableName = "t_im_check_master";
            // Appends a delete of t_im_check_master rows whose check_no equals the escaped sheet
            // number.
            return String.Format("{2}; DELETE FROM {0} where check_no='{1}'", tableName, (sheetNo ?? string.Empty).Replace("'", "''"), deleteSql);
        }

        #endregion

        #region 价格

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Returns null, not an empty list.
            return null;
        }
        #endregion


        #region Footer DTO
        /// <summary>
        /// 获取底部合计DTO集合
        /// </summary>
        /// <param name="details">明细集合</param>
        /// <returns>底部合计DTO集合</returns>
        public override List<PDDetailDTO> GetFooterDTO(List<PDDetailDTO> details)     {
            // The result holds exactly one row: the totals, or a bare 合计 row when details is null
            // or empty.
            List<PDDetailDTO> footers = new List<PDDetailDTO>();

            if (details != null && details.Count > 0)             {
                decimal stock_qty = 0;
                decimal check_qty = 0;
                decimal balance_qty = 0;
                decimal in_price = 0;
                decimal check_amt = 0;
                decimal in_amount = 0;
                decimal sale_amount = 0;
                decimal stock_amt = 0;
                decimal stock_sale_amt = 0;
                decimal check_sale_amt = 0;

                foreach (PDDetailDTO f in details)                 {
                    // GetValueOrDefault counts a null as 0; stock values 4, null and 6 total 10.
                    stock_qty = stock_qty + f.stock_qty.GetValueOrDefault();
                    check_qty = check_qty + f.check_qty.GetValueOrDefault();
                    balance_qty = balance_qty + f.balance_qty.GetValueOrDefault();
                    // Prices are summed like the amounts; rows priced 2 and 5 give 7, not an
                    // average.
                    in_price = in_price + f.in_price.GetValueOrDefault();
                    check_amt = check_amt + f.check_amt.GetValueOrDefault();
                    in_amount = in_amount + f.in_amount.GetValueOrDefault();
                    sale_amount = sale_amount + f.sale_amount.GetValueOrDefault();
                    stock_amt = stock_amt + f.stock_amt.GetValueOrDefault();
                    stock_sale_amt = stock_sale_amt + f.stock_sale_amt.GetValueOrDefault();
                    check_sale_amt = check_sale_amt + f.check_sale_amt.GetValueOrDefault();
                }

                PDDetailDTO f1 = new PDDetailDTO();
                f1.item_no = "合计";
                f1.stock_qty = stock_qty;
                f1.check_qty = check_qty;
                f1.balance_qty = balance_qty;
                f1.in_price = in_price;
                f1.check_amt = check_amt;
                f1.in_amount = in_amount;
                f1.sale_amount = sale_amount;
                f1.stock_amt = stock_amt;
                f1.stock_sale_amt = stock_sale_amt;
                f1.check_sale_amt = check_sale_amt;
                footers.Add(f1);
            }
            // The fallback row has no numeric values set, so the grid shows a labelled but blank
            // footer.
            if (footers.Count == 0)             {
                PDDetailDTO f1 = new PDDetailDTO();
                f1.item_no = "合计";
                footers.Add(f1);
            }
            return footers;
        }



        #endregion
        #region 扫描/导入/选货相关方法
        /// <summary>
        /// 创建货号录入查询表谓词
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns>列表谓词</returns>
        protected List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item entry, scan, item selection and import share CreateBaseWhereExpr, so a
            // predicate added there applies to all of them.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        protected void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
             
        }
        /// <summary>
        /// 创建库存查询表谓词
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns>库存查询表谓词</returns>
        protected List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 创建选货弹层谓词
        /// </summary>
        /// <param name="dicQueryParams">查询字典对象</param>
        /// <returns>查询子句(and条件)</returns>
        protected List<System.Linq.Expressions.Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 补充商品查询信息
        /// </summary>
        /// <param name="items">商品对象集合</param>
        /// <param name="stockNo">库存Id</param>
        /// <param name="queryParams">查询语句</param>
        /// <param name="curOperId">当前操作用户编号</param>
        /// <param name="curBranchNo">当前操作仓库编号</param>
        /// <returns>补充价格后的商品对象集合</returns>
        public void CompletePriceInfo(List<PDDetailDTO> items, string stockNo
            , Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
           
        }
        /// <summary>
        /// 创建导入谓词
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 创建谓词
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {

            // The list is returned empty, so these lookups get no extra conditions.
            var predicates = new List<Expression<Func<InnerItemInfo, bool>>>();
            return predicates;
        }
        /// <summary>
        /// 创建门店盘点的打印信息
        /// </summary>
        /// <param name="master">门店盘点的头对象</param>
        /// <param name="details">门店盘点的明细集合</param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, PDMasterDTO master, List<PDDetailDTO> details)
        {
            // Renders one HTML table into printDto.content with header lines, a nested detail
            // table, totals and memo; layout sizes come from printDto.
            StringBuilder sb = new StringBuilder();
            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            //父标题
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">差异处理单</td></tr>");
            sb.Append("<tr><td colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-------------------------------------------------</td></tr>");
            // HTML encoding keeps characters such as < and & in sheet numbers and names from being
            // read as markup.
            sb.Append("<tr><td colspan=\"2\">No:" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td colspan=\"2\">盘点仓库:" + System.Net.WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            //盘点类型
            string CheckType = master.oper_range.Trim();
            // Codes "0" to "3" map to labels; an unlisted code such as "7" is printed as the
            // trimmed code itself.
            switch (master.oper_range.Trim())
            {
                case "0":
                    CheckType = "全场盘点";
                    break;
                case "1":
                    CheckType = "单品盘点";
                    break;
                case "2":
                    CheckType = "类别盘点";
                    break;
                case "3":
                    CheckType = "品牌盘点";
                    break;
            }

            sb.Append("<tr><td colspan=\"2\">盘点范围:" + System.Net.WebUtility.HtmlEncode(CheckType) + "</td></tr>");
            //审核时间
            sb.Append("<tr><td colspan=\"2\">审核时间:" + (master.work_date == null ? "" : master.work_date.Value.ToString("yyyy-MM-dd")) + "</td></tr>");
            //审核人
            sb.Append("<tr><td colspan=\"2\">审核人：" + System.Net.WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            //制单人
            sb.Append("<tr><td colspan=\"2\">制单人：" + System.Net.WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sb.Append("<tr><td colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-------------------------------------------------</td></tr>");
            //详细信息部分
            sb.Append("<tr><td colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;table-layout:fixed;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr>");
            sb.Append("<th style=\"font-weight:normal;\" align=\"left\">货号</th>");
            sb.Append("<th style=\"font-weight:normal;\" align=\"right\">库存数</th>");
            sb.Append("<th style=\"font-weight:normal;\" align=\"right\">盘点数</th>");
            sb.Append("<th style=\"font-weight:normal;\" align=\"right\">差异</th>");
            sb.Append("</tr>");

            // Totals add unrounded values; each is rounded only when printed.
            decimal stock_qty = 0m;
            decimal check_qty = 0m;
            decimal balance_qty = 0m;
            foreach (var det in details)
            {
                sb.Append("<tr>");
                sb.Append("<td style=\"width: 35%;word-wrap: break-word;\">" + System.Net.WebUtility.HtmlEncode(det.item_no.Trim()) + "</td>");
                // Math.Round to two places uses banker's rounding by default, so 1.005 prints as
                // 1.00 and 1.015 prints as 1.02.
                sb.Append("<td style=\"text-align: right\">" + Math.Round(Convert.ToDecimal(det.stock_qty), 2).ToString().Trim() + "</td>");
                sb.Append("<td style=\"text-align: right\">" + Math.Round(Convert.ToDecimal(det.check_qty), 2).ToString().Trim() + "</td>");
                sb.Append("<td style=\"text-align: right\">" + Math.Round(Convert.ToDecimal(det.balance_qty), 2).ToString().Trim() + "</td>");
                sb.Append("</tr>");
                sb.Append("<tr><td colspan=\"4\">" + System.Net.WebUtility.HtmlEncode(det.item_name) + "</td></tr>");

                // Convert.ToDecimal of a null value gives 0, so an empty quantity adds nothing to
                // the total.
                stock_qty += Convert.ToDecimal(det.stock_qty);
                check_qty += Convert.ToDecimal(det.check_qty);
                balance_qty += Convert.ToDecimal(det.balance_qty);
            }
            sb.Append("</table>");
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-------------------------------------------------</td></tr>");
            sb.Append("<tr>");
            sb.Append("<td colspan=\"2\">");
            // The totals table fixes its font size at 12; its first 35% cell aligns the sums under
            // the detail columns.
            sb.Append("<table border=\"0\" style=\"width: 100%; table-layout: fixed; font-size: 12\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<td style=\"width: 35%; word-wrap: break-word\">合计:</td>");
            sb.AppendFormat("<td style=\"text-align: right\">{0}&ensp;</td>", Math.Round(Convert.ToDecimal(stock_qty), 2).ToString());
            sb.AppendFormat("<td style=\"text-align: right\">{0}&ensp;</td>", Math.Round(Convert.ToDecimal(check_qty), 2).ToString());
            sb.AppendFormat("<td style=\"text-align: right\">{0}&ensp;</td>", Math.Round(Convert.ToDecimal(balance_qty), 2).ToString());
            sb.Append("</table>");
            sb.Append("</td>");
            sb.Append("</tr>");

            sb.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("</table>");
            printDto.content = sb.ToString();
        }
        /// <summary>
        /// 去掉不符合条件的查询结果
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Both conditions are composed onto the query and applied when it is enumerated. An
            // item that keeps no stock, is not a bundle and is not retired is dropped by the first
            // Where.
            items = items.Where(e => e.item_stock == "1" || e.combine_sta == "1");
            items = items.Where(e => e.sale_flag != "2");
            return items;
        }

        /// <summary>
        /// 获取不符合条件的查询结果
        /// </summary>
        /// <param name="items"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Selects the complement of GetValidQueryableItems, then ToList runs the query.
            items = items.Where(e => (e.item_stock != "1" && e.combine_sta != "1") || e.sale_flag == "2");
            var invalidItemInfos = items.ToList();
            // With no invalid item, msg is cleared and the method returns true.
            if (invalidItemInfos.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }

            var InvalidItemNos1 = string.Empty;
            var InvalidItemNos2 = string.Empty;
            var InvalidItemNos3 = string.Empty;
            var InvalidItemNos4 = string.Empty;
            msg = string.Empty;
            foreach (var item in invalidItemInfos)
            {
                // An item that is both non-stock and retired is listed only under the first
                // heading, because the else-if is not reached.
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    if (string.IsNullOrWhiteSpace(InvalidItemNos2))
                    {
                        InvalidItemNos2 = "<br>不管理库存并且非捆绑商品：";
                    }
                    InvalidItemNos2 += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(InvalidItemNos4))
                    {
                        InvalidItemNos4 = "<br>已淘汰：";
                    }
                    InvalidItemNos4 += string.Format("{0},", item.item_no);
                }
            }

            if (!string.IsNullOrWhiteSpace(InvalidItemNos1))
            {
                // Substring drops the trailing comma; for example, "<br>已淘汰：A1,B2," becomes
                // "<br>已淘汰：A1,B2" before 。 is appended.
                InvalidItemNos1 = InvalidItemNos1.Substring(0, InvalidItemNos1.Length - 1);
                msg += InvalidItemNos1 + "。";
            }
            if (!string.IsNullOrWhiteSpace(InvalidItemNos2))
            {
                InvalidItemNos2 = InvalidItemNos2.Substring(0, InvalidItemNos2.Length - 1);
                msg += InvalidItemNos2 + "。";
            }
            if (!string.IsNullOrWhiteSpace(InvalidItemNos3))
            {
                InvalidItemNos3 = InvalidItemNos3.Substring(0, InvalidItemNos3.Length - 1);
                msg += InvalidItemNos3 + "。";
            }
            if (!string.IsNullOrWhiteSpace(InvalidItemNos4))
            {
                InvalidItemNos4 = InvalidItemNos4.Substring(0, InvalidItemNos4.Length - 1);
                msg += InvalidItemNos4 + "。";
            }
            // Returns true whether or not invalid items were found; msg is how the caller learns
            // about them.
            return true;
        }

        /// <summary>
        /// 确定商品集合的有效性
        /// </summary>
        /// <param name="items">商品集合</param>
        /// <param name="itemNo">货号</param>
        /// <param name="validItems">返回有效的商品集合</param>
        /// <param name="msg">无效原因</param>
        /// <returns>
        /// 0表示无效货号
        /// 1表示当前货号是一个有效货号
        /// 大于1表示当前货号可能是一个模糊匹配中的有效结果的结果之一
        /// </returns>
        protected int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty, so the not-found message and 0 are returned.
            var queryedItems = items ?? new List<InnerItemInfo>();
            if (queryedItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！"
                    , itemNo);
                return 0;
            }
            // Only a single match is checked for status, stock-or-bundle and retirement, in that
            // order, with the first failure setting msg. Several matches go straight to the filter
            // below.
            if (queryedItems.Count == 1)
            {
                var item = queryedItems.First();
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许处理！"
                        , itemNo);
                    return 0;
                }
                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！"
                        , itemNo);
                    return 0;
                }
                if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！"
                        , itemNo);
                    return 0;
                }
            }

            // Filters out retired items and keeps those that manage stock or are bundles. For
            // example, matches A (stock), B (retired) and C (bundle) leave A and C, and 2 is
            // returned.
            validItems = queryedItems.Where(e => e.sale_flag != "2"
                 && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        protected List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Same filter as ValidateItems without messages; a null list throws
            // ArgumentNullException from Where.
            var validItems = items.Where(e => e.sale_flag != "2"
                 && (e.item_stock == "1" || e.combine_sta == "1")).ToList();

            return validItems;
        }

        protected bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Applies the single-match checks of ValidateItems to one item, naming item.item_no in
            // the message.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许处理！"
                    , item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！"
                    , item.item_no);
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！"
                    , item.item_no);
                return false;
            }
            return true;
        }

        protected List<PDItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection runs inside the query and ToList executes it. Unlike the single-item
            // overload, this one does not fill item_price, price, sale_price or product_area.
            var itemsDTO = items.Select(item => new PDItemDTO()
            {
                item_no = item.item_no
                    ,
                item_name = item.item_name
                    ,
                item_rem = item.item_rem
                    ,
                item_supcust = item.item_supcust
                    ,
                item_subno = item.item_subno
                    ,
                item_size = item.item_size
                ,
                spec = item.purchase_spec
                    ,
                tax = item.purchase_tax
                    ,
                unit_no = item.unit_no

                    ,
                pro_code1 = item.pro_code1
                    ,
                pro_code2 = item.pro_code2
                    ,
                pro_code3 = item.pro_code3
                    ,
                pro_code4 = item.pro_code4
                    ,
                pro_code5 = item.pro_code5
                    ,
                pro_code6 = item.pro_code6
                    ,
                stock_type = item.stock_type
                    ,
                cost_price = item.avg_cost
                    ,
                stock_qty = item.stock_qty
            }).ToList();

            return itemsDTO;
        }

        protected PDItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Besides the fields of the query overload, this copies item_price, price, sale_price
            // and product_area. spec, tax and cost_price come from purchase_spec, purchase_tax and
            // avg_cost.
            var itemDTO = new PDItemDTO()
            {
                item_no = item.item_no
                    ,
                item_name = item.item_name
                    ,
                item_rem = item.item_rem
                    ,
                item_supcust = item.item_supcust
                    ,
                item_subno = item.item_subno
                    ,
                item_size = item.item_size,
                item_price = item.item_price
                    ,
                spec = item.purchase_spec
                    ,
                tax = item.purchase_tax
                    ,
                unit_no = item.unit_no

                    ,
                pro_code1 = item.pro_code1
                    ,
                pro_code2 = item.pro_code2
                    ,
                pro_code3 = item.pro_code3
                    ,
                pro_code4 = item.pro_code4
                    ,
                pro_code5 = item.pro_code5
                    ,
                pro_code6 = item.pro_code6
                    ,
                stock_type = item.stock_type

                    ,
                price = item.price
                ,
                cost_price = item.avg_cost
                    ,
                sale_price = item.sale_price
                    ,
                product_area = item.product_area
                    ,
                stock_qty = item.stock_qty
            };

            return itemDTO;
        }

        /// <summary>
        /// 转换为明细DTO
        /// </summary>
        /// <param name="items">查询表商品</param>
        /// <returns>商品明细集合</returns>
        protected List<PDDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Builds new detail rows inside the query with zero quantities and amounts and an
            // empty memo; ToList executes it.
            var itemsDTO = items.Select(item => new PDDetailDTO()
            {
                item_no = item.item_no
                ,
                item_name = item.item_name
                ,
                item_subno = item.item_subno
                ,
                item_supcust = item.item_supcust
                ,
                item_rem = item.item_rem
                ,
                item_size = item.item_size
                ,
                spec = item.purchase_spec
                ,
                tax = item.purchase_tax
                ,
                unit_no = item.unit_no
                ,
                item_price = item.item_price
                ,
                pro_code1 = item.pro_code1
                ,
                pro_code2 = item.pro_code2
                ,
                pro_code3 = item.pro_code3
                ,
                pro_code4 = item.pro_code4
                ,
                pro_code5 = item.pro_code5
                ,
                pro_code6 = item.pro_code6
                ,
                large_qty = 0
                ,
                real_qty = 0
                ,
                price = item.price
                ,
                cost_price = item.avg_cost
                ,
                sub_amt = 0
                ,
                tax_amt = 0
                ,
                memo = ""
            }).ToList();
            return itemsDTO;
        }

        /// <summary>
        /// 转换为明细DTO
        /// </summary>
        /// <param name="item">查询表商品</param>
        /// <returns>商品明细对象</returns>
        protected PDDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Same mapping as the query overload for one item; quantity and amounts start at 0 and
            // are filled by the refresh methods later.
            var detail = new PDDetailDTO()
            {
                item_no = item.item_no
                    ,
                item_name = item.item_name
                    ,
                item_subno = item.item_subno
                    ,
                item_supcust = item.item_supcust
                    ,
                item_rem = item.item_rem
                    ,
                item_size = item.item_size
                    ,
                spec = item.purchase_spec
                    ,
                tax = item.purchase_tax
                    ,
                unit_no = item.unit_no
                    ,
                item_price = item.item_price
                    ,
                pro_code1 = item.pro_code1
                    ,
                pro_code2 = item.pro_code2
                    ,
                pro_code3 = item.pro_code3
                    ,
                pro_code4 = item.pro_code4
                    ,
                pro_code5 = item.pro_code5
                    ,
                pro_code6 = item.pro_code6
                    ,
                large_qty = 0
                    ,
                real_qty = 0
                    ,
                price = item.price
                    ,
                cost_price = item.avg_cost
                    ,
                sub_amt = 0
                    ,
                tax_amt = 0
                    ,
                memo = ""
            };
            return detail;
        }

        /// <summary>
        /// 刷新扫描后DTO对象
        /// </summary>
        /// <param name="d">扫描后DTO对象</param>
        protected void RefreshScanDetailDTO(PDDetailDTO d)
        {
            // Each derived field falls back when its inputs are null: real_qty and price count as
            // 0, spec as 1 (also when 0), tax as 0. tax_amt treats sub_amt as tax-inclusive and pulls the tax
            // share out of it. With real_qty 24, spec 12, price 5 and tax 0.13: large_qty 2,
            // sub_amt 120, tax_amt 120 × 0.13 / 1.13 ≈ 13.81.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
        }
        /// <summary>
        /// 刷新导入DTO对象
        /// </summary>
        /// <param name="d">导入DTO对象</param>
        protected void RefreshImportDetailDTO(PDDetailDTO d)
        {
            // Same formulas as RefreshScanDetailDTO. For example, real_qty 10, spec null, price
            // 2.5 and tax null give large_qty 10, sub_amt 25 and tax_amt 0.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
        }
        /// <summary>
        /// 刷新导入Detail DTO对象
        /// </summary>
        /// <param name="d">导入Detail DTO对象</param>
        protected void RefreshImportDetailDTO(PDDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Each map copies one import column (source) into a DTO field (dest).
            foreach (ImportColumnMap map in columnMaps)
            {
                switch (map.dest)
                {
                    case "real_qty":
                        // SIConverter.TryDec converts the cell found under map.source into the
                        // nullable decimal stored in real_qty.
                        d.real_qty =SIConverter.TryDec(importData[map.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "valid_date":
                        d.valid_date = SIConverter.TryDateTime(importData[map.source]);
                        break;
                    // Dest names other than real_qty, price and valid_date are ignored.
                    default:
                        break;
                }
            }
            // Derived values are recomputed after mapping, so they use the imported quantity and
            // price rather than earlier values.
            d.large_qty = (d.real_qty ?? 0) / ((d.spec ?? 0) == 0 ? 1 : d.spec.Value);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.tax_amt = (d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0));
        }
        #endregion
        #region 盘点计划生成盘点单方法
        public PDMasterDTO SaveCheckNo(PDMasterDTO mstDTO
            , string operId, string operName, string branchNo, string branchName, ref string err
            , FocusHelper focus = null)
        {
            // These argument checks throw before the try block, so they reach the caller as
            // exceptions instead of being turned into err.
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");
            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");

            try
            {
                // Only a DTO without sheet_no creates a sheet. One that already has a number is
                // returned unchanged, with nothing saved and err untouched.
                if (string.IsNullOrEmpty(mstDTO.sheet_no)) //insert
                {
                    // CreateNewMaster draws the new sheet number, which the procedure call below
                    // uses as @as_checkno.
                    t_im_check_init entity = CreateNewMaster(mstDTO, operId, branchNo);

                    using (DbContextTransaction tran = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            // Saves the header without details. On failure the method returns null
                            // inside the using block, and the uncommitted transaction is rolled
                            // back when it is disposed.
                            if (!SaveNew(entity, null, operId, branchNo, ref err))
                                return null;
                            //生成计划明细
                            SqlParameter[] parameter = {
                                                           new SqlParameter("@as_checkno", System.Data.SqlDbType.VarChar,30),
                                                            new SqlParameter("@range", System.Data.SqlDbType.VarChar,30),
                                                           new SqlParameter("@as_branch", System.Data.SqlDbType.VarChar,30),
                                                           new SqlParameter("@as_itemclsno",System.Data.SqlDbType.VarChar),
                                                           new SqlParameter("@as_itembrand",System.Data.SqlDbType.VarChar)                                                          
                                                       };
                            // Parameters come from the saved header. check_cls fills both
                            // @as_itemclsno and @as_itembrand, next to the range and branch.
                            parameter[0].Value = entity.sheet_no;
                            parameter[1].Value = entity.oper_range;
                            parameter[2].Value = entity.branch_no;
                            parameter[3].Value = entity.check_cls;
                            parameter[4].Value = entity.check_cls;

                            // pr_im_check_init runs in the same transaction as the header save, so
                            // the header and the rows it generates commit or roll back together.
                            Repository.Database.ExecuteSqlCommand("exec pr_im_check_init @as_checkno,@range,@as_branch,@as_itemclsno,@as_itembrand", parameter);


                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            // After rollback the exception is rethrown and turned into err by the
                            // outer catch blocks.
                            tran.Rollback();
                            throw ex;
                        }
                    }
                    // Runs only after commit, giving the client the new sheet number and operator
                    // details.
                    DealNewReturnMasterDTO(mstDTO, entity, operId, operName, branchNo, branchName);
                }
                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                // A concurrency conflict returns null with a message asking the user to reopen the
                // sheet.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                // Any other failure returns null with the exception's message in err.
                err = ex.Message;
                return null;
            }

        }
        #endregion
    }
}
