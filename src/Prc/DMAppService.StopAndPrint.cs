/*
 * Stops a DM promotion sheet inside a database transaction and builds an HTML receipt for POS
 * printing. StopSheet builds the stop master and its details, validates them and runs the pre-stop
 * hook. It then writes only the columns named by GetMasterStopProperties, saves and commits. After
 * the commit it runs AfterStop and then DealStopReturnMasterDTO, which fills the caller's DTO with
 * display text. Failures after the argument checks are reported through err with a null return
 * instead of being thrown. CreatePosPrintContent works on its own, turning a master DTO and its
 * detail DTOs into an HTML table stored in printDto.content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Prc.Implement;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Prc
{
    /// <summary>
    /// DM促销单AppService(Application Service)
    /// </summary>
    public partial class DMAppService
    {
        /// <summary>
        /// 终止
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <returns></returns>
        public override DMMasterDTO StopSheet(DMMasterDTO mstDTO, List<DMDetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err)
        {
            // Missing required arguments throw ArgumentNullException before any try block, so
            // these are the only failures that reach the caller as exceptions.
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");
            if (detDTOs == null)
                throw new ArgumentNullException("detDTOs");
            if (String.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");
            if (String.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");
            try
            {
                // The master is built first because each detail entity is created with
                // master.sheet_no as its key.
                var master = CreateStopMaster(mstDTO, operId, branchNo);
                var addDets = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                var validator = new DMValidator();
                // Validation, the pre-stop hook and the master update share one transaction, so a
                // failed save leaves the stop unapplied.
                using (var ts = Repository.Database.BeginTransaction())
                {
                    // The flag lets the catch block skip rollback once Commit has run. An
                    // exception from AfterStop or DealStopReturnMasterDTO is not rolled back, but
                    // the method still returns null and sets err.
                    var committed = false;
                    try
                    {
                        //检查
                        if (validator.ValidateBeforeStop(master, addDets, ref err) == false)
                            return null;
                        //检查结束
                        BeforeStop(master, addDets, operId, branchNo);
                        //更新主表数据
                        var props = GetMasterStopProperties();
                        // Only the properties listed by GetMasterStopProperties are written; other
                        // changed fields on master are not persisted by this call.
                        Repository.UpdateProperties(master, props);
                        Repository.Save();
                        //提交事务
                        ts.Commit();
                        committed = true;
                        //执行一些后续操作
                        AfterStop(master, addDets, operId, branchNo);
                        //其他额外功能
                        DealStopReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                        // The caller's own DTO is returned after DealStopReturnMasterDTO has
                        // filled it, not a new object.
                        return mstDTO;
                    }
                    catch (Exception ex)
                    {
                        if (!committed)
                            ts.Rollback();
                        err = ex.Message;
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from building the master and details or from beginning the
                // transaction.
                err = ex.Message;
                return null;
            }

        }


        /// <summary>
        /// Lists the master columns a stop persists: approve flag, stop date and stop operator. A
        /// new stop field is saved only if it is added here.
        /// </summary>
        protected override List<Expression<Func<t_dm_sheet_master, object>>> GetMasterStopProperties()
        {
            var props = new List<Expression<Func<t_dm_sheet_master, object>>>();
            props.Add(e => e.approve_flag);
            props.Add(e => e.stop_date);
            props.Add(e => e.stop_man);
            return props;
        }

        /// <summary>
        /// Copies stop fields and time_stamp from the saved entity back to the DTO, then replaces
        /// branch_no and vip_type with readable text.
        /// </summary>
        protected override void DealStopReturnMasterDTO(DMMasterDTO mstDTO, t_dm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.stop_date = master.stop_date;
            mstDTO.stop_man = master.stop_man;
            mstDTO.time_stamp = master.time_stamp;
            // Each branch linked to the sheet becomes "name[no]", e.g. name "Main" and number
            // "001" give "Main[001]". Several entries are joined with ";".
            IQueryable<string> branchNames = Repository.t_dm_sheet_branch.Join(Repository.t_bd_branch_info,
                    b => b.branch_no, bi => bi.branch_no,
                    (b, bi) => new { b, bi }).Where(h => h.b.sheet_no == master.sheet_no).Select(h => h.bi.branch_name.Trim() + "[" + h.bi.branch_no.Trim() + "]");
            mstDTO.branch_no = string.Join(";", branchNames.ToList());
            // "all" in any letter case becomes a fixed label; any other value is read as
            // comma-separated type ids.
            if (mstDTO.vip_type.ToLower() == "all")
            {
                mstDTO.vip_type = "ALL[不做限制]";
            }
            else
            {
                // For "01,02", the matching types give, e.g., "Gold[01];Silver[02]". An id with no
                // row in t_rm_vip_type simply drops out of the text.
                var types = mstDTO.vip_type.Split(',');
                var names = Repository.t_rm_vip_type.Where(v => types.Contains(v.type_id)).Select(v => v.type_name.Trim() + "[" + v.type_id.Trim() + "]");
                mstDTO.vip_type = string.Join(";", names.ToList());
            }
        }



        /// <summary>
        /// Width, font size and title height come from printDto. The header lines, a nested item
        /// table and the memo are concatenated into printDto.content.
        /// </summary>
        public override void CreatePosPrintContent(EVMETOR.ESHOP5.Application.Core.PosPrintDTO printDto, DMMasterDTO master, List<DMDetailDTO> details)
        {
            StringBuilder sbPrint = new StringBuilder();
            sbPrint.Append("<table border=\"0\"   class=\"posprint\"  style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sbPrint.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">DM促销单</td></tr>");
            sbPrint.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sbPrint.Append("<tr><td  colspan=\"2\">No:" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            // Text fields are HTML-encoded so markup characters in sheet data print as text; a
            // null pf_sheetno or work_date prints as empty.
            sbPrint.Append("<tr><td  colspan=\"2\">源促销进价单:" + ((master.pf_sheetno == null) ? "" : WebUtility.HtmlEncode(master.pf_sheetno)) + "</td></tr>");
            sbPrint.Append("<tr><td  colspan=\"2\">会员等级:" + WebUtility.HtmlEncode(master.vip_type.Trim()) + "</td></tr>");
            sbPrint.Append("<tr><td  colspan=\"2\">分店列表:" + WebUtility.HtmlEncode(master.branch_no.Trim()) + "</td></tr>");
            sbPrint.Append("<tr><td  colspan=\"2\">审核时间:" + ((master.work_date == null) ? "" : WebUtility.HtmlEncode(master.work_date.ToString())) + "</td></tr>");
            sbPrint.Append("<tr><td  colspan=\"2\">审核人：" + WebUtility.HtmlEncode(master.confirm_manName) + "</td></tr>");
            sbPrint.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            sbPrint.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sbPrint.Append("<tr><td  colspan=\"2\">");
            sbPrint.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sbPrint.Append("<tr><td style=\"width:70%\">货号/品名</td><td  style=\"width:30%\" align=\"right\">特价</td></tr>");
            // Each item takes two rows: "item_no/item_name", then its special price aligned right.
            foreach (var item in details)
            {
                sbPrint.AppendFormat("<tr><td colspan=\"2\">{0}/{1}</td></tr>", WebUtility.HtmlEncode(item.item_no.Trim()), WebUtility.HtmlEncode(item.item_name.Trim()));
                // decimal.Round defaults to round-half-to-even, so a special price of 12.345
                // prints as 12.34.
                sbPrint.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td></tr>", decimal.Round(Convert.ToDecimal(item.spec_saleprice), 2).ToString().Trim());
            }
            sbPrint.Append("</table>");
            sbPrint.Append("</td></tr>");
            sbPrint.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\">---------------------------------------------</td></tr>");
            sbPrint.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sbPrint.Append("</table>");
            printDto.content = sbPrint.ToString();
        }
    }
}
