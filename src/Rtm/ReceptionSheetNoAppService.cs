using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.IO;
using System.Security.AccessControl;
using EVMETOR.ESHOP5.Common;
using System.Linq.Expressions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Reception sheet service; loading, paging and saving come from the base class, and this class
    /// only fills entities, sets the default order and exports.
    /// </summary>
    public class ReceptionSheetNoAppService : BaseInfoAppService<ReceptionDTO, ReceptionDTO, t_rm_travel_reception> 
    {
        ISysSettingService _sysSetSrv;
        IOperGrantService _operGrant;


        public ReceptionSheetNoAppService()
            : base()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        /// <summary>
        /// Stamps the operator and the current server time on creation; fields not copied here stay
        /// at their entity defaults.
        /// </summary>
        protected override t_rm_travel_reception CreateEntity(ReceptionDTO dto, string operId)
        {
            var entity = new t_rm_travel_reception
            {
                reception_no = dto.reception_no,
                branch_no = dto.branch_no,
                memo = dto.memo,
      

                oper_id = operId,
                oper_date = DateTime.Now,
            };
            return entity;
        }

        /// <summary>
        /// Only key and memo fields are copied for delete, with no operator stamp, so the delete
        /// path must not rely on oper_id or oper_date.
        /// </summary>
        protected override t_rm_travel_reception CreateEntityForDelete(ReceptionDTO dto)
        {
            var entity = new t_rm_travel_reception
            {
                reception_no = dto.reception_no,
                branch_no = dto.branch_no,
                memo = dto.memo
            };
            return entity;
        }


        /// <summary>
        /// The base hook runs first, then the operator and time are set, so these values win over
        /// anything the base step wrote.
        /// </summary>
        protected override void BeforeModify(t_rm_travel_reception entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
        }

        protected override Expression<Func<ReceptionDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<ReceptionDTO, object>> _orderKey = t => t.reception_no;
            return _orderKey;
        }


        #region 导出excel
        /// <summary>
        /// Returns false with a message instead of throwing; any exception, including an invalid
        /// report name, ends up in error.
        /// </summary>
        public virtual bool Export(
            List<Expression<Func<ReceptionDTO, bool>>> exps,
            List<ExcelColumn> columns,
            Dictionary<string, JToken> conditions,
            Expression<Func<ReceptionDTO, object>> orderBy,
            bool? asc,
            ref string filePath, ref string error)
        {
            int total = 0;
            try
            {
                // Null page arguments load every matching row, so the whole result is held in
                // memory before writing.
                var lst = LoadData(exps, null, null, orderBy, asc, out total);
                // Zero rows produces no file and leaves filePath unchanged.
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                HandleExportDatas(lst);

                var formatters = new Dictionary<string, ExcelColumnFormatter>();

                var styles = new Dictionary<string, string>();

                var cols = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(lst, cols, formatters, styles, conditions);

                return true;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
        }

        protected virtual void HandleExportDatas(List<ReceptionDTO> lst)
        {
        }

        protected virtual string createExcel(List<ReceptionDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // At 65535 rows or more the xlsx writer is used, since the older xls sheet holds at
            // most 65536 rows; 65534 rows still give .xls.
            var is2007 = rows.Count() >= 65535;
            // reportName comes from client conditions and becomes part of a file path, which is
            // why ResolveExportFilePath checks it.
            var reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var fileName = CreateFileName(reportName, is2007);

            string path = GetServerExportPath();
            string savePath = ResolveExportFilePath(path, fileName);

            var cols = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007) ExcelHelper.GenerateExcelXLSX(rows, cols, formatters, styles, savePath);
            else ExcelHelper.GenerateExcel(rows, cols, formatters, styles, savePath);

            string clientExportFilePath = GetClientExportFilePath(fileName);
            return clientExportFilePath;
        }

        /// <summary>
        /// Name is report name, local time to the second and extension, e.g.
        /// "report_2024-01-05_143012.xls"; two exports of the same name in one second share a file
        /// name.
        /// </summary>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            string extension = "xls";
            if (is2007)
            {
                extension = "xlsx";
            }
            fileName += String.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), extension);
            return fileName;
        }

        /// <summary>
        /// Relative URL under the site root; it must match the folder used by GetServerExportPath.
        /// </summary>
        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }

        /// <summary>
        /// The base gets exactly one trailing separator so a sibling folder such as ExportFiles2
        /// does not pass the prefix check; a name resolving outside the folder throws.
        /// </summary>
        private static string ResolveExportFilePath(string basePath, string fileName)
        {
            string baseFull = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseFull, fileName));
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("报表名称无效！");
            }
            return fullPath;
        }

        /// <summary>
        /// Needs a live HttpContext, so this cannot run from a background job such as a Quartz
        /// task.
        /// </summary>
        private string GetServerExportPath()
        {
            string path = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(path))
            {
                var info = Directory.CreateDirectory(path);
                // Sets IIS_IUSRS Modify rights that pass down to subfolders only (InheritOnly), on
                // first creation only; an existing folder keeps its rights.
                DirectorySecurity dirSecurity = new DirectorySecurity();
                dirSecurity.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                info.SetAccessControl(dirSecurity);
            }

            return path;
        }
        #endregion
    }
}
