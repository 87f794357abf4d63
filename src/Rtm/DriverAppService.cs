/*
 * Maps driver records between DriverDTO and the t_bd_travel_driver entity for a generic base-info
 * service. It supplies entity creation for save and for delete, audit stamping before a modify,
 * and a default sort by driver_no, all as overrides the base class calls. It also holds export
 * helpers: one builds a timestamped, filename-safe name, one gives a client-relative path, and one
 * returns a server folder that is created with an access rule on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO;
namespace EVMETOR.ESHOP5.Application.Rtm
{
  public  partial class DriverAppService : EVMETOR.ESHOP5.Application.Core.BaseInfoAppService<DriverDTO, DriverDTO, EVMETOR.ESHOP5.Entity.t_bd_travel_driver>
    {

        /// <summary>
        /// Stamps oper_id with the caller and oper_date with local server time; all other fields
        /// copy straight from the DTO.
        /// </summary>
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
        /// Copies the same DTO fields but leaves oper_id and oper_date unset, since no operator is
        /// passed in.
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
            // The base step runs first, so the two stamps below are applied after it and win over
            // anything it sets on these fields.
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
        }
        protected override System.Linq.Expressions.Expression<Func<DriverDTO, object>> CreateDefaultOrderByExpression()
        {
            System.Linq.Expressions.Expression<Func<DriverDTO, object>> expression = t => t.driver_no;
            return expression;
        }
        /// <summary>
        /// Empty hook; a subclass can override it to adjust rows before export.
        /// </summary>
        protected virtual void HandleExportDatas(List<DriverDTO> lst)
        {
            
        }
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;

            string exc = "xls";
            if (is2007)
            {
                exc = "xlsx";
            }

            // For example, reportName "a/b" with is2007 true gives "a_b_" followed by the current
            // time as yyyy-MM-dd_HHmmss and ".xlsx".
            fileName +=string.Format("{0}_{1}.{2}",ToFileNamePart(reportName),DateTime.Now.ToString("yyyy-MM-dd_HHmmss"),exc);

            return fileName;
        }
        private static string ToFileNamePart(string name)
        {
            // Null or empty passes through unchanged; string.Format renders null as empty, so the
            // name then starts with the underscore separator.
            if (string.IsNullOrEmpty(name))
                return name;
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
        private string GetClientExportFilePath(string fileName)
        {
            // Relative to the same ExportFiles folder that GetServerExportPath maps from
            // "~/ExportFiles".
            return "ExportFiles/" + fileName;
        }

        private string GetServerExportPath()
        {
            // Needs a current HTTP request, because HttpContext.Current is null outside one.
            var path = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(path))
            {
                System.IO.DirectoryInfo directory = System.IO.Directory.CreateDirectory(path);
                System.Security.AccessControl.DirectorySecurity directorySecurity = new System.Security.AccessControl.DirectorySecurity();
                // ContainerInherit with InheritOnly makes this Modify rule apply to subfolders
                // created inside, not to the folder object itself.
                directorySecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                directory.SetAccessControl(directorySecurity);
            }
            
            return path;
        }
       
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
    }
}
