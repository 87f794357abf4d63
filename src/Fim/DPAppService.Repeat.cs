/*
 * Handles DP sheets for a supplier (sup_no). It builds t_fm_recpay_gx_master and
 * t_fm_recpay_detail entities from DTOs for the new, update and approve paths of
 * BaseSheetAppService, and fills in the master DTO returned after each of them. Before a save, the
 * detail amounts are added up into master.sheet_amt, and each detail takes the master's pay_way as
 * its coin_no. Each returned DTO has its comma-separated branch codes rewritten as readable
 * name[code] text, using one load of t_bd_branch_info per call. It also prepares an export folder,
 * a file name and a DataTable for a sheet's details, and sums stock cost and inbound amounts with
 * raw SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.IO;
using System.Security.AccessControl;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using AliV2CR;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Sheet service for trans_no DP; the protected overrides below are the hooks
    /// BaseSheetAppService offers for these master and detail entity types.
    /// </summary>
    public class DPAppService : BaseSheetAppService<DPMasterDTO, DPDetailDTO, DPOrderDTO, t_fm_recpay_gx_master, t_fm_recpay_detail>
    {
        /// <summary>
        /// Supplies the sheet number given to each new master in CreateNewMaster.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        private ISysSettingService _sysSetSrv;

        /// <summary>
        /// Hands a new DPValidator to the base constructor and creates the service objects this
        /// class uses.
        /// </summary>
        public DPAppService()
            : base(new DPValidator())
        {
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// Returns a blank DPMasterDTO; no field of master is copied into it.
        /// </summary>
        protected override DPMasterDTO GetMasterDTO(t_fm_recpay_gx_master master)
        {
            return new DPMasterDTO();
        }

        //主单审核需要更新的字段
        protected override List<Expression<Func<t_fm_recpay_gx_master, object>>> GetMasterApproveProperties()
        {
            // These three columns are the ones written when a sheet is approved, and they are
            // exactly the fields CreateApproveMaster fills in besides the keys.
            return new List<Expression<Func<t_fm_recpay_gx_master, object>>>()
            {
                e=>e.approve_flag,

                e=>e.confirm_man,
                e=>e.work_date
            };
        }

        /// <summary>
        /// Builds one footer row labelled 合计, where should_amt, already_amt, not_amt and the
        /// deposit other_amt are each summed over details; for example, should_amt values of 100
        /// and 50 give 150.
        /// </summary>
        public override List<DPDetailDTO> GetFooterDTO(List<DPDetailDTO> details)
        {
            List<DPDetailDTO> list = new List<DPDetailDTO>();

            if (details != null && details.Count > 0)
            {
                //有入库单和出库单要计算
                decimal sum_should_amt, sum_already_amt, sum_not_amt;

                sum_should_amt = 0.00M; sum_already_amt = 0.00M; sum_not_amt = 0.00M;

                decimal macc = 0, other_amt = 0;
                foreach (var itm in details)
                {
                    sum_should_amt += itm.should_amt;
                    sum_already_amt += itm.already_amt;
                    sum_not_amt += itm.not_amt;

                    macc = itm.sheet_amt;
                    other_amt += itm.other_amt;//订金
                }
                DPDetailDTO dto = new DPDetailDTO();

                dto.voucher_no = "合计";
                dto.should_amt = sum_should_amt;
                dto.already_amt = sum_already_amt;
                dto.not_amt = sum_not_amt;
                dto.sheet_amt = macc;
                dto.other_amt = other_amt;//订金

                list.Add(dto);
            }

            // The list is empty here only when details was null or empty; the footer is then
            // returned with only its label, so callers still get exactly one row.
            if (list.Count == 0)
            {
                DPDetailDTO dto = new DPDetailDTO();
                dto.voucher_no = "合计";

                list.Add(dto);
            }

            return list;
        }

        /// <summary>
        /// Runs the base pre-save step first, then stamps every detail with the master's pay_way as
        /// coin_no and sets master.sheet_amt to the detail total, with a null sheet_amt counted as
        /// 0: rows of 100, null and 25 give 125.
        /// </summary>
        protected override void BeforeNewSave(t_fm_recpay_gx_master master, List<t_fm_recpay_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            //根据明细计算主表的 实际金额
            decimal? sheet_amt = 0;
            foreach (var itm in details)
            {
                //给币别赋值
                itm.coin_no = master.pay_way;
                sheet_amt += itm.sheet_amt ?? 0;
            }
            master.sheet_amt = sheet_amt;
        }

        /// <summary>
        /// Returns null for a null dto. Otherwise it starts a new master as NotApproved with
        /// com_flag "0", with every counter and amount at 0; sheet_amt is replaced by the detail
        /// total in BeforeNewSave.
        /// </summary>
        protected override t_fm_recpay_gx_master CreateNewMaster(DPMasterDTO dto, string operId, string branchNo)
        {

            if (dto == null) return null;

            t_fm_recpay_gx_master master = new t_fm_recpay_gx_master();

            master.memo = dto.memo;
            master.sup_no = dto.sup_no;
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;

            master.com_flag = "0";//对账状态

            master.time_stamp = dto.time_stamp;

            // The number is requested for sheet type DP and the operator's branchNo, not
            // dto.branch_no; branchNo is also kept in branch_flag and other2.
            master.sheet_no = _sheetNoSrv.GetSheetNo("DP", branchNo);
            master.trans_no = "DP";
            master.branch_flag = branchNo;
            master.other2 = branchNo;
            master.pay_way = dto.pay_way;
            master.com_flag = "0";
            //num1 发票份数 num2 合同份数

            master.num1 = 0;
            master.num2 = 0;

            master.notax_amt = 0;
            master.tax_amt = 0;

            master.withtax_amt = 0;

            master.get_amt = 0;
            master.get_amt_sub1 = 0;
            master.get_amt_sub2 = 0;
            master.get_amt_sub3 = 0;
            master.sub_amt = 0;

            master.sheet_amt = 0;

            // create_date uses the server clock, and create_operid copies dto.oper_id rather than
            // the operId argument.
            master.create_date = System.DateTime.Now;
            master.create_operid = dto.oper_id;
            master.branch_no = dto.branch_no;

            return master;
        }

        /// <summary>
        /// Copies the saved master's number, timestamp, total, print count, pay_way and sup_no into
        /// the DTO, and takes the operator id and name from the caller. dto.branch_no must be
        /// non-null, because it is trimmed and split below.
        /// </summary>
        protected override void DealNewReturnMasterDTO(DPMasterDTO mstDTO, t_fm_recpay_gx_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;

            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
            mstDTO.sup_no = master.sup_no;

            // The whole branch table is read once and searched in memory, both for the name lookup
            // and for the per-code formatting.
            List<t_bd_branch_info> branchList = Repository.t_bd_branch_info.ToList();

            // Find takes the first branch whose code starts with the trimmed DTO value, so 0001
            // also matches a longer code such as 000101 if that one comes first.
            t_bd_branch_info branchInfo = branchList.Find(y => y.branch_no.StartsWith(mstDTO.branch_no.Trim()));
            if (branchInfo != null)
            {
                mstDTO.branch_name = branchInfo.branch_name;
            }

            //过滤分店
            //gx_sup_check_store_no 过滤分店字段
            //看到结果,保存 后可以看到是逗号分开的
            if (mstDTO.branch_no.Trim() != "ALL")
            {
                // For "0001,0002" with branches named A and B, the result is "A[0001];B[0002]". A
                // code with no match becomes an empty segment, so "0001,9999" gives "A[0001];".
                // Doubled commas are dropped by RemoveEmptyEntries.
                string[] array = mstDTO.branch_no.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                string store_name_text = array.Select(x =>
                {
                    t_bd_branch_info info = branchList.Find(t => t.branch_no.StartsWith(x));

                    if (info == null) return string.Empty;

                    return string.Format("{0}[{1}]", info.branch_name, x);
                }).Aggregate((x, y) => x + ";" + y);

                // From here on, branch_no on the returned DTO holds display text rather than
                // codes.
                mstDTO.branch_no = store_name_text;
            }
            else
            {
                // ALL is replaced by a fixed all-branches label in both branch_no and branch_name.
                mstDTO.branch_no = "所有分店[ALL]";
                mstDTO.branch_name = "所有分店";
            }
        }

        /// <summary>
        /// Does the same rewrite as DealNewReturnMasterDTO, except that pay_way and sup_no are not
        /// refreshed from master.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(DPMasterDTO mstDTO, t_fm_recpay_gx_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;

            List<t_bd_branch_info> branchList = Repository.t_bd_branch_info.ToList();

            t_bd_branch_info branchInfo = branchList.Find(y => y.branch_no.StartsWith(mstDTO.branch_no.Trim()));
            if (branchInfo != null)
            {
                mstDTO.branch_name = branchInfo.branch_name;
            }

            //过滤分店
            //gx_sup_check_store_no 过滤分店字段
            //看到结果,保存 后可以看到是逗号分开的
            if (mstDTO.branch_no.Trim() != "ALL")
            {
                string[] array = mstDTO.branch_no.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                string store_name_text = array.Select(x =>
                {
                    t_bd_branch_info info = branchList.Find(t => t.branch_no.StartsWith(x));

                    if (info == null) return string.Empty;

                    return string.Format("{0}[{1}]", info.branch_name, x);//gx_sup_check_store_no
                }).Aggregate((x, y) => x + ";" + y);

                mstDTO.branch_no = store_name_text;
            }
            else
            {
                mstDTO.branch_no = "所有分店[ALL]";
                mstDTO.branch_name = "所有分店";
            }
        }

        /// <summary>
        /// Builds the master for an update: sheet_no, time_stamp and the editable fields come from
        /// the DTO, branch_flag comes from the caller, and approve_flag is reset to NotApproved.
        /// Unlike CreateNewMaster, it does not check dto for null.
        /// </summary>
        protected override t_fm_recpay_gx_master CreateUpdateMaster(DPMasterDTO dto, string operId, string branchNo)
        {

            t_fm_recpay_gx_master master = new t_fm_recpay_gx_master();

            master.sheet_no = dto.sheet_no;//gx_sup_check_sheet_no
            master.branch_flag = branchNo;
            master.branch_no = dto.branch_no;//gx_sup_check_store_no;
            master.memo = dto.memo;
            master.sup_no = dto.sup_no;
            master.pay_way = dto.pay_way;

            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;

            master.time_stamp = dto.time_stamp;

            master.approve_flag = ApproveFlag.NotApproved;

            return master;
        }

        /// <summary>
        /// Maps one detail DTO to an entity under sheetNo. sheet_amt is written to both sheet_amt
        /// and sheet_amt_native, the DTO's memo is stored in other1, and coin_no is set later from
        /// the master during the pre-save step.
        /// </summary>
        protected override t_fm_recpay_detail CreateDetail(string sheetNo, DPDetailDTO dto)
        {
            t_fm_recpay_detail detail = new t_fm_recpay_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                sheet_amt = dto.sheet_amt,
                sheet_amt_native = dto.sheet_amt,
                other1 = dto.memo,   //备注
                other2 = dto.other2,
                other3 = dto.other3,
                chr_selected = dto.chr_selected,
                other_amt = dto.other_amt,
                num1 = dto.num1,
                num2 = dto.num2
            };

            return detail;
        }

        protected override List<Expression<Func<t_fm_recpay_detail, object>>> GetDetailUpdateProperties()
        {
            // Existing detail rows have only these columns rewritten: the two copies of the
            // amount, the deposit other_amt, and other1 (the memo).
            return new List<Expression<Func<t_fm_recpay_detail, object>>>()
            {
                e=>e.sheet_amt,
                e=>e.sheet_amt_native,
                e=>e.other_amt,
                //这个是备注
                e=>e.other1
            };
        }

        /// <summary>
        /// After the base step, sets each detail's coin_no to master.pay_way and master.sheet_amt
        /// to the sum of the details' sheet_amt; the added, deleted and updated lists are only
        /// passed on to the base.
        /// </summary>
        protected override void BeforeUpdateSave(t_fm_recpay_gx_master master, List<t_fm_recpay_detail> details, List<t_fm_recpay_detail> addedDetails, List<t_fm_recpay_detail> deletedDetails, List<t_fm_recpay_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            //根据明细计算主表的 实际金额
            decimal? sheet_amt = 0;
            foreach (var itm in details)
            {
                //给币别赋值
                itm.coin_no = master.pay_way;
                sheet_amt += itm.sheet_amt;
            }
            master.sheet_amt = sheet_amt;


        }

        /// <summary>
        /// Returns null for a null dto. Only the key, branch, supplier and timestamp come from the
        /// DTO; confirm_man is the approving operator, work_date is the server time and
        /// approve_flag is Approved.
        /// </summary>
        protected override t_fm_recpay_gx_master CreateApproveMaster(DPMasterDTO dto, string operId, string branchNo)
        {

            if (dto == null) return null;

            t_fm_recpay_gx_master master = new t_fm_recpay_gx_master();

            master.sheet_no = dto.sheet_no;
            master.branch_flag = dto.branch_flag;
            master.pay_way = dto.pay_way;
            master.sup_no = dto.sup_no;
            master.branch_no = dto.branch_no;

            master.time_stamp = dto.time_stamp;

            master.confirm_man = operId;
            master.work_date = System.DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        /// <summary>
        /// Marks the DTO as approved with the approval time and approver, then rebuilds the branch
        /// text with the same prefix lookup and name[code] format used on the save paths.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(DPMasterDTO mstDTO, t_fm_recpay_gx_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;

            List<t_bd_branch_info> branchList = Repository.t_bd_branch_info.ToList();

            t_bd_branch_info branchInfo = branchList.Find(y => y.branch_no.StartsWith(mstDTO.branch_no.Trim()));
            if (branchInfo != null)
            {
                mstDTO.branch_name = branchInfo.branch_name;
            }

            //过滤分店
            //gx_sup_check_store_no 过滤分店字段
            if (mstDTO.branch_no.Trim() != "ALL")
            {
                string[] array = mstDTO.branch_no.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

                string store_name_text = array.Select(x =>
                {
                    t_bd_branch_info info = branchList.Find(t => t.branch_no.StartsWith(x));

                    if (info == null) return string.Empty;

                    return string.Format("{0}[{1}]", info.branch_name, x);
                }).Aggregate((x, y) => x + ";" + y);

                mstDTO.branch_no = store_name_text;
            }
            else
            {
                mstDTO.branch_no = "所有分店[ALL]";
                mstDTO.branch_name = "所有分店";
            }
        }
        #region 销售明细导出Excel表格相关
        /// <summary>
        /// Maps ~/ExportFiles through the current HttpContext, so it needs a live web request. A
        /// missing folder is created and given a Modify allow rule for IIS_IUSRS with
        /// ContainerInherit and InheritOnly, so the rule is passed on to subfolders rather than
        /// applied to the folder itself. It returns the physical path either way.
        /// </summary>
        public string GenerateExportDir()
        {
            string dir = "ExportFiles";
            string save_full_path = HttpContext.Current.Server.MapPath(@"~/" + dir);
            //为IIS_IUSER用户添加文件写入权限
            if (!Directory.Exists(save_full_path))
            {
                DirectoryInfo di = Directory.CreateDirectory(save_full_path);
                DirectorySecurity security = new DirectorySecurity();
                security.AddAccessRule(new FileSystemAccessRule(@"IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                di.SetAccessControl(security);
            }

            return save_full_path;
        }


        /// <summary>
        /// Produces "&lt;sheet&gt;_供应商对账单_yyyy-MM-dd_HHmmss.xls" and leaves out the sheet prefix
        /// when the trimmed sheetNo is empty; sheetNo must not be null, since it is trimmed first.
        /// </summary>
        public string GenerateItemDetailsExportFileName(string sheetNo)
        {
            string fileName = string.Empty;
            if (!string.IsNullOrEmpty(sheetNo.Trim()))
            {
                fileName += sheetNo.Trim() + "_";
            }

            fileName += "供应商对账单_" + DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".xls";

            return fileName;
        }

        /// <summary>
        /// Fills dt with the sheet's details, or returns false with a message in error when sheetNo
        /// is blank or no rows come back. Merge appends, so rows already in dt are kept and count
        /// toward the final row check.
        /// </summary>
        public bool Convert2ItemDetailExportDataTable(string sheetNo, DataTable dt, ref string error)
        {
            if (string.IsNullOrEmpty(sheetNo.Trim()))
            {
                error = "导出单据编号获取失败！";
                return false;
            }

            var list = GetDetailBySheetNo(sheetNo.Trim());
            if (list.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            dt.Merge(list.ToDataTable());

            if (dt.Rows.Count == 0)
            {
                error = "没有查询到任何数据！";
                return false;
            }

            return true;
        }
        #endregion

        #region 获取隐藏函数的涉及的进销金额--更新仓库权限
        /// <summary>
        /// Runs two scalar queries over PI and RO purchase documents whose flow is neither checked
        /// nor paid; a document with no flow row counts as both. stock_amt gets the summed branch
        /// stock cost_amt and in_amt gets the signed purchase value, both under the same optional
        /// filters on main supplier, date range and branch codes.
        /// </summary>
        private void GetHideFuncAmt(string supcust_no, string branch_no, DateTime? beginDate, DateTime? endDate, ref decimal stock_amt, ref decimal in_amt)
        {
            //'PI' '入库单' 'RO' '退货单'

            string strSql = @"SELECT isnull(SUM( stock.cost_amt ),0) FROM  dbo.t_pm_sheet_master m  INNER JOIN dbo.t_pm_sheet_detail d ON m.sheet_no=d.sheet_no
       INNER JOIN dbo.t_bd_item_info bd ON d.item_no=bd.item_no INNER JOIN dbo.t_im_branch_stock stock ON stock.branch_no = m.branch_no AND stock.item_no = bd.item_no
       left JOIN t_fm_recpay_flow pay ON pay.voucher_no=m.sheet_no WHERE  m.trans_no IN ('RO','PI') AND (ISNULL(pay.check_flag,'0') ='0') 
        AND ( ISNULL(pay.paid_sheetno,'')='' )  {0} ";

            StringBuilder sbWhere = new StringBuilder();
            List<SqlParameter> parms = new List<SqlParameter>();


            // PI quantities count as positive and RO quantities as negative: 10 units received and
            // 2 returned at valid_price 5 give 5×10 − 5×2 = 40.
            string strSql2 = @"SELECT isnull(SUM( valid_price*(CASE m.trans_no WHEN 'PI' THEN d.real_qty ELSE -d.real_qty END ) ),0) FROM  dbo.t_pm_sheet_master m 
        INNER JOIN dbo.t_pm_sheet_detail d ON m.sheet_no=d.sheet_no 
        INNER JOIN dbo.t_bd_item_info bd ON d.item_no=bd.item_no INNER JOIN dbo.t_im_branch_stock stock ON stock.branch_no = m.branch_no AND stock.item_no = bd.item_no
        left JOIN t_fm_recpay_flow pay ON pay.voucher_no=m.sheet_no WHERE  m.trans_no IN ('RO','PI') AND (ISNULL(pay.check_flag,'0') ='0') 
        AND ( ISNULL(pay.paid_sheetno,'')='' ) {0} ";

            // Each query has its own parameter list, because one SqlParameter object cannot belong
            // to two commands at once.
            StringBuilder sbWhere2 = new StringBuilder();
            List<SqlParameter> parms2 = new List<SqlParameter>();


            if (!string.IsNullOrEmpty(supcust_no))
            {
                sbWhere.Append(" and bd.main_supcust = @supcust_no  ");
                sbWhere2.Append(" and bd.main_supcust = @supcust_no  ");
                parms.Add(new SqlParameter("@supcust_no", supcust_no));
                parms2.Add(new SqlParameter("@supcust_no", supcust_no));
            }

            if (beginDate.HasValue)
            {
                sbWhere.Append("AND m.oper_date>= @begin_date  ");
                sbWhere2.Append("AND m.oper_date>= @begin_date  ");
                parms.Add(new SqlParameter("@begin_date", beginDate.Value));
                parms2.Add(new SqlParameter("@begin_date", beginDate.Value));
            }

            if (endDate.HasValue)
            {
                sbWhere.Append(" and m.oper_date<= @end_date  ");
                sbWhere2.Append(" and m.oper_date<= @end_date  ");
                parms.Add(new SqlParameter("@end_date", endDate.Value));
                parms2.Add(new SqlParameter("@end_date", endDate.Value));
            }

            //判断仓库有没有权限

            StringBuilder sbBranch = new StringBuilder();

            // The branch filter is skipped for a null, empty or ALL value.
            if (!string.IsNullOrEmpty(branch_no))
            {
                if (branch_no.Trim() != "ALL")
                {
                    // Each non-empty code gets its own numbered parameter: "0001,,0002" yields
                    // @branch_no0 and @branch_no1, which become IN (@branch_no0, @branch_no1) once
                    // the trailing comma is removed.
                    string[] array = branch_no.Trim().Split(',');
                    int index = 0;
                    foreach (var item in array)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            string parmName = "@branch_no" + index;
                            index++;
                            sbBranch.AppendFormat(" {0} , ", parmName);
                            parms.Add(new SqlParameter(parmName, item));
                            parms2.Add(new SqlParameter(parmName, item));
                        }
                    }

                    //消除逗号
                    sbBranch = sbBranch.Remove(sbBranch.ToString().LastIndexOf(','), 1);
                    // Only the first four characters of a document's branch code are compared, so
                    // a document from 000101 passes a filter of 0001.
                    sbWhere.AppendFormat(" and left(m.branch_no,4) in ({0})  ", sbBranch);
                    sbWhere2.AppendFormat(" and left(m.branch_no,4) in ({0})  ", sbBranch);
                }
            }

            // The WHERE fragment is spliced in at {0}, but the values themselves still travel as
            // parameters.
            strSql = string.Format(strSql, sbWhere);
            IList<decimal> stockAmtList = Repository.Database.SqlQuery<decimal>(strSql.ToString(), parms.ToArray()).ToList();

            if (stockAmtList != null)
            {
                // An empty result sets the output to 0; the incoming value survives only if the
                // query result itself is null.
                stock_amt = stockAmtList == null || stockAmtList.Count <= 0 ? 0 : stockAmtList[0].TryDec();
            }

            strSql2 = string.Format(strSql2, sbWhere2);
            IList<decimal> inAmtList = Repository.Database.SqlQuery<decimal>(strSql2.ToString(), parms2.ToArray()).ToList();

            if (inAmtList != null)
            {
                in_amt = inAmtList == null || inAmtList.Count <= 0 ? 0 : inAmtList[0].TryDec();
            }
        }
        #endregion
    }
}
