/*
 * Provides lookups that turn base data into id/name lists. Pinyin initials come from a database
 * scalar function run through ADO.NET. Customer areas, base codes and member tags are read through
 * the repository's tables or its paged Query method. Every method builds its filters first, then
 * projects matching rows into DTOs. The paged methods hand the total row count back through an out
 * parameter.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using System.Linq.Expressions;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 提供一些公用的应用服务
    /// </summary>
    public partial class CommonAppService
    {
        /// <summary>
        /// 根据字符串获取字母首拼
        /// </summary>
        public List<string> GetChineseCap(string strchar)
        {
            List<string> resultStr = new List<string>();
            try
            {
                // The function runs without a FROM clause, so the query yields a single row. The
                // name after the call only labels the result column.
                var sqlcmd = "select top 1 dbo.f_get_zjm(@strchar)sysobjects";
                string result = "";
                SqlCommand cmd = new SqlCommand(sqlcmd, new SqlConnection(Repository.Database.Connection.ConnectionString));
                cmd.CommandTimeout = 360;
                cmd.Parameters.Add(new SqlParameter("@strchar", strchar));
                System.Data.DataSet ds = new System.Data.DataSet();
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(ds);
                // With no row the result stays an empty string, so the list still holds one empty
                // entry.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0] != null && ds.Tables[0].Rows.Count > 0)
                {
                    result = ds.Tables[0].Rows[0][0].ToString().Trim();
                    // The result is capped at ten characters: twelve initials, for example, keep
                    // only the first ten.
                    if (result.Length > 10)
                        result = result.Substring(0, 10);
                }
                resultStr.Add(result);
            }
            catch (Exception)
            {
            }
            // Any exception is swallowed. A failure before the Add returns an empty list instead
            // of throwing.
            return resultStr;
        }
        /// <summary>
        /// 查询客户区域
        /// </summary>
        public List<CustomerAreaDTO> QueryCustomerAreas(string pid)
        {
            // Only classes flagged "C" are customer areas.
            var source = Repository.t_bd_supcust_cls.Where(e => e.supcust_flag == "C");

            // The pid must not be null, since it is trimmed. A blank pid returns the top-level
            // areas, whose parent is null or empty; otherwise it returns the direct children of
            // the trimmed pid.
            if (string.IsNullOrEmpty(pid.Trim()))
                source = source.Where(e => e.supcust_cls_parent == null || e.supcust_cls_parent == "");
            else
                source = source.Where(e => e.supcust_cls_parent == pid.Trim());
            var sortSource = source.OrderBy(p => p.supcust_clsno);

            // The code is trimmed only for display, so code "01 " named "North" gives name
            // "[01]North" while id keeps "01 ".
            var resultSource = sortSource.Select(p => new CustomerAreaDTO
            {
                id = p.supcust_clsno,
                name = "[" + p.supcust_clsno.Trim() + "]" + p.supcust_clsname
            });

            return resultSource.ToList();
        }
        /// <summary>
        /// 根据编码ID查询基础编码
        /// </summary>
        public List<BaseCodeDTO> QueryBaseCodeById(string id, string typeNo)
        {
            // A blank id returns null rather than an empty list. The id must not be null.
            if (string.IsNullOrEmpty(id.Trim()))
                return null;

            // Contains matches substrings, so id "01" also finds "101" and "0105".
            var source = Repository.t_bd_base_code.Where(o => o.code_id.Contains(id.Trim()));
            // Rows are ordered only when a type is given; otherwise their order is not set here.
            if (!string.IsNullOrEmpty(typeNo))
                source = source.Where(p => p.type_no == typeNo).OrderBy(p => p.code_id);

            var resultSouce = source.Select(q => new BaseCodeDTO()
            {
                id = q.code_id.Trim(),
                name = q.code_name.Trim(),
            });

            return resultSouce.ToList();
        }
        /// <summary>
        /// 分页查询基础编码
        /// </summary>
        public List<BaseCodeDTO> QueryBaseCodes(string query, string typeNo, int? pageIndex, int? pageSize, out int total)
        {
            var filters = new List<Expression<Func<t_bd_base_code, bool>>>();

            // Both query and typeNo must be non-null. A blank value adds no filter, and the text
            // may match either the code or the name.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                filters.Add(e => e.code_id.Contains(query.Trim()) || e.code_name.Contains(query.Trim()));
            }

            if (!string.IsNullOrEmpty(typeNo.Trim()))
            {
                filters.Add(e => e.type_no == typeNo.Trim());
            }

            // The filters, code_id as sort key and the paging arguments go to the repository,
            // which also fills total.
            var source = Repository.Query(filters, e => e.code_id, true, pageIndex, pageSize, out total);

            var resultSource = source.Select(e => new BaseCodeDTO
            {
                id = e.code_id.Trim(),
                name = e.code_name.Trim()
            });

            return resultSource.ToList();
        }
        /// <summary>
        /// 根据会员标签查询
        /// </summary>
        public List<BaseCodeDTO> QueryVipTags(string query, int? pageIndex, int? pageSize, out int total)
        {
            var filters = new List<Expression<Func<t_bd_vip_tag, bool>>>();

            // Only the text filter exists here, matching either the tag id or the tag name.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                filters.Add(e => e.tag_id.Contains(query.Trim()) || e.tag_name.Contains(query.Trim()));
            }

            var source = Repository.Query(filters, e => e.tag_id, true, pageIndex, pageSize, out total);

            var resultSource = source.Select(e => new BaseCodeDTO
            {
                id = e.tag_id.Trim(),
                name = e.tag_name.Trim()
            });

            return resultSource.ToList();
        }
        /// <summary>
        /// 根据标签id查询标签
        /// </summary>
        public List<BaseCodeDTO> QueryVipTagById(string id)
        {
            // Same substring lookup as for base codes, without a type filter or ordering.
            if (string.IsNullOrEmpty(id.Trim()))
                return null;

            var source = Repository.t_bd_vip_tag.Where(o => o.tag_id.Contains(id.Trim()));

            var resultSouce = source.Select(q => new BaseCodeDTO()
            {
                id = q.tag_id.Trim(),
                name = q.tag_name.Trim(),
            });

            return resultSouce.ToList();
        }
    }
}
