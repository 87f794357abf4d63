/*
 * Exports technician lists to Excel files, deletes technicians, saves new or edited technicians
 * with their service rows, clears a technician's picture and lists operators not yet bound to a
 * technician. Export loads every matching row, then createExcel picks xls or xlsx by row count,
 * builds a timestamped file name inside the ExportFiles web folder and returns a relative link to
 * it. Deletes and saves stage all their changes on the shared Repository and commit them with one
 * SaveChanges at the end. Binding between a technician and an operator lives on the operator row
 * as technician_flag and technician_no, so deleting and saving both rewrite those two fields.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using System.Data;
using System.Web;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Quartz.Impl;
using Quartz;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class TechnicianInfoAppService : BaseAppService
    {

        #region 方法

        // 查询

        /// <summary>
        /// 导出列表数据到Excel
        /// </summary>
        /// <param name="exps"></param>
        /// <param name="columns"></param>
        /// <param name="filePath"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool Export(List<System.Linq.Expressions.Expression<Func<t_bd_technician_info, bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, System.Linq.Expressions.Expression<Func<TechnicianInfoDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            // Any exception from loading or writing the file becomes a false return with its
            // message in error, and filePath is then left unchanged.
            try
            {
                int total;
                // Null page index and page size are passed so that all matching rows are loaded;
                // asc defaults to ascending when it is null.
                var lst = LoadTechnicianInfo(exps, null, null, orderBy, asc ?? true, out total);
                // Zero matches stop here, before any folder or file is created.
                if (total == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                // Hook for derived classes to adjust rows before writing; the base version does
                // nothing.
                HandleExportDatas(lst);

                // Both dictionaries are passed empty, so no column gets a custom formatter or
                // style from this method.
                var formatters = new Dictionary<string, ExcelColumnFormatter>();
                var styles = new Dictionary<string, string>();

                var sortCols = columns.OrderBy(e => e.orderIndex).ToList();     //根据传入列属性要求进行排序
                filePath = createExcel(lst, sortCols, formatters, styles, conditions);

                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 处理导出查询记录（如果需要处理）
        /// </summary>
        /// <param name="lst"></param>
        protected virtual void HandleExportDatas(List<TechnicianInfoDTO> lst)
        {
        }

        /// <summary>
        /// 根据查询结果集生成excel文件
        /// </summary>
        /// <param name="rows">查询数据</param>
        /// <param name="columns">导出表头</param>
        /// <param name="formatters">单列的格式化方法，dictionary的键是属性名称</param>
        /// <param name="styles">单列的样式，如水平方向、垂直方向、日期格式等</param>
        /// <returns></returns>
        protected virtual string createExcel(List<TechnicianInfoDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // An empty path is only the starting value; it is always replaced before return.
            string filePath = "";
            // The switch happens at 65535 rows: 65534 rows give an .xls file, 65535 rows or more
            // give .xlsx.
            bool is2007 = rows.Count() >= 65535;
            // Without a reportName key in conditions, files are named with the prefix "report".
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";

            string fileName = CreateFileName(reportName, is2007);
            //获取物理路径
            string fileDic = GetServerExportPath();
            // reportName comes from the caller's conditions, so the combined path is checked
            // before anything is written.
            filePath = Path.Combine(fileDic, fileName);
            // A reportName holding separators or ".." would place the file outside the export
            // folder or in a folder below it; either case throws instead of writing.
            if (!IsDirectlyInFolder(fileDic, filePath))
                throw new ArgumentException("reportName");

            // Sorting by orderIndex here gives the same order whether or not the caller sorted the
            // columns.
            var sortCols = columns.OrderBy(e => e.orderIndex).ToList();     //根据传入列属性要求进行排序
            if (is2007)
                ExcelHelper.GenerateExcelXLSX(rows, sortCols, formatters, styles, filePath);
            else
                ExcelHelper.GenerateExcel(rows, sortCols, formatters, styles, filePath);
            //转换为客户端链接
            string file = GetClientExportFilePath(fileName);

            return file;
        }

        /// <summary>
        /// Both paths are made absolute and trailing separators are trimmed, then compared without
        /// case; e.g. folder C:\site\ExportFiles with path C:\site\ExportFiles\a.xls gives true,
        /// while C:\site\ExportFiles\sub\a.xls gives false because its parent differs. A null
        /// parent, as for a drive root, gives false.
        /// </summary>
        private static bool IsDirectlyInFolder(string folder, string path)
        {
            string baseDir = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string parentDir = Path.GetDirectoryName(Path.GetFullPath(path));
            return parentDir != null && string.Equals(parentDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), baseDir, StringComparison.OrdinalIgnoreCase);
        }

        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;

            string suffix = "xls";  //2003年文件类型
            if (is2007)
            {
                suffix = "xlsx"; //2007年的文件类型
            }

            // The name follows the pattern reportName_yyyy-MM-dd_HHmmss.suffix, so the timestamp
            // has one-second resolution.
            fileName += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), suffix);
            return fileName;
        }

        //根据服务器上文件绝对路径转换为客户端可请求链接地址
        private string GetClientExportFilePath(string fileName)
        {
            // The "ExportFiles/" prefix matches the "~/ExportFiles" folder mapped in
            // GetServerExportPath, so the link points at the written file.
            return "ExportFiles/" + fileName;
        }

        /// <summary>
        /// 获取导出路径（物理路径）
        /// </summary>
        /// <returns></returns>
        private string GetServerExportPath()
        {
            // MapPath needs HttpContext.Current, so this only works while a web request is being
            // handled.
            string fileDic = HttpContext.Current.Server.MapPath("~/ExportFiles"); //虚拟路径转物理路径
            // The folder is created on first export only; later calls reuse it without touching
            // its permissions.
            if (!Directory.Exists(fileDic))
            {
                DirectoryInfo d = Directory.CreateDirectory(fileDic);
                DirectorySecurity ds = new DirectorySecurity();
                // The rule gives IIS_IUSRS Modify rights with ContainerInherit and InheritOnly, so
                // it is inherited by child folders and does not apply to this folder itself.
                ds.AddAccessRule(new FileSystemAccessRule("IIS_IUSRS", FileSystemRights.Modify, InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                d.SetAccessControl(ds);
            }
            return fileDic;
        }

        /// <summary>
        /// 按编号删除
        /// </summary>
        /// <param name="ids">id列表</param>
        /// <returns></returns>
        public bool DeleteById(List<string> ids)
        {
            // Only the key is set on each stub; the stubs are attached and marked Deleted without
            // loading the rows. Duplicate ids would give two stubs with the same key, which the
            // context refuses to attach.
            var entities = new List<t_bd_technician_info>();
            ids.ForEach(e => entities.Add(new t_bd_technician_info { technician_no = e }));
            entities.ForEach(e =>
            {
                Repository.t_bd_technician_info.Attach(e);
                Repository.Entry<Entity.t_bd_technician_info>(e).State = System.Data.Entity.EntityState.Deleted;
            });

            // Service, class and cla rows of the technicians are loaded so they can be removed in
            // the same save.
            var services = Repository.t_bd_technician_service.Where(e => ids.Contains(e.technician_no)).ToList();
            var classes = Repository.t_bd_technician_classes.Where(e => ids.Contains(e.technician_no)).ToList();
            var clas = Repository.t_bd_technician_cla.Where(e => ids.Contains(e.technician_no)).ToList();

            // Operators bound to a deleted technician are unbound by setting the flag to "0" and
            // clearing technician_no, instead of being deleted.
            var operInfos = Repository.t_sys_operator.Where(e => ids.Contains(e.technician_no)).ToList();
            operInfos.ForEach(e =>
            {
                e.technician_flag = "0";
                e.technician_no = "";
            });
            // Only these two properties are marked modified, so other operator columns are left as
            // stored.
            List<System.Linq.Expressions.Expression<Func<t_sys_operator, object>>> operInfoProps = new List<System.Linq.Expressions.Expression<Func<t_sys_operator, object>>>();
            operInfoProps.Add(e => e.technician_flag);
            operInfoProps.Add(e => e.technician_no);

            Repository.Remove(services);
            Repository.Remove(classes);
            Repository.Remove(clas);
            Repository.UpdateProperties(operInfos, operInfoProps);

            // Nothing reaches the database before this call, so a failure here leaves the
            // technician, its child rows and its operators as they were.
            Repository.SaveChanges();

            // Failures surface only as exceptions; the method returns true whenever SaveChanges
            // succeeds.
            return true;
        }

        /// <summary>
        /// 保存技师
        /// </summary>
        /// <param name="isAdd"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="err"></param>
        /// <param name="technicianinfo"></param>
        /// <param name="services"></param>
        /// <returns></returns>
        public bool SaveTechnicianInfo(bool isAdd, string curBranchNo, ref string err, TechnicianInfoDTO technicianinfo, List<t_bd_technician_service> services, List<t_bd_technician_service> addServices, List<t_bd_technician_service> delServices)
        {
            // Each service list gets the technician's number first, so added or removed rows point
            // at this technician whichever branch runs.
            var technician_no = technicianinfo.technician_no;
            services.ForEach(e => e.technician_no = technician_no);
            addServices.ForEach(e => e.technician_no = technician_no);
            delServices.ForEach(e => e.technician_no = technician_no);
            try
            {
                if (isAdd)
                {
                    // A failed check returns false with err set, before anything is staged on the
                    // Repository.
                    if (!BeforeNewSave(technicianinfo, services, ref err))
                        return false;

                    // On add, the full services list is inserted together with the new technician.
                    var serviceinfo = CreateNewEntity(technicianinfo);
                    Repository.Add(serviceinfo);
                    Repository.Add(services);

                    //将对应的操作员绑定到技师上
                    var operInfo = default(t_sys_operator);
                    // Binding happens only when bind_user is set and an operator with that oper_id
                    // exists; otherwise the save goes on without binding.
                    if (!string.IsNullOrEmpty(technicianinfo.bind_user))
                        operInfo = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == technicianinfo.bind_user);
                    if (operInfo != default(t_sys_operator))
                    {
                        List<System.Linq.Expressions.Expression<Func<t_sys_operator, object>>> operInfoProps = new List<System.Linq.Expressions.Expression<Func<t_sys_operator, object>>>();
                        operInfoProps.Add(e => e.technician_flag);
                        operInfoProps.Add(e => e.technician_no);
                        // Flag "1" marks a bound operator, the opposite of the "0" written when a
                        // technician is deleted.
                        operInfo.technician_flag = "1";
                        operInfo.technician_no = technician_no;
                        Repository.UpdateProperties(operInfo, operInfoProps);
                    }
                    Repository.SaveChanges();
                }
                else
                {
                    // On update, services is used only for validation; addServices and delServices
                    // carry the actual changes.
                    if (!BeforeUpdateSave(technicianinfo, services, addServices, delServices, ref err))
                        return false;

                    // Update writes the entity built from the DTO, so each field CreateNewEntity
                    // copies is written with the DTO's value.
                    var serviceinfo = CreateNewEntity(technicianinfo);
                    Repository.Update(serviceinfo);
                    Repository.Add(addServices);
                    Repository.Remove(delServices);

                    //将对应的操作员绑定到技师上
                    var operInfo = default(t_sys_operator);
                    if (!string.IsNullOrEmpty(technicianinfo.bind_user))
                        operInfo = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == technicianinfo.bind_user);
                    if (operInfo != default(t_sys_operator))
                    {
                        List<System.Linq.Expressions.Expression<Func<t_sys_operator, object>>> operInfoProps = new List<System.Linq.Expressions.Expression<Func<t_sys_operator, object>>>();
                        operInfoProps.Add(e => e.technician_flag);
                        operInfoProps.Add(e => e.technician_no);
                        operInfo.technician_flag = "1";
                        operInfo.technician_no = technician_no;
                        Repository.UpdateProperties(operInfo, operInfoProps);
                    }
                    // Technician, service rows and operator binding are committed together in one
                    // save.
                    Repository.SaveChanges();
                }
                return true;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException oex)
            {
                // Only concurrency conflicts become a false return; any other exception propagates
                // to the caller.
                err = oex.Message;
                return false;
            }
        }

        /// <summary>
        /// Copies the ten stored technician fields from the DTO; bind_user is not copied because
        /// the binding is kept on the operator row.
        /// </summary>
        public t_bd_technician_info CreateNewEntity(TechnicianInfoDTO dto)
        {
            var entity = new t_bd_technician_info
            {
                technician_no = dto.technician_no,
                technician_name = dto.technician_name,
                branch_no = dto.branch_no,
                mobile = dto.mobile,
                sex = dto.sex,
                job = dto.job,
                grade = dto.grade,
                deduct_amt = dto.deduct_amt,
                memo = dto.memo,
                technician_pic = dto.technician_pic
            };
            return entity;
        }

        /// <summary>
        /// Checks run in order: duplicate technician number, existing grade, existing branch, then
        /// a conflicting operator binding; the first failure sets err and returns false, and any
        /// exception also returns false with its message.
        /// </summary>
        private bool BeforeNewSave(TechnicianInfoDTO serviceinfo, List<t_bd_technician_service> branches, ref string err)
        {
            try
            {
                //验证技师编码是否存在
                var existingEntity = Repository.t_bd_technician_info.FirstOrDefault(e => e.technician_no == serviceinfo.technician_no);
                if (existingEntity != null)
                {
                    err = "技师编码已存在,请重新填写！";
                    return false;
                }

                //门店技师等级档次验证
                var grade = Repository.t_bd_technician_grade.FirstOrDefault(e => e.grade_no == serviceinfo.grade);
                if (grade == null)
                {
                    err = string.Format("技师等级[{0}]不存在，请重新填写！", serviceinfo.grade);
                    return false;
                }
                //门店验证
                if (serviceinfo.branch_no != "ALL")
                {
                    var branchInfo = Repository.t_bd_branch_info.FirstOrDefault(e => e.branch_no == serviceinfo.branch_no);
                    if (branchInfo == null)
                    {
                        err = string.Format("所属门店[{0}]不存在，请重新填写！", serviceinfo.branch_no);
                        return false;
                    }
                }

                //验证是否已经绑定了用户
                if (!string.IsNullOrEmpty(serviceinfo.bind_user))
                {
                    // Finds an operator other than bind_user that already holds this technician
                    // number; such a row means the technician is bound elsewhere.
                    var operInf = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id != serviceinfo.bind_user && e.technician_no == serviceinfo.technician_no);
                    if (operInf != null)
                    {
                        err = string.Format("该技师已绑定系统用户[{0}]，请重新绑定用户！", operInf.oper_id);
                        return false;
                    }
                }
                //成功
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Unlike BeforeNewSave there is no duplicate-number check and no catch, so a query
        /// exception propagates out of SaveTechnicianInfo.
        /// </summary>
        private bool BeforeUpdateSave(TechnicianInfoDTO serviceinfo, List<t_bd_technician_service> branches, List<t_bd_technician_service> addBranches, List<t_bd_technician_service> delBranches, ref string err)
        {
            //门店技师等级档次验证
            var grade = Repository.t_bd_technician_grade.FirstOrDefault(e => e.grade_no == serviceinfo.grade);
            if (grade == null)
            {
                err = string.Format("技师等级[{0}]不存在，请重新填写！", serviceinfo.grade);
                return false;
            }
            //门店验证
            if (serviceinfo.branch_no != "ALL")
            {
                var branchInfo = Repository.t_bd_branch_info.FirstOrDefault(e => e.branch_no == serviceinfo.branch_no);
                if (branchInfo == null)
                {
                    err = string.Format("所属门店[{0}]不存在，请重新填写！", serviceinfo.branch_no);
                    return false;
                }
            }

            //验证是否已经绑定了用户
            if (!string.IsNullOrEmpty(serviceinfo.bind_user))
            {
                var first = Repository.t_sys_operator.FirstOrDefault(e => e.technician_no == serviceinfo.technician_no);
                if (first != null && !string.IsNullOrEmpty(first.technician_no))
                {
                    var operInf = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id != serviceinfo.bind_user && e.oper_id != first.technician_no && e.technician_no == serviceinfo.technician_no);
                    if (operInf != null)
                    {
                        err = string.Format("该技师已绑定系统用户[{0}]，请重新绑定用户！", operInf.oper_id);
                        return false;
                    }
                }
                else
                {
                    // When no operator is yet bound to the technician, this is the same conflict
                    // check as in BeforeNewSave.
                    var operInf = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id != serviceinfo.bind_user && e.technician_no == serviceinfo.technician_no);
                    if (operInf != null)
                    {
                        err = string.Format("该技师已绑定系统用户[{0}]，请重新绑定用户！", operInf.oper_id);
                        return false;
                    }
                }
            }

            return true;
        }

        //删除图片
        public bool DelPic(string technicianNo)
        {
            #region SQL方式

            // The number is sent as a parameter rather than joined into the SQL text, and the
            // picture field is set to an empty string.
            string sql = "update t_bd_technician_info set technician_pic='' where technician_no=@technician_no";
            SqlParameter[] parms =
            {
                new SqlParameter("@technician_no",SqlDbType.VarChar,6),
            };
            parms[0].Value = technicianNo;
            Repository.Database.ExecuteSqlCommand(sql, parms.ToArray());

            #endregion

            // Returns true whether or not any row matched the number.
            return true;
        }

        /// <summary>
        /// query must not be null because it is trimmed; the search text is wrapped in % and
        /// matched with LIKE against both oper_id and oper_name, e.g. "12" finds ids or names
        /// containing "12".
        /// </summary>
        public List<OperDTO> QueryOpers(string query, string operType, string operStatus, int? pageIndex, int? pageSize, out int total)
        {
            StringBuilder sbs = new StringBuilder();
            var parms = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                sbs.Append(" and (oper_id like @oper_id or oper_name like @oper_id) ");
                parms.Add(new SqlParameter("@oper_id", "%" + query.Trim() + "%"));
            }
            // With operType null or empty, operators with status 停用 are excluded unless operStatus
            // is "all" in any case; operStatus must then not be null.
            if (operType == null || string.IsNullOrEmpty(operType))
            {
                if (operStatus.ToLower() != "all")
                {
                    sbs.Append(" and oper_status!='停用'");
                }
            }

            StringBuilder sb = new StringBuilder();
            // Only operators with an empty or null technician_no, other than oper_id 1001, are
            // listed, so already bound operators never appear.
            sb.Append("SELECT oper_id as id,oper_name as name FROM t_sys_operator WHERE oper_id!='1001' AND (technician_no='' OR technician_no IS NULL) {0}");

            // The {0} slot takes the extra conditions or an empty string when there are none.
            string strSQL = string.Format(sb.ToString(), sbs.Length > 0 ? sbs.ToString() : "");
            var rows = Repository.Database.SqlQuery<OperDTO>(strSQL, parms.ToArray()).ToList();
            // total is the number of rows returned, since the full result is loaded.
            total = rows.Count;
            return rows;
        }

        public List<OperDTO> QueryOperById(string id, string operType)
        {
            // A blank id returns null rather than an empty list; a null id throws when trimmed.
            if (string.IsNullOrEmpty(id.Trim()))
                return null;

            var exps = new List<System.Linq.Expressions.Expression<Func<t_sys_operator, bool>>>();
            StringBuilder sbs = new StringBuilder();
            var parms = new List<SqlParameter>();
            sbs.Append(" and oper_id  like @oper_id ");
            // id is matched with LIKE and surrounding %, so a partial id can return several
            // operators.
            parms.Add(new SqlParameter("@oper_id", "%" + id.Trim() + "%"));

            // The 停用 filter applies whenever operType is null or empty; this method has no option
            // to include those operators.
            if (operType == null || string.IsNullOrEmpty(operType))
            {
                sbs.Append(" and oper_status!='停用'");
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT oper_id as id,oper_name as name FROM t_sys_operator WHERE oper_id!='1001' AND (technician_no='' OR technician_no IS NULL) {0}");

            string strSQL = string.Format(sb.ToString(), sbs.Length > 0 ? sbs.ToString() : "");
            var rows = Repository.Database.SqlQuery<OperDTO>(strSQL, parms.ToArray()).ToList();
            return rows;
        }

        #endregion

    }

}
