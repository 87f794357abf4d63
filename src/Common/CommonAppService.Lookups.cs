/*
 * Serves the lookup lists behind CommonAppService, such as technician grades, suppliers, brands,
 * item classes, locations, VIP data, payment, promotion and price types, transaction types and
 * branches. Most methods collect expression filters for one table and pass them, with a sort and
 * optional paging, to Repository.Query. Others query a table directly or run raw SQL, then map
 * rows to DTOs through Convert overloads. The supplier lookups check the map_company_jobs base
 * code to decide whether to fill sale way names. Brand lookups narrow rows by branch, area or
 * chain store branches, depending on the session and FilterByPermission. GetSuitsBranchs walks the
 * branch hierarchy in memory and stores the headers it visits in BranchHeader, which is rebuilt on
 * every call.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共 应用层服务实现
    /// </summary>
    public partial class CommonAppService
    {
        /// <summary>
        /// 根据职称编号查询职称信息列表
        /// </summary>
        /// <param name="id">职称编号</param>
        /// <returns>职称信息列表</returns>
        public List<TechnicianGradeDTO> QueryTechnicianGradeById(string id, string currentAreaNo = null)
        {
            // id must not be null, because Trim runs before the emptiness test. An id that is
            // empty or only spaces skips the query and returns null, not an empty list.
            // currentAreaNo takes no part in the lookup.
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                List<System.Linq.Expressions.Expression<Func<t_bd_technician_grade, bool>>> wheres =
                    new List<System.Linq.Expressions.Expression<Func<t_bd_technician_grade, bool>>>();
                // Contains gives a substring match, so id "01" also returns grade numbers such as
                // "101" or "010". The trimmed id is used, so surrounding spaces do not block a
                // match.
                wheres.Add(t => t.grade_no.Contains(id.Trim()));
                var q = from o in Repository.t_bd_technician_grade select o;
                // Each collected filter is chained with Where, so all of them must hold. Here the
                // list holds just the grade number test.
                foreach (System.Linq.Expressions.Expression<Func<t_bd_technician_grade, bool>> where in wheres)
                {
                    q = q.Where<t_bd_technician_grade>(where);
                }

                // Rows are ordered by grade number before projection. The grade name is trimmed,
                // so padding stored with the name does not reach the DTO.
                var outputQuery = q.OrderBy(o => o.grade_no).Select(o => new TechnicianGradeDTO()
                {
                    id = o.grade_no,
                    name = o.grade_name.Trim()
                });
                return outputQuery.ToList();
            }
            else
            {
                return null;
            }
        }

        #region 查询技师职称分页数据
        /// <summary>
        /// 查询技师职称分页数据。
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页码大小</param>
        /// <param name="total">数据总数</param>
        /// <returns>技师职称集合</returns>
        public List<TechnicianGradeDTO> QueryTechnicianGrades(string query, int? pageIndex, int? pageSize,
            out int total, string currentAreaNo, string loginBranchNo, bool isAreaLogin)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_technician_grade, bool>>> wheres =
                new List<System.Linq.Expressions.Expression<Func<t_bd_technician_grade, bool>>>();

            // query must not be null, since it is trimmed before the test. A blank query adds no
            // filter, so the pages cover every grade.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // A single condition accepts a grade when either its number or its name contains
                // the trimmed term.
                wheres.Add(e => e.grade_no.Contains(query.Trim()) || e.grade_name.Contains(query.Trim()));
            }
            // Repository.Query receives the filters, the grade number as sort key and the paging
            // values, and it fills total. The projection trims the name in the same way as
            // QueryTechnicianGradeById. currentAreaNo, loginBranchNo and isAreaLogin do not enter
            // the filters.
            var outputQuery = Repository.Query<t_bd_technician_grade, string>(wheres, e => e.grade_no,
                true, pageIndex, pageSize, out total).Select(e => new TechnicianGradeDTO()
                {
                    id = e.grade_no,
                    name = e.grade_name.Trim()
                });

            return (outputQuery).ToList();
        }
        #endregion

        #region 查询供应商详细信息
        /// <summary>
        /// 供应商单条数据ID
        /// </summary>
        /// <param name="id">单条数据ID</param>
        /// <param name="currentAreaNo">区域编码</param>
        /// <returns>供应商详细信息</returns>
        public SupplyDTO QuerySupplierById(string id, TransTypeDTO transType, string saleWay, string currentBranchNo, string currentAreaNo = null, string operId = null, bool freeze = true, bool isJointVenture = true)
        {
            // The supplier is found by exact supcust_no. The later conditions only narrow this
            // single-key match.
            var supcust_info_query = from x in Repository.t_bd_supcust_info
                                  where x.supcust_no == id
                                  select x;
            // A non-null saleWay is trimmed and must equal the stored sale_way exactly. A null
            // saleWay leaves the sale way unchecked.
            if (saleWay != null)
            {
                supcust_info_query = supcust_info_query.Where(e => e.sale_way == saleWay.Trim());
            }
            // When the transaction type's deliverPlace is the bound place, only suppliers granted
            // to the current branch qualify. Other delivery places, or a null transType, accept
            // suppliers of any branch.
            if (transType != null && transType.deliverPlace.Equals(EnumDeliverPlace.bound.ToString()))
            {
                supcust_info_query = supcust_info_query.Where(e => e.branch_grant == currentBranchNo);
            }
            var supcust_info = supcust_info_query.Where(p => p.supcust_no == id);

            if (supcust_info.Any())
            {
                var sup = supcust_info.FirstOrDefault();
                // With isJointVenture set and a DH_PayRecv transaction, only a supplier whose
                // sale_way is exactly "C" is returned. A null or any other sale way gives null.
                if (isJointVenture)
                {
                    if (transType != null && transType.transType.Equals(EnumTransType.DH_PayRecv.ToString()))
                    {
                        if (sup.sale_way == null || !sup.sale_way.Equals("C"))
                        {
                            return null;
                        }
                    }
                }
                // When freeze is true, a supplier that _supSrv.CheckIsFrozenBussiness reports as
                // frozen counts as not found and null is returned. Passing false skips that
                // service call.
                if (freeze)
                {
                    if (_supSrv.CheckIsFrozenBussiness(sup))
                    {
                        return null;
                    }
                }
                // The base code row map_company_jobs works as a switch. The sale way name is
                // looked up only when that row exists and its code_name is "0". Otherwise
                // sale_way_name keeps whatever the entity already holds.
                var sw = Repository.t_bd_base_code.Where(e => e.code_id == "map_company_jobs").FirstOrDefault();
                if (sw != null)
                {
                    var config = sw.code_name;
                    if (config == "0")
                    {
                        // The supplier's sale way is compared with a trimmed code_id, so a padded
                        // code_id still matches. The first hit supplies the display name.
                        var sale_way = Repository.t_bd_base_code.Where(e => e.code_id.Trim() == sup.sale_way).FirstOrDefault();
                        if (sale_way != null)
                        {
                            sup.sale_way_name = sale_way.code_name;
                        }
                    }
                }
                // oper_name and branch_name are left empty. discount is exposed as sup_rate, and
                // branch_grant as branch_no.
                return new SupplyDTO()
                {
                    id = sup.supcust_no,
                    name = sup.sup_name,
                    oper_id = sup.oper_id,
                    oper_name = "",
                    sale_way = sup.sale_way,
                    sale_way_name = sup.sale_way_name,
                    pay_flag = sup.pay_flag,
                    check_out_flag = sup.check_out_flag,
                    check_out_date = sup.check_out_date,
                    check_out_day = sup.check_out_day,
                    branch_no = sup.branch_grant,
                    branch_name = "",
                    sup_rate = sup.discount,
                };
            }
            // Reached when no row passes the number, sale way and branch filters.
            return null;
        }
        #endregion

        #region 查询供应商
        /// <summary>
        /// 查询供应商集合
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">每页显示几条数据</param>
        /// <param name="total">返回总条数</param>
        /// <returns>供应商集合</returns>
        public List<ItemSupplyDTO> QuerySuppliers(string query, int? pageIndex, int? pageSize, out int total,
            string currentAreaNo, TransTypeDTO transType, int isAgainWeight, string saleWay, string currentBranchNo,
            bool freeze = true, bool isJointVenture = true)
        {
            int _total = 0;
            // total is set to zero first, so the out parameter is assigned before any repository
            // call.
            total = 0;
            List<Expression<Func<t_bd_supcust_info, bool>>> wheres =
                new List<Expression<Func<t_bd_supcust_info, bool>>>();

            // 根据查询条件和供应商类型查询数据, 附带加权信息,可能为null
            var outputQuery = Repository.CustomerQuery(query, currentAreaNo, pageIndex, pageSize, out _total, transType,
                isAgainWeight, saleWay, currentBranchNo, freeze, isJointVenture);


            // 添加默认条件, 必须为供应方
            wheres.Add(e => e.IS_CUST);

            // Unlike the grade lookups, query is not trimmed here. The term is matched as a
            // substring of the supplier number or of the py_code.
            if (!string.IsNullOrEmpty(query))
            {
                // 这里做查询
                wheres.Add(e => e.supcust_no.Contains(query) || e.py_code.Contains(query));
            }


            // outputQuery is reassigned here, so the rows that are enriched and converted, and the
            // total returned, all come from this call. No sort key is passed.
            outputQuery = Repository.Query(wheres, null, false, pageIndex, pageSize,
                out total);

            // This is the same map_company_jobs switch as in QuerySupplierById. With code_name
            // "0", every row on the page gets its sale way name, at the cost of one base code
            // query per row.
            var w = Repository.t_bd_base_code.Where(e => e.code_id == "map_company_jobs").FirstOrDefault();
            if (w != null)
            {
                var config = w.code_name;
                if (config == "0")
                {
                    foreach (var i in outputQuery)
                    {
                        var sale_way = Repository.t_bd_base_code.Where(e => e.code_id.Trim() == i.sale_way).FirstOrDefault();
                        if (sale_way != null)
                        {
                            i.sale_way_name = sale_way.code_name;
                        }
                    }
                }
            }
            // The page of supplier rows is mapped to the returned ItemSupplyDTO list by a Convert
            // overload that takes the whole collection.
            return Convert(outputQuery);
        }

        #region 类型转换
        /// <summary>
        /// Maps a supplier row to SupplyDTO without the base code lookup, so sale_way_name,
        /// oper_name and branch_name are always empty strings. discount becomes sup_rate, and
        /// branch_grant becomes branch_no.
        /// </summary>
        public static SupplyDTO Convert(t_bd_supcust_info s)
        {
            return new SupplyDTO()
            {
                id = s.supcust_no,
                name = s.sup_name,
                oper_id = s.oper_id,
                oper_name = "",
                sale_way = s.sale_way,
                sale_way_name = "",
                pay_flag = s.pay_flag,
                check_out_flag = s.check_out_flag,
                check_out_date = s.check_out_date,
                check_out_day = s.check_out_day,
                branch_no = s.branch_grant,
                branch_name = "",
                sup_rate = s.discount,
            };
        }
        /// <summary>
        /// Keeps only id, name and oper_id. Pay, check-out, sale way and rate data from the
        /// SupplyDTO do not carry over.
        /// </summary>
        public static ItemSupplyDTO Convert(SupplyDTO s)
        {
            ItemSupplyDTO supplyDTO = new ItemSupplyDTO()
            {
                id = s.id,
                name = s.name,
                oper_id = s.oper_id,
            };
            return supplyDTO;
        }

        #endregion

        #endregion


        #region 查询品牌实现
        /// <summary>
        /// 查询品牌集合
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">每页显示几条数据</param>
        /// <param name="total">返回总条数</param>
        /// <returns>品牌集合</returns>
        public List<ItemBrandDTO> QueryItemBrands(string query, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_bd_item_brand, bool>>> wheres =
                new List<Expression<Func<t_bd_item_brand, bool>>>();

            // query must not be null because of Trim. A blank query returns all brands, one page
            // at a time, sorted by brand_name.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // The trimmed term must occur in either the brand code or the brand name.
                wheres.Add(e => e.brand_code.Contains(query.Trim()) || e.brand_name.Contains(query.Trim()));
            }

            var outputQuery = Repository.Query(wheres, e => e.brand_name, false, pageIndex, pageSize, out total);

            return Convert(outputQuery);
        }
        #endregion

        #region 查询品牌
        /// <summary>
        /// 查询品牌集合
        /// </summary>
        /// <param name="areaNo">登录机构区域</param>
        /// <param name="clsNo">商品类型编码</param>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">每页显示几条数据</param>
        /// <param name="total">返回总条数</param>
        /// <returns>品牌集合</returns>
        public List<ItemBrandDTO> QueryItemBrands(string currentOperId, string branchId, string areaNo, string clsNo,
            string query, string queryType, int? pageIndex, int? pageSize, out int total)
        {

            List<Expression<Func<t_bd_item_brand, bool>>> wheres =
                new List<Expression<Func<t_bd_item_brand, bool>>>();

            //判断挂名机构
            var auth = AppSession.Instance.CurrentUser.OPER_ID;
            // auth is the current user's OPER_ID from the session. When it is set, the
            // BzImportantBranchNo setting decides whether brands are limited to those granted to
            // the ImportantBranchNo branch.
            if (auth != null)
            {
                CommonCache common = CommonCache.GetInstance();

                string importantBranchNo = common.GetMetaSetting(SettingKeys.ImportantBranchNo);
                string bzBj = common.GetMetaSetting(SettingKeys.BzImportantBranchNo);

                // Only the exact value "Y" turns the restriction on. A missing setting or any
                // other value leaves it off.
                if (bzBj != null && bzBj == "Y")
                {
                    wheres.Add(e => e.branch_grant == importantBranchNo);
                }
            }
            // Scope rules: a branchId with no areaNo gives that branch's brands. With both set,
            // chain store queries use chain store branches and other queries use the area. areaNo
            // alone gives the area's brands, and with neither there is no scope filter.
            if (!string.IsNullOrEmpty(branchId))
            {
                if (string.IsNullOrEmpty(areaNo))
                {
                    wheres.Add(e => e.branch_no == branchId);
                }
                else
                {
                    // queryType must not be null once branchId and areaNo are both given. The
                    // chain store path applies only to queryType ChainStore, and only when the
                    // branch code differs from the area code.
                    if (queryType.Equals("ChainStore") && !areaNo.Equals(branchId))
                    {
                        if (!branchId.Equals(areaNo))
                        {
                            // If branchId is among the area's chain store branches, brands of all
                            // those branches are accepted; otherwise only brands of branchId
                            // itself. Example: area A1 returns [B1, B2]. branchId B2 then admits
                            // brands of B1 and B2, while branchId B9 admits only B9's brands.
                            List<string> chainStoreBranches = GetChainStoreBranch("-", areaNo);

                            if (chainStoreBranches.Contains(branchId))
                            {
                                wheres.Add(e => chainStoreBranches.Contains(e.branch_no));
                            }
                            else
                            {
                                wheres.Add(e => e.branch_no == branchId);
                            }
                        }
                        else
                        {
                            wheres.Add(e => e.branch_no == branchId);
                        }
                    }
                    else
                    {
                        // Any queryType other than ChainStore, or a branchId equal to areaNo,
                        // scopes the brands by area instead of by branch.
                        wheres.Add(e => e.area_no == areaNo);
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(areaNo))
                {
                    wheres.Add(e => e.area_no == areaNo);
                }
            }
            // When FilterByPermission returns false, the branch and area rules above are evaluated
            // again and their conditions are added to wheres once more.
            if (!FilterByPermission()) {
                if (!string.IsNullOrEmpty(branchId))
                {
                    if (string.IsNullOrEmpty(areaNo))
                    {
                        wheres.Add(e => e.branch_no == branchId);
                    }
                    else
                    {
                        if ( queryType.Equals("ChainStore") && !areaNo.Equals(branchId))
                        {
                            if (!branchId.Equals(areaNo))
                            {
                                List<string> chainStoreBranches = GetChainStoreBranch("-", areaNo);

                                if (chainStoreBranches.Contains(branchId))
                                {
                                    wheres.Add(e => chainStoreBranches.Contains(e.branch_no));
                                }
                                else
                                {
                                    wheres.Add(e => e.branch_no == branchId);
                                }
                            }
                            else
                            {
                                wheres.Add(e => e.branch_no == branchId);
                            }
                        }
                        else
                        {
                            wheres.Add(e => e.area_no == areaNo);
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(areaNo))
                    {
                        wheres.Add(e => e.area_no == areaNo);
                    }
                }
            }
            // The search term is used as given, without trimming, against brand code and brand
            // name.
            if (!string.IsNullOrEmpty(query))
            {
                wheres.Add(e => e.brand_code.Contains(query) || e.brand_name.Contains(query));
            }

            // Results are sorted by brand_name. currentOperId and clsNo do not enter the filters.
            var outputQuery = Repository.Query(wheres, e => e.brand_name, false, pageIndex, pageSize, out total);

            return Convert(outputQuery);
        }

        #region 类型转换

        #endregion

        #region 权限控制
        /// <summary>
        /// 应否使用权限
        /// </summary>
        /// <returns></returns>
        private bool FilterByPermission()
        {
            // Returns true only when every permission's data right type is neither None nor Area.
            // A single None or Area entry makes it false. All returns true for an empty
            // Permissions collection.
            return this.Permissions.All(e =>
                e.dataRightType != DataRightType.None && e.dataRightType != DataRightType.Area);
        }
        #endregion
        #endregion

        #region 查询商品类型
        /// <summary>
        /// 查询商品类型集合
        /// </summary>
        /// <param name="clsType">商品类型</param>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">每页显示几条数据</param>
        /// <param name="total">返回总条数</param>
        /// <returns>商品类型集合</returns>
        public List<ItemClassDTO> QueryItemClass(string clsType, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_bd_item_cls, bool>>> wheres =
                new List<Expression<Func<t_bd_item_cls, bool>>>();

            // A null or empty clsType, or one not handled below, adds no class restriction.
            if (!string.IsNullOrEmpty(clsType))
            {
                // Each recognised class type admits its own fixed set of cls_no codes. The sets
                // overlap, so "01" appears under SubCell, Cell, Service and ColorPart alike.
                if (clsType == EnumCls.SubCell.ValueString())
                {
                    wheres.Add(e => e.cls_no.Equals("01") || e.cls_no.Equals("03") || e.cls_no.Equals("04") || e.cls_no.Equals("05") || e.cls_no.Equals("06"));
                }
                else if (clsType == EnumCls.Cell.ValueString())
                {
                    wheres.Add(e => e.cls_no.Equals("01") || e.cls_no.Equals("02") || e.cls_no.Equals("03") || e.cls_no.Equals("04") || e.cls_no.Equals("05") || e.cls_no.Equals("06") || e.cls_no.Equals("07") || e.cls_no.Equals("08"));
                }
                else if (clsType == EnumCls.Service.ValueString())
                {
                    wheres.Add(e => e.cls_no.Equals("01") || e.cls_no.Equals("03") || e.cls_no.Equals("04") || e.cls_no.Equals("06") || e.cls_no.Equals("07") || e.cls_no.Equals("08"));
                }
                else if (clsType == EnumCls.ColorPart.ValueString())
                {
                    wheres.Add(e => e.cls_no.Equals("01") || e.cls_no.Equals("03") || e.cls_no.Equals("05") || e.cls_no.Equals("06") || e.cls_no.Equals("07") || e.cls_no.Equals("08"));
                }
                else if (clsType == EnumCls.Brand.ValueString())
                {
                    wheres.Add(e => e.cls_no.Equals("07") || e.cls_no.Equals("08") || e.cls_no.Equals("09"));
                }
                else if (clsType == EnumCls.DCSubCell.ValueString())
                {
                    wheres.Add(e => e.cls_no.Equals("02") || e.cls_no.Equals("07") || e.cls_no.Equals("08") || e.cls_no.Equals("09"));
                }
            }

            // The term matches cls_no or cls_name as a substring. Results are sorted by cls_no and
            // paged by the repository.
            if (!string.IsNullOrEmpty(query))
            {
                wheres.Add(e => e.cls_no.Contains(query) || e.cls_name.Contains(query));
            }

            var outputCls = Repository.Query(wheres, e => e.cls_no, false, pageIndex, pageSize,
                out total);
            return Convert(outputCls);
        }
        #region 类型转换
        #endregion
        #endregion

        #region 查询尺码编码
        /// <summary>
        /// Puts the same string in both id and name, for lookups where the code is also the text
        /// shown.
        /// </summary>
        public ItemScaleDTO Converts(string b)
        {
            return new ItemScaleDTO() { id = b, name = b };
        }
        #endregion

        #region 查询色组
        /// <summary>
        /// 查询色组集合
        /// </summary>
        /// <returns>色组集合</returns>
        public List<ItemScaleDTO> QueryItemColorGroup()
        {
            // Selects the distinct color_type values from t_bd_pallet_type, limited to the eight
            // letters A to H. Each value is returned under both the color_code and color_name
            // aliases and sorted by that code. The SQL takes no parameters.
            string sql = "select DISTINCT color_type color_code,color_type color_name from t_bd_pallet_type where color_type in ('A','B','C','D','E','F','G','H') "
                    + "order by color_code";
            // GetBySqlDictionary runs the raw SQL and yields ItemScaleDTO rows, which are
            // materialised here into a list.
            var colortype = Repository.GetBySqlDictionary<ItemScaleDTO>(sql);
            return colortype.ToList();
        }
        #endregion

        #region 查询货位编码
        /// <summary>
        /// 查询货位编码集合
        /// </summary>
        /// <param name="loginBranchNo">登录机构</param>
        /// <param name="areaNo">登录机构区域</param>
        /// <param name="clsNo">商品类型编码</param>
        /// <param name="query">查询条件</param>
        /// <returns>货位编码集合</returns>
        public List<ItemScaleDTO> QueryItemLocationCode(string loginBranchNo, string areaNo, string clsNo, string query)
        {
            List<Expression<Func<t_bd_item_location, bool>>> wheres =
                new List<Expression<Func<t_bd_item_location, bool>>>();

            // With a clsNo, "4" selects type C locations across the whole area, and any other
            // value selects type A or D locations of the login branch. Without clsNo, every
            // location is a candidate.
            if (!string.IsNullOrEmpty(clsNo))
            {
                if (clsNo.Equals("4"))
                {
                    wheres.Add(e => e.location_typ == "C" && e.area_no == areaNo);
                }
                else
                {
                    wheres.Add(e => (e.location_typ == "A" || e.location_typ == "D") && e.branch_no == loginBranchNo);
                }

            }

            if (!string.IsNullOrEmpty(query))
            {
                // The term is searched in the location number, its memo and its x, y and z parts.
                wheres.Add(e => e.location_no.Contains(query) || e.memo.Contains(query)
                || e.location_x_no.Contains(query) || e.location_y_no.Contains(query) || e.location_z_no.Contains(query));
            }

            // No paging is requested and the total is discarded. Rows come back sorted by
            // location_no.
            var outputLocationCode = Repository.Query(wheres, e => e.location_no, false, null, null,
                out int total);
            // An empty result gives an empty list, not null. Each location number fills both id
            // and name.
            var result = new List<ItemScaleDTO>();
            if (outputLocationCode.Any())
            {
                result = outputLocationCode.Select(e => new ItemScaleDTO() { id = e.location_no, name = e.location_no }).ToList();
            }

            return result;
        }
        #endregion

        #region 查询vip卡等级
        /// <summary>
        /// 查询vip卡等级
        /// </summary>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">每页显示几条数据</param>
        /// <param name="total">返回总条数</param>
        /// <returns>vip卡等级集合</returns>
        public List<VipTypeDTO> QueryVipType(int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_rm_vip_type, bool>>> wheres =
                new List<Expression<Func<t_rm_vip_type, bool>>>();

            // With no filters, every VIP type is returned. The order is set by this ordering
            // function on type_code rather than by a key selector.
            Func<IQueryable<t_rm_vip_type>, IOrderedQueryable<t_rm_vip_type>> order = e => e.OrderBy(i => i.type_code);

            var outputQuery = Repository.Query(wheres, order, false, pageIndex, pageSize, out total);
            return Convert(outputQuery);
        }

        #region 类型转换
        #endregion
        #endregion
        #region 供应商分页数据
        /// <summary>
        /// 根据会员卡号查询顾客
        /// </summary>
        /// <param name="vipCardId">会员卡号</param>
        /// <returns>顾客信息</returns>
        public CustomerDTO QueryCustomerByVipcardId(string vipCardId)
        {
            // 根据顾客查询vip信息
            var vipinfo = Repository.t_rm_vip_info.Where(e => vipCardId == e.vip_code).FirstOrDefault();

            // A card number with no VIP row returns null.
            if (vipinfo != null)
            {
                // balance_amt is deposit minus consumption; for example, deposit 500 and consume
                // 120 give 380. point_qty adds present_intg and freeze_intg; for example, 30 and
                // 10 give 40. vip_code fills both vip_card_id and id.
                return new CustomerDTO()
                {
                    vip_card_id = vipinfo.vip_code,
                    vip_card_no = vipinfo.vip_card_no,
                    id = vipinfo.vip_code,
                    name = vipinfo.vip_name,
                    id_card_no = vipinfo.id_card_no,
                    is_cust = true,
                    balance_amt = vipinfo.deposit_amt - vipinfo.consume_amt,
                    point_qty = vipinfo.present_intg + vipinfo.freeze_intg,
                    total_cash = vipinfo.consume_amt_cash,
                    total_gift_cash = vipinfo.consume_amt_gift,
                    point = vipinfo.point
                };
            }

            return null;
        }
        /// <summary>
        /// vip用户；如果旧会员号对应会员资料不存在（不足12位）则校验输入会员卡可用，校验通过则返回输入会员卡号
        /// </summary>
        /// <param name="vipCardId"></param>
        /// <returns></returns>
        public List<ValuePair<string, string>> QueryVipNo(string vipCardId)
        {
            // vipCardId must not be null. A value longer than 12 characters is returned as both
            // code and card number with no database check. A value of 12 characters or fewer goes
            // through the card lookups below.
            if (vipCardId.Length > 12)
            {
                return new List<ValuePair<string, string>>() {
                    new ValuePair<string,string>()
                {
                    Item1 = vipCardId,
                    Item2 = vipCardId
                } };
            }
            else
            {
                // 不足12位则校验输入会员卡可用，校验通过则返回输入会员卡号
                var vipinfo = Repository.t_rm_vip_info.Where(e => vipCardId == e.vip_card_no && e.compute_flag == "N" && e.freeze_flag == false).Take(1);
                // A usable card has compute_flag "N" and is not frozen. Its vip_code and card
                // number form the single result pair.
                if (vipinfo.Any())
                {
                    return new List<ValuePair<string, string>>() { new ValuePair<string, string>() { Item1 = vipinfo.FirstOrDefault().vip_code, Item2 = vipinfo.FirstOrDefault().vip_card_no } };
                }
                else
                {
                    // 判断会员卡，根据会员号查对应的会员编码
                    vipinfo = Repository.t_rm_vip_info.Where(e => vipCardId == e.vip_card_no).Take(1);
                    // Reached when no usable card matched. The card is looked up again without
                    // status conditions, so the result can say why it cannot be used.
                    if (vipinfo.Any())
                    {
                        //旧会员号对应会员资料存在，判断会员卡状态
                        if (vipinfo.FirstOrDefault().compute_flag == "N" && vipinfo.FirstOrDefault().freeze_flag == false)
                        {
                            return new List<ValuePair<string, string>>() { new ValuePair<string, string>() { Item1 = vipinfo.FirstOrDefault().vip_code , Item2 = vipinfo.FirstOrDefault().vip_card_no } };
                        }
                        else if (vipinfo.FirstOrDefault().compute_flag == "Y")
                        {
                            // compute_flag "Y" reports a card merged into a new number. Error
                            // results leave Item1 null and carry the message in Item2, which sets
                            // them apart from a successful pair.
                            return new List<ValuePair<string, string>>() { new ValuePair<string, string>() {Item2 = "该卡已被合并到新卡号"} };
                        }
                        else
                        {
                            // Any remaining state, such as a frozen card, gets the frozen-card
                            // message.
                            return new List<ValuePair<string, string>>() { new ValuePair<string, string>() {Item2 = "该卡已被冻结，不能进行相关操作"} };
                        }
                    }
                    else
                    {
                        // 会员卡号存在但该会员卡没有对应的会员信息
                        return new List<ValuePair<string, string>>() { new ValuePair<string, string>() { Item2 = "该会员卡不存在对应的会员资料"} };
                    }
                }
            }
        }
        #endregion

        #region 支付方式分页数据
        /// <summary>
        /// 支付方式分页数据
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页码大小</param>
        /// <returns>支付方式集合</returns>
        public List<PaymentTypeDTO> QueryPaymentType(int? pageIndex, int? pageSize, out int total)
        {

            var _total = 0;
            var query = new List<Expression<Func<t_bd_pay_type, bool>>>();

            Func<IQueryable<t_bd_pay_type>, IOrderedQueryable<t_bd_pay_type>> order = e => e.OrderBy(
                o => o.pay_code);
            // No filters are passed, and null is given for both paging arguments, so pageIndex and
            // pageSize are not forwarded. Rows are ordered by pay_code.
            var outputQuery = Repository.Query(query, order, true, null, null, out total);

            // isPaidIn is always false for every payment type in this list.
            return outputQuery.Select(o => new PaymentTypeDTO()
            {
                id = o.pay_code,
                name = o.pay_name,
                isPaidIn = false
            }).ToList();
        }
        #endregion

        #region 促销类型

        public List<PromotionTypeDTO> QueryPromotionType(string queryType, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_bd_sale_typ, bool>>> wheres = new List<Expression<Func<t_bd_sale_typ, bool>>>();

            // queryType "C" and "D" share the app ranges A, B and C and differ in the fourth
            // range, 6 or D. Any other value, or none, returns every sales type.
            if (!String.IsNullOrEmpty(queryType))
            {
                if (queryType == "C")
                {
                    wheres.Add(e => ((e.app_range == "A" || e.app_range == "B"
                        || e.app_range == "C" || e.app_range == "6")));
                }
                else if (queryType == "D")
                {
                    wheres.Add(e => ((e.app_range == "A" || e.app_range == "B"
                        || e.app_range == "C" || e.app_range == "D")));
                }
            }

            // Sorted by sales type code. app_range is passed through to the DTO as subject.
            Func<IQueryable<t_bd_sale_typ>, IOrderedQueryable<t_bd_sale_typ>> order = e => e.OrderBy(o => o.sale_typ_code);
            var outputQuery = Repository.Query(wheres, order, false, pageIndex, pageSize,
                out total).Select(e => new PromotionTypeDTO()
                {
                    id = e.sale_typ_code,
                    name = e.sale_typ_name,
                    subject = e.app_range
                });

            return outputQuery.ToList();
        }
        /// <summary>
        /// 查询促销类型
        /// </summary>
        /// <param name="query">编码</param>
        /// <returns></returns>
        public List<PromotionTypeDTO> QueryPromotionTypeByKey(string query)
        {
            // query must not be null. The trimmed value must equal sale_typ_code exactly, so the
            // list holds the matching types or is empty.
            var query_row = Repository.t_bd_sale_typ.Where(e => query.Trim() == e.sale_typ_code).Select(e => new PromotionTypeDTO()
            {
                id = e.sale_typ_code,
                name = e.sale_typ_name,
                subject = e.app_range
            });

            return query_row.ToList();
        }
        #endregion


        #region 查询**价格品类**
        /// <summary>
        /// 根据编号查询价格成分信息
        /// </summary>
        /// <param name="id">价格成分编号</param>
        /// <returns>价格成分信息</returns>
        public List<PriceTypeDTO> QueryPriceTypeById(string id)
        {
            // Matches price_typ exactly. The first row found is wrapped in a one-item list, and no
            // match returns null rather than an empty list.
            var query_row = Repository.t_bd_price_typ.Where(e => e.price_typ == id).FirstOrDefault();
            if (query_row != null)
            {
                return new List<PriceTypeDTO>()
                {
                    new PriceTypeDTO
                    {
                        //编码
                        id = query_row.price_typ,
                        //名称
                        name = query_row.price_typ_name
                    }
                };
            }

            return null;
        }

        /// <summary>
        /// 查询价格品类列表
        /// </summary>
        /// <returns>数据字典数据</returns>
        public List<PriceTypeDTO> QueryPriceType()
        {
            List<PriceTypeDTO> priceTypes = new List<PriceTypeDTO>();
            // Lists only price types whose use_flag is true, ordered by price_typ.
            var query = Repository.t_bd_price_typ.Where(e => e.use_flag == true).OrderBy(e => e.price_typ).Select(
                e => new
                {
                    id = e.price_typ,
                    name = e.price_typ_name
                });

            // Without any active price type, the method returns null.
            if (query.Count() > 0)
            {
                // Codes and names are read into two lists by separate projections of the same
                // ordered query. They are then paired by index, so position i in each list is
                // meant to describe the same row.
                List<string> lstPriceType = query.Select(item => item.id).ToList();
                List<string> lstPriceTypeName = query.Select(item => item.name).ToList();
                for (int i = 0; i < query.Count(); i++)
                {
                    priceTypes.Add(new PriceTypeDTO()
                    {
                        id = lstPriceType[i],
                        name = lstPriceTypeName[i]
                    });
                }
                return priceTypes;
            }
            return null;
        }
        #endregion
        #region 转换柜组类型
        /// <summary>
        /// Maps an item type row's typ_code and typ_name into an ItemClassDTO.
        /// </summary>
        ItemClassDTO Convert2(t_bd_item_typ b)
        {
            return new ItemClassDTO() { id = b.typ_code, name = b.typ_name };
        }
        #endregion

        #region 查询机构
        /// <summary>
        /// 查询机构
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">每页显示几条数据</param>
        /// <param name="total">返回总条数</param>
        /// <returns>机构集合</returns>
        public List<BranchDTO> QueryBranchs(string query, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> wheres =
                new List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>>();

            // Only branches whose number is exactly four characters long are listed.
            wheres.Add(e => e.branch_no.Length == 4);

            if (!string.IsNullOrEmpty(query))
            {
                wheres.Add(e => e.branch_no.Contains(query) || e.branch_name.Contains(query));
            }

            // No sort key is supplied, so the row order is whatever Repository.Query gives when
            // the ordering is null.
            var outputQuery = Repository.Query(wheres, null, false, pageIndex, pageSize,
                out total);
            return Convert(outputQuery);
        }
        #endregion

        #region 查询机构编码
        /// <summary>
        /// 查询机构编码
        /// </summary>
        /// <param name="loginBranchNo">登录机构编码</param>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">每页显示几条数据</param>
        /// <param name="total">返回总条数</param>
        /// <returns>机构集合</returns>
        public List<BranchDTO> QueryBranchsById(string loginBranchNo, string query, int? pageIndex, int? pageSize, out int total)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> wheres =
                new List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>>();

            wheres.Add(e => e.branch_no.Length == 4);

            // When IsMutilple is false, the list is limited to the login branch. Otherwise every
            // four-character branch that matches the query qualifies.
            if (!this.IsMutilple)
            {
                wheres.Add(e => e.branch_no == loginBranchNo);
            }

            if (!string.IsNullOrEmpty(query))
            {
                wheres.Add(e => e.branch_no.Contains(query) || e.branch_name.Contains(query));
            }

            var outputQuery = Repository.Query(wheres, null, false, pageIndex, pageSize,
                out total);
            return Convert(outputQuery);
        }
        #endregion

        #region 查询交易类型实现
        /// <summary>
        /// 查询交易类型集合
        /// </summary>
        /// <param name="isOil">是否打印加油卡</param>
        /// <returns>交易类型集合</returns>
        public List<TransTypeDTO> GetTransTypes(bool isOil, string currentBranchNo)
        {
            List<Expression<Func<t_bd_trans_typ, bool>>> wheres = new List<Expression<Func<t_bd_trans_typ, bool>>>();

            // isOil limits the list to types whose is_oil is "1". Otherwise all types are
            // returned, ordered by seq_no and unpaged.
            if (isOil)
            {
                wheres.Add(e => (e.is_oil == "1"));
            }

            var outputQuery = Repository.Query(wheres, e => e.seq_no, true, null, null,
                out int total);

            var result = Convert(outputQuery);
            //单据名称替换
            foreach (TransTypeDTO P in result)
            {
                // Display names equal to 直调收货单 become 直调入库单. Only the returned DTOs change, not
                // the stored rows.
                if (!string.IsNullOrEmpty(P.name) && P.name.Equals("直调收货单"))
                {
                    P.name = "直调入库单";
                }
               
            }
            return result;
        }
        #endregion

        #region 查询实现
        /// <summary>
        /// 机构用于界面显示的查询。
        /// </summary>
        /// <param name="areaNo">区域编码</param>
        /// <param name="branchHeaderNo">机构父</param>
        /// <param name="query">查询条件</param>
        /// <param name="tradeTypes">输出条件</param>
        /// <returns>机构集合</returns>
        public List<BranchDTO> QueryBranchForDisplay(string areaNo, string branchHeaderNo, string query, string tradeTypes)
        {
            // Passes all four arguments unchanged to QueryBranch.
            return QueryBranch(areaNo, branchHeaderNo, query, tradeTypes);
        }
        #endregion

        #region 设置查询条件
        /// <summary>
        /// 判断查询是总部进入，还是分公司进入。
        /// 进入方式不同，查询的内容范围不同。
        /// </summary>
        /// <param name="isBranchCompany">是否分公司</param>
        /// <returns>分公司查询条件</returns>
        private Expression<Func<t_bd_branch_info, bool>> GetIsBrcHeaderCondition(bool isBranchCompany)
        {
            // isBranchCompany true selects branch_header "1", and false selects "2". The condition
            // is returned as an expression so it can join a filter list.
            if (isBranchCompany)
            {
                return e => e.branch_header == "1";
            }
            else
            {
                return e => e.branch_header == "2";
            }
        }
        #endregion

        #region 查询机构集合(内部调用)
        /// <summary>
        /// 查询机构信息集合。
        /// </summary>
        /// <param name="areaNo">区域编码</param>
        /// <param name="branchHeaderNo">机构父</param>
        /// <param name="query">查询条件</param>
        /// <param name="tradeTypes">输出条件</param>
        /// <returns>机构集合</returns>
        public List<BranchDTO> QueryBranch(string areaNo, string branchHeaderNo, string query, string tradeTypes)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>> wheres =
                        new List<System.Linq.Expressions.Expression<Func<t_bd_branch_info, bool>>>();

            // Each non-empty argument adds its own condition. With all four empty, every branch is
            // returned, ordered by branch_no and unpaged.
            if (!string.IsNullOrEmpty(areaNo))
            {
                wheres.Add(e => e.area_no == areaNo);
            }

            if (!string.IsNullOrEmpty(branchHeaderNo))
            {
                wheres.Add(e => e.branch_no == branchHeaderNo);
            }

            if (!string.IsNullOrEmpty(query))
            {
                // Here query must equal the branch number or the branch name exactly, unlike the
                // substring matches in the other branch lookups.
                wheres.Add(e => e.branch_no == query || e.branch_name == query);
            }

            if (!string.IsNullOrEmpty(tradeTypes))
            {
                // tradeTypes is text that is searched for each branch's number:name pair. Example:
                // "0001:North,0002:South" admits branch 0001 only if its name is North. The test
                // is a substring check on the whole text.
                wheres.Add(e => tradeTypes.Contains(e.branch_no + ":" + e.branch_name));
            }

            var outputQuery = Repository.Query(wheres, e => e.branch_no, false, null, null, out int total);
            return Convert(outputQuery);
        }
        #endregion

        #region 类型转换
        /// <summary>
        /// 转换机构用于界面显示
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        BranchDTO ConvertForDisplay(t_bd_branch_info b)
        {
            // Fills the category and area codes and leaves their names empty.
            return new BranchDTO()
            {
                id = b.branch_no,
                name = b.branch_name,
                categoryId = b.branch_typ,
                categoryName = "",
                areaId = b.area_no,
                areaName = ""
            };
        }
        #endregion

        #region 查询机构---弹窗
        /// <summary>
        /// 查询机构
        /// </summary>
        /// <param name="id">机构编号</param>
        /// <param name="currentBranchNo">当前机构</param>
        /// <param name="currentAreaNo">当前区域</param>
        /// <param name="query">查询条件</param>
        /// <param name="pageIndex">第几页</param>
        /// <param name="pageSize">每页显示几条数据</param>
        /// <param name="total">返回总条数</param>
        /// <returns>机构集合</returns>
        public List<BranchDTO> QueryBranchForWindow(string id, string currentBranchNo, string currentAreaNo,
            string query, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_bd_branch_info, bool>>> wheres =
                new List<Expression<Func<t_bd_branch_info, bool>>>();


            // Only query filters the rows. id, currentBranchNo and currentAreaNo do not enter the
            // conditions, and no sort key is passed.
            if (!string.IsNullOrEmpty(query))
            {
                wheres.Add(e => e.branch_no.Contains(query) || e.branch_name.Contains(query));
            }

            var outputQuery = Repository.Query(wheres, null, false, pageIndex, pageSize, out total);


            return Convert(outputQuery);
        }
        #endregion

        #region 查询直属下级机构
        /// <summary>
        /// 所有知道总部的机构，包括各级分公司
        /// </summary>
        public List<string> BranchHeader { get; private set; }

        /// <summary>
        /// 获取分公司的下级机构，但是不包括总部 。
        /// </summary>
        /// <param name="query">输入参数，包括分公司机构编码和机构编码</param>
        /// <param name="total">返回参数，所有的数据条数</param>
        /// <param name="pageIndex">输入参数，页码</param>
        /// <param name="pageSize">返回参数，单次请求数据条数</param>
        /// <returns>直属下级机构</returns>
        /// <remarks>
        /// 总部编码为0000。
        /// </remarks>
        public List<BranchDTO> GetSuitsBranchs(string query, int? pageIndex, int? pageSize, out int total)
        {



            List<string> branch_header = new List<string>();

            List<t_bd_branch_info> branch = new List<t_bd_branch_info>();

            List<t_bd_branch_info> queryr = new List<t_bd_branch_info>();

            // BranchHeader is reset on every call, so it holds only the headers found by the
            // latest GetSuitsBranchs run.
            BranchHeader = new List<string>();

            // Loads every branch except 0000 into memory. The hierarchy walk and the paging below
            // run on this list.
            branch = Repository.t_bd_branch_info
                .Where(e => e.branch_no.CompareTo("0000") != 0)
                .ToList();

            // The walk starts from branches whose branch_header is "1".
            branch_header = branch
                .Where(e => e.branch_header.CompareTo("1") == 0)
                .Select(e => e.branch_no)
                .ToList();

            // Breadth-first walk: each round records the current level in BranchHeader and queryr
            // and removes it from the pool. The next level is the remaining branches whose
            // branch_header is a current-level number. Example: B1 has header 1, B2 has header B1
            // and B3 has header B2, which takes three rounds. Removing visited rows stops a cycle
            // of headers from repeating forever, and branches not reachable from the start never
            // enter queryr.
            while (branch_header.Count > 0)
            {
                BranchHeader = BranchHeader.Concat(branch_header).ToList();
                queryr = queryr.Concat
                         (
                            branch.Where(e => branch_header.Contains(e.branch_no))
                         ).ToList();
                branch = branch.Except(queryr).ToList();
                // The lambda reads branch_header before the assignment replaces it, because ToList
                // runs the query at once.
                branch_header = branch.Where(e => branch_header.Contains(e.branch_header)).Select(e => e.branch_no).ToList();
            }

            // BranchHeader[0] is the first start branch found. Only it is removed from the
            // results, matched by branch number.
            if (BranchHeader.Count > 0)
            {
                queryr = queryr.Where(e => e.branch_no.CompareTo(BranchHeader[0]) != 0).ToList();
            }

            // total counts every collected branch before paging.
            total = queryr.Count();

            // Paging is done in memory. pageIndex 3 with pageSize 20 skips 40 rows and takes 20. A
            // null pageSize skips nothing and takes everything, and a null pageIndex counts as
            // page 1.
            queryr = queryr.OrderBy(e => e.branch_no).Skip(((pageIndex ?? 1) - 1) * (pageSize ?? 0)).Take(pageSize ?? int.MaxValue).ToList();

            return Convert(queryr);
        }
        #endregion



        #region 查询机构类型
        /// <summary>
        /// 查询机构类型
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <returns>机构类型集合</returns>
        public List<BranchTypeDTO> QueryBranchType(string query)
        {
            List<Expression<Func<t_bd_branch_type, bool>>> wheres =
                new List<Expression<Func<t_bd_branch_type, bool>>>();


            // The term matches typ or typ_name as a substring. Rows are sorted by typ and unpaged.
            if (!string.IsNullOrEmpty(query))
            {
                wheres.Add(e => e.typ.Contains(query) || e.typ_name.Contains(query));
            }

            var outputQuery = Repository.Query(wheres, e => e.typ, false, null, null,
                out int total);
            return Convert(outputQuery);
        }
        #endregion

        #region 类型转换
        /// <summary>
        /// 转换机构类型
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        BranchTypeDTO Convert(t_bd_branch_type b)
        {
            // Maps typ and typ_name to the DTO's id and name.
            return new BranchTypeDTO()
            {
                id = b.typ,
                name = b.typ_name
            };
        }
        #endregion
    }
}
