/*
 * Provides the list, detail, export, validation and delete behaviour of the temporary customer
 * service by overriding hooks of its base class. List queries join each temporary customer row to
 * its branch record to fill branch_name, and are sorted by temp_cust_no unless told otherwise.
 * Export loads the list rows through LoadData and passes them to the overridable
 * HandleExportDatas. It then gives them, with the columns sorted by orderIndex, to createExcel.
 * Insert and modify validation check that the branch exists, and insert also checks that the code
 * is not taken, before the base checks run. Delete validates and removes inside one database
 * transaction, and failures reach the caller as false plus text in a ref string.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using Newtonsoft.Json.Linq;
using System.Security.AccessControl;

namespace EVMETOR.ESHOP5.Application.Rtm
{

    public partial class GZCustomerAppService
    {



   

        protected override IQueryable<GZCustomerListDTO> CreateBaseEntityDTO(IQueryable<t_rm_gzcustomer_temp> entities)
        {
            IQueryable<GZCustomerListDTO> result;

            // This is an inner join, so a temporary customer whose branch_no matches no
            // branch_info row exactly is dropped from the list and from exports. The match does
            // not trim, unlike the validation below.
            result = from e in entities
                     join br in this.Repository.t_bd_branch_info on e.branch_no equals br.branch_no
                     select new GZCustomerListDTO
                     {
                         branch_no=e.branch_no,
                         branch_name=br.branch_name,
                         cust_name=e.cust_name,
                         cust_man=e.cust_man,
                         cust_tel=e.cust_tel,
                         temp_cust_no=e.temp_cust_no
                     };

         

            return result;
        }


        //需要重写这个方法
        protected override Expression<Func<GZCustomerListDTO, object>> CreateDefaultOrderByExpression()
        {
            // The base class needs a default sort key for paging and ordering when the caller
            // gives no orderBy.
            Expression<Func<GZCustomerListDTO, object>> defaultOrder = t => t.temp_cust_no;
            return defaultOrder;
        }

        public virtual bool Export(List<Expression<Func<GZCustomerListDTO, bool>>> exps,
            List<ExcelColumn> columns, Dictionary<string, JToken> conditions,
            Expression<Func<GZCustomerListDTO, object>> orderBy,
            bool? asc, ref string filePath, ref string error)
        {
            try
            {
                int totalCount = 0;
                // totalCount is checked instead of rows. A zero count stops the export before an
                // empty workbook is built.
                var rows = this.LoadData(exps, orderBy: orderBy, asc: asc, totalCount: out totalCount);
                if (totalCount == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                // Rows may be changed in place here before the workbook is written. The base
                // version leaves them as they are.
                HandleExportDatas(rows);

                //加载样式
                var formatters = new Dictionary<string, ExcelColumnFormatter>();
                var styles = new Dictionary<string, string>();
                // columns are sorted by orderIndex so the workbook's column order follows the
                // caller's indexes and not the list order.
                var exportCols = columns.OrderBy(e => e.orderIndex).ToList();
                //生成excel
                filePath = createExcel(rows, exportCols, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in loading or writing becomes a false result with the exception
                // message. The caller then sees no filePath change unless createExcel already
                // returned.
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 处理导出数据，如果导出的数据要进行额外的处理，可以重写此方法
        /// </summary>
        /// <param name="lst"></param>
        protected virtual void HandleExportDatas(List<GZCustomerListDTO> lst)
        {

        }


        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = String.Empty;
            var extName = "xls";
            if (is2007)
            {
                extName = "xlsx";
            }
            // The timestamp is added to the name to tell exports of the same report apart. For
            // "Sales" with is2007 false, the result has the form Sales_yyyy-MM-dd_HHmmss.xls with
            // the current local time filled in.
            fileName += string.Format("{0}_{1}.{2}", ToFileNamePart(reportName), DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), extName);
            return fileName;
        }

        private static string ToFileNamePart(string name)
        {
            // Null or empty names are returned unchanged, so the file name then starts with the
            // underscore.
            if (string.IsNullOrEmpty(name))
                return name;
            var invalid = Path.GetInvalidFileNameChars();
            // Each character the platform forbids in file names becomes '_'. For example, "a/b"
            // gives "a_b".
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// 客户端下载的相对路径
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetClientExportFilePath(string fileName)
        {
            // The path is relative and joined with '/', so the client resolves it against its own
            // base URL.
            return "ExportFiles/" + fileName;
        }


        protected override IQueryable<GZCustomerDTO> CreateBaseDetailEntityDTO(IQueryable<t_rm_gzcustomer_temp> entities)
        {
            // The detail projection has no branch join, so branch_name stays null in GZCustomerDTO
            // even though the property exists.
            IQueryable<GZCustomerDTO> result = from e in entities
                                               select new GZCustomerDTO
                                               {
                                                   branch_no=e.branch_no,
                                                   cust_name=e.cust_name,
                                                   cust_man=e.cust_man,
                                                   cust_tel=e.cust_tel,
                                                   temp_cust_no=e.temp_cust_no
                                               };

            return result;
        }

        protected override bool ValidateBeforeInsert(t_rm_gzcustomer_temp entity, string operId,
            string operName, string branchNo, string branchName, ref string message)
        {
            //验证普通条件
            var existTransTypeNoUnique = this.Repository.t_rm_gzcustomer_temp.Where(l =>
                l.temp_cust_no == entity.temp_cust_no);
            // The code check is exact and untrimmed, and it runs over the whole table. Any
            // existing row with the same temp_cust_no blocks the insert.
            if (existTransTypeNoUnique.Count() > 0)
            {
                message = string.Format("编码【{0}】已存在！", entity.temp_cust_no);
                return false;
            }

      

            // The branch is matched on the trimmed branch_no. Leading or trailing spaces in the
            // input still find the branch, but the list join matches without trimming.
            var chkBr = this.Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == entity.branch_no.Trim());
            if(chkBr == null)
            {
                message = string.Format("不存在门店【{0}】！", entity.branch_no.Trim());
                return false;
            }

            // The base validation runs only after both local checks pass, so its messages never
            // replace the ones set here.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        protected override bool ValidateBeforeModify(t_rm_gzcustomer_temp entity, string operId,
            string operName, string branchNo, string branchName, ref string message)
        {
            // On modify, only the branch is checked. The temp_cust_no uniqueness test from insert
            // is not repeated.
            var chkBr = this.Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == entity.branch_no.Trim());
            if (chkBr == null)
            {
                message = string.Format("不存在门店【{0}】！", entity.branch_no.Trim());
                return false;
            }
            return base.ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref message);
        }


        public override bool Delete(GZCustomerListDTO data, string operId,
            string operName, string branchNo, string branchName, ref string error)
        {
            // This check sits outside the try, so a null argument reaches the caller as an
            // exception and not as an error string.
            if (data == null)
                throw new ArgumentNullException("data");

            try
            {
                var entity = CreateEntityForDelete(data);

                // Validation and removal share one transaction, so anything ValidateBeforeDelete
                // reads or writes is rolled back if it refuses.
                using (var trans = this.Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }

                    this.Repository.Remove(entity);
                    this.Repository.Save();
                    // If Save throws, Commit is skipped and the transaction is disposed
                    // uncommitted by the using block. The catch then reports the message.
                    trans.Commit();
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
