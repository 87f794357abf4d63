/*
 * Handles the shipping records attached to outbound sheets, and clears a sheet's batch detail
 * rows. Deletbatch_detail reads the sheet's detail rows and its master row, then runs one
 * parameterized DELETE against t_im_deliverygoodsbatch_detail, filtered by sheet number, item
 * numbers and the master's d_branch_no. The express methods validate a DOExpressDTO and map it to
 * a t_wm_express entity through ConvertDOExpressDTO. They then persist it with the repository's
 * Add, UpdateProperties or Remove, each followed by Save. Reads map entities back through
 * ConvertWmExpress or ConvertToDOExpressGridDTO, and validation failures return null or false with
 * a message in the ref err argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.GARRITIX
{
    /// <summary>
    /// 配货出库单 服务类
    /// </summary>
    public partial class DOAppService

    {
        /// <summary>
        /// Returns true when the delete command runs without throwing. Any exception, including a
        /// missing master row when d_branch_no is read, is swallowed and turns the result into
        /// false.
        /// </summary>
        public bool Deletbatch_detail(string sheetno)
        {
            bool result = true;
            try
            {

                List<EVMETOR.ESHOP5.Entity.t_im_sheet_detail> list = this.Repository.t_im_sheet_detail.Where(a => a.sheet_no == sheetno).ToList();
                EVMETOR.ESHOP5.Entity.t_im_sheet_master sheet = this.Repository.t_im_sheet_master.Where(a => a.sheet_no == sheetno).FirstOrDefault();
              

                string items = string.Empty;
                List<SqlParameter> itemPars = new List<SqlParameter>();
                foreach (EVMETOR.ESHOP5.Entity.t_im_sheet_detail d in list)
                {
                    // Each item number gets its own parameter, named by its position. For two
                    // detail rows, items becomes "@item0,@item1" once the trailing comma is
                    // trimmed, and each value is trimmed of surrounding spaces.
                    string name = "@item" + itemPars.Count;
                    items += name + ",";
                    itemPars.Add(new SqlParameter(name, SqlDbType.VarChar) { Value = d.item_no.Trim() });
                }
                items = items.TrimEnd(',');
                // Only the generated parameter names are concatenated into the SQL text; the item
                // values, the sheet number and the branch are all passed as parameters.
                string sql = "delete t_im_deliverygoodsbatch_detail where    sheet_dono=@sheetno and Item_No in (" + items + ") and Branch_no=@branchNo   ";
                SqlParameter[] par = new SqlParameter[]
                        {
                                new SqlParameter("@sheetno", SqlDbType.VarChar),
                                new SqlParameter("@branchNo", SqlDbType.VarChar)
                        };
                par[0].Value = sheetno;
                // The branch filter comes from the master row's d_branch_no, so rows for the same
                // sheet and items under other branches are not deleted.
                par[1].Value = sheet.d_branch_no;
                // The two fixed parameters and the per-item ones are merged into one array,
                // because the command receives all of them in a single call.
                this.Repository.Database.ExecuteSqlCommand(sql, par.Concat(itemPars).ToArray());
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 根据出库通知单编号，查询物流信息
        /// </summary>
        /// <param name="sheetNo">出库通知单编号</param>
        /// <returns></returns>
        public DOExpressDTO GetSheetExpress(string sheetNo)
        {
            // Returns the first express record whose sheet number matches, or null when the sheet
            // has none.
            var model = this.Repository.t_wm_express.FirstOrDefault(p => p.sheet_no == sheetNo);
            if (model == null) return null;
            return ConvertWmExpress(model);
        }

        /// <summary>
        /// 保存出库单物流
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public DOExpressDTO SaveSheetExpress(DOExpressDTO entity, ref string err)
        {
            // The checks run in the order sheet number, express company, express number, and the
            // first failure sets err and returns null without touching the database.
            if (string.IsNullOrWhiteSpace(entity.SheetNo))
            {
                err = "单据不存在";
                return null;
            }
            if (string.IsNullOrWhiteSpace(entity.ExpressName))
            {
                err = "物流公司必填";
                return null;
            }
            if (string.IsNullOrWhiteSpace(entity.ExpressNo))
            {
                err = "物流单号必填";
                return null;
            }
            var model = ConvertDOExpressDTO(entity);
            // Existence is checked against the master table only after mapping, and the mapped
            // entity already carries the current time as its oper_date.
            if (!this.Repository.t_im_sheet_master.Any(p => p.sheet_no == model.sheet_no))
            {
                err = "单据无效";
                return null;
            }

            this.Repository.Add(model);
            this.Repository.Save();

            // The caller's DTO is returned as given, not rebuilt from the saved entity.
            return entity;
        }

        /// <summary>
        /// 编辑出库单物流
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public DOExpressDTO EditSheetExpress(DOExpressDTO entity, ref string err)
        {
            // Id identifies the row to update, so values below 1 are rejected before any mapping.
            if (entity.Id < 1)
            {
                err = "信息不存在";
                return null;
            }
            if (string.IsNullOrWhiteSpace(entity.ExpressName))
            {
                err = "物流公司必填";
                return null;
            }
            if (string.IsNullOrWhiteSpace(entity.ExpressNo))
            {
                err = "物流单号必填";
                return null;
            }
            var model = ConvertDOExpressDTO(entity);

            // Only express_name, express_no and memo are written. sheet_no and the newly stamped
            // oper_date on the mapped entity are not part of the update.
            var eppressUpdateList = new List<System.Linq.Expressions.Expression<Func<t_wm_express, object>>> {
                    p => p.express_name,p=>p.express_no,p=>p.memo
                    };
            this.Repository.UpdateProperties(model, eppressUpdateList);
            this.Repository.Save();

            return entity;
        }

        /// <summary>
        /// 删除出库单物流
        /// </summary>
        /// <param name="id"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool DeleteSheetExpress(long id, ref string err)
        {
            // A non-positive id fails fast. A positive id is then looked up, and an id with no
            // matching row reports that the data does not exist instead of throwing.
            if (id < 1)
            {
                err = "Id不能为空";
                return false;
            }
            //判断ID
            var model = this.Repository.t_wm_express.FirstOrDefault(p => p.Id == id);
            if (model == null)
            {
                err = "数据不存在";
                return false;
            }
            //删除物流
            this.Repository.Remove(model);
            this.Repository.Save();
            return true;

        }

        /// <summary>
        /// 查询出库单物流列表
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public List<DOExpressGridDTO> QuerySheetExpress(string sheetNo, string keyword)
        {
            var queryList = this.Repository.t_wm_express.Where(p => p.sheet_no == sheetNo);
            // A blank or whitespace keyword leaves only the sheet filter. Otherwise a record
            // matches when either its express number or its company name contains the keyword.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                queryList = queryList.Where(p => p.express_no.Contains(keyword) || p.express_name.Contains(keyword));
            }
            // Results are sorted newest first by oper_date before mapping.
            var list = queryList.OrderByDescending(p => p.oper_date).ToList();

            // No matching records yields null rather than an empty list, so callers must check for
            // null.
            if (list == null || list.Count <= 0) return null;

            var resultList = new List<DOExpressGridDTO>();
            foreach (var item in list)
            {
                var model = ConvertToDOExpressGridDTO(item);
                if (model != null) resultList.Add(model);
            }

            return resultList;
        }


        /// <summary>
        /// 转换为Grid对象
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private DOExpressGridDTO ConvertToDOExpressGridDTO(EVMETOR.ESHOP5.Entity.t_wm_express entity)
        {
            // Null input maps to null, which the loop in QuerySheetExpress then skips.
            if (entity == null) return null;
            return new DOExpressGridDTO()
            {
                Id = entity.Id,
                express_name = entity.express_name,
                express_no = entity.express_no,
                memo = entity.memo,
                Oper_date = entity.oper_date
            };
        }


        /// <summary>
        /// 转为数据库实体
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private EVMETOR.ESHOP5.Entity.t_wm_express ConvertDOExpressDTO(DOExpressDTO entity)
        {
            // oper_date is always stamped with the local current time, whatever the DTO holds, so
            // each save or edit mapping records when it was made.
            return new EVMETOR.ESHOP5.Entity.t_wm_express()
            {
                Id = entity.Id,
                sheet_no = entity.SheetNo,
                express_name = entity.ExpressName,
                express_no = entity.ExpressNo,
                memo = entity.Memo,
                oper_date = DateTime.Now
            };
        }

        /// <summary>
        /// 转为业务表现层对象
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private DOExpressDTO ConvertWmExpress(EVMETOR.ESHOP5.Entity.t_wm_express entity)
        {
            // Only Id, sheet number, express company and express number are copied into the DTO.
            return new DOExpressDTO()
            {
                Id = entity.Id,
                SheetNo = entity.sheet_no,
                ExpressName = entity.express_name,
                ExpressNo = entity.express_no
            };
        }

    }
}
