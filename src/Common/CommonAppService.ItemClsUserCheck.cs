/*
 * Reads item categories and operator records through the repository. QueryItemCls returns
 * top-level categories ordered by number. When price data authorization is on and the operator is
 * not 1001, it keeps only categories whose number starts with one of the operator's granted
 * prefixes, and returns null if that operator has no grants. QuerySubclass lists the direct
 * children of a category with raw SQL. checkUserInfo and getUser both look up an operator by exact
 * id; checkUserInfo also reports a missing or disabled account through its out message.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService
    {
        public List<ItemClsDTO> QueryItemCls(string currentOperId)
        {
            List<System.Linq.Expressions.Expression<Func<t_bd_item_cls, bool>>> exps = new List<System.Linq.Expressions.Expression<Func<t_bd_item_cls, bool>>>();
            IQueryable<t_bd_item_cls> query = Repository.t_bd_item_cls.AsQueryable();
            //用户授权类别数据权限
            if (currentOperId.Trim() != "1001"
                && _sysSet.UsePriceDataAuthorization())
            {
                // currentOperId.Trim() throws if the id is null, so callers must pass a non-null
                // id.
                var operGrantList = _operGrant.GetDataRights(currentOperId.Trim());
                if (operGrantList != null && operGrantList.Count > 0)
                {
                    if (operGrantList[0].dataRightType == DataRightType.ItemCls)
                    {
                        var typeList = operGrantList[0].typeList.ToArray();
                        var queryr = Repository.t_sys_oper_data_grant.Where(e => e.data_grant == "1" && e.data_type == "0" && e.oper_id == currentOperId.Trim());
                        // Pairs each category with each granted row and keeps it when its number
                        // starts with the trimmed data_no; for example, a grant of "01" keeps
                        // "0102" but drops "0201".
                        query = query.SelectMany(j => queryr, (j, r) => new { j, r }).Where(h => h.j.item_clsno.Substring(0, h.r.data_no.Trim().Length) == h.r.data_no.Trim()).Select(h => h.j);
                    }                  
                }
                else
                {
                    // Returns null rather than an empty list for a restricted operator with no
                    // grant rows, so callers must check for null.
                    return null;
                }
            }
            // A null parent is compared as "", so categories with a null or an empty parent both
            // count as top-level.
            IQueryable<t_bd_item_cls> select = query.Where(e => (e.cls_parent == null ? "" : e.cls_parent) == "").OrderBy(c => c.item_clsno);
            var returnQuery = select.Select(c => new ItemClsDTO
            {
                itemClsName = c.item_clsname,
                itemClsNo = c.item_clsno
            });
            return returnQuery.ToList();
        }

        public List<ItemClsDTO> QuerySubclass(string ClsNo)
        {
            string sql = @"SELECT c1.item_clsno as itemClsNo,c1.item_clsname as itemClsName FROM t_bd_item_cls c1
                           where  cls_parent=@ClsNo";
            List<SqlParameter> parms = new List<SqlParameter>();
            // The trimmed number is sent as a VarChar parameter of size 8, and a null ClsNo throws
            // here.
            parms.Add(new SqlParameter("@ClsNo", ClsNo.Trim()) { SqlDbType = System.Data.SqlDbType.VarChar, Size = 8 });
            List<ItemClsDTO> result = Repository.Database.SqlQuery<ItemClsDTO>(sql, parms.ToArray()).ToList();
            return result;
        }

        /// <summary>
        /// 判断登入用户是否被停用
        /// </summary>
        /// <param name="username">登入用户名</param>
        /// <returns>true：没有被禁止登录，false：已被禁止登录</returns>
        public bool checkUserInfo(string username, out string messing)
        {
            bool result = true;
            messing = "";
            //查询该登入用户
            var query = Repository.t_sys_operator.Where(oper => oper.oper_id.Equals(username));
            List<t_sys_operator> num = query.ToList();
            // An empty result sets result to false and the "no longer exists" message.
            if (num == null || num.Count() <= 0)
            {
                messing = "该用户已不存在";
                result = false;
            }
            else
            {
                //若用户存在，验证状态是否为停用
                var user = num.Find(oper => oper.oper_id.Equals(username));
                // Only this exact status string marks the account as disabled; any other status
                // passes.
                if (user.oper_status == "停用")
                {
                    messing = "该用户已停用";
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// 获取对操作对象
        /// </summary>
        /// <param name="username">登录用户账号</param>
        /// <returns></returns>
        public t_sys_operator getUser(string username)
        {
            t_sys_operator oper = null;
            var query = Repository.t_sys_operator.Where(o => o.oper_id.Equals(username));
            // Returns the first match, or null when no operator has this id.
            oper = query.ToList().FirstOrDefault();
            return oper;
        }
    }
}
