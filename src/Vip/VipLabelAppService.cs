/*
 * Manages tag records (t_bd_vip_tag) on top of BaseInfoAppService. It maps between the entity and
 * two DTO shapes, stamps the operator and time on create and modify, and rejects inserts whose
 * tag_id already exists. Deleting a tag also removes its rows in t_rm_vip_info_tag inside one
 * transaction. Export writes the filtered rows to an Excel file in the web app's ExportFiles
 * folder and returns a web-relative path. ChangeVipLabels replaces the tag links of a set of cards
 * with one parameterized SQL batch.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using System.IO;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class VipLabelAppService : BaseInfoAppService<VipLabelYDTO, VipLabelTDTO, EVMETOR.ESHOP5.Entity.t_bd_vip_tag>
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;

        public VipLabelAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }
        /// <summary>
        /// 创建会员标签实体
        /// </summary>
        /// <param name="dto">会员标签的Model</param>
        /// <returns></returns>
        protected override EVMETOR.ESHOP5.Entity.t_bd_vip_tag CreateEntity(VipLabelTDTO dto, string operId)
        {
            // oper_id comes from the operId argument rather than the DTO, and oper_date is the
            // server's local time at creation.
            EVMETOR.ESHOP5.Entity.t_bd_vip_tag entity = new EVMETOR.ESHOP5.Entity.t_bd_vip_tag()
            {
                tag_id = dto.tag_id,
                tag_name = dto.tag_name,
                memo = dto.memo,
                oper_id = operId,
                oper_date = DateTime.Now
            };
            return entity;
        }

        /// <summary>
        /// Builds a new entity holding only the key and text fields, which Delete passes to
        /// Repository.Remove, so tag_id must identify the stored row.
        /// </summary>
        protected override EVMETOR.ESHOP5.Entity.t_bd_vip_tag CreateEntityForDelete(VipLabelYDTO dto)
        {
            EVMETOR.ESHOP5.Entity.t_bd_vip_tag entity = new EVMETOR.ESHOP5.Entity.t_bd_vip_tag()
            {
                tag_id = dto.tag_id,
                tag_name=dto.tag_name,
                memo=dto.memo
            };
            return entity;
        }

        protected override void BeforeModify(EVMETOR.ESHOP5.Entity.t_bd_vip_tag entity, string operId, string operName, string branchNo, string branchName)
        {
            // The base call runs first, so the operator and time set below overwrite anything the
            // base method assigned to those fields.
            base.BeforeModify(entity, operId, operName, branchNo, branchName);
            entity.oper_date = DateTime.Now;
            entity.oper_id = operId;
        }

        protected override IQueryable<VipLabelYDTO> CreateBaseEntityDTO(IQueryable<EVMETOR.ESHOP5.Entity.t_bd_vip_tag> entities)
        {
            // The projection stays an IQueryable, so later filtering, ordering and paging can
            // still be added to the database query.
            var result = entities.Select(e => new VipLabelYDTO
            {
                tag_id = e.tag_id,
                tag_name = e.tag_name,
                memo = e.memo

            });
            return result;

        }

        protected override Expression<Func<VipLabelYDTO, object>> CreateDefaultOrderByExpression()
        {
            return t => t.tag_id;
        }

        #region 报表导出
        /// <summary>
        /// Returns false with a message when nothing matches, and also when any exception is
        /// thrown, with the exception's message in error. On success, filePath receives the
        /// web-relative path built by createExcel.
        /// </summary>
        public virtual bool Export(List<Expression<Func<VipLabelYDTO, bool>>> exps
            , List<ExcelColumn> columns
            , Dictionary<string, JToken> conditions
            , Expression<Func<VipLabelYDTO, object>> orderBy
            , bool? asc
            , ref string filePath
            , ref string error)
        {
            try
            {
                int count = 0;
                var rows = base.LoadData(exps, null, null, orderBy, asc, out count);
                if (count == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }
                HandleExportDatas(rows);
                // Both dictionaries are passed empty, so this method gives no column a formatter
                // or style.
                var formatters = new Dictionary<string, ExcelColumnFormatter>();
                var styles = new Dictionary<string, string>();
                var excelColumns = columns.OrderBy(e => e.orderIndex).ToList();
               
                filePath = createExcel(rows, excelColumns, formatters, styles, conditions);
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }
        protected virtual void HandleExportDatas(List<VipLabelYDTO> lst)
        {
        }

        protected virtual string createExcel(List<VipLabelYDTO> rows
          , List<ExcelColumn> columns
          , Dictionary<string, ExcelColumnFormatter> formatters
          , Dictionary<string, string> styles
          , Dictionary<string, JToken> conditions)
        {
            //判断是否大于2003excel的sheet限制，超过则生成2007格式
            bool is2007 = rows.Count() >= 65535;
            // The fallback name "report" is used when the key is missing and also when its JSON
            // value is null, since ToObject<string> then yields null.
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            if (reportName == null)
            {
                reportName = "report";
            }
            // For example, 70000 rows produce an .xlsx file and 100 rows produce an .xls file,
            // following the 65535 threshold above.
            string fileName = CreateFileName(reportName, is2007);
            string filePath = GetServerExportPath();
            filePath = Path.Combine(filePath, fileName);

            var excelColumns = columns.OrderBy(e => e.orderIndex).ToList();
            //生成excel文件
            if (is2007)
            {
                ExcelHelper.GenerateExcelXLSX(rows, excelColumns, formatters, styles, filePath);
            }
            else
            {
                ExcelHelper.GenerateExcel(rows, excelColumns, formatters, styles, filePath);
            }

            // Only the relative URL path goes back to the caller; the physical server path stays
            // inside this method.
            return GetClientExportFilePath(fileName);
        }

        /// <summary>
        /// A report named "sales" becomes "sales_yyyy-MM-dd_HHmmss.xls" filled with the current
        /// time, so two exports of the same name in the same second get the same file name.
        /// </summary>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            string fileName = string.Empty;
            string fileExt = "xls";
            if (is2007)
            {
                fileExt = "xlsx";
            }
            // Every character that the file system rejects in a name is replaced with '_' so that
            // a report name from the client cannot break Path.Combine or the file write.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                reportName = reportName.Replace(c, '_');
            }
            fileName += string.Format("{0}_{1}." + fileExt, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
            return fileName;
        }

        private string GetClientExportFilePath(string fileName)
        {
            return "ExportFiles/" + fileName;
        }

        private string GetServerExportPath()
        {
            // Depends on HttpContext.Current, so this only works while an HTTP request is being
            // handled.
            string path = HttpContext.Current.Server.MapPath("~/ExportFiles");
            if (!Directory.Exists(path))
            {
                // The access rule is added only when the folder is newly created; an existing
                // folder keeps its current permissions.
                DirectoryInfo directoryInfo = Directory.CreateDirectory(path);
                //给目录IIS_IUSRS赋予修改权限
                System.Security.AccessControl.DirectorySecurity sec = new System.Security.AccessControl.DirectorySecurity();
                sec.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                directoryInfo.SetAccessControl(sec);
            }

            return path;
        }



        #endregion

       

        protected override IQueryable<VipLabelTDTO> CreateBaseDetailEntityDTO(IQueryable<EVMETOR.ESHOP5.Entity.t_bd_vip_tag> entities)
        {
            var result = entities.Select(e => new VipLabelTDTO
            {
                tag_id = e.tag_id,
                tag_name = e.tag_name,
                memo = e.memo
            });
            return result;
        }

        protected override bool ValidateBeforeInsert(EVMETOR.ESHOP5.Entity.t_bd_vip_tag entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // The duplicate check is by tag_id alone, and the message shows the clashing ID; base
            // validation runs only when this check passes.
            var list = this.Repository.t_bd_vip_tag.Where(l => l.tag_id == entity.tag_id);
            if (list.Count() > 0)
            {
                message = string.Format("已存在编号为【{0}】的标签！", entity.tag_id);
                return false;
            }
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }

        //获取所有会员标签
        public List<VipLabelYDTO> GetAllVipLabel() 
        {
            // Loads every tag into memory with no filter or ordering.
            var result = this.Repository.t_bd_vip_tag.Select(t => new VipLabelYDTO
            {
                tag_id = t.tag_id,
                tag_name = t.tag_name,
                memo = t.memo
            }).ToList();
            return result;
        }

        /// <summary>
        /// 删除会员标签
        /// </summary>
        /// <param name="data"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool Delete(VipLabelYDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            // A null argument throws instead of returning false; every later failure is caught and
            // reported through error.
            if(data == null)throw new ArgumentNullException("data");
            try
            {
                var entity = CreateEntityForDelete(data);
                // Validation, removal of the tag and removal of its link rows share one
                // transaction, so either all of them are committed or, when validation fails, none
                // are.
                using (var trans = this.Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                    {
                        trans.Rollback();
                        return false;
                    }
                    Repository.Remove(entity);
                    //同时也要删除会员标签关系表
                    var lst = this.Repository.t_rm_vip_info_tag.Where(t => t.tag_id == data.tag_id).ToList();
                    if (lst.Count() > 0) {
                        this.Repository.Remove(lst);
                    }
                    Repository.Save();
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
        /// <summary>
        /// Replaces the links rather than adding to them: all current tags of the given cards are
        /// deleted, then each label is linked to each card. Input problems are thrown and caught by
        /// the outer handler, so the caller always gets false plus the full exception text in
        /// message, never an exception.
        /// </summary>
        public virtual bool ChangeVipLabels(string operId, List<string> vips, List<string> labels, out string message)
        {
            message = string.Empty;
            try
            {
                if (vips == null || vips.Count == 0)
                {
                    throw new Exception("会员信息不能为空，请选择要修改的会员");
                }
                if (labels == null || labels.Count == 0)
                {
                    throw new Exception("会员标签信息不能为空，请选择要修改的标签");
                }
                // Trimming and Distinct make " A" and "A" count as one label, which the count
                // comparison below depends on.
                vips = vips.Select(r => r.Trim()).Distinct().ToList();
                labels = labels.Select(r => r.Trim()).Distinct().ToList();
                //先验证标签是否存在
                var isExits = this.Repository.t_bd_vip_tag.Where(r => labels.Contains(r.tag_id));
                // For example, labels [A, B, C] where only A and B are stored gives 2 < 3, and the
                // request is rejected. This relies on tag_id being unique among stored tags, which
                // ValidateBeforeInsert checks.
                if (isExits.Count() < labels.Count)
                {
                    throw new Exception("选择的会员标签存在无效标签，请重新选择要修改的标签");
                }
                List<object> sqlParams = new List<object>();
                StringBuilder sb = new StringBuilder();
                // Card IDs become numbered placeholders: cards [X, Y] give "@p0,@p1" with
                // sqlParams [X, Y], which lets the IN list be reused in every statement.
                foreach (var i in vips)
                {
                    sb.AppendFormat("@p{0},", sqlParams.Count);
                    sqlParams.Add(i);
                }
                string vipsparam = sb.ToString().TrimEnd(',');
                StringBuilder sbSql = new StringBuilder();
                sbSql.AppendFormat(" delete from t_rm_vip_info_tag where card_id in ({0});", vipsparam);
                if (labels.Count()>0)
                {
                    foreach (var lable in labels)
                    {
                        // Each label takes the next three parameter indices; with two cards, the
                        // first label uses @p2..@p4 and the second uses @p5..@p7. Because the rows
                        // come from t_rm_vip_info, card IDs missing there get no links, even
                        // though their old links were still deleted.
                        sbSql.AppendFormat("insert into t_rm_vip_info_tag (card_id,tag_id,oper_id,oper_date) select card_id,@p{0},@p{1},@p{2} from t_rm_vip_info where card_id in ({3});", sqlParams.Count, sqlParams.Count + 1, sqlParams.Count + 2, vipsparam);
                        sqlParams.Add(lable);
                        sqlParams.Add(operId ?? string.Empty);
                        sqlParams.Add(DateTime.Now);
                    }
                    // The delete and all inserts run as one command in one transaction, so a
                    // failure rolls back the delete as well instead of leaving cards with no tags.
                    using (var trans = this.Repository.Database.BeginTransaction())
                    { 
                        try
                        {
                            this.Repository.Database.ExecuteSqlCommand(sbSql.ToString(), sqlParams.ToArray());
                            trans.Commit();
                        }
                        catch (Exception ex)
                        {
                            message = ex.ToString();
                            trans.Rollback();
                            return false;
                        }
                    }
                    
                }
                return true;
            }
            catch (Exception ex)
            {
                message = ex.ToString();
                return false;
            }
        }
    }
}
