/*
 * Lists and looks up price-change data for the PX service. Branch areas are listed from filtered,
 * paged repository queries, and a branch number is mapped to its area. A single scanned item is
 * found by narrowing one item query step by step. A price-change sheet is saved as detail rows
 * followed by its master record. Other methods report whether a sheet changes any lyrate and list
 * approved sheet numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Transactions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Pur.Contract;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// PX应用服务类
    /// </summary>
    public partial class PXAppService
    {
        /// <summary>
        /// 查询管理区域
        /// </summary>        
        public List<BranchAreaDTO> QueryBranchAreas(bool isArea, string areaNo, string strBranchAreaNo, string strBranchAreaQuery, int? pageIndex, int? pageSize, out int total)
        {
            // Each non-empty filter below adds one condition to this list, and the list goes to
            // Repository.Query. The strings are trimmed before any check, so strBranchAreaNo and
            // strBranchAreaQuery must not be null, while empty or whitespace values add no
            // condition.
            var wheres = new List<Expression<Func<t_bd_branch_area, bool>>>();

            if (!string.IsNullOrEmpty(strBranchAreaNo.Trim()))
            {
                wheres.Add(p => p.branch_clsno.Contains(strBranchAreaNo.Trim()));
            }

            // The free-text search matches either the area number or the area name, so "01" finds
            // areas numbered like "01" as well as areas whose name contains "01".
            if (!string.IsNullOrEmpty(strBranchAreaQuery.Trim()))
            {
                wheres.Add(p => p.branch_clsno.Contains(strBranchAreaQuery.Trim())
                || p.branch_clsname.Contains(strBranchAreaQuery.Trim()));
            }

            // areaNo is read only when isArea is true, so it may be null otherwise. A match is the
            // area itself or any area whose parent string contains the number.
            if (isArea)
            {
                if (!string.IsNullOrEmpty(areaNo.Trim()))
                {
                    wheres.Add(p => p.branch_clsno.Equals(areaNo.Trim()) || p.branch_cls_parent.Contains(areaNo.Trim()));
                }
            }

           // Results are ordered by branch_clsno, and total comes back through the out parameter
           // from the same call.
           var query = this.Repository.Query<t_bd_branch_area, string>(wheres, e => e.branch_clsno, true, pageIndex, pageSize, out total);

            // 为避免系统自动查询一些不必要的字段, 且需为DTO类型集合, 重新构造查询字段项
            var cq = query.Select(t => new BranchAreaDTO
            {
                id = t.branch_clsno.Trim(),
                name = t.branch_clsname.Trim(),
                pid = string.IsNullOrEmpty(t.branch_cls_parent) ? "" : t.branch_cls_parent.Trim(),
            });

            // Each id and name is trimmed, and a null or empty parent becomes "" rather than null.
            return cq.ToList();
        }

        /// <summary>
        /// ID获得管理区域信息
        /// </summary>
        public BranchAreaDTO QueryBranchAreasByBranchId(string branchNo)
        {
            // Only the first branch with an exactly equal branch_no is used.
            t_bd_branch_info result = this.Repository.t_bd_branch_info.Where(e => e.branch_no == branchNo).FirstOrDefault();

            // A DTO is always returned, even for an unknown branch, so callers must test id for
            // null rather than the result; name and pid are left unset.
            return new BranchAreaDTO { id = result != null ? result.branch_clsno : null };
        }

        /// <summary>
        /// Each step narrows the same query in order (identifier, status, caller conditions, branch
        /// price), then takes the first distinct item converted to a DTO, or returns null when
        /// nothing matches.
        /// </summary>
        public PXItemDTO GetScanDetail(string item_no, string branch_no, string curOperId, Dictionary<string, object> dicQueryParams)
        {
            var vQueryAble = GetAllQueryableItems(branch_no, curOperId);

            // 1. 商品条码
            if (!string.IsNullOrEmpty(item_no))
            {
                // The scanned code may be either the item number or the barcode, and an empty code
                // leaves every queryable item in play.
                vQueryAble = vQueryAble.Where(i => i.item_no == item_no || i.item_barcode == item_no);
            }

            //商品状态
            vQueryAble = GetValidQueryableItems(vQueryAble);

            // 商品库存
            var conditions = CreateSelectItemWhereExpr(dicQueryParams);
            // A null or empty condition list from CreateSelectItemWhereExpr adds no filter. Each
            // condition is applied as its own Where.
            if (conditions != null && conditions.Count > 0)
                foreach (var condition in conditions)
                {
                    vQueryAble = vQueryAble.Where(condition);
                }

            // 查询自有门店商品
            if (branch_no !="0000")
            {
                // For any branch other than "0000", only items whose branch_price is "1" remain.
                vQueryAble = vQueryAble.Where(e => e.branch_price == "1");
            }

            // Conversion is capped at 2000 rows, but only the first converted item is returned.
            var items = DistinctQueryableItemsPX(vQueryAble);

            //返回单个
            var dtoList = Convert2ItemDTO(items.Take(2000)).ToList();
            if (dtoList != null && dtoList.Count > 0)
            {
                return dtoList.FirstOrDefault();
            }
            else
                return null;


        }

        /// <summary>
        /// These column names must match the fields copied in SaveNew and the table type the stored
        /// procedure expects. A column added to one place needs the same change in the others.
        /// Columns created by name alone have the string data type.
        /// </summary>
        private System.Data.DataTable GetNewDetailTable()
        {
            return new System.Data.DataTable
            {
                Columns = { 
                    {"sheet_no"}, {"item_no"}, {"price_type"}, {"start_date"}, {"end_date"}, {"begin_time"}, {"end_time"}, 
                    {"week"}, {"old_price"}, {"new_price"}, {"discount"}, {"buy_qty"}, {"limited_qty"}, {"stock_qty"}, {"dec_rate"}, {"memo"}, 
                    {"old_price1"}, {"new_price1"}, {"old_price2"}, {"new_price2"}, {"old_price3"}, {"new_price3"}, {"old_price4"}, {"new_price4"}, {"old_price5"}, {"new_price5"}, {"old_price6"}, {"new_price6"}, 
                    {"old_vip1"}, {"new_vip1"}, {"old_vip2"}, {"new_vip2"}, {"old_vip3"}, {"new_vip3"}, {"old_vip4"}, {"new_vip4"}, {"old_vip5"}, {"new_vip5"}, 
                    {"group_no"}, 
                    {"old_base1"}, {"new_base1"}, {"old_base2"}, {"new_base2"}, {"old_base3"}, {"new_base3"}, {"old_base4"}, {"new_base4"}, {"old_base5"}, {"new_base5"}, {"old_base6"}, {"new_base6"}, {"old_base7"}, {"new_base7"}, {"old_base8"}, {"new_base8"},
                    {"row_id"}, {"real_qty"}, {"sub_amt"},{ "old_lyrate" }, { "new_lyrate" }
                }
            };
        }

        /// <summary>
        /// 保存PX
        /// </summary>       
        protected override bool SaveNew(t_pc_price_flow_master master, List<t_pc_price_flow_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // A null or empty detail list skips straight to saving the master.
                if (details != null && details.Count > 0)
                {
                    // Two write paths exist. When the stored procedure is reported as present, all
                    // details go in one call. Otherwise they are added through the repository and
                    // saved.
                    bool bAny = this.GetExistProc("pr_insert_pc_price_flow_detail");
                    if (!bAny)
                    {
                        this.Repository.Add(details);
                        this.Repository.Save();
                    }
                    else
                    {
                        System.Data.DataTable dt = GetNewDetailTable();
                        // Each detail becomes one row, with every field copied under the column of
                        // the same name.
                        foreach (var detail in details)
                        {
                            DataRow dr = dt.NewRow();
                            dr["sheet_no"] = detail.sheet_no;
                            dr["item_no"] = detail.item_no;
                            dr["price_type"] = detail.price_type;
                            dr["start_date"] = detail.start_date;
                            dr["end_date"] = detail.end_date;
                            dr["begin_time"] = detail.begin_time;
                            dr["end_time"] = detail.end_time;
                            dr["week"] = detail.week;
                            dr["old_price"] = detail.old_price;
                            dr["new_price"] = detail.new_price;
                            dr["discount"] = detail.discount;
                            dr["buy_qty"] = detail.buy_qty;
                            dr["limited_qty"] = detail.limited_qty;
                            dr["stock_qty"] = detail.stock_qty;
                            dr["dec_rate"] = detail.dec_rate;
                            dr["memo"] = detail.memo;
                            dr["old_price1"] = detail.old_price1;
                            dr["new_price1"] = detail.new_price1;
                            dr["old_price2"] = detail.old_price2;
                            dr["new_price2"] = detail.new_price2;
                            dr["old_price3"] = detail.old_price3;
                            dr["new_price3"] = detail.new_price3;
                            dr["old_price4"] = detail.old_price4;
                            dr["new_price4"] = detail.new_price4;
                            dr["old_price5"] = detail.old_price5;
                            dr["new_price5"] = detail.new_price5;
                            dr["old_price6"] = detail.old_price6;
                            dr["new_price6"] = detail.new_price6;
                            dr["old_vip1"] = detail.old_vip1;
                            dr["new_vip1"] = detail.new_vip1;
                            dr["old_vip2"] = detail.old_vip2;
                            dr["new_vip2"] = detail.new_vip2;
                            dr["old_vip3"] = detail.old_vip3;
                            dr["new_vip3"] = detail.new_vip3;
                            dr["old_vip4"] = detail.old_vip4;
                            dr["new_vip4"] = detail.new_vip4;
                            dr["old_vip5"] = detail.old_vip5;
                            dr["new_vip5"] = detail.new_vip5;
                            dr["group_no"] = detail.group_no;
                            dr["old_base1"] = detail.old_base1;
                            dr["new_base1"] = detail.new_base1;
                            dr["old_base2"] = detail.old_base2;
                            dr["new_base2"] = detail.new_base2;
                            dr["old_base3"] = detail.old_base3;
                            dr["new_base3"] = detail.new_base3;
                            dr["old_base4"] = detail.old_base4;
                            dr["new_base4"] = detail.new_base4;
                            dr["old_base5"] = detail.old_base5;
                            dr["new_base5"] = detail.new_base5;
                            dr["old_base6"] = detail.old_base6;
                            dr["new_base6"] = detail.new_base6;
                            dr["old_base7"] = detail.old_base7;
                            dr["new_base7"] = detail.new_base7;
                            dr["old_base8"] = detail.old_base8;
                            dr["new_base8"] = detail.new_base8;
                            dr["row_id"] = detail.row_id;
                            dr["real_qty"] = detail.real_qty;
                            dr["sub_amt"] = detail.sub_amt;
                            dr["old_lyrate"] = detail.old_lyrate;
                            dr["new_lyrate"] = detail.new_lyrate;
                            dt.Rows.Add(dr);
                        }
                        // The table is sent as a structured parameter whose TypeName must name the
                        // database table type, so the whole detail set reaches the procedure in
                        // one round trip.
                        SqlParameter[] parameters = { new SqlParameter("@detail",SqlDbType.Structured){ Value=dt, TypeName = "pc_price_flow_detail"} };
                        this.Repository.Database.ExecuteSqlCommand("pr_insert_pc_price_flow_detail @detail", parameters);                        
                    }
                }
                // The master is added and saved only after the detail step finishes. In the
                // repository path this means two separate Save calls.
                this.Repository.Add(master);
                this.Repository.Save();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from either step is caught, its message goes to err, and the
                // method returns false rather than throwing.
                err = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// 费用比例变动
        /// </summary>
        public bool IsChangeLyRate(string sheet_no)
        {
            try
            {
                // A sheet counts as changed when at least one of its detail rows has old_lyrate
                // different from new_lyrate. For example, a row going from 5 to 6 makes the result
                // true.
                var result = this.Repository.t_pc_price_flow_detail.Where(t => t.sheet_no == sheet_no && t.old_lyrate != t.new_lyrate).ToList();
                if (result.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                // A failed query is reported as false, the same result as no change.
                return false;
            }
        }



        /// <summary>
        /// 改价单号查询
        /// </summary>
        public virtual List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_pm_sheet_master, bool>>> queryExp, int? pageIndex, int? pageSize, out int total)
        {
            // A list passed in by the caller is modified in place, and the three fixed conditions
            // below are appended to it.
            if (queryExp == null) queryExp = new List<Expression<Func<t_pm_sheet_master, bool>>>();
            // Only sheets of the requested trans_no that have approve_flag "1" and order_status
            // "0" or "1" are returned.
            queryExp.Add(m => m.trans_no == sheetType);
            queryExp.Add(m => m.approve_flag == "1");
            queryExp.Add(m => m.order_status == "0" || m.order_status == "1");

            // Rows are ordered by sheet_no, and total is set by the same paged query before
            // conversion.
            var query = this.Repository.Query<t_pm_sheet_master, string>(queryExp, m => m.sheet_no, false, pageIndex, pageSize, out total);

            var result = this.Convert2SheetNoDTO(query);

            return result;
        }
    }
}
