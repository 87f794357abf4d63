/*
 * Builds the query projections, the entity mappers, the Excel export and a branch lookup for the
 * sheet guide records, each of which carries a record_no, a guide_no and an other_fee. The two
 * projection methods stay on IQueryable so that the base class can still filter and order them in
 * the database. Export loads rows through LoadData and lets HandleExportDatas change them. It then
 * passes them to createExcel, which picks xls or xlsx, writes the file under the server export
 * path and returns the client-facing path. QueryBranch and GetDelDTO query the repositories
 * directly.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Web;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 单据附加费信息表服务接口
    /// </summary>
    public partial class RptRecordSheetGuideAppService
    {
        /// <summary>
        /// 单据序号服务接口
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        //系统参数设置类
        private ISysSettingService _sysSetSrv = new SysSettingService();

        /// <summary>
        /// The same three fields are copied into the list DTO. The Select is deferred, so nothing
        /// runs until the base class enumerates the result.
        /// </summary>
        protected override System.Linq.IQueryable<RptRecordSheetGuideListDTO> CreateBaseEntityDTO(IQueryable<t_rm_record_sheet_guide> entities)
        {
            IQueryable<t_rm_record_sheet_guide> entities2 = entities;
            var dtos = entities2.Select(e => new RptRecordSheetGuideListDTO
            {
                record_no = e.record_no,
                guide_no = e.guide_no,
                other_fee = e.other_fee,
            });
            return dtos;
        }


        /// <summary>
        /// 创建单个DTO
        /// </summary>
        /// <param name="entities"></param>
        /// <returns></returns>
        protected override IQueryable<RptRecordSheetGuideDTO> CreateBaseDetailEntityDTO(IQueryable<t_rm_record_sheet_guide> entities)
        {
            IQueryable<t_rm_record_sheet_guide> entities2 = entities;
            var dtos = entities2.Select(e => new RptRecordSheetGuideDTO
            {
                record_no = e.record_no,
                guide_no = e.guide_no,
                other_fee = e.other_fee,
            });
            return dtos;
        }

        /// <summary>
        /// operId is not used. The new entity takes its three fields straight from the DTO.
        /// </summary>
        protected override t_rm_record_sheet_guide CreateEntity(RptRecordSheetGuideDTO dto, string operId)
        {
            var entity = new t_rm_record_sheet_guide
            {
                record_no = dto.record_no,
                guide_no = dto.guide_no,
                other_fee = dto.other_fee,
            };

            return entity;
        }

        /// <summary>
        /// Rebuilds an entity from a list row for the base delete path. The DTOs that GetDelDTO
        /// returns have exactly this shape.
        /// </summary>
        protected override t_rm_record_sheet_guide CreateEntityForDelete(RptRecordSheetGuideListDTO dto)
        {
            var entity = new t_rm_record_sheet_guide
            {
                record_no = dto.record_no,
                guide_no = dto.guide_no,
                other_fee = dto.other_fee,
            };

            return entity;
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="exps">查询条件</param>
        /// <param name="columns">所需要的列属性集合</param>
        /// <param name="conditions">查询条件信息</param>
        /// <param name="orderBy">排序表达式</param>
        /// <param name="asc">是否升序</param>
        /// <param name="filePath">返回的文件路径</param>
        /// <param name="error">返回的错误信息</param>
        /// <returns></returns>
        public virtual bool Export(List<Expression<Func<RptRecordSheetGuideListDTO, bool>>> exps, List<ExcelColumn> columns, Dictionary<string, JToken> conditions, Expression<Func<RptRecordSheetGuideListDTO, object>> orderBy, bool? asc, ref string filePath, ref string error)
        {
            int totalCount;
            List<RptRecordSheetGuideListDTO> rows;
            Dictionary<string, ExcelColumnFormatter> formatter;
            Dictionary<string, string> styles;
            List<ExcelColumn> colss;
            try
            {
                //读取数据
                rows = this.LoadData(exps, null, null, orderBy, asc, out totalCount);

                // An empty result returns false with a message in error, and no file is written.
                if (totalCount == 0)
                {
                    error = "没有数据导出！";
                    return false;
                }

                //处理导出数据
                HandleExportDatas(rows);

                //生成Excel
                formatter = new Dictionary<string, ExcelColumnFormatter>();
                styles = new Dictionary<string, string>();

                colss = columns.OrderBy(e => e.orderIndex).ToList();

                // filePath receives the client path from createExcel, not the physical path on
                // disk.
                filePath = createExcel(rows, colss, formatter, styles, conditions);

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
        protected virtual void HandleExportDatas(List<RptRecordSheetGuideListDTO> lst)
        {
        }

        protected virtual string createExcel(List<RptRecordSheetGuideListDTO> rows, List<ExcelColumn> columns, Dictionary<string, ExcelColumnFormatter> formatters, Dictionary<string, string> styles, Dictionary<string, JToken> conditions)
        {
            // With 65535 rows or more the xlsx writer is used, and below that the xls writer. For
            // example, 70000 rows give an .xlsx file and 100 rows give an .xls file.
            bool is2007 = rows.Count() >= 65535;
            // The name is taken from the "reportName" condition when it is present and defaults to
            // "report". A JSON null value still ends up as "report" in ToFileNamePart.
            string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
            string fileName = this.CreateFileName(reportName, is2007);
            //产品要求更改导出路径，先使用虚拟路径规划
            string serverPath = GetServerExportPath();
            // The physical target is the server export directory joined with the generated file
            // name.
            string filePath = Path.Combine(serverPath, fileName);

            //重新排列列
            var cols = columns.OrderBy(e => e.orderIndex).ToList();

            if (is2007)
                ExcelHelper.GenerateExcelXLSX<RptRecordSheetGuideListDTO>(rows, cols, formatters, styles, filePath);
            else
                ExcelHelper.GenerateExcel<RptRecordSheetGuideListDTO>(rows, cols, formatters, styles, filePath);

            // Only the file name is passed on, so the caller gets a client-side path and never the
            // server directory.
            return GetClientExportFilePath(fileName);
        }

        /// <summary>
        /// 根据报表名和文件类型生成文件名
        /// </summary>
        /// <param name="reportName"></param>
        /// <param name="is2007"></param>
        /// <returns></returns>
        private string CreateFileName(string reportName, bool is2007 = false)
        {
            String fileName = String.Empty;
            string fileType = "xls";
            if (is2007)
            {
                fileType = "xlsx";
            }

            // The name is built as the sanitized report name plus a timestamp to the second, such
            // as report_yyyy-MM-dd_HHmmss.xls. Two exports of the same report within the same
            // second produce the same name.
            fileName += String.Format("{0}_{1}.{2}", ToFileNamePart(reportName), DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), fileType);

            return fileName;
        }

        /// <summary>
        /// Each character that the platform forbids in file names becomes an underscore, so "a/b"
        /// becomes "a_b". A null or empty name becomes "report".
        /// </summary>
        private static string ToFileNamePart(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "report";
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }



        #region 校验

        /// <summary>
        /// 新增前校验，重写基类方法
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="operId">操作员ID</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">机构号</param>
        /// <param name="branchName">机构名称</param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected override bool ValidateBeforeInsert(t_rm_record_sheet_guide entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            // Passes the insert check to the base class unchanged. Record-specific checks would be
            // added here.
            return base.ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref message);
        }
        #endregion

        /// <summary>
        /// Returns open branches, leaving out trade type "5", and narrows them by area, by login
        /// branch or by operator. The matching rows are mapped to BranchDTO.
        /// </summary>
        public List<BranchDTO> QueryBranch(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string currentOperId)
        {
            EvmetorRepository Repository = new EvmetorRepository();
            var entity = Repository.t_bd_branch_info
                        .Where(b => b.IsClose != "1"
                            && b.trade_type != "5");
            // In area mode the filter keeps branches whose branch_clsno starts with the trimmed
            // area number. For example, area "01" keeps "0101" and "0102".
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                entity = entity.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                //从区域表找到全部的连锁区域机构
                var branch_no = Repository.t_bd_branch_info
                    .Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
            }
            else
            {
                if (loginBranchNo.Trim() != "0000")  //非总公司单位用户情况下的处理
                {
                    // Under a login with trade type "1", the filter keeps type "8" branches that
                    // either share the first four characters of the login branch number or have
                    // the login branch as their header.
                    if (loginTradeType == "1")  //门店
                    {
                        entity = entity.Where(e => (e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim()) && e.trade_type == "8");
                    }
                    else  //中心
                    {
                        // For any other trade type, the filter keeps branches with the same
                        // four-character prefix, except types "5" and "8".
                        entity = entity.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() && e.trade_type != "5" && e.trade_type != "8");
                    }
                }
                else  //总公司单位
                {
                    // Operator "1001" gets no extra filter and sees every open branch that is not
                    // type "5".
                    if (currentOperId != "1001")
                    {
                        //连锁门店机构号
                        var chainStoreBranches = Repository.t_bd_branch_info
                             .Where(e => e.trade_type == "1")
                             .Select(e => e.branch_no).ToList();
                        //门店机构
                        entity = entity.Where(e => e.branch_header == "0000" && e.trade_type != "5" && !(chainStoreBranches.Contains(e.branch_no.Substring(0, 4))));
                    }
                }
            }

            // The BranchDTO fields id, name, man and tel are filled from the branch number, name,
            // manager and phone.
            var dtos = entity.Select(t => new BranchDTO
            {
                id = t.branch_no,
                name = t.branch_name,
                man = t.branch_man,
                tel = t.branch_tel,
            });
            return dtos.ToList();
        }

        /// <summary>
        /// 获取删除的DTO
        /// </summary>
        /// <param name="record_no">单据号</param>
        /// <returns></returns>
        public List<RptRecordSheetGuideListDTO> GetDelDTO(string record_no)
        {
            // Returns every guide row of the given record number, which can be zero or several
            // rows, in the list DTO shape that CreateEntityForDelete accepts.
            var res = this.Repository.t_rm_record_sheet_guide
              .Where(t => t.record_no == record_no)
              .Select(t => new RptRecordSheetGuideListDTO
              {
                  record_no = t.record_no,
                  guide_no = t.guide_no,
                  other_fee = t.other_fee,
              });

            return res.ToList();
        }

    }
}
