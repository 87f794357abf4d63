using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Offline.Implement;
using EVMETOR.ESHOP5.Domain.Offline.Contract;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ExcelSetting = EVMETOR.ESHOP5.Application.Col.ExcelSetting;
using EVMETOR.ESHOP5.Application.Col;
using System.IO;
namespace EVMETOR.ESHOP5.Application.Rtm
{
  public  class DriverAppService : EVMETOR.ESHOP5.Application.Core.BaseInfoAppService<DriverDTO, DriverDTO, EVMETOR.ESHOP5.Entity.t_bd_travel_driver>
    {

        public DriverAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }
        protected override EVMETOR.ESHOP5.Entity.t_bd_travel_driver CreateEntity(DriverDTO dto, string operId)
        {
            EVMETOR.ESHOP5.Entity.t_bd_travel_driver t_Bd_Travel_Driver = new EVMETOR.ESHOP5.Entity.t_bd_travel_driver()
              {
                  driver_no=dto.driver_no,
                  driver_name=dto.driver_name,
                  company=dto.company,
                  sex=dto.sex,
                  branch_no=dto.branch_no,
                  phone=dto.phone,
                  memo=dto.memo,
                  oper_id=operId ,
                  oper_date=DateTime.Now
              };
            return t_Bd_Travel_Driver;
        }
        /// <summary>
        /// The entity built for deletion carries no operator or date fields; only the driver's own
        /// fields are copied.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_bd_travel_driver CreateEntityForDelete(DriverDTO dto)
        {
            var entity = new EVMETOR.ESHOP5.Entity.t_bd_travel_driver()
            {
                driver_no=dto.driver_no,
                driver_name=dto.driver_name,
                company=dto.company,
                sex=dto.sex,
                branch_no=dto.branch_no,
                phone=dto.phone,
                memo=dto.memo
            };

            return entity;
        }
        protected override void BeforeModify(EVMETOR.ESHOP5.Entity.t_bd_travel_driver entity, string operId, string operName, string branchNo, string branchName)
        {
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            // The stamp is set after the base call, so the operator and time of this change are
            // the values that get saved.
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
        }
        protected override System.Linq.Expressions.Expression<Func<DriverDTO, object>> CreateDefaultOrderByExpression()
        {
            // Lists and exports are sorted by driver number when no other order is given.
            System.Linq.Expressions.Expression<Func<DriverDTO, object>> expression = t => t.driver_no;
            return expression;
        }
        public virtual bool Export(List<System.Linq.Expressions.Expression<Func<DriverDTO, bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, System.Linq.Expressions.Expression<Func<DriverDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            int total;
            try
            {
                // The empty check relies on total, not on the row list, so an export with no
                // matches fails with a message and writes no file.
                var rows = this.LoadData(exps, null, null, orderBy, asc, out total);
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                HandleExportDatas(rows);
                var formatters = new Dictionary<string, ExcelColumnFormatter>();
                var styles = new Dictionary<string, string>();
                // Columns are written in orderIndex order, not in the order they are passed in.
                var cs = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(rows, cs, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while loading or writing is turned into an error message and a false
                // result, so callers must check the return value rather than catch.
                error = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// This hook runs after loading and before the file is written, so overrides can change
        /// rows in place.
        /// </summary>
        protected virtual void HandleExportDatas(List<DriverDTO> lst)
        {
            
        }
        protected virtual string createExcel(List<DriverDTO> rows, List<EVMETOR.ESHOP5.Common.ExcelColumn> columns, Dictionary<string, EVMETOR.ESHOP5.Common.ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // The .xls format holds at most 65,536 rows per sheet, so 65,535 or more data rows
            // plus a header switch the export to .xlsx.
            var is2011 = rows.Count() >= 65535; ;
            // Without a reportName condition, files are named "report_yyyy-MM-dd_HHmmss.xls" (or
            // .xlsx).
            var reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            var file = CreateFileName(reportName, is2011);
            var serverFilePath = GetServerExportPath();
            var serverFile = Path.Combine(serverFilePath, file);

            var cs = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2011)
                ExcelHelper.GenerateExcelXLSX(rows, cs, formatters, styles, serverFile);
            else
                ExcelHelper.GenerateExcel(rows, cs, formatters, styles, serverFile);

            var clientFile = GetClientExportFilePath(file);
            return clientFile;
        }
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;

            string exc = "xls";
            if (is2007)
            {
                exc = "xlsx";
            }

            // The timestamp has one-second resolution, so two exports with the same report name in
            // the same second produce the same file name.
            fileName +=string.Format("{0}_{1}.{2}",ToFileNamePart(reportName),DateTime.Now.ToString("yyyy-MM-dd_HHmmss"),exc);

            return fileName;
        }
        private static string ToFileNamePart(string name)
        {
            // Null or empty names are returned unchanged. Any other name has each invalid
            // file-name character replaced by '_'.
            if (string.IsNullOrEmpty(name))
                return name;
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
        private string GetClientExportFilePath(string fileName)
        {
            // This relative web path must stay in step with the "~/ExportFiles" folder mapped in
            // GetServerExportPath, or the client gets a link to a file that is not there.
            return "ExportFiles/" + fileName;
        }

        private string GetServerExportPath()
        {
            var path = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(path))
            {
                System.IO.DirectoryInfo directory = System.IO.Directory.CreateDirectory(path);
                System.Security.AccessControl.DirectorySecurity directorySecurity = new System.Security.AccessControl.DirectorySecurity();
                // The Modify right for IIS_IUSRS is added only when the folder is first created.
                // With ContainerInherit and InheritOnly, the rule applies to subfolders and not to
                // the folder itself.
                directorySecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                directory.SetAccessControl(directorySecurity);
            }
            
            return path;
        }
       
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
    }
}
