/*
 * Builds the branch-per-category SKU settings service. It maps settings DTOs to t_bd_branchcls_sku
 * entities for the inherited create, modify and delete flow and exports filtered lists to Excel.
 * Export loads rows, runs the HandleExportDatas hook, sorts the columns and calls createExcel.
 * createExcel picks xls or xlsx by row count and names the file through CreateFileName. It writes
 * the file under the folder from GetServerExportPath and returns the web-relative path from
 * GetClientExportFilePath.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.IO;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System.Security.AccessControl;
using System.Linq;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class BranchSkuSettingAppService : BaseInfoAppService<BranchSkuSettingListDTO, BranchSkuSettingDTO, t_bd_branchcls_sku>
    {
        //默认排序方法
        protected override Expression<Func<BranchSkuSettingListDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<BranchSkuSettingListDTO, object>> _orderby=t=>t.item_clsno;
            return _orderby;
        }

        protected t_bd_branchcls_sku CreateEntity(BranchSkuSettingDTO dto, string operId, string branchNo)
        {
            // Branch, category, SKU count and memo come from the DTO, and the operator and the
            // server's local time are stamped. item_clsname and use_sku are not carried over.
            t_bd_branchcls_sku entity = new t_bd_branchcls_sku(){ branch_no=dto.branch_no, item_clsno=dto.item_clsno, sku=dto.sku, memo=dto.memo, oper_id=operId , oper_date=DateTime.Now};
            return entity;
        }

        protected override t_bd_branchcls_sku CreateEntity(BranchSkuSettingDTO dto, string operId)
        {
            t_bd_branchcls_sku entity = new t_bd_branchcls_sku() { branch_no = dto.branch_no, item_clsno = dto.item_clsno, sku = dto.sku, memo = dto.memo, oper_id = operId, oper_date=DateTime.Now };
            return entity;
        }

        protected override t_bd_branchcls_sku CreateEntityForDelete(BranchSkuSettingListDTO dto)
        {
            // Only the branch and category codes are set, which is the pair that insert validation
            // keeps unique. Every other field keeps its default.
            t_bd_branchcls_sku entity = new t_bd_branchcls_sku() { item_clsno = dto.item_clsno, branch_no = dto.branch_no};
            return entity;
        }

        public virtual bool Export(List<Expression<Func<BranchSkuSettingListDTO, bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, Expression<Func<BranchSkuSettingListDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            try
            {
                int totalCount;
                // The empty check uses the reported total, so a zero total returns a message
                // before any file or folder is touched.
                var lst = LoadData(exps, null, null, orderBy, asc, out totalCount);
                if (totalCount == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                HandleExportDatas(lst);
                var formatters = new Dictionary<string, ExcelColumnFormatter>();

                var styles = CreateExcelColumnStyleDic();
                // OrderBy is stable, so columns with equal orderIndex keep the order the caller
                // sent.
                var cols = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(lst, cols, formatters, styles, conditions);
                return true;
            }
            catch(Exception ex)
            {
                // Any failure, including file or permission errors, comes back through error with
                // a false result, and filePath keeps the caller's value.
                error = ex.Message;
                return false;
            }
        }

        protected Dictionary<string, string> CreateExcelColumnStyleDic()
        {
            // Style names map to .NET format strings. date, outOfDate, qty, amount, price and rate
            // follow the system settings, while datetime, percent and dateNotBySetting are fixed.
            return new Dictionary<string, string>() { 
                {"date", SysSettingSrv.GetDateFormat()},
                {"datetime", "yyyy-MM-dd HH:mm:ss"},
                {"outOfDate", SysSettingSrv.GetDateFormat()},
                {"qty", SysSettingSrv.GetQtyFormat()},
                {"amount", SysSettingSrv.GetAmountFormat()},
                {"price", SysSettingSrv.GetPriceFormat()},
                {"rate", SysSettingSrv.GetRateFormat()},
                {"percent", "0.00%"},
                {"dateNotBySetting", "yyyy-MM-dd"}
            };
        }

        protected virtual void HandleExportDatas(List<BranchSkuSettingListDTO> lst)
        {

        }

        protected virtual string createExcel(List<BranchSkuSettingListDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters,
            Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // The row count picks the format: 65534 rows go to .xls, and 65535 or more go to
            // .xlsx.
            var is2007 = rows.Count() >= 65535;

            // A missing reportName entry gives the base name report, and a JSON null entry gives a
            // null name.
            var reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var fileName = CreateFileName(reportName, is2007);
            var output = GetServerExportPath();
            var filePath = Path.Combine(output, fileName);
            var cols = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
                ExcelHelper.GenerateExcelXLSX<BranchSkuSettingListDTO>(rows, cols, formatters, styles, filePath);
            else
                ExcelHelper.GenerateExcel<BranchSkuSettingListDTO>(rows, cols, formatters, styles, filePath);
            // The returned value is the web-relative path ExportFiles/<name>, not the physical
            // path the file was written to.
            var clientFileName = GetClientExportFilePath(fileName);
            return clientFileName;
        }

        private string CreateFileName(string reportName, bool is2007 = false)
        {
            var fileName = string.Empty;
            // A null name skips cleaning and formats as empty text, so the file name then starts
            // with an underscore.
            if (reportName != null)
            {
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    reportName = reportName.Replace(c, '_');
                }
            }
            var extention="xls";
            if (is2007)
            {
                extention = "xlsx";
            }
            // This produces name_timestamp.ext. For example, a name of A/B becomes A_B_ followed
            // by the timestamp and .xls, and the timestamp is precise to the second.
            fileName += string.Format("{0}_{1}." + extention, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
            return fileName;
        }

        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }

        private string GetServerExportPath()
        {
            var path = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!System.IO.Directory.Exists(path))
            {
                var d = System.IO.Directory.CreateDirectory(path);
                var d2 = new DirectorySecurity();
                // The rule is set only when the folder is first created. ContainerInherit with
                // InheritOnly passes Modify to subfolders made later, not to the folder itself or
                // its files.
                d2.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                d.SetAccessControl(d2);
            }
            return path;
        }

        private ISysSettingService _sysSetSrv = new SysSettingService();
        private ISheetNoService _sheetNoSrv = new SheetNoService();

        #region 私有方法

        /// <summary>
        /// 转换门店实体为数据传输类
        /// </summary>
        /// <param name="c">t_bd_branch_info实体</param>
        /// <returns>转换后的数据传输类</returns>
        private BranchInfoDTO Convert(t_bd_branch_info c)
        {
            // Id keeps the raw branch code while Name trims it: code 001 with trailing spaces and
            // name Main give [001]Main.
            BranchInfoDTO dto = new BranchInfoDTO()
            {
                Id = c.branch_no,
                Name = "["+c.branch_no.Trim()+"]"+c.branch_name
            };
            return dto;
        }
    #endregion
    }
}
