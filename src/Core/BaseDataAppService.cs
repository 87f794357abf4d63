using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 资料应用服务基类: like BaseInfoAppService, with one DTO for the list and the edit form and a
    /// text query for the list.
    /// </summary>
    /// <typeparam name="TDTO">DTO类型</typeparam>
    /// <typeparam name="TEntity">实体类型</typeparam>
    public abstract class BaseDataAppService<TDTO, TEntity> : BaseAppService
        where TDTO : class
        where TEntity : class
    {
        #region 子类实现的转换

        /// <summary>DTO 到实体: the columns of the same name.</summary>
        protected virtual TEntity CreateEntity(TDTO dto)
        {
            return PropertyAccess.Copy(dto, Activator.CreateInstance<TEntity>());
        }

        /// <summary>
        /// 实体到 DTO, filtered by the query text: a row is kept when one of its text columns
        /// contains the text; an empty query keeps every row.
        /// </summary>
        protected virtual IQueryable<TDTO> CreateEntityDTO(IQueryable<TEntity> entities, string query)
        {
            IQueryable<TDTO> dtos = PropertyAccess.Project<TEntity, TDTO>(entities);
            if (string.IsNullOrEmpty(query))
                return dtos;
            ParameterExpression x = Expression.Parameter(typeof(TDTO), "x");
            Expression text = Expression.Field(Expression.Constant(new PropertyAccess.Holder<string> { Value = query }), "Value");
            MethodInfo contains = typeof(string).GetMethod("Contains", new[] { typeof(string) });
            Expression any = null;
            foreach (PropertyInfo p in typeof(TDTO).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType == typeof(string) && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                Expression column = Expression.Property(x, p);
                Expression match = Expression.AndAlso(Expression.NotEqual(column, Expression.Constant(null, typeof(string))),
                    Expression.Call(column, contains, text));
                any = any == null ? match : Expression.OrElse(any, match);
            }
            return any == null ? dtos : dtos.Where(Expression.Lambda<Func<TDTO, bool>>(any, x));
        }

        /// <summary>默认排序: the first column of the DTO.</summary>
        protected virtual Expression<Func<TDTO, object>> CreateDefaultOrderByExpression()
        {
            PropertyInfo first = typeof(TDTO).GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.CanRead);
            return first == null ? null : PropertyAccess.Selector<TDTO>(first.Name);
        }

        #endregion

        #region 查询

        /// <summary>
        /// 列表: the rows matching the query text, in the given order (the default order when none
        /// is given, ascending unless asc says otherwise); a 1-based page when both paging values
        /// are given. totalCount counts all matches.
        /// </summary>
        public virtual List<TDTO> LoadData(string query, int? pageIndex, int? pageSize,
            Expression<Func<TDTO, object>> orderBy, bool? asc, out int totalCount)
        {
            IQueryable<TDTO> dtos = CreateEntityDTO(Repository.Set<TEntity>(), query);
            totalCount = dtos.Count();
            Expression<Func<TDTO, object>> order = orderBy ?? CreateDefaultOrderByExpression();
            if (order != null)
                dtos = PropertyAccess.Sort(dtos, order, asc ?? true);
            return PropertyAccess.Page(dtos, pageIndex, pageSize).ToList();
        }

        #endregion

        #region 新增、修改、删除

        /// <summary>新增. Returns the DTO filled from the stored row, or null with the reason in error.</summary>
        public virtual TDTO Insert(TDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            try
            {
                TEntity entity = CreateEntity(data);
                using (var tran = Repository.Database.BeginTransaction())
                {
                    BeforeInsert(entity, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeInsert(entity, operId, operName, branchNo, branchName, ref error))
                        return null;
                    Repository.Add(entity);
                    Repository.Save();
                    AfterInsert(entity, operId, operName, branchNo, branchName);
                    tran.Commit();
                }
                PropertyAccess.Copy(entity, data);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>修改. Returns the DTO filled from the stored row, or null with the reason in error.</summary>
        public virtual TDTO Modify(TDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            try
            {
                TEntity entity = CreateEntity(data);
                using (var tran = Repository.Database.BeginTransaction())
                {
                    BeforeModify(entity, operId, operName, branchNo, branchName);
                    if (!ValidateBeforeModify(entity, operId, operName, branchNo, branchName, ref error))
                        return null;
                    Repository.Update(entity);
                    Repository.Save();
                    AfterModify(entity, operId, operName, branchNo, branchName);
                    tran.Commit();
                }
                PropertyAccess.Copy(entity, data);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>删除 the row of this DTO; true when a row was removed.</summary>
        public virtual bool Delete(TDTO data)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            using (var tran = Repository.Database.BeginTransaction())
            {
                Repository.Remove(CreateEntity(data));
                int removed = Repository.Save();
                tran.Commit();
                return removed > 0;
            }
        }

        #endregion

        #region 钩子

        /// <summary>新增前的检查; false keeps the row out, with the reason in message.</summary>
        protected virtual bool ValidateBeforeInsert(TEntity entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            return RequireEntity(entity, ref message);
        }

        /// <summary>修改前的检查; false keeps the stored row, with the reason in message.</summary>
        protected virtual bool ValidateBeforeModify(TEntity entity, string operId, string operName, string branchNo, string branchName, ref string message)
        {
            return RequireEntity(entity, ref message);
        }

        /// <summary>新增前，事务内、检查前。</summary>
        protected virtual void BeforeInsert(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        /// <summary>新增后，事务内。</summary>
        protected virtual void AfterInsert(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        /// <summary>修改前，事务内、检查前。</summary>
        protected virtual void BeforeModify(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        /// <summary>修改后，事务内。</summary>
        protected virtual void AfterModify(TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
        }

        private static bool RequireEntity(TEntity entity, ref string message)
        {
            if (entity != null)
                return true;
            message = string.Format(Message.ArgNull, typeof(TEntity).Name);
            return false;
        }

        #endregion
    }
}
