/*
 * Looks up item brands whose code contains a search text, and promotion rule codes with display
 * names. QueryBrandById may limit brands to those whose code starts with one of the operator's
 * granted data numbers; otherwise it filters all brands. Both paths give a query ordered by brand
 * code, projected to id and name. QuerySpecialRules builds raw SQL, adds a prefix search only when
 * text is given, and returns the row count through total.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;

using System.Drawing.Imaging;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        public List<ItemBrandDTO> QueryBrandById(string id,string currentOperId)
        {
            //如果属性为空
            if (string.IsNullOrEmpty(id.Trim()))
                return null;

            //条件
            List<Expression<Func<t_bd_item_brand, bool>>> exp = new List<Expression<Func<t_bd_item_brand, bool>>>();
            // Set only when the brand data-rights path below applies; it selects the restricted
            // query.
            bool isShown = false;

            if (!string.IsNullOrEmpty(id.Trim()))
            {
                exp.Add(p => p.item_brand.Contains(id.Trim()));
            }
            // Operator "1001" skips the data-rights check and sees all brands.
            if (currentOperId.Trim() != "1001")
            {
                if (_sysSet.UsePriceDataAuthorization())
                {
                    var data_right = _operGrant.GetDataRights(currentOperId.Trim());
                    if (data_right != null && data_right.Count > 0)
                    {
                        // Only the first data right is checked; any other type leaves all brands
                        // visible.
                        if (data_right[0].dataRightType == DataRightType.Brand)
                        {
                            string[] right = data_right[0].typeList.ToArray();
                            isShown = true;
                        }
                    }
                }
               
            }
            IQueryable<t_bd_item_brand> iqBrand = null;
            if (isShown)
            {
                //有权限
                var operID = currentOperId.Trim();
                // Grant rows for this operator with data_grant and data_type both "1"; their
                // data_no values act as brand code prefixes.
                var UserBrandQuery = from r in Repository.t_sys_oper_data_grant.AsQueryable()
                              where r.data_grant == "1" && r.data_type == "1" && r.oper_id == operID
                              select r;
                // Cross-joins brands with those grants and keeps a brand whose code starts with a
                // data_no, e.g. data_no "A1" keeps brand "A123"; a brand matching several grants
                // appears once per match.
                var query = from j in (Repository.t_bd_item_brand.AsQueryable()) .SelectMany(j => UserBrandQuery, (j, r) => new { j, r })
                            where (j.j.item_brand.Substring(0, j.r.data_no.Trim().Length).Equals(j.r.data_no.Trim()))
                            select j.j;
                if (exp != null)
                {
                    exp = exp.Where(w => !(w == null)).ToList();
                    foreach (var w in exp)
                    {
                        query = query.Where(w);
                    }
                }
                //query获取到品牌
                iqBrand = query.OrderBy(e => e.item_brand);

            }
            else
            {       //可以查看所有品牌
                // Unrestricted path: the same contains filter, ordered by brand code.
                iqBrand = Repository.Query(exp, p => p.item_brand, true);
            }
            var iq = from c in iqBrand
                     select new ItemBrandDTO()
                     {
                         id = c.item_brand,
                         name = c.item_brandname
                     };
            //获取结果
            var re = iq.ToList();
            //返回品牌类
            return re;
        }

        public List<ItemClassDTO> QuerySpecialRules(string queryText,out int total)
        {
            {
                // Known rule codes get fixed Chinese display names; any other code shows its
                // rule_describe.
                string sql = @"select
							rule_no as id,
							(case rule_no
							when 'DF' then '偶数折扣（混合）'
							when 'FB' then '买满N个商品减M元（倍数减 混合）'
							when 'FD' then '买满N个商品送礼券（倍数送 混合）'
							when 'FG' then '买满多少个商品送赠品（混合）'
							when 'FH' then '买满N元送礼券（倍数送 混合）'
							when 'FI' then '买满N元加M元送商品（混合）'
							when 'FK' then '买满N元送赠品(存在必购商品)'
							when 'FM' then '买满N元减M元(存在必购商品)'
							when 'FR' then '买满N元减M元（混合）'
							when 'FU' then '买满N元减M元(存在必购商品)'
							when 'MA' then '买满多少金额折扣（混合）'
							when 'MD' then '直接折扣（混合）'
							when 'MP' then '买满多少个商品送低价商品（混合）'
							when 'MQ' then '件数折（混合）'
							when 'MT' then '任意选（混合）'
							else rule_describe end ) as name

						from t_rm_plan_rule   ";

				List<SqlParameter> parameters = new List<SqlParameter>();
				if(!string.IsNullOrEmpty(queryText.Trim()))
				{
					// Prefix match on either column: queryText "F" becomes "F%", matching FB, FD
					// and so on. This WHERE must be appended before the GROUP BY below.
					sql+=" where rule_no like @textVal or rule_describe like @textVal ";
					parameters.Add(new SqlParameter("@textVal",queryText.Trim() + "%") { SqlDbType = System.Data.SqlDbType.NVarChar, Size = 100 });
				}
				// Collapses duplicate rows; one rule_no with two descriptions still yields two
				// rows.
				sql +=" group by rule_no,rule_describe ";
				List<ItemClassDTO> re = Repository.Database.SqlQuery<ItemClassDTO>(sql, parameters.ToArray()).ToList();
				// total is the count of all returned rows, since no paging is applied.
				total = re.Count;
				return re;
			}
        }

    }
}
