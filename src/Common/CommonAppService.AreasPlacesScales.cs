/*
 * Builds one level of three lookup trees (supplier area classes, item storage places and item
 * scales) as id/name lists. Each method starts from a base query of rows with a set flag or
 * status, then keeps root rows when the given id is blank, or rows matching the trimmed id
 * otherwise. Each row becomes a DTO whose name puts the trimmed code in brackets before the
 * display name. The filters are composed on an IQueryable and run only when ToList is called.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Linq.Expressions;
using System.Data.Entity;
namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共应用服务
    /// </summary>
    public partial class CommonAppService
    {
        /// <summary>
        /// 查询供应商区域
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public List<SupplyAreaDTO> QuerySupplyAreas(string pid)
        {
            string _pid = pid;
            IQueryable<t_bd_supcust_cls> query = Repository.t_bd_supcust_cls.Where(e => e.supcust_flag == "S");//查询区域
            // A whitespace-only pid counts as blank, so it returns top-level classes whose parent
            // is null or empty.
            if (string.IsNullOrEmpty(_pid.Trim()))
            {
                query = query.Where(e => e.supcust_cls_parent == null || e.supcust_cls_parent == "");//无父类分类
            }
            else
            {
                // Only the pid is trimmed, so " 01 " matches a stored parent of "01", but a stored
                // parent with padding would not match.
                query = query.Where(e => e.supcust_cls_parent == _pid.Trim());//有父类分类
            }
            //返回区域
            var item = from p in query.OrderBy(p => p.supcust_clsno)
                       select new SupplyAreaDTO
                       {
                           // The id keeps the code as stored, while the name trims it: code "01 "
                           // with name "North" gives "[01]North".
                           id = p.supcust_clsno,
                           name = "[" + p.supcust_clsno.Trim() + "]" + p.supcust_clsname,
                       };
            return item.ToList();
        }

        /// <summary>
        /// 查询商品储位
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public List<ItemPlaceDTO> QueryItemPlaces(string pid)
        {
            string _pid = pid;
            IQueryable<t_bd_item_place> query = Repository.t_bd_item_place.Where(a=>a.status=="0");//查询储位

            if (string.IsNullOrEmpty(_pid.Trim()))
            {
                query = query.Where(e => e.parent_place == null || e.parent_place == "");
            }
            else
            {
                query = query.Where(e => e.parent_place == _pid.Trim());
            }
            //返回储位
            IQueryable<t_bd_item_place> query2 = query;
            // This query has no OrderBy, so places come back in whatever order the database
            // returns.
            var item = from p in query2
                       select new ItemPlaceDTO
                       {
                           id = p.place_no,
                           name = "[" + p.place_no.Trim() + "]" + p.place_name,
                       };
            return item.ToList();
        }

        /// <summary>
        /// 查询商品规格
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="currentBranchNo"></param>
        /// <returns></returns>
        public List<ItemScaleDTO> QueryItemScale(string pid, string currentBranchNo)
        {
            string _pid = pid;
            IQueryable<t_bd_scale_info> query = Repository.t_bd_scale_info.Where(a => a.status == "0");
            // Branch "0000" skips the branch filter, so scales from every branch are listed.
            if (currentBranchNo != "0000")//非后台操作的按门店查询规格
            {
                query = query.Where(a => a.branch_no == currentBranchNo);
            }

            if (string.IsNullOrEmpty(_pid.Trim()))
            {
                query = query.Where(e => e.scale_code == null || e.scale_code == "");
            }
            else
            {
                // This filter compares the pid with scale_code itself, not with a parent column,
                // so only scales with exactly that code are returned.
                query = query.Where(e => e.scale_code == _pid.Trim());
            }
            //返回规格
            IQueryable<t_bd_scale_info> query2 = query;
            var item = from p in query2
                       select new ItemScaleDTO
                       {
                           id = p.scale_code,
                           name = "[" + p.scale_code.Trim() + "]" + p.scale_name,
                       };
            return item.ToList();
        }
    }
}
