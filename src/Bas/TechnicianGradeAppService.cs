/*
 * Handles technician grades on top of the generic BaseInfoAppService. The overrides map between
 * the t_bd_technician_grade entity and its two DTOs, set the default sort, and add insert and
 * delete checks. Export loads filtered rows and passes them through an overridable hook. It then
 * writes an Excel file under the site's ExportFiles folder and returns a relative link to it.
 * Export catches every exception and reports it through the error ref parameter instead of
 * throwing.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;
using System.Security.AccessControl;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class TechnicianGradeAppService : BaseInfoAppService<TechnicianGradeYDTO, TechnicianGradeTDTO, t_bd_technician_grade>
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;

        public TechnicianGradeAppService()
        {
            this._sysSetSrv = new SysSettingService();
            this._operGrant = new OperGrantService();
        }

        /// <summary>
        /// Copies only the three grade fields into a new entity; operId is not used here.
        /// </summary>
        protected override t_bd_technician_grade CreateEntity(TechnicianGradeTDTO dto, string operId)
        {
            t_bd_technician_grade technicianGrade = new t_bd_technician_grade()
            {
                grade_no=dto.grade_no,
                grade_name=dto.grade_name,
                memo = dto.memo
               
            };
            return technicianGrade;
        }

        /// <summary>
        /// Builds the entity used for deletion from the same three fields of the list DTO.
        /// </summary>
        protected override t_bd_technician_grade CreateEntityForDelete(TechnicianGradeYDTO dto)
        {
            t_bd_technician_grade technicianGrade = new t_bd_technician_grade()
            {
                 grade_no=dto.grade_no,
                grade_name=dto.grade_name,
                memo = dto.memo
            };
            return technicianGrade;
        }

        /// <summary>
        /// The projection stays an IQueryable, so the Select is composed into the query rather than
        /// run over loaded entities.
        /// </summary>
        protected override IQueryable<TechnicianGradeYDTO> CreateBaseEntityDTO(IQueryable<t_bd_technician_grade> entities)
        {
            IQueryable<t_bd_technician_grade> query = entities;
            IQueryable<TechnicianGradeYDTO> results = query
                .Select(e => new TechnicianGradeYDTO
                {
                    grade_no=e.grade_no,
                    grade_name=e.grade_name,
                    memo = e.memo
                    
                });
            return results;
        }

        /// <summary>
        /// Supplies grade_no as the default sort key to the base class; the object return type lets
        /// one expression type hold any column.
        /// </summary>
        protected override System.Linq.Expressions.Expression<Func<TechnicianGradeYDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<TechnicianGradeYDTO, object>> defaultOrderBy = t => t.grade_no;
            return defaultOrderBy;
        }

        /// <summary>
        /// 返回技师级别数据到Excel表中，供下载导出
        /// </summary>
        /// <param name="exps"></param>
        /// <param name="columns"></param>
        /// <param name="conditions"></param>
        /// <param name="orderBy"></param>
        /// <param name="asc"></param>
        /// <param name="filePath">导出excel表格的下载路径</param>
        /// <param name="error">返回导出过程中的异常内容</param>
        /// <returns></returns>
        public virtual bool Export(List<Expression<Func<TechnicianGradeYDTO, bool>>> exps, List<ExcelColumn> columns,
            Dictionary<string, JToken> conditions, Expression<Func<TechnicianGradeYDTO, object>> orderBy, bool? asc,
            ref string filePath, ref string error)
        {
            try
            {
                int total = 0;
                // Returns false with a no-data message when total is zero, before any file or
                // folder is touched.
                List<TechnicianGradeYDTO> lst = LoadData(exps, null, null, orderBy, asc, out total);
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                // Runs before the file is built, so an override can change or remove rows; the
                // base version does nothing.
                HandleExportDatas(lst);
                // Both dictionaries are passed empty, so ExcelHelper gets no custom formatters or
                // styles from this path.
                Dictionary<string, ExcelColumnFormatter> formatters = new Dictionary<string, ExcelColumnFormatter>();
                Dictionary<string, string> styles = new Dictionary<string, string>();

                //根据列的规则按顺序生成excel表列
                List<ExcelColumn> exportColumns = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(lst, exportColumns, formatters, styles, conditions);
     
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including the invalid file name check in createExcel, ends here as
                // a message and a false result, and filePath is left as the caller passed it.
                error = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 用于被子类重写，可以被子类用于转换本地图片或者依据条件过滤删除掉导出的数据
        /// </summary>
        /// <param name="lst"></param>
        protected virtual void HandleExportDatas(List<TechnicianGradeYDTO> lst) { }

        protected virtual string createExcel(List<TechnicianGradeYDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // The format switches on row count: 65534 rows gives .xls, while 65535 or more gives
            // .xlsx, since an .xls sheet holds at most 65536 rows.
            bool Is2007 = rows.Count() >= 65535 ? true : false;//是xls还是xlsx
            // reportName comes from the conditions when present; otherwise the file is named
            // report.
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            string fileName = CreateFileName(reportName, Is2007);
            //得到存放路径
            string serverFilePath = GetServerExportPath();
            // The full path is resolved and must lie inside the export folder. The separator
            // appended to exportRoot stops a sibling such as ExportFiles2 from passing the prefix
            // test. A reportName with .. segments that climbs out of the folder throws.
            string outputFile = Path.GetFullPath(Path.Combine(serverFilePath, fileName));
            string exportRoot = Path.GetFullPath(serverFilePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!outputFile.StartsWith(exportRoot, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("导出文件名无效！");
            }
            //按照定义的列的顺序重新生成excel中不同列对应的数据
            List<ExcelColumn> exportColumns = columns.OrderBy(e => e.orderIndex).ToList();
            if (Is2007)
            {
                ExcelHelper.GenerateExcelXLSX<TechnicianGradeYDTO>(rows, exportColumns, formatters, styles, outputFile);
            }
            else
            {
                ExcelHelper.GenerateExcel<TechnicianGradeYDTO>(rows, exportColumns, formatters, styles, outputFile);
            }

            //用于界面直接下载的路径
            string href = GetClientExportFilePath(fileName);
            return href;
        }

        private string CreateFileName(string reportName,bool is2007 = false)
        {
            string fileName = string.Empty;
            string suffix = "xls";
            if (is2007)
            {
                suffix = "xlsx";
            }
            // Example: reportName report with is2007 false gives report_yyyy-MM-dd_HHmmss.xls,
            // with the current local time filled in.
            fileName += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), suffix);
            return fileName;
        }

        /// <summary>
        /// 客户端能直接下载的导出文件路径
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetClientExportFilePath(string fileName)
        {
            // Matches the ~/ExportFiles folder that GetServerExportPath maps on disk, relative to
            // the application root.
            return "ExportFiles/" + fileName;
        }

        /// <summary>
        /// 获取服务器端的文件目录ExportFiles，不存在时创建
        /// </summary>
        /// <returns></returns>
        private string GetServerExportPath()
        {
            // Needs a live HttpContext, so this only works while handling a web request.
            string virtualPath = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(virtualPath))
            {

                // Only a newly created folder gets the access rule; an existing folder keeps its
                // permissions.
                var dir = Directory.CreateDirectory(virtualPath);
                //fix file for iis user write permission
                var security = new DirectorySecurity();
                // Adds an allow rule giving the IIS_IUSRS group Modify rights, with
                // ContainerInherit and InheritOnly flags, then applies the new descriptor to the
                // folder.
                security.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit,
                    PropagationFlags.InheritOnly, AccessControlType.Allow));
                dir.SetAccessControl(security);
            }
            return virtualPath;
        }

        /// <summary>
        /// The detail projection uses the same three fields as the list projection.
        /// </summary>
        protected override IQueryable<TechnicianGradeTDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_technician_grade> entities)
        {


            IQueryable<t_bd_technician_grade> query = entities;

            IQueryable<TechnicianGradeTDTO> results = query
                .Select(e => new TechnicianGradeTDTO
                {
                    grade_no = e.grade_no,
                    grade_name = e.grade_name,
                    memo = e.memo
                });

            return results;
        }

        protected override bool ValidateBeforeInsert(t_bd_technician_grade entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Rejects a new grade whose grade_no already exists, with a message naming it; only
            // after that do the base checks run.
            var s = this.Repository.t_bd_technician_grade.Where(l => l.grade_no == entity.grade_no);
            if (s.Count() > 0)
            {
                message = string.Format("已存在编号为【{0}】的等级！", entity.grade_no);
                return false;
            }

            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// Returns every grade, unfiltered and unpaged, as list DTOs; the query runs when ToList is
        /// called.
        /// </summary>
        public List<TechnicianGradeYDTO>  GetAllVipLabel()
        {
            var query = from t in this.Repository.t_bd_technician_grade
                        select new TechnicianGradeYDTO
                        {
                            grade_no = t.grade_no,
                            grade_name = t.grade_name,
                            memo=t.memo
                        };
        
            return query.ToList();
        }

        protected override bool ValidateBeforeDelete(t_bd_technician_grade entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Technicians are matched on grade against the trimmed grade_no of the entity being
            // deleted.
            List<t_bd_technician_info> technicianls = this.Repository.t_bd_technician_info.Where(t => t.grade.Equals(entity.grade_no.Trim())).ToList();
            if (technicianls.Count > 0)
            {
                var str = new StringBuilder();
                foreach (t_bd_technician_info entry in technicianls)
                {
                    // Each number is prefixed by a comma and the leading comma is trimmed
                    // afterward, so technicians T1 and T2 give ,T1,T2 and then T1,T2.
                    str.AppendFormat(",{0}", entry.technician_no);
                }
                message = string.Format("级别【{0}】下还有技师【{1}】，请先修改技师对应的级别或者删除技师信息！", entity.grade_no, str.ToString().TrimStart(','));
               // Deletion is blocked while any technician still uses the grade; the base checks
               // run only when none do.
               return false;
            }
            return base.ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref message);
        }
    }

    /// <summary>
    /// Detail DTO with the same fields as TechnicianGradeYDTO, which the list and export paths use.
    /// </summary>
    public class TechnicianGradeTDTO : BaseEntityDTO
    {
         public string grade_no { set; get; }
        public string grade_name { set; get; }
     
        public string memo { set; get; }
       
    }

    public class TechnicianGradeYDTO : BaseEntityDTO
    {
         public string grade_no { set; get; }
        public string grade_name { set; get; }
      
        public string memo { set; get; }
       
    }

    public class TechnicianGradeCodeDTO
    {
         public string grade_no{get;set;}
        public string grade_name{get;set;}
       
    }
    
          

}
