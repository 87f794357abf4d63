using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 基础资料应用服务基类: one table edited row by row. It lists the rows (filtered, sorted,
    /// paged) and inserts, modifies and deletes one row at a time, each write with its checks and
    /// hooks in one transaction. The services supply the conversions between DTOs and the entity.
    /// </summary>
    /// <typeparam name="TListDTO">列表行DTO类型</typeparam>
    /// <typeparam name="TDTO">编辑DTO类型</typeparam>
    /// <typeparam name="TEntity">实体类型</typeparam>
    public abstract class BaseInfoAppService<TListDTO, TDTO, TEntity> : BaseAppService
        where TListDTO : class
        where TDTO : class
        where TEntity : class
    {
        #region 子类实现的转换

        /// <summary>DTO 到实体（新增和修改）。</summary>
        protected abstract TEntity CreateEntity(TDTO dto, string operId);

        /// <summary>列表行 DTO 到待删除的实体: the columns of the same name, the key among them.</summary>
        protected virtual TEntity CreateEntityForDelete(TListDTO dto)
        {
            return PropertyAccess.Copy(dto, Activator.CreateInstance<TEntity>());
        }

        /// <summary>实体到列表行 DTO: the columns of the same name.</summary>
        protected virtual IQueryable<TListDTO> CreateBaseEntityDTO(IQueryable<TEntity> entities)
        {
            return PropertyAccess.Project<TEntity, TListDTO>(entities);
        }

        /// <summary>实体到编辑 DTO: the columns of the same name.</summary>
        protected virtual IQueryable<TDTO> CreateBaseDetailEntityDTO(IQueryable<TEntity> entities)
        {
            return PropertyAccess.Project<TEntity, TDTO>(entities);
        }

        /// <summary>默认排序: the first column of the list row.</summary>
        protected virtual Expression<Func<TListDTO, object>> CreateDefaultOrderByExpression()
        {
            PropertyInfo first = typeof(TListDTO).GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.CanRead);
            return first == null ? null : PropertyAccess.Selector<TListDTO>(first.Name);
        }

        /// <summary>默认排序方向: ascending.</summary>
        protected virtual bool IsAscOrderBy()
        {
            return true;
        }

        #endregion

        #region 查询

        /// <summary>
        /// 列表: the rows matching every where, in the given order (the default order and
        /// direction when none is given); a 1-based page when both paging values are given.
        /// totalCount counts all matches.
        /// </summary>
        public virtual List<TListDTO> LoadData(List<Expression<Func<TListDTO, bool>>> whereExpressions, int? pageIndex, int? pageSize,
            Expression<Func<TListDTO, object>> orderBy, bool? asc, out int totalCount)
        {
            IQueryable<TListDTO> query = CreateBaseEntityDTO(Repository.Set<TEntity>());
            if (whereExpressions != null)
            {
                foreach (Expression<Func<TListDTO, bool>> where in whereExpressions)
                    query = query.Where(where);
            }
            totalCount = query.Count();
            Expression<Func<TListDTO, object>> order = orderBy ?? CreateDefaultOrderByExpression();
            if (order != null)
                query = PropertyAccess.Sort(query, order, asc ?? IsAscOrderBy());
            return PropertyAccess.Page(query, pageIndex, pageSize).ToList();
        }

        /// <summary>列表, all matching rows.</summary>
        public List<TListDTO> LoadData(List<Expression<Func<TListDTO, bool>>> whereExpressions,
            Expression<Func<TListDTO, object>> orderBy, bool? asc, out int totalCount)
        {
            return LoadData(whereExpressions, null, null, orderBy, asc, out totalCount);
        }

        /// <summary>The first row matching every where as an edit DTO, or null.</summary>
        public virtual TDTO QueryEntity(List<Expression<Func<TEntity, bool>>> lstWhere)
        {
            IQueryable<TEntity> entities = Repository.Set<TEntity>();
            if (lstWhere != null)
            {
                foreach (Expression<Func<TEntity, bool>> where in lstWhere)
                    entities = entities.Where(where);
            }
            return CreateBaseDetailEntityDTO(entities).FirstOrDefault();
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
                TEntity entity = CreateEntity(data, operId);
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
                DealReturnDTOAfterInsert(data, entity, operId, operName, branchNo, branchName);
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
                TEntity entity = CreateEntity(data, operId);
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
                DealReturnDTOAfterModify(data, entity, operId, operName, branchNo, branchName);
                return data;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
        }

        /// <summary>删除. Returns false with the reason in error when the row is kept.</summary>
        public virtual bool Delete(TListDTO data, string operId, string operName, string branchNo, string branchName, ref string error)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            try
            {
                TEntity entity = CreateEntityForDelete(data);
                using (var tran = Repository.Database.BeginTransaction())
                {
                    if (!ValidateBeforeDelete(entity, operId, operName, branchNo, branchName, ref error))
                        return false;
                    Repository.Remove(entity);
                    Repository.Save();
                    tran.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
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

        /// <summary>删除前的检查; false keeps the row, with the reason in message.</summary>
        protected virtual bool ValidateBeforeDelete(TEntity entity, string operId, string operName, string branchNo, string branchName, ref string message)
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

        /// <summary>新增提交后: the stored row's columns (generated key included) back into the DTO.</summary>
        protected virtual void DealReturnDTOAfterInsert(TDTO dto, TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
            PropertyAccess.Copy(entity, dto);
        }

        /// <summary>修改提交后: the stored row's columns back into the DTO.</summary>
        protected virtual void DealReturnDTOAfterModify(TDTO dto, TEntity entity, string operId, string operName, string branchNo, string branchName)
        {
            PropertyAccess.Copy(entity, dto);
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
