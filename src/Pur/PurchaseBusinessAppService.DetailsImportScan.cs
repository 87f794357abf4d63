/*
 * Purchase sheet detail reading, import hooks and barcode scanning for the generic purchase
 * service. GetDetails checks paging, fills in defaults, gets parameters, an ORDER BY clause and
 * SQL text from overridable methods, and runs the query under a read-uncommitted transaction. It
 * then passes the rows through GetListFormat and GetDetailsAfter. Subclasses must supply the
 * detail SQL and the import SQL and parameters, since the base versions throw. Before a scan
 * lookup, the scanned code is mapped through ItemConvert, and GetFirstItem resolves a code against
 * loaded items.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购AppService基类
    /// </summary>
    /// <typeparam name="TMasterDTO"></typeparam>
    /// <typeparam name="TDetailDTO"></typeparam>
    /// <typeparam name="TOrderDTO"></typeparam>
    /// <typeparam name="TItemDTO"></typeparam>
    /// <typeparam name="TMaster"></typeparam>
    /// <typeparam name="TDetail"></typeparam>
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TMaster, TDetail>





    {
        /// <summary>
        /// 通过组合拆分关系转换商品编码
        /// </summary>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public virtual string ItemConvert(string itemNo)
        {
            // If no match is found, the input code is returned unchanged.
            var ret = itemNo;
            // Finds item rows whose combine_sta is "4" and that appear as comb_item_no in a
            // combine/split row whose item_no is the given code, then selects those item numbers.
            var q = from i in Repository.t_bd_item_info
                    join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                    where i.combine_sta == "4" && c.item_no == ret
                    select i.item_no;
            var col1 = q.ToList();
            // With several matches, the first one the query returns is used.
            if (col1.Any())
                ret = col1.First();
            return ret;
        }

        #region 采购单明细

        /// <summary>
        /// 获取单据明细
        /// </summary>
        /// <param name="dicParams"></param>
        /// <param name="sheetNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public virtual List<TDetailDTO> GetDetails(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? pageIndex, int? pageSize, string sort, bool asc, out int total)
        {
            // Validation runs before defaulting, so a null pageIndex or pageSize is accepted here
            // and replaced below. Zero is allowed for pageIndex but not for pageSize.
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && (pageIndex.Value) < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && (pageSize.Value) <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            // 标记返回列表
            List<TDetailDTO> list = new List<TDetailDTO>();
            // 标记执行获取record
            List<TDetailDTO> listExecu = new List<TDetailDTO>();
            // total stays 0 if the query throws.
            total = 0;

            //参数默认值(慎用)
            pageIndex = pageIndex.HasValue ? pageIndex : 1;
            // Defaults: page 1 with 60 rows when the caller passes null.
            pageSize = pageSize.HasValue ? pageSize : 60;

            // 参数
            List<SqlParameter> sqlParams = GetDetailsParams(dicParams, sheetNo, branchNo, pageIndex, pageSize);

            // orderBy comes from CreateDetailDTOOrderBy and is handed to the SQL builder as text,
            // so that method's whitelist and regex are what keep the clause to a column name.
            string orderBy = string.Empty;
            // 排序
            orderBy = CreateDetailDTOOrderBy(sort, asc);

            // SQL
            string sql = GetDetailsSqlString(dicParams, sheetNo, branchNo, orderBy);

            // 参数转换
            List<SqlParameter> sqlParams2 = new List<SqlParameter>();
            // Each parameter is rebuilt from ParameterName, DbType, Size and Value only. No other
            // properties set on the originals reach the query.
            sqlParams.ForEach(p => sqlParams2.Add(new SqlParameter() { ParameterName = p.ParameterName, DbType = p.DbType, Size = p.Size, Value = p.Value }));

            // 数据查询
            using (var trans = Repository.Database.BeginTransaction(IsolationLevel.ReadUncommitted))
            {
                try
                {
                    // Rows map onto TDetailDTO by column name, so the overriding SQL must alias
                    // its columns to the DTO property names.
                    var query = Repository.Database.SqlQuery<TDetailDTO>(sql, sqlParams2.ToArray());
                    listExecu = query.ToList();
                    trans.Commit();
                }
                catch (Exception e)
                {
                    // The rollback happens before the exception leaves the using block, and the
                    // exception then goes to the caller.
                    trans.Rollback();
                    throw e;
                }
            }

            if (listExecu == null) return null;

            // 格式化
            GetListFormat(listExecu);

            //after
            GetDetailsAfter(dicParams, listExecu);

            // total is the number of rows this query returned, counted after the format and
            // after-hook steps, which may change the list.
            total = listExecu.Count;

            list = listExecu;
            return list;
        }

        /// <summary>
        /// 明细后置
        /// </summary>
        /// <param name="dicParams"></param>
        /// <param name="dtos"></param>
        protected virtual void GetDetailsAfter(Dictionary<string, object> dicParams, List<TDetailDTO> dtos)
        {

        }

        /// <summary>
        /// 获取明细SQL参数
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        protected virtual List<SqlParameter> GetDetailsParams(Dictionary<string, object> dicParams, string sheetNo, string branchNo, int? pageIndex, int? pageSize)
        {
            // These checks repeat the ones in GetDetails because overrides or other callers may
            // call this directly. A null pageIndex or pageSize passes the checks but fails at
            // .Value below.
            if (string.IsNullOrEmpty(sheetNo)) throw new ArgumentNullException("sheetNo");
            if (pageIndex.HasValue && (pageIndex.Value) < 0) throw new ArgumentOutOfRangeException("pageIndex", string.Format(Message.ArgOutOfRange, ">=0"));
            if (pageSize.HasValue && (pageSize.Value) <= 0) throw new ArgumentOutOfRangeException("pageSize", string.Format(Message.ArgOutOfRange, ">0"));

            // Overrides of GetDetailsSqlString must refer to these four parameter names. Branch is
            // limited to VarChar(8) and sheet number to VarChar(20).
            return new List<SqlParameter> 
            {
                new SqlParameter("@p_branch_no", SqlDbType.VarChar, 8){Value= branchNo},
                new SqlParameter("@p_sheet_no", SqlDbType.VarChar, 20){Value = sheetNo},
                new SqlParameter("@p_pageIndex", SqlDbType.Int){Value = pageIndex.Value},
                new SqlParameter("@p_pageSize", SqlDbType.Int){Value = pageSize.Value},
            };
        }

        /// <summary>
        /// 通过DICT参数 生成SQL 取得明细
        /// </summary>
        /// <param name="dicParams"></param>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        protected virtual string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            // GetDetails cannot run until a subclass overrides this.
            throw new NotImplementedException("获取明细的SQL需要重写");
        }

        /// <summary>
        /// 通过排序参数 获取order by SQL字符串
        /// </summary>
        /// <param name="order"></param>
        /// <param name="asc"></param>
        /// <returns></returns>
        protected virtual string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string orderBy = string.Empty;
            string sortCol = string.Empty;

            // An empty or null sort falls back to row_id. This makes the following empty check
            // always pass.
            order = string.IsNullOrEmpty(order) ? "row_id" : order;

            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                        sortCol = "row_id";
                        break;
                    case "flow_id":
                        sortCol = "flow_id";
                        break;
                    case "sheet_no":
                        sortCol = "sheet_no";
                        break;
                    default:
                        // Other names are used only if they are a plain identifier or an
                        // identifier.identifier pair. For example, "d.item_no" with asc=false
                        // gives "order by d.item_no desc", while "item no" falls back to "order by
                        // row_id asc" when asc is true.
                        sortCol = Regex.IsMatch(order, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$") ? order : "row_id";
                        break;
                }
            }

            // The direction is only ever "asc" or "desc", so the clause is built from vetted
            // parts.
            orderBy = string.Format("order by {0} {1}", sortCol, asc ? "asc" : "desc");

            return orderBy;
        }

        #endregion


        #region 导入

        #region 最终需要自己的【实现】/【特殊处理】方法（非重写）


        /// <summary>
        /// 导入 之后处理
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="ret"></param>
        protected virtual void GetImportAfter(Dictionary<string, object> dicQueryParams, List<TDetailDTO> ret)
        {

        }


        /// <summary>
        /// 导入 数据获取语句
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="lstItemNo"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        protected virtual string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {
            // Import cannot build its SQL until a subclass overrides this.
            throw new NotImplementedException("导入数据的SQL需要重写");
        }

        /// <summary>
        /// 导入 数据获取条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        protected virtual List<SqlParameter> GetImportParams(Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            // Import cannot build its SQL parameters until a subclass overrides this.
            throw new NotImplementedException("导入数据的SQL条件需要重写");
        }


        /// <summary>
        /// 按照条码获取商品信息
        /// </summary>
        /// <param name="itemNo"></param>
        protected virtual TDetailDTO GetFirstItem(string itemNo, List<TDetailDTO> items, List<t_bd_item_barcode> lstBarcode = null)
        {
            // Lookup order: exact item_no first, then the item's own barcode, then the extra
            // barcode table. With items holding item_no "A1" and barcode "690", code "690" misses
            // step one and matches in step two.
            var detailOne = items.FirstOrDefault(i => i.item_no == itemNo);
            if (detailOne != null)
                return detailOne;

            detailOne = items.FirstOrDefault(i => i.barcode == itemNo);
            if (detailOne != null)
                return detailOne;

            // Used only when the caller passes a non-empty barcode list. Only the first barcode
            // row that matches is followed to its item_no.
            if (lstBarcode != null && lstBarcode.Count > 0)
            {
                var barcodes = lstBarcode.FindAll(i => i.barcode == itemNo);
                if (barcodes != null && barcodes.Count > 0)
                {
                    detailOne = items.FirstOrDefault(i => i.item_no == barcodes[0].item_no);
                    if (detailOne != null)
                        return detailOne;
                }
            }
            // For a reference-type DTO this is null, meaning the code matched nothing.
            return default(TDetailDTO);
        }

        #endregion

        #endregion

        /// <summary>
        /// Always reports that import is available for purchase sheets.
        /// </summary>
        public override bool ImportChoose
        {
            get { return true; }
        }

        /// <summary>
        /// 更新判断 是否新单
        /// </summary>
        protected override bool GetScanDetailIsNew
        {
            // Every scan update is treated as one for a new sheet.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 扫描后，更新前[单头判断处理]
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="itemNo"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <returns></returns>
        protected override string GetScanDetailBefore(Dictionary<string, object> dicQueryParams, string itemNo, string curOperId, string curBranchNo)
        {
            // A scanned code that is a component in a combine/split relation is swapped for its
            // combined item's number before the base scan logic looks it up.
            itemNo = ItemConvert(itemNo);

            return itemNo;
        }


        /// <summary>
        /// 扫描查询商品之后的处理
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <param name="itemNo"></param>
        /// <param name="items"></param>
        /// <param name="validItems"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override int GetScanDetailItemAfter(Dictionary<string, object> dicQueryParams, string itemNo, List<InnerItemInfo> items, out List<InnerItemInfo> validItems, string curOperId, string curBranchNo, out string msg)
        {
            // Both out values are set here, then overwritten by the base call. The result and
            // message come only from the base implementation.
            msg = "";
            validItems = items;

            return base.GetScanDetailItemAfter(dicQueryParams, itemNo, items, out validItems, curOperId, curBranchNo, out msg);
        }
    }
}
