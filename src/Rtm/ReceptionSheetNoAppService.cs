/*
 * Maps travel reception DTOs onto t_rm_travel_reception entities for the shared base-info service,
 * and provides helpers for the export folder. CreateEntity and BeforeModify stamp the operator id
 * and the local time. Delete entities carry only reception_no, branch_no and memo.
 * GetServerExportPath returns the physical ExportFiles folder and creates it on first use, and
 * ResolveExportFilePath keeps a file name inside that folder.
 */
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
    public partial class ReceptionSheetNoAppService : BaseInfoAppService<ReceptionDTO, ReceptionDTO, t_rm_travel_reception>
    {


        /// <summary>
        /// Each instance builds its own SysSettingService and OperGrantService.
        /// </summary>
        public ReceptionSheetNoAppService()
            : base()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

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
        /// The base hook runs first, so the operator id and time set here are the values that
        /// remain on the entity.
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
        /// Does nothing here; an override may change the list in place.
        /// </summary>
        protected virtual void HandleExportDatas(List<ReceptionDTO> lst)
        {
        }




        private static string ResolveExportFilePath(string basePath, string fileName)
        {
            // Adding exactly one trailing separator makes the prefix test match whole folder
            // names: C:\site\ExportFilesOld\a.xls fails against C:\site\ExportFiles\.
            string baseFull = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(baseFull, fileName));
            // A name like ..\a.xls resolves outside the folder and throws; the comparison ignores
            // case.
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("报表名称无效！");
            }
            return fullPath;
        }

        private string GetServerExportPath()
        {
            // MapPath needs HttpContext.Current, so this works only during a request.
            string path = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(path))
            {
                var info = Directory.CreateDirectory(path);
                DirectorySecurity dirSecurity = new DirectorySecurity();
                // This is an inherit-only container rule: IIS_IUSRS gets Modify on subfolders, not
                // on the folder itself.
                dirSecurity.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                info.SetAccessControl(dirSecurity);
            }

            return path;
        }
        #endregion
    }
}
