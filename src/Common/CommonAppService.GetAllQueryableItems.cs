/*
 * Builds the item query an operator may see, narrowing all item rows by that operator's data
 * rights when price data authorization is switched on. The query is only composed here and runs
 * when the caller enumerates it. Each item or itemMm2 right with a non-empty list adds another
 * filter, so several rights combine as AND conditions. An operator with no rights gets an empty
 * result, and one holding any brand right is left unfiltered.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        #region "腹径陑ㄛ噙揭燴 + 芃陔月俴ㄩ1-3眶下 + 婓誤珨跺敘郔痄瓚善眎"
        /// <summary>
        /// 扢离眕饜芃陔╰恅爵╯腹径陑虺
        /// </summary>
        /// <returns></returns>
        protected virtual IQueryable<t_bd_item_info> GetAllQueryableItems(string curOperId)
        {
            // Starting point is every item row, which is returned unchanged when authorization is
            // off.
            IQueryable<t_bd_item_info> queryable = Repository.t_bd_item_info.AsQueryable();

            //皎痄骐迉坻藓今砐眘偐樓
            if (_sysSet.UsePriceDataAuthorization())
            {
                var dataRightList = _operGrant.GetDataRights(curOperId);

                //眒饜芃陔蚚誧
                if (dataRightList.Count > 0)
                {
                    //婓锭唗頜饜芃旮馱柕蔚眒
                    if (!dataRightList.Any(e => e.dataRightType == DataRightType.brand))
                    {
                        // Each pass reassigns queryable, so filters from several rights stack on
                        // top of each other.
                        foreach (var r in dataRightList)
                        {
                            //虴坻
                            if (r.dataRightType == DataRightType.item)
                            {
                                if (r.typeList.Count > 0)
                                {
                                    //眒痄腑蔊芃陑ㄛ虺伎坻軞嗣測
                                    string brandOneLevel = _sysSet.GetSystemValByVarId("brand_one_level_6bit", "0", true);
                                    // Prefix matching is used unless the setting reads "1"; its
                                    // default is "0".
                                    if (brandOneLevel == "1")
                                    {
                                        // The cross join with a filter acts as an inner join on
                                        // the trimmed brand code, so an item appears once per
                                        // matching grant row of type "1" for this operator, and
                                        // the typeList contents are not used on this path.
                                        queryable = from t in queryable
                                                    from d in Repository.t_sys_oper_data_grant
                                                    where d.oper_id == curOperId
                                                       && t.item_brand.Trim() == d.data_no.Trim()//虺伎皎痄馱柕蚚誧
                                                       && d.data_type == "1"//婓皎痄腑蔊芃陔
                                                    select t;
                                    }
                                    else
                                    {
                                        // Keeps items whose brand's first one or two characters
                                        // are listed. For example, with typeList {"A","B2"}, brand
                                        // "B27" passes on "B2" while "C1" is dropped.
                                        queryable = from i in queryable
                                                    where r.typeList.Contains(i.item_brand.Substring(0, 1))//衾斐膘1弇方腑蓮
                                                       || r.typeList.Contains(i.item_brand.Substring(0, 2))//衾斐膘2弇方腑蓮
                                                    select i;
                                    }
                                }
                            }

                            //坻mm2ㄩ
                            if (r.dataRightType == DataRightType.itemMm2)
                            {
                                if (r.typeList.Count > 0)
                                {
                                    // Applies the same one-or-two character prefix test to the
                                    // class number.
                                    queryable = from i in queryable
                                                where r.typeList.Contains(i.item_clsno.Substring(0, 1))//衾斐膘1弇mm2
                                                   || r.typeList.Contains(i.item_clsno.Substring(0, 2))//衾斐膘2弇mm2
                                                select i;
                                }
                            }
                        }
                    }
                }
                else//勤砓饜芃陔
                {
                    // The where false clause yields a query that returns no rows, hiding every
                    // item from an operator without any data rights.
                    queryable = from i in queryable
                                where false
                                select i;
                }
            }

            return queryable;
        }
        #endregion
    }
}
