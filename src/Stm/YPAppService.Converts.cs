/*
 * Maps DistinctInnerItemInfo records into two DTO shapes: YPItemDTO, which carries item attributes
 * plus stock, and YPDetailDTO, which carries the same attributes with all quantity and diversity
 * fields set to 0. Each shape has two overloads. One projects a whole IQueryable and runs it with
 * ToList. The other builds a single object in memory. The methods share no state and can be called
 * in any order.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService
    {
        protected List<YPItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // The projection is built on IQueryable, so the query provider translates it, and
            // nothing executes until ToList below.
            var ddtos = items.Select(item => new YPItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                price = item.price,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty ?? 0,
                stock_type = item.stock_type,
                build_date = item.build_date
            });

            // ToList runs the query once and returns a detached list; an empty query gives an
            // empty list.
            return ddtos.ToList();
        }

        protected YPItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Unlike the query overload, this leaves price, sale_price and build_date at their
            // defaults and copies stock_qty without the ?? 0 default.
            YPItemDTO ddto = new YPItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                stock_qty = item.stock_qty
            };

            return ddto;
        }

        protected List<YPDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items)
        {
            // Copies only identification and property fields; item_supcust and stock are not
            // carried into detail rows.
            var ddtos = items.Select(item => new YPDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_subno = item.item_subno,
                item_size = item.item_size,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                c_qty = 0,
                f_qty = 0,
                m_qty = 0,
                cf_diversity = 0,
                m_diversity = 0
            });
            var result = ddtos.ToList();
            return result;
        }

        protected YPDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            // Produces the same zeroed shape as the query overload, for one record already in
            // memory.
            YPDetailDTO ddto = new YPDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_rem = item.item_rem,
                item_size = item.item_size,
                unit_no = item.unit_no,                
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                c_qty = 0,
                f_qty = 0,
                m_qty = 0,
                cf_diversity = 0,
                m_diversity = 0
            };

            return ddto;
        }



    }
}
