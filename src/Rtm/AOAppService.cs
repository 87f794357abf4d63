/*
 * Handles "AO" cash sheets: a t_fm_cash_master header row with t_fm_cash_detail fee rows, built on
 * BaseSheetAppService by overriding its hooks. On create and update, DTOs are mapped to entities,
 * a sheet number is drawn from SheetNoService on create, and the pre-save hooks set the master's
 * sheet_amount to the sum of the detail fee amounts. Approval loads the stored master, asks the
 * stored procedure pr_get_sheet_status for the workflow state, and only then stamps the confirming
 * operator and saves. Reading joins detail rows to "IN" base codes, and the same master and detail
 * DTOs feed a footer total row, an HTML receipt and a Bluetooth receipt. The file also offers
 * branch-scope lookups and a print counter that read the same Repository.
 */
#region using
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
#endregion

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Binds the base sheet service to the AO DTO types and the cash master and detail entities, so
    /// base CRUD and approval flow call the overrides below.
    /// </summary>
    public class AOAppService : BaseSheetAppService<AOMasterDTO, AODetailDTO, AOOrderDTO, t_fm_cash_master, t_fm_cash_detail>
    {
        
        /// <summary>
        /// Assigned once in the constructor and used only by CreateNewMaster to issue new sheet
        /// numbers.
        /// </summary>
        private ISheetNoService _sheetNoSrv = null;

        /// <summary>
        /// Passes an AOValidator to the base, which owns validation before the save hooks here.
        /// </summary>
        public AOAppService()
            : base(new AOValidator())
        {

            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// 设置打印次数
        /// </summary>
        /// <param name="sheetNo"></param>
        public void SetPrintNumber(string sheetNo) {
            t_fm_cash_master master = Repository.t_fm_cash_master.Where(x => x.sheet_no == sheetNo).FirstOrDefault();
            // A null print_num counts as 0, so the first print stores 1 and a stored 2 becomes 3.
            master.print_num = (master.print_num ?? 0) + 1;
            Repository.SaveChanges();

        }

        #region billImp
        
        /// <summary>
        /// 新增master
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_fm_cash_master CreateNewMaster(AOMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master, and no sheet number is drawn.
            if (dto == null)
            {
                return null;
            }
            // Fixed values are written here: an empty account_no, com_flag "0", coin_no "RMB" and
            // trans_no "AO". The sheet number comes from the "AO" series of the operator's
            // branchNo, which is also stored in branch_flag, while branch_no comes from the DTO.
            // The two branches can differ.
            return new t_fm_cash_master
            {
               
                branch_no = dto.branch_no,              
                account_no="",                           
                memo = dto.memo,             
                approve_flag = ApproveFlag.NotApproved,         
                oper_date = DateTime.Now,                
                oper_id = operId,
                com_flag="0",
                coin_no="RMB",
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("AO", branchNo),
                trans_no = "AO",
                order_man=dto.order_man,
                pay_way=dto.pay_way,
                branch_flag=branchNo,
                inout_flag=dto.inout_flag,
                pay_date=dto.pay_date
              
                

            };
        }

        /// <summary>
        /// 处理新增返回DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealNewReturnMasterDTO(AOMasterDTO mstDTO, t_fm_cash_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies values the server owns back to the caller's DTO: the generated sheet number,
            // operator, time stamp, print count and whatever sheet_amount holds on the master at
            // this point.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amount;
            mstDTO.print_num = master.print_num;          
            mstDTO.branch_no = master.branch_no;
        }

        /// <summary>
        /// 新增Detail
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_fm_cash_detail CreateDetail(string sheetNo, AODetailDTO dto)
        {
            // The sheetNo argument, not the DTO's own sheet number, links the row to its master.
            // flow_id and row_id are taken from the DTO as given.
            return new t_fm_cash_detail
            {

                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
               
                fee_amount = dto.fee_amount,
                fee_code = dto.fee_code,
                
                memo = dto.memo
            };
        }

        /// <summary>
        /// 新增订单前做的事
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeNewSave(t_fm_cash_master master, List<t_fm_cash_detail> details, string operId, string branchNo)
        {
            // The base hook runs first, then the master total is recomputed from the detail rows.
            base.BeforeNewSave(master, details, operId, branchNo);

            // Uses nullable arithmetic, so an empty list gives 0, but one null fee_amount makes
            // the whole sum null. For example, 10 + null + 5 stores null in sheet_amount.
            decimal? amount = 0;
            foreach (t_fm_cash_detail det in details)
            {
                amount = amount + det.fee_amount;
            }
            master.sheet_amount = amount;
            

        }

        /// <summary>
        /// 修改前做的事
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeUpdateSave(t_fm_cash_master master, List<t_fm_cash_detail> details, List<t_fm_cash_detail> addedDetails, List<t_fm_cash_detail> deletedDetails, List<t_fm_cash_detail> updatedDetails, string operId, string branchNo)
        {
            // Sums the complete details list, not just the added or updated rows, so the total
            // matches the full sheet after the edit. A null amount gives a null total, as in
            // BeforeNewSave.
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            decimal? amount = 0;
            foreach (t_fm_cash_detail det in details)
            {
                amount = amount + det.fee_amount;
            }
            master.sheet_amount = amount;



        }

        /// <summary>
        /// 根据单号得到dto
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        protected override AOMasterDTO GetMasterDTO(t_fm_cash_master master)
        {
            // Ignores the master and returns an empty DTO. Any master fields the base fills come
            // from elsewhere.
            return new AOMasterDTO();
        }

        /// <summary>
        /// 根据订单号得到detailDto
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        protected override List<AODetailDTO> GetDetailDTO(IQueryable<t_fm_cash_detail> details)
        {
            // The inner join keeps only detail rows whose fee_code matches a base code of type
            // "IN". A detail with no such code is left out of the result. dfgdfg receives that
            // code's code_name.
            var detail = from p in details
                         join i in Repository.t_bd_base_code on p.fee_code equals i.code_id where i.type_no=="IN"                        
                         select new AODetailDTO
                         {
                             flow_id = p.flow_id,
                             fee_code = p.fee_code.Trim(),
                             dfgdfg=i.code_name,
                             row_id = p.row_id,
                             fee_amount = p.fee_amount,
                             sheet_no = p.sheet_no,
                             memo=p.memo
                         };

            // ToList runs the query, then ordering by row_id and Distinct with
            // AODetailsDTOComparer happen in memory. Distinct keeps the first of any rows the
            // comparer treats as equal, such as repeats produced when one fee code matches several
            // base-code rows.
            return detail.ToList().OrderBy(p=>p.row_id).Distinct(new AODetailsDTOComparer()).ToList();
        }


        /// <summary>
        /// 审核单据
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="detDTOs"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="err"></param>
        /// <param name="focus"></param>
        /// <returns></returns>
        public override AOMasterDTO ApproveSheet(AOMasterDTO mstDTO, List<AODetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            // Works from the stored master found by sheet number. The detail DTOs passed in are
            // not used, and an empty detail list goes to BeforeApprove.
            t_fm_cash_master master = Repository.t_fm_cash_master.Where(x => x.sheet_no == mstDTO.sheet_no).FirstOrDefault();
            List<t_fm_cash_detail> details = new List<t_fm_cash_detail>();

            // When the workflow check fails, err already holds the message, and the method returns
            // null without changing the sheet.
            if (!BeforeApprove(master, details, operId, branchNo, ref err))
            {
                return null;
            }

            // Approval writes the confirming operator, the current time and approve_flag "1"
            // directly on the loaded master. GetMaster then reloads the saved sheet for the
            // caller.
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = "1";
            Repository.SaveChanges();

            return GetMaster(master.sheet_no);

        }

        protected override bool BeforeApprove(t_fm_cash_master master, List<t_fm_cash_detail> details, string operId, string branchNo, ref string err)
        {

            // sheet_id is the first two characters of the sheet number, such as "AO" for sheets
            // issued by CreateNewMaster. The parameter sizes are 2 and 20 characters.
            System.Data.SqlClient.SqlParameter[] param = new System.Data.SqlClient.SqlParameter[] {
                new System.Data.SqlClient.SqlParameter("@sheet_id", System.Data.SqlDbType.VarChar,2),
                new System.Data.SqlClient.SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20)
            };
            param[0].Value = master.sheet_no.Substring(0, 2);
            param[1].Value = master.sheet_no;
            // Runs the status procedure and maps each result row to AuditTabResult. The rows are
            // checked in order below.
            List<EVMETOR.ESHOP5.Domain.Admin.Contract.AuditTabResult> result = Repository.Database.SqlQuery<EVMETOR.ESHOP5.Domain.Admin.Contract.AuditTabResult>("exec pr_get_sheet_status @sheet_id,@sheet_no", param).ToList();
            string err1 = "";
            string approve_flag = "";
            string audit_status = "";

            // The first row that reports an error or a blocking status returns false. An empty
            // result, or rows with status "0", "1" or any unlisted value, lets approval proceed.
            foreach (EVMETOR.ESHOP5.Domain.Admin.Contract.AuditTabResult res in result)
            {
                err1 = res.err.ToString();
                approve_flag = res.approve_flag.ToString();  //只是用来判断是否为开始或者完成状态，不要作为单据审核标记使用
                audit_status = res.audit_status.ToString();

                // An err of "-1" means the procedure found no approval data for this sheet, so
                // approval is refused with that message.
                if (err1 == "-1")
                {  //程序出错，显示警告        

                    err = "获取审批状态异常，未找到【" + master.sheet_no + "】相关审批判断信息！";
                    return false;
                }
                else
                {

                    //0 未审批
                    //1 通过
                    //2 不通过
                    //3 正在审批

                    if (audit_status == "0")
                    {
                        //没有审批节点的单据暂不处理
                    }
                    else if (audit_status == "1")
                    {
                        //通过的单据暂不处理,等待后续业务处理
                    }
                    else if (audit_status == "2")
                    {
                        // Status "2" means the approval workflow rejected the sheet, which blocks
                        // approval here.
                        err = "审批不通过，不能进行审核！";
                        return false;

                    }
                    else if (audit_status == "3")
                    {
                        // Statuses "3" and "4" both mean the workflow is still running and give
                        // the same message.
                        err = "审批还没完成，不能进行审核！";
                        return false;
                    }
                    else if (audit_status == "4")
                    {
                        err = "审批还没完成，不能进行审核！";
                        return false;
                    }
                }
            }
            // Reached when no row blocked approval, including when the procedure returned no rows.
            return true;
        }


        /// <summary>
        /// 根据表格内容创造合计行
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<AODetailDTO> GetFooterDTO(List<AODetailDTO> details)
        {
            // Always returns exactly one footer row labelled with the total caption. Null amounts
            // count as 0, so rows of 10, null and 2.5 give a fee_amount of 12.5.
            List<AODetailDTO> foot = new List<AODetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal feeAmt = 0;
                foreach (AODetailDTO det in details) {
                    feeAmt += (det.fee_amount ?? 0);
                }


                AODetailDTO footDto = new AODetailDTO();
                footDto.fee_code = "合计";
                footDto.fee_amount = feeAmt;

                foot.Add(footDto);
            }
            // Runs only for a null or empty list. The footer then carries the caption with
            // fee_amount left unset rather than 0.
            if (foot.Count == 0) {
                AODetailDTO footDto = new AODetailDTO();
                footDto.fee_code = "合计";               
                foot.Add(footDto);
            }

            return foot;
        }
        /// <summary>
        /// 删除单据
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // The trimmed number must equal the stored master number exactly. Detail rows are
            // compared after trimming the stored value as well, so padded detail numbers still
            // match.
            sheetNo = sheetNo.Trim();
            Repository.t_fm_cash_master.Remove(Repository.t_fm_cash_master.Where(x=>x.sheet_no==sheetNo).FirstOrDefault());

            // ToList loads every detail row of the table before filtering, because Trim on the
            // stored column is applied in memory.
            var detailModel = Repository.t_fm_cash_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_cash_detail.RemoveRange(detailModel);


            // Master and details are removed in a single SaveChanges. The result is true when at
            // least one row was written.
            return Repository.SaveChanges() > 0;
        }

        /// <summary>
        /// 新增订单后做的事
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterNewSave(t_fm_cash_master master, List<t_fm_cash_detail> details, string operId, string branchNo, ref string err)
        {
            // Adds no behaviour of its own and returns the base result.
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
            
        }

        /// <summary>
        /// Copies the same fields back as DealNewReturnMasterDTO, with the master's current
        /// sheet_amount.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(AOMasterDTO mstDTO, t_fm_cash_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id= operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amount;
            mstDTO.print_num = master.print_num;          
            mstDTO.branch_no = master.branch_no;
        }

        /// <summary>
        /// Unlike CreateNewMaster, this keeps the DTO's sheet number, skips the null check and sets
        /// no com_flag. It resets approve_flag to NotApproved on every update.
        /// </summary>
        protected override t_fm_cash_master CreateUpdateMaster(AOMasterDTO dto, string operId, string branchNo)
        {
            return new t_fm_cash_master
            {

                sheet_no=dto.sheet_no,
                account_no="",
                trans_no="AO",
               
                branch_no = dto.branch_no,              
                memo = dto.memo,            
                approve_flag = ApproveFlag.NotApproved,         
                oper_date = DateTime.Now,      
               
                coin_no="RMB",
                oper_id = operId,
                
                
                time_stamp = dto.time_stamp,
              
                order_man=dto.order_man,
                pay_way=dto.pay_way,
                branch_flag=branchNo,
                inout_flag=dto.inout_flag,
                pay_date=dto.pay_date

            };
        }

        /// <summary>
        /// Carries only the key fields, the confirming operator, the time and the Approved flag.
        /// branch_flag comes from the DTO, not from the login branch.
        /// </summary>
        protected override t_fm_cash_master CreateApproveMaster(AOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            return new t_fm_cash_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = dto.branch_flag,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved
            };
        }

        /// <summary>
        /// Marks the returned DTO as approved with the operator's id and name and the master's
        /// work_date.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(AOMasterDTO mstDTO, t_fm_cash_master master, string operId, string operName, string branchNo, string branchName)
        {
            
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        #endregion

        /// <summary>
        /// 获取可办理单位级序
        /// </summary>
        /// <param name="operId">操作员ID</param>
        public EVMETOR.ESHOP5.Domain.Admin.Contract.GrantBranch GetGrantBranchForSheet(string operId,string loginBranchNo,bool isAreaOper,string branchAreaNo)
        {
            // Starts from every branch whose trade_type is not "5". Operator "1001" gets all of
            // them and IsAllBranch true. An area operator logged in at "0000" with an area number
            // gets branches whose branch_clsno starts with that trimmed number, so area "01"
            // matches "0103". Any other operator gets only the login branch.
            EVMETOR.ESHOP5.Domain.Admin.Contract.GrantBranch gb = new EVMETOR.ESHOP5.Domain.Admin.Contract.GrantBranch();
            string[] tradeTypeArr = new string[] { "5" };
            // The query is only composed here. The filters added below are sent to the database
            // together when ToList runs.
            var branchs = Repository.t_bd_branch_info.Where(t => (!tradeTypeArr.Contains(t.trade_type)));
            if (operId == "1001")
            {// 系统administrator 拥有所有权限
                gb.IsAllBranch = true;
            }
            else
            {
                gb.IsAllBranch = false;
                if (isAreaOper && !string.IsNullOrEmpty(branchAreaNo))
                {// 片区调整时，享有操作范围的权限
                    if (loginBranchNo == "0000")
                    {
                        branchs = branchs.Where(t => t.branch_clsno.StartsWith(branchAreaNo.Trim()));
                    }
                    else
                    {
                        branchs = branchs.Where(t => t.branch_no == loginBranchNo);
                    }
                }
                else
                {
                    branchs = branchs.Where(t => t.branch_no == loginBranchNo);

                }
            }
            gb.GrantBranchList = branchs.ToList();

            return gb;
        }

   

        /// <summary>
        /// 是否当前操作用户的总店员
        /// </summary>
        /// <param name="currentBranchNo">当前操作用户的分店编号</param>
        /// <returns>true。当前操作用户为总店员;false。当前操作用户非总店员</returns>
        public bool IsBranchHeader(string currentBranchNo)
        {
            // True when the given branch number exists with trade_type "1".
            var branch = Repository.t_bd_branch_info.Where(a => a.branch_no == currentBranchNo && a.trade_type == "1");
            if (branch.Any())
            {
                return true;
            }
            else
                return false;
        }


        #region 单据照片打印，小票打印
        /// <summary>
        /// 创建小票打印内容
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, AOMasterDTO master, List<AODetailDTO> details)
        {

            // The width is fixed at 300px, overriding any value already on printDto. inout_flag 1
            // selects the first type label, and any other value, including null, selects the
            // second.
            printDto.tbWidth = "300px";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string type;
            if (master.inout_flag== 1)
            {
                 type = "应收款";
            }
            else {
                 type= "应付款"; ;
            }

            // Builds the receipt as one HTML table. Stored text such as the sheet number, names,
            // pay name and memo is HTML-encoded before insertion, while the type label and numbers
            // are inserted as they are.
            sb.Append("<table border=\"0\"  class=\"posprint\"   style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">分店费用</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-----------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">No：" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">分店：" + System.Net.WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">经手人：" + System.Net.WebUtility.HtmlEncode(master.order_manName.Trim()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">收支方式：" + type + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">付款方式：" + System.Net.WebUtility.HtmlEncode(master.pay_name) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">备注：" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\">审核时间：" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-----------------------------------------</td></tr>");
            //明细

            sb.Append("<tr><td  colspan=\"2\">");
            sb.Append("<table border=\"0\"  style=\"width:97%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            // The inner table has three columns: fee name, amount and memo.
            sb.Append("<tr><td style=\"width:30%\"  align=\"center\" >费用名称</td><td  style=\"width:30%\" align=\"right\"  align=\"center\" >费用金额</td><td  align=\"center\" >备注</td></tr>");


            decimal total = 0;
            foreach (AODetailDTO dto in details)
            {
                // Shows each amount unrounded, but the total adds each amount rounded to two
                // places, and a null amount counts as 0. Math.Round on a decimal rounds midpoints
                // to even, so 2.345 adds 2.34.
                sb.Append("<tr><td  align=\"center\" >[" + System.Net.WebUtility.HtmlEncode(dto.fee_code.Trim()) + "]" + type+ "</td>" +
                    "<td  align=\"center\" >" + dto.fee_amount + "</td>" +
                    "<td  align=\"center\" >" + System.Net.WebUtility.HtmlEncode(dto.memo) + "<td/></tr>");
                total += Math.Round(Convert.ToDecimal(dto.fee_amount), 2);
                
            }

            sb.Append("</table>");
            sb.Append("</td></tr>");
            //end 内容
            //统计
            sb.Append("<tr><td colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">-----------------------------------------</td></tr>");
            // The total uses decimal ToString, so its digits follow the rounded amounts that were
            // added.
            sb.Append("<tr><td>合计:</td><td align=\"right\">" + total.ToString() + "&nbsp;</td></tr>");
            





            sb.Append("</table>");

            // The HTML is returned by filling printDto.content rather than as a return value.
            printDto.content = sb.ToString();
        }

        /// <summary>
        /// 创建蓝牙小票打印内容
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override string CreateBluetoothPrintContent(AOMasterDTO master, List<AODetailDTO> details)
        {
            #region 打印格式初始化
            // Builds the same receipt as plain text lines. Each line is turned into bytes by
            // BluetoothPrintHelper.GetText, and all the bytes are decoded as UTF-8 at the end.
            string type;
            if (master.inout_flag == 1)
            {
                type = "应收款";
            }
            else
            {
                type = "应付款"; ;
            }
            List<byte> content = new List<byte>();

            BluetoothPrintHelper btPrint = new BluetoothPrintHelper();
            #endregion
            //添加抬头
            content.AddRange(btPrint.GetText("分店费用" + "\n"));
            StringBuilder sb = new StringBuilder();
            sb.Append(btPrint.DashLine);
            sb.Append("No:" + master.sheet_no + "\n");
            sb.Append("分店:" + master.branch_name.Trim() + "\n");
            sb.Append("经手人:" + master.order_manName.Trim() + "\n");
            // The company-name line appears only when system setting pos_print_cor_name is "1",
            // read with a default of "0". It uses the name from the first t_sys_customer row, or
            // an empty string when the table is empty.
            bool isShowCorName = _sysSetSrv.GetSystemValByVarId("pos_print_cor_name", "0", true) == "1";
            if (isShowCorName)
            {
                List<t_sys_customer> t_cus_list = this.Repository.t_sys_customer.ToList();
                string inc_name = t_cus_list.Count > 0 ? t_cus_list[0].name : "";
                sb.Append("公司名称:" + inc_name + "\n");
            }
            sb.Append("收支方式:" + type + "\n");
            sb.Append("付款方式:" + master.pay_name + "\n");           
            sb.Append("审核时间:" + (!master.work_date.HasValue ? "" : master.work_date.ToString()) + "\n");
            sb.Append(btPrint.DashLine);
            content.AddRange(btPrint.GetText(sb.ToString()));

            #region 费用List
            decimal total = 0;
            // The column widths are counted in characters by PadRight and PadLeft, so wide
            // characters take up more printed width than the padding assumes.
            content.AddRange(btPrint.GetText("费用名称".PadRight(12) + "费用金额".PadLeft(6) + "备注".PadLeft(10) + "\n"));

            foreach (AODetailDTO dto in details)
            {
                // The name column is padded to 16 minus the type label length. With a 3-character
                // label, "[A1]" plus the label makes 7 characters, padded to 13. The amount is
                // formatted "0.00" and padded to 10, and a null memo prints as blanks.
                content.AddRange(btPrint.GetText(("[" + dto.fee_code.Trim() + "]" + type).PadRight(16-type.Length)
                    + Convert.ToDecimal(dto.fee_amount).ToString("0.00").PadLeft(10)
                    + (dto.memo ?? "").PadLeft(10)+"\n"
                    ));
                // Rounds each amount to two places before adding, matching the HTML receipt total.
                total += Math.Round(Convert.ToDecimal(dto.fee_amount), 2);

            }
            #endregion

            content.AddRange(btPrint.GetText(btPrint.DashLine));
            
            // The total is right-aligned within 21 characters, and the trailing newlines add blank
            // lines after it.
            content.AddRange(btPrint.GetText("合计:" + total.ToString().PadLeft(21) + "\n\n\n"));           

            string str = System.Text.Encoding.UTF8.GetString(content.ToArray());
            return str;
        }

        #endregion

        /// <summary>
        /// Does the same as GetDetailDTO, but filters by sheet number inside the database query
        /// using exact equality with no trimming. Only details with an "IN" base code are returned,
        /// ordered by row_id with duplicates removed by AODetailsDTOComparer.
        /// </summary>
        public override List<AODetailDTO> GetDetailDTOBySheetNo(string sheetNo)
        {
            var detail = from p in Repository.t_fm_cash_detail
                         join i in Repository.t_bd_base_code on p.fee_code equals i.code_id
                         where i.type_no=="IN" && p.sheet_no.Equals(sheetNo)
                         select new AODetailDTO
                         {
                             flow_id = p.flow_id,
                             fee_code = p.fee_code.Trim(),
                             dfgdfg = i.code_name,
                             row_id = p.row_id,
                             fee_amount = p.fee_amount,
                             sheet_no = p.sheet_no,
                             memo=p.memo
                             
                         };

            return detail.ToList().OrderBy(p => p.row_id).Distinct(new AODetailsDTOComparer()).ToList();
        }
    }
}
