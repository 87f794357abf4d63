/*
 * Lists, exports, validates and deletes travel-driver records for the driver application service.
 * List queries go through CreateBaseEntityDTO, which joins each driver to its branch. Export loads
 * every matching row through LoadData, then hands the rows to createExcel, which picks the Excel
 * format, writes the file under the server export directory and returns the client download path.
 * Insert validation rejects duplicate driver numbers. Delete validates and removes a driver inside
 * one database transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using Newtonsoft.Json.Linq;
using System.IO;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using System.Security.AccessControl;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// <para>名    称： DriverAppService </para>
    /// </summary>
    public partial class DriverAppService
    {

        /// <summary>
        /// Builds the settings and grant services directly rather than receiving them from a
        /// caller.
        /// </summary>
        public DriverAppService()
        {
            //业务层依赖注入
            this._sysSetSrv = new SysSettingService();
            this._operGrant = new OperGrantService();
        }







        /// <summary>
        /// Left join: a driver whose branch_no matches no branch row still appears, with an empty
        /// branch_name. The sex code is turned into display text, where "0" gives 男 and any other
        /// value, including null, gives 女.
        /// </summary>
        protected override IQueryable<DriverDTO> CreateBaseEntityDTO(IQueryable<t_bd_travel_driver> entities)
        {
            IQueryable<DriverDTO> dbEntities = from e in entities
                                               join bb in Repository.t_bd_branch_info
                                               on e.branch_no equals bb.branch_no
                                               into left1
                                               from bb in left1.DefaultIfEmpty()
                                               select new DriverDTO
                                       {
                                           driver_no = e.driver_no,
                                           driver_name = e.driver_name,
                                           company = e.company,
                                           phone = e.phone,
                                           branch_name = (bb == null ? "" : bb.branch_name),
                                           sex = e.sex == "0" ? "男" : "女",
                                           branch_no = e.branch_no,
                                           memo = e.memo,
                                       };
            return dbEntities;
        }


        /// <summary>
        /// Returns false with a message when nothing matches or when any step throws, so callers
        /// read failures from error rather than from exceptions. On success, filePath receives the
        /// client download path.
        /// </summary>
        public virtual bool Export(List<Expression<Func<DriverDTO, Boolean>>> exps,
            List<ExcelColumn> columns,
            Dictionary<string, JToken> conditions,
            Expression<Func<DriverDTO, object>> orderBy,
            bool? asc, ref string filePath, ref string error)
        {
            try
            {
                int rowCount;
                // Both nulls are passed through to LoadData unchanged, and rowCount reports how
                // many rows matched.
                List<DriverDTO> datas = LoadData(exps, null, null, orderBy, asc, out rowCount);
                if (rowCount == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                // Lets a subclass reshape the rows before they are written.
                HandleExportDatas(datas);
                // Formatters and styles are passed empty, so columns get no custom formatting or
                // style here.
                Dictionary<string, ExcelColumnFormatter> formatters = new Dictionary<string, ExcelColumnFormatter>();
                Dictionary<string, string> styles = new Dictionary<string, string>();
                List<ExcelColumn> colList = columns.OrderBy(e => e.orderIndex).ToList();
                filePath = createExcel(datas, colList, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// The row count decides the writer: 65,534 rows go to GenerateExcel, while 65,535 or more
        /// go to GenerateExcelXLSX. The file name comes from conditions["reportName"] and defaults
        /// to "report".
        /// </summary>
        protected virtual string createExcel(List<DriverDTO> rows, List<ExcelColumn> columns,
            Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            bool is2007 = rows.Count() >= 65535;
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            string fileName = CreateFileName(reportName, is2007);//Excel文件名
            string exportPath = GetServerExportPath();//获取服务器端导出目录
            string filePath = Path.Combine(exportPath, fileName);//文件存放路径
            // Normalises the export directory to a full path ending in one separator. Without that
            // trailing separator, a sibling folder whose name begins with the same text would also
            // pass the prefix test.
            string exportRoot = Path.GetFullPath(exportPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // If the report name makes the final path resolve outside the export directory, for
            // example through parent-directory segments, the method throws, and Export reports the
            // message.
            if (!Path.GetFullPath(filePath).StartsWith(exportRoot, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("报表名称无效！");
            }
            // Columns are sorted again here, so direct callers also get orderIndex order.
            List<ExcelColumn> colList = columns.OrderBy(e => e.orderIndex).ToList();
            if (is2007)
                ExcelHelper.GenerateExcelXLSX(rows, colList, formatters, styles, filePath);
            else
                ExcelHelper.GenerateExcel(rows, colList, formatters, styles, filePath);
            string clientFilePath = GetClientExportFilePath(fileName);//文件下载的导出目录
            return clientFilePath;
        }



        /// <summary>
        /// 以傻瓜方式生成实体详细DTO
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        protected override IQueryable<DriverDTO> CreateBaseDetailEntityDTO(IQueryable<t_bd_travel_driver> entities)
        {
            // Detail view: keeps the raw sex code for editing and leaves branch_name unset,
            // because no branch join is made.
            IQueryable<DriverDTO> dbEntities = from e in entities
                                               select new DriverDTO
                                               {
                                                   driver_no = e.driver_no,
                                                   driver_name = e.driver_name,
                                                   company = e.company,
                                                   sex = e.sex,
                                                   branch_no = e.branch_no,
                                                   memo = e.memo,
                                               };

            return dbEntities;
        }

        /// <summary>
        /// Counts existing rows with the same driver_no. Any match blocks the insert with a message
        /// naming the number, and otherwise base validation runs.
        /// </summary>
        protected override bool ValidateBeforeInsert(t_bd_travel_driver entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            IQueryable<t_bd_travel_driver> l = from t in Repository.t_bd_travel_driver
                                               where t.driver_no == entity.driver_no
                                               select t;
            if (l.Count() > 0)
            {
                message = string.Format("已存在编号为【{0}】的司机！", entity.driver_no);
                return false;
            }
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        /// <summary>
        /// 查询所有司机
        /// </summary>
        /// <returns></returns>
        public List<DriverDTO> GetAllVipLabel()
        {
            // Returns every driver with the raw sex code and no branch name, without filtering.
            var type_list = from t in Repository.t_bd_travel_driver
                            select new DriverDTO()
                            {
                                driver_no = t.driver_no,
                                driver_name = t.driver_name,
                                company = t.company,
                                sex = t.sex,
                                branch_no = t.branch_no,
                                memo = t.memo,
                            };
            return type_list.ToList();
        }

        public override bool Delete(DriverDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null argument throws before the try block, so it is not turned into an error
            // message.
            if (data == null) throw new ArgumentNullException("data");
            try
            {
                t_bd_travel_driver entity = CreateEntityForDelete(data);
                using (var tran = Repository.Database.BeginTransaction())
                {
                    // A failed validation rolls back and leaves error as the validator set it.
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        tran.Rollback();
                        return false;
                    }
                    //删除司机数据
                    Repository.Remove(entity);
                    // Also loads any stored rows with the same driver_no and marks them for
                    // removal along with the entity built from the DTO.
                    var driverData = Repository.t_bd_travel_driver.Where(t => t.driver_no == data.driver_no).ToList();
                    if (driverData.Count() > 0)
                    {
                        //删除司机信息
                        Repository.Remove(driverData);
                    }

                    // Changes reach the database only at Save, and Commit makes them final. If
                    // anything throws first, the transaction is disposed without committing and
                    // the exception message is returned through error.
                    Repository.Save();
                    tran.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }

}
