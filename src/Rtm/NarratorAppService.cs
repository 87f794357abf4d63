/*
 * Serves travel narrator records on top of a generic base service. It maps DTOs to
 * t_bd_travel_narrator entities for insert and delete, stamps operator and time on insert and
 * modify, and projects entities back into DTOs. One projection left-joins branch info and shows
 * sex as text; the other keeps raw codes. Export loads matching rows through the base LoadData,
 * writes an .xls or .xlsx file under ~/ExportFiles, and returns a relative path. Inserts are
 * refused when the narrator number already exists.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Web;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 导游数据应用服务
    /// </summary>
    public class NarratorAppService : BaseInfoAppService<NarratorDTO, NarratorDTO, t_bd_travel_narrator>
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        public NarratorAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        /// <summary>
        /// Copies the DTO fields and stamps oper_id with the caller's operId and oper_date with
        /// local server time. The duplicate check on narrator_no happens later, in
        /// ValidateBeforeInsert, not here.
        /// </summary>
        protected override t_bd_travel_narrator CreateEntity(NarratorDTO dto, string operId)
        {
            var entity = new t_bd_travel_narrator()
            {
                narrator_no = dto.narrator_no,
                narrator_name = dto.narrator_name,
                company=dto.company,
                sex = dto.sex,
                branch_no = dto.branch_no,
                phone = dto.phone,
                memo = dto.memo,
                oper_id = operId,
                oper_date = DateTime.Now
            };

            return entity;
        }

        /// <summary>
        /// Builds the entity from the DTO without oper_id or oper_date, so those stay unset on the
        /// delete entity.
        /// </summary>
        protected override t_bd_travel_narrator CreateEntityForDelete(NarratorDTO dto)
        {
            var entity = new t_bd_travel_narrator()
            {
                narrator_no = dto.narrator_no,
                narrator_name = dto.narrator_name,
                company = dto.company,
                sex = dto.sex,
                branch_no = dto.branch_no,
                phone = dto.phone,
                memo = dto.memo
            };

            return entity;
        }

        protected override void BeforeModify(t_bd_travel_narrator entity, string operId, string operName, string branchNo, string branchName)
        {
            // The base hook runs first, so the operator and time set on the next lines win over
            // anything it assigns.
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
        }

        protected override IQueryable<NarratorDTO> CreateBaseEntityDTO(IQueryable<t_bd_travel_narrator> entities)
        {
            // The left join (into tmp plus DefaultIfEmpty) keeps narrators whose branch_no matches
            // no branch; their branch_name becomes an empty string instead of the row being
            // dropped.
            var dtos = from e in entities
                       join b in Repository.t_bd_branch_info on e.branch_no equals b.branch_no into tmp
                       from bb in tmp.DefaultIfEmpty()
                       select new NarratorDTO()
                       {
                           // Sex code "0" is shown as 男 and every other value, including null, as
                           // 女. These DTOs therefore carry display text, unlike the raw codes in
                           // CreateBaseDetailEntityDTO.
                           narrator_no = e.narrator_no,
                           narrator_name = e.narrator_name,
                           branch_name = bb == null ? "" : bb.branch_name,
                           company = e.company,
                           sex = e.sex == "0" ? "男" : "女",
                         
                           branch_no = e.branch_no,
                           phone = e.phone,
                           memo = e.memo
                       };

            return dtos;
        }


        protected override Expression<Func<NarratorDTO, object>> CreateDefaultOrderByExpression()
        {
            // The default sort is by narrator number when the caller gives no order.
            Expression<Func<NarratorDTO, object>> orderByExpression = t => t.narrator_no;

            return orderByExpression;
        }



        /// <summary>
        /// 导出报表
        /// </summary>
        public virtual bool Export(List<Expression<Func<NarratorDTO, bool>>> exps, List<ExcelColumn> columns,
            Dictionary<string, JToken> conditions,
            Expression<Func<NarratorDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            // Any exception from loading or writing is caught and its message returned through
            // error. filePath is only assigned on success.
            try
            {
                int totalcount;
                // The conditions dictionary plays no part in filtering; rows come only from exps,
                // and the null second and third arguments are passed straight to LoadData.
                var lst = this.LoadData(exps, null, null, orderBy, asc, out totalcount);

                // When no rows match, no file is created and the caller gets false with the "no
                // data to export" message.
                if (totalcount == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                // This hook runs before the file is written, so an override can change the row
                // objects in place.
                HandleExportDatas(lst);

                // The formatter and style maps are passed empty, so columns are written without
                // custom formatting.
                var excelColFormatters = new Dictionary<string, ExcelColumnFormatter>();
                var excelColStyles = new Dictionary<string, string>();
                var cols =
                    columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(lst, cols, excelColFormatters, excelColStyles, conditions);
                return true;
            }
            catch (Exception exception)
            {
                error = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// 处理要导出的数据
        /// </summary>
        /// <param name="lst"></param>
        protected virtual void HandleExportDatas(List<NarratorDTO> lst)
        {
        }



        protected virtual string createExcel(List<NarratorDTO> rows, List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles,
            Dictionary<string, JToken> conditions)
        {
            // A legacy .xls sheet holds at most 65536 rows. From 65535 data rows up, the .xlsx
            // writer is used: 65534 rows give .xls, 65535 give .xlsx.
            bool is2007 = rows.Count() >= 65535;
            // The file name comes from the "reportName" condition when present, else "report".
            string reportName = conditions.ContainsKey("reportName")
                ? conditions["reportName"].ToObject<string>()
                : "report";
            var fileName = CreateFileName(reportName, is2007);

            var serverPath = GetServerExportPath();
            //导出文件的绝对路径
            var filePath = Path.Combine(serverPath, fileName);

            var cols =
                columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
                ExcelHelper.GenerateExcelXLSX(rows, cols, formatters, styles, filePath);
            else
                ExcelHelper.GenerateExcel(rows, cols, formatters, styles, filePath);

            // The caller receives the web-relative path, not the absolute server path built above.
            var url = this.GetClientExportFilePath(fileName);
            //返回相对路径
            return url;
        }


        /// <param name="reportName">报表名称</param>
        /// <param name="is2007">是否使用excel2007格式</param>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            // Characters invalid in file names are replaced with underscores. For example, "Q1/Q2"
            // becomes "Q1_Q2_<timestamp>.xlsx". An empty name is left as is, giving
            // "_<timestamp>.xls". The timestamp has one-second resolution, so two exports of the
            // same report within one second get the same name.
            string fileName = string.Empty;
            if (!string.IsNullOrEmpty(reportName))
            {
                foreach (var invalidChar in Path.GetInvalidFileNameChars())
                {
                    reportName = reportName.Replace(invalidChar, '_');
                }
            }
            string xlsStr = "xls";
            if (is2007)
            {
                xlsStr = "xlsx";
            }
            fileName += string.Format("{0}_{1}." + xlsStr, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));

            return fileName;
        }


        /// <summary>
        /// This must name the same folder that GetServerExportPath maps, or the returned link will
        /// not reach the written file.
        /// </summary>
        private string GetClientExportFilePath(string fileName)
        {
            //返回相对路径
            return "ExportFiles/" + fileName;
        }

        /// <summary>
        /// MapPath needs a current HTTP request, so export only works inside one. The folder is
        /// created on first use and given a Modify rule for IIS_IUSRS, flagged ContainerInherit and
        /// InheritOnly. An existing folder's permissions are left untouched.
        /// </summary>
        private string GetServerExportPath()
        {
            //导出文件的绝对路径
            string serverPath = System.Web.HttpContext.Current.Server.MapPath(@"~/ExportFiles");

            if (!System.IO.Directory.Exists(serverPath))
            {
                DirectoryInfo info = Directory.CreateDirectory(serverPath);

                DirectorySecurity securitty = new DirectorySecurity();

                securitty.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                info.SetAccessControl(securitty);
            }
            return serverPath;
        }

        protected override IQueryable<NarratorDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_travel_narrator> entities)
        {
            // Unlike CreateBaseEntityDTO, this projection has no branch join and keeps the raw sex
            // code, so its values match what CreateEntity stores.
            var dtos = from e in entities
                       select new NarratorDTO()
                       {
                           narrator_no = e.narrator_no,
                           narrator_name = e.narrator_name,
                           company = e.company,
                           sex = e.sex,
                           branch_no = e.branch_no,
                           phone = e.phone,
                           memo = e.memo
                       };

            return dtos;
        }

        protected override bool ValidateBeforeInsert(t_bd_travel_narrator entity, string operId, string operName, string branchNo,
            string branchName, ref string message)
        {
            // Any existing row with the same narrator_no blocks the insert. The message calls the
            // record a tag, and base validation runs only when the number is unused.
            var l =
               from e in Repository.t_bd_travel_narrator
               where e.narrator_no == entity.narrator_no
               select e;

            if (l.Count() > 0)
            {
                message = string.Format("已存在编号为【{0}】的标签！", entity.narrator_no);
                return false;
            }

            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }
        /// <summary>
        /// 获取所有的VIP标签信息
        /// </summary>
        /// <returns></returns>
        public List<NarratorDTO> GetAllVipLabel()
        {
            // Returns every narrator, unfiltered and in no set order, with the raw sex code and no
            // branch name, loaded fully into memory.
            var query = Repository.t_bd_travel_narrator;
            var dtos = from t in query
                       select new NarratorDTO()
                       {
                           narrator_no = t.narrator_no,
                           narrator_name = t.narrator_name,
                           company = t.company,
                           sex = t.sex,
                           branch_no = t.branch_no,
                           phone = t.phone,
                           memo = t.memo
                       };
            return dtos.ToList();
        }
    }
}
