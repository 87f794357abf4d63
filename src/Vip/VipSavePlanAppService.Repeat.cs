/*
 * Maps member stored-value plan DTOs onto t_rm_vipsave_plan rows, blocks deletion of some plans,
 * writes a plan's branch and send-amount child rows, and exports the plan list to an Excel file. A
 * plan with no number gets one from the sheet-number service under the "MS" prefix, and each
 * mapping moves end_date to the last second of its day. Deletion rereads the stored approve_flag
 * in CreateEntityForDelete so that ValidateBeforeDelete can refuse approved or stopped plans.
 * Export loads the matching rows, turns flag codes into text, writes an .xls or .xlsx under
 * ~/ExportFiles and returns its relative path.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.IO;
using System.Web;
using System.Security.AccessControl;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipSavePlanAppService : BaseInfoAppService<VipSavePlanListDTO, VipSavePlanDTO, t_rm_vipsave_plan>
    {
        private ISysSettingService _sysSetSrv = new SysSettingService();
        private ISheetNoService _sheetNoSrv = new SheetNoService();

        /// <summary>
        /// 创建默认的OrderBy表达式
        /// </summary>
        /// <returns></returns>
        protected override Expression<Func<VipSavePlanListDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<VipSavePlanListDTO, object>> expression = t => t.plan_no;
            return expression;
        }

        /// <summary>
        /// 创建Entity实例
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected t_rm_vipsave_plan CreateEntity(VipSavePlanDTO dto, string operId, string branchNo)
        {
            // A non-empty plan_no keeps the number it was given, and an empty or null one gets a
            // new number below. In both branches approve_flag is set to "0".
            if (!string.IsNullOrEmpty(dto.plan_no))//修改
            {
                var ss = new t_rm_vipsave_plan();
                ss.plan_no = dto.plan_no;
                ss.plan_name = dto.plan_name;
                ss.vip_type = dto.vip_type;
                ss.begin_date = dto.begin_date;
                ss.memo = dto.memo;
                // end_date is moved to the final second of its day, so a value of day D at 00:00
                // becomes D 23:59:59. A null end_date reaches Convert.ToDateTime as
                // DateTime.MinValue and ends at 23:59:59 of that day.
                ss.end_date = Convert.ToDateTime(dto.end_date).AddDays(1).AddSeconds(-1);
                ss.oper_man = operId;
                ss.oper_date = DateTime.Now;
                ss.approve_flag = "0";
                return ss;
            }
            else
            {
                var ss = new t_rm_vipsave_plan();
                // A new plan takes its number from the sheet-number service, using prefix "MS" and
                // branchNo. AfterInsertDTO later keys the child rows by this number.
                ss.plan_no = _sheetNoSrv.GetSheetNo("MS", branchNo);
                ss.plan_name = dto.plan_name;
                ss.vip_type = dto.vip_type;
                ss.begin_date = dto.begin_date;
                ss.memo = dto.memo;
                ss.end_date = Convert.ToDateTime(dto.end_date).AddDays(1).AddSeconds(-1);
                ss.oper_man = operId;
                ss.oper_date = DateTime.Now;
                ss.approve_flag = "0";
                return ss;
            }
        }

        /// <summary>
        /// 创建Entity实例
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override t_rm_vipsave_plan CreateEntity(VipSavePlanDTO dto, string operId)
        {
            var ss = new t_rm_vipsave_plan();
            ss.plan_no = dto.plan_no;
            ss.plan_name = dto.plan_name;
            ss.vip_type = dto.vip_type;
            // Unlike the three-argument overload, this one requires begin_date, because .Value
            // throws InvalidOperationException on null. It also copies approve_flag from the DTO
            // instead of resetting it.
            ss.begin_date = dto.begin_date.Value;
            ss.memo = dto.memo;
            ss.end_date = Convert.ToDateTime(dto.end_date).AddDays(1).AddSeconds(-1);
            ss.oper_man = operId;
            ss.oper_date = DateTime.Now;
            ss.approve_flag = dto.approve_flag;
            return ss;
        }

        /// <summary>
        /// 创建需要在删除之前验证的Entity
        /// </summary>
        /// <param name="dto">viewDTO</param>
        /// <returns></returns>
        protected override t_rm_vipsave_plan CreateEntityForDelete(VipSavePlanListDTO dto)
        {
            // The flag that ValidateBeforeDelete checks is the stored one, not the list row's.
            var entity = new t_rm_vipsave_plan()
            {
                plan_no = dto.plan_no,
                approve_flag = Repository.t_rm_vipsave_plan.Where(t => t.plan_no == dto.plan_no).Select(t => t.approve_flag).FirstOrDefault()
            };

            // When no stored row has this plan_no, FirstOrDefault leaves approve_flag null, and
            // ValidateBeforeDelete lets that through.
            return entity;
        }

        #region 导出

        /// <summary>
        /// 导出列表
        /// </summary>
        /// <param name="exps"></param>
        /// <param name="columns"></param>
        /// <param name="orderBy"></param>
        /// <param name="asc"></param>
        /// <param name="filePath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool Export(List<Expression<Func<VipSavePlanListDTO, bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, Expression<Func<VipSavePlanListDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            try
            {
                int total = 0;
                // The two arguments after the filters are passed as null. total receives the count
                // LoadData reports, and a count of zero ends the export with a message instead of
                // writing an empty file.
                var data = LoadData(exps, null, null, orderBy, asc, out total);

                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                //数据处理
                HandleExportDatas(data);

                #region 格式化处理

                var formatters = new Dictionary<string, ExcelColumnFormatter>();

                #region 数字日期等处理

                var styles = CreateExcelColumnStyleDic();
               
                #endregion

                #region 列头处理
                var ordorColumns = columns.OrderBy(e => e.orderIndex).ToList();
                #endregion

                #endregion
                // filePath is replaced only on success, with the site-relative path that
                // createExcel returns.
                filePath = createExcel(data, ordorColumns, formatters, styles, conditions);
                return true;

            }
            catch (Exception ex)
            {
                // Any exception ends up here and is returned through error with false. This
                // includes the ArgumentException that createExcel throws when the report name
                // resolves outside the export folder.
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 创建导出列的格式字典
        /// </summary>
        /// <returns></returns>
        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            // Style names map to format strings. The formats for date, outOfDate, qty, amount,
            // price and rate are read from system settings on each call, and those for datetime,
            // percent and dateNotBySetting are fixed.
            return new Dictionary<string, string>()
            {
                { "date", base.SysSettingSrv.GetDateFormat() },
                { "datetime", "yyyy-MM-dd HH:mm:ss" },
                { "outOfDate", base.SysSettingSrv.GetDateFormat() },
                { "qty", base.SysSettingSrv.GetQtyFormat() },
                { "amount", base.SysSettingSrv.GetAmountFormat() },
                { "price", base.SysSettingSrv.GetPriceFormat() },
                { "rate", base.SysSettingSrv.GetRateFormat() },
                { "percent", "0.00%" },
                { "dateNotBySetting", "yyyy-MM-dd" }
            };
        }

        /// <summary>
        /// 导出前的数据处理：审核标记转为文字
        /// </summary>
        /// <param name="lst"></param>
        protected virtual void HandleExportDatas(List<VipSavePlanListDTO> lst)
        {
            foreach (VipSavePlanListDTO item in lst)
            {
                // Codes "0", "1" and "2" are replaced by their display text, and any other value,
                // null included, stays as it is. Items are changed in place, so after this call
                // the list holds text instead of codes.
                if (item.approve_flag == "0")
                    item.approve_flag = "未审核";
                else if (item.approve_flag == "1")
                    item.approve_flag = "已审核";
                else if (item.approve_flag == "2")
                    item.approve_flag = "已终止";
            }
        }

        /// <summary>
        /// 创建excel文件共客户下载
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="formatters"></param>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected virtual string createExcel(List<VipSavePlanListDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            //是否是2007及以上的版本
            bool is2007 = rows.Count() >= 65535;

            var reportname = "report";
            // A reportName condition replaces the default "report" as the first part of the file
            // name.
            reportname = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            // is2007 picks both the extension and the writer. 65534 rows produce an .xls through
            // GenerateExcel, and 65535 or more produce an .xlsx through GenerateExcelXLSX.
            var fileName = this.CreateFileName(reportname, is2007);
            var path = this.GetServerExportPath();
            //fileName必须拼接为 %path%reportname_2015-04-01_145813.xlsx这样的形式，否则在客户端会下载的XMLHttpRequest.js出现Internal Server Error类似错误，原因未知
            var filePath = Path.Combine(path, fileName);
            // basePath ends in exactly one separator, so the prefix test needs a whole folder name
            // to match. If ~/ExportFiles resolves to …\ExportFiles\, a path inside a sibling
            // folder such as …\ExportFiles2\ fails the test.
            var basePath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // A report name containing .. segments or a rooted path resolves outside the export
            // folder and is refused here. The ArgumentException is reported through Export's
            // catch.
            if (!Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("导出文件名无效！");
            var ordorColumns = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
                ExcelHelper.GenerateExcelXLSX<VipSavePlanListDTO>(rows, ordorColumns, formatters, styles, filePath);
            else
                ExcelHelper.GenerateExcel<VipSavePlanListDTO>(rows, ordorColumns, formatters, styles, filePath);
            var localpath = this.GetClientExportFilePath(fileName);
            return localpath;
        }

        private string CreateFileName(string reportName, bool is2007 = false)
        {
            var path = string.Empty;
            var typ = "xls";
            if (is2007)
            {
                typ = "xlsx";
            }
            // The name is reportName, an underscore, the current time in yyyy-MM-dd_HHmmss form,
            // and .xls or .xlsx.
            path = path + string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), typ);
            return path;
        }

        /// <summary>
        /// ExportFiles为根目录的路径
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }

        /// <summary>
        /// 获取导出后的文件存放目录。/ExportFiles
        /// </summary>
        /// <returns></returns>
        private string GetServerExportPath()
        {
            var exportPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
                if (!Directory.Exists(exportPath))
                {
                    var di = Directory.CreateDirectory(exportPath);
                    //创建之后允许用户、计算机帐户进行装载和读取
                    DirectorySecurity DirectorySecurityInfo = new DirectorySecurity();
                    // ContainerInherit with InheritOnly makes this IIS_IUSRS Modify rule apply to
                    // subfolders created inside ExportFiles, not to the folder itself or to files.
                    DirectorySecurityInfo.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                    di.SetAccessControl(DirectorySecurityInfo);
                }
            return exportPath;
        }

        #endregion

        /// <summary>
        /// 在删除前检查，如果不满足条件返回message
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected override bool ValidateBeforeDelete(t_rm_vipsave_plan entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Flags "1" and "2", which export shows as approved and stopped, block deletion. "0",
            // null and any other value allow it.
            if (entity.approve_flag == "1" || entity.approve_flag == "2")
            {
                message = string.Format("已审核或已终止方案禁止删除！");
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Adds one t_rm_vipsave_branch row per comma-separated entry in data.branch_no and one
        /// t_rm_vipsave_sendamt row per save_amt tier, all keyed by plan_no, and saves them in a
        /// single Save. A null branch_no or save_amt throws.
        /// </summary>
        protected void AfterInsertDTO(VipSavePlanDTO data, string plan_no, string operId, string operName, string branchNo, string branchName)
        {
            // Split keeps empty pieces, so "A,,B" gives three rows and the middle one has an empty
            // branch_no.
            foreach (string branch_no in data.branch_no.Split(','))
            {
                var xx = new t_rm_vipsave_branch();
                xx.plan_no = plan_no;
                xx.branch_no = branch_no;
                Repository.Add(xx);
            }

            foreach (VipSaveAmtDTO dto in data.save_amt)
            {
                var xx = new t_rm_vipsave_sendamt();
                xx.plan_no = plan_no;
                xx.save_amt = dto.save_amt;
                xx.send_amt = dto.send_amt;
                Repository.Add(xx);
            }

            Repository.Save();
        }

        protected override void DealReturnDTOAfterInsert(VipSavePlanDTO dto, t_rm_vipsave_plan entity, string operId, string operName, string branchNo, string branchName)
        {
            // Copies the stored number back, so a caller who sent an empty plan_no receives the
            // generated one.
            dto.plan_no = entity.plan_no;
        }

        protected override void DealReturnDTOAfterModify(VipSavePlanDTO dto, t_rm_vipsave_plan entity, string operId, string operName, string branchNo, string branchName)
        {
            dto.plan_no = entity.plan_no;
        }
    }
}
