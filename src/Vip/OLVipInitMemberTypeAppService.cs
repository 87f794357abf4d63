/*
 * Manages the per-store default membership level records (t_vip_init_member_type), one row per
 * store number, on top of the generic BaseInfoAppService pipeline. The overrides map DTOs to
 * entities and back, join each record with its store and membership-type names for list and detail
 * queries, and check stores and types before inserts and edits. Insert and Delete run inside a
 * database transaction. Export loads the filtered list, writes it to an .xls or .xlsx file under
 * the site's ExportFiles folder and hands back a client-relative path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using System.IO;
using System.Web;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class OLVipInitMemberTypeAppService : BaseInfoAppService<OLVipInitMemberTypeListDTO, OLVipInitMemberTypeDTO, t_vip_init_member_type>
    {
        public OLVipInitMemberTypeAppService()
            : base()
        {
            // The constructor creates both services directly, so every instance of this service
            // owns its own setting and grant service objects.
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;


        protected override t_vip_init_member_type CreateEntity(OLVipInitMemberTypeDTO dto, string operId)
        {
            // Stamps the record with the acting operator and the server's local time, so the
            // caller's DTO never supplies oper_id or oper_date.
            var entity = new t_vip_init_member_type
            {
                branch_no = dto.branch_no,
                type_id = dto.type_id,
                memo = dto.memo,
                oper_id = operId,
                oper_date = DateTime.Now
            };

            return entity;
        }

        protected override t_vip_init_member_type CreateEntityForDelete(OLVipInitMemberTypeListDTO dto)
        {
            // Only branch_no is set, because Delete identifies the rows to remove by store number
            // alone.
            var entity = new t_vip_init_member_type
            {
                branch_no = dto.branch_no
            };

            return entity;
        }

        /// <summary>
        /// 在修改之前做的操作
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void BeforeModify(t_vip_init_member_type entity, string operId, string operName, string branchNo, string branchName)
        {
            // The base logic runs first, then the operator and timestamp are overwritten, so an
            // edit always records who changed it and when, whatever the base step left.
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
        }

        protected override IQueryable<OLVipInitMemberTypeListDTO> CreateBaseEntityDTO(IQueryable<t_vip_init_member_type> entities)
        {
            // Inner joins mean a record whose type_id has no membership type, or whose branch_no
            // has no store, is left out of list results entirely.
            var query = from e in entities
                        join vt in Repository.t_rm_vip_type
                        on e.type_id equals vt.type_id
                        join br in Repository.t_bd_branch_info
                        on e.branch_no equals br.branch_no
                        select new OLVipInitMemberTypeListDTO
                        {
                            branch_no = e.branch_no,
                            branch_name = br.branch_name,
                            type_id = e.type_id,
                            type_name = vt.type_name,
                            memo = e.memo
                        };

            return query;
        }

        /// <summary>
        /// 默认的排序表达式
        /// </summary>
        /// <returns></returns>
        protected override System.Linq.Expressions.Expression<Func<OLVipInitMemberTypeListDTO, object>> CreateDefaultOrderByExpression()
        {
            // Lists are ordered by store number when the caller gives no ordering.
            Expression<Func<OLVipInitMemberTypeListDTO, object>> exp = t => t.branch_no;
            return exp;
        }




        #region export

        public virtual bool Export(List<Expression<Func<OLVipInitMemberTypeListDTO, bool>>> exps,
            List<ExcelColumn> columns,
            Dictionary<string, JToken> conditions,
            Expression<Func<OLVipInitMemberTypeListDTO, object>> orderBy, bool? asc,
            ref string filePath,
            ref string error)
        {
            try
            {
                var count = 0;
                // The two nulls are passed for the arguments between the filters and the ordering.
                // The count from the out parameter decides whether there is anything to export.
                List<OLVipInitMemberTypeListDTO> lst = LoadData(exps, null, null, orderBy, asc, out count);
                if (count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                //处理
                HandleExportDatas(lst);

                // Empty formatter and style maps, so every column is written with ExcelHelper's
                // default formatting.
                var formatters = new Dictionary<string, ExcelColumnFormatter>();
                var styles = new Dictionary<string, string>();
                var sortedColumns = columns.OrderBy(e => e.orderIndex).ToList();
                // Only the client-relative path goes back through filePath. Any exception thrown
                // here, including an invalid report name, is caught below and returned as the
                // error text.
                filePath = createExcel(lst, sortedColumns, formatters, styles, conditions);

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 处理导出数据
        /// </summary>
        /// <param name="lst"></param>
        protected virtual void HandleExportDatas(List<OLVipInitMemberTypeListDTO> lst)
        {

        }

        /// <summary>
        /// 生成表格 
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="formatters"></param>
        /// <param name="styles"></param>
        /// <returns></returns>
        protected virtual string createExcel(
            List<OLVipInitMemberTypeListDTO> rows,
            List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters,
            Dictionary<string, string> styles,
            Dictionary<string, JToken> conditions)
        {
            // The legacy .xls format holds at most 65,536 rows per sheet, so from 65,535 rows up
            // the newer .xlsx writer is chosen. For example, 70,000 rows give an .xlsx file, and
            // 100 rows give an .xls file.
            bool is2007 = rows.Count() < 65535 ? false : true;

            string reportName = "report";
            if (conditions.ContainsKey("reportName"))
            {
                // A caller-supplied reportName replaces the default "report" prefix of the file
                // name.
                reportName = conditions["reportName"].ToObject<string>();
            }
            string fileName = CreateFileName(reportName, is2007);
            //服务器路径
            string serverFolder = GetServerExportPath();
            // Resolving the full path collapses any ".." segments or rooted paths that came from
            // reportName. The separator appended to baseFolder stops a sibling folder whose name
            // only starts with the same text from passing the prefix test.
            string serverPath = Path.GetFullPath(Path.Combine(serverFolder, fileName));
            string baseFolder = Path.GetFullPath(serverFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // If the file would land outside the export folder, generation is refused with an
            // ArgumentException. Export then turns this into its error text.
            if (!serverPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("报表名称无效！", "conditions");
            }

            var sortedColumns = columns.OrderBy(e => e.orderIndex).ToList();

            // Both writers receive the same rows, sorted columns, formatters and styles. Only the
            // file format differs.
            if (is2007)
                ExcelHelper.GenerateExcelXLSX<OLVipInitMemberTypeListDTO>(rows, sortedColumns, formatters, styles, serverPath);
            else
                ExcelHelper.GenerateExcel<OLVipInitMemberTypeListDTO>(rows, sortedColumns, formatters, styles, serverPath);

            //客户端连接
            string clientPath = GetClientExportFilePath(fileName);

            return clientPath;
        }

        /// <summary>
        /// 生成表格名称
        /// </summary>
        /// <param name="reportName"></param>
        /// <returns></returns>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            string extName = "xls";

            if (is2007)
            {
                extName = "xlsx";
            }

            // The name has the form reportName_yyyy-MM-dd_HHmmss.ext, so for the default name an
            // .xls export is called report_ plus the timestamp plus .xls. Two exports with the
            // same name in the same second get the same file name.
            fileName += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), extName);

            return fileName;
        }

        /// <summary>
        /// 获取客户端访问导出文件的路径
        /// </summary>
        /// <returns></returns>
        private string GetClientExportFilePath(string fileName)
        {
            // The relative URL matches the "~/ExportFiles" folder mapped in GetServerExportPath,
            // so the browser can fetch the file that was just written.
            var path = "ExportFiles/" + fileName;

            return path;
        }

        /// <summary>
        /// 获取服务端导出存放的目录
        /// </summary>
        /// <returns></returns>
        private string GetServerExportPath()
        {
            // This depends on HttpContext.Current, so it works only while an ASP.NET request is
            // being handled.
            var serverPath = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(serverPath))
            {
                // The folder is created and given its access rule only on first use. An existing
                // folder keeps whatever permissions it already has.
                var dirInfo = Directory.CreateDirectory(serverPath);
                var ds = new System.Security.AccessControl.DirectorySecurity();
                // The Modify right for IIS_IUSRS uses ContainerInherit with InheritOnly. The rule
                // therefore applies to subfolders created later, not to the folder itself or the
                // files directly in it.
                ds.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                                         "IIS_IUSRS",
                                         System.Security.AccessControl.FileSystemRights.Modify,
                                         System.Security.AccessControl.InheritanceFlags.ContainerInherit,
                                         System.Security.AccessControl.PropagationFlags.InheritOnly,
                                         System.Security.AccessControl.AccessControlType.Allow));
                dirInfo.SetAccessControl(ds);
            }

            return serverPath;
        }
        #endregion

        protected override IQueryable<OLVipInitMemberTypeDTO> CreateBaseDetailEntityDTO(IQueryable<t_vip_init_member_type> entities)
        {
            // Same joins as the list projection, so a detail lookup finds nothing for a record
            // whose store or membership type is missing.
            var query = from e in entities
                        join vt in Repository.t_rm_vip_type
                        on e.type_id equals vt.type_id
                        join br in Repository.t_bd_branch_info
                        on e.branch_no equals br.branch_no
                        select new OLVipInitMemberTypeDTO
                        {
                            branch_no = e.branch_no,
                            branch_name = br.branch_name,
                            type_id = e.type_id,
                            type_name = vt.type_name,
                            memo = e.memo
                        };

            return query;
        }

        protected override bool ValidateBeforeInsert(t_vip_init_member_type entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Each store may have only one default level. This check compares the branch_no as
            // given, before the trimming used in the checks below.
            var query = Repository.t_vip_init_member_type.Where(l => l.branch_no == entity.branch_no);
            if (query.Count() > 0)
            {
                message = string.Format("已存在为门店【{0}】设置的会员注册默认等级！", entity.branch_no);
                return false;
            }

            // The store and the membership type must both exist. The checks run in that order, so
            // when both are wrong only the store error is reported.
            var branch = Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == entity.branch_no.Trim());
            if (branch == null)
            {
                message = string.Format("不存在门店【{0}】！", entity.branch_no.Trim());
                return false;
            }

            var vip_type = Repository.t_rm_vip_type.FirstOrDefault(t => t.type_id == entity.type_id.Trim());
            if (vip_type == null)
            {
                message = string.Format("不存在会员等级【{0}】！", entity.type_id.Trim());
                return false;
            }

            // The base validation runs last, after the checks specific to this table have passed.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        protected override bool ValidateBeforeModify(t_vip_init_member_type entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Editing skips the one-per-store check, because the edited row itself already exists
            // for that store.
            var branch = Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == entity.branch_no.Trim());
            if (branch == null)
            {
                message = string.Format("不存在门店【{0}】！", entity.branch_no.Trim());
                return false;
            }

            var vip_type = Repository.t_rm_vip_type.FirstOrDefault(t => t.type_id == entity.type_id.Trim());
            if (vip_type == null)
            {
                message = string.Format("不存在会员等级【{0}】！", entity.type_id.Trim());
                return false;
            }

            return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
        }

        public override bool Delete(OLVipInitMemberTypeListDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null argument is thrown before the try block, so it reaches the caller as an
            // exception instead of as error text.
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                var entity = CreateEntityForDelete(data);

                using (var tran = Repository.Database.BeginTransaction())
                {
                    // On a failed validation the transaction is rolled back and error holds the
                    // message that ValidateBeforeDelete set.
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }
                    Repository.Remove(entity);
                    //删除后，再查询一遍数据库
                    var lst = Repository.t_vip_init_member_type.Where(t => t.branch_no == data.branch_no).ToList();
                    if (lst.Count() > 0)
                    {
                        Repository.Remove(lst);
                    }
                    Repository.Save();
                    tran.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception inside the using block disposes the transaction without a commit,
                // and its message comes back as error.
                error = ex.Message;
                return false;
            }
        }

        public virtual OLVipInitMemberTypeDTO Insert(OLVipInitMemberTypeDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                // This entity is replaced on each pass of the loop. If branchNoList is empty,
                // nothing is saved, the empty transaction is committed and this unsaved entity is
                // passed on below.
                var entity = CreateEntity(data, operId);
                using (var tran = Repository.Database.BeginTransaction())
                {
                    var lstBranchNo = data.branchNoList;
                    // One record is inserted per selected store, each with the same type and memo.
                    // A null list throws inside the try block and comes back as error text.
                    foreach (var bn in lstBranchNo)
                    {
                        entity = CreateEntity(data, operId);
                        entity.branch_no = bn.Trim();
                        BeforeInsert(entity, operId, operName, branchNo, branchName);
                        // Save runs inside each pass, so a later pass's duplicate check queries
                        // the rows already written in this transaction. The first store that fails
                        // rolls back every insert from this call.
                        if (!ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref error))
                        {
                            tran.Rollback();
                            return null;
                        }
                        Repository.Add(entity);
                        Repository.Save();
                        AfterInsert(entity, operId, operName, branchNo, branchName);
                    }
                    tran.Commit();
                }
                // Only the entity from the last pass of the loop is passed here. The caller gets
                // back the same DTO it sent, as adjusted by DealReturnDTOAfterInsert.
                DealReturnDTOAfterInsert(data, entity, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

    }
}
