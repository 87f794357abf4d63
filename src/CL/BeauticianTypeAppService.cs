/*
 * Provides lookup, search, add, update and delete operations for beautician type records, and maps
 * each stored row to a BeauticianTypeDTO through ToDto. The constructor creates one
 * EvmetorRepository that all methods of the instance share. Entities loaded or tracked by one call
 * therefore stay in that repository for later calls. Write methods validate their arguments and
 * check for duplicates before touching data. They then call SaveChanges and turn "at least one row
 * affected" into a state code and message.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.CL
{
    /// <summary>
    /// 技师类型接口
    /// </summary>
    public class BeauticianTypeAppService
    {
        private readonly EvmetorRepository _evmetorRepository;

        public BeauticianTypeAppService()
        {
            _evmetorRepository = new EvmetorRepository();
        }

        /// <summary>
        /// 查询技师类型信息
        /// </summary>
        public Result<BeauticianTypeDTO> Find(string typeNo)
        {
            if (string.IsNullOrWhiteSpace(typeNo)) return new Result<BeauticianTypeDTO>(StateCode.ArgumentNotValid,string.Format(Message.ArgNull, "typeNo"));

            // DbSet.Find searches by key value, checking entities already tracked by this
            // repository before querying. A missing type is not an error: the Result carries null
            // Data with its default state.
            var beauticiantype = _evmetorRepository.t_cl_beautician_type.Find(typeNo);

            return new Result<BeauticianTypeDTO>
            {
                Data = beauticiantype == null ? null : ToDto(beauticiantype)
            };
        }

        public List<BeauticianTypeDTO> Find()
        {
            // ToDto is a method group, so it cannot become an expression tree. The Enumerable
            // overload of Select is chosen, which loads every row from the table before mapping it
            // in memory.
            var typeList =
                _evmetorRepository.t_cl_beautician_type.Select(ToDto).ToList();

            return typeList;
        }

        /// <summary>
        /// 查询技师类型
        /// </summary>
        public Result<ListPage<BeauticianTypeDTO>> Search(string search, GridPager pager)
        {
            #region 参数

            var queryable = _evmetorRepository.t_cl_beautician_type.AsQueryable();

            if (!string.IsNullOrWhiteSpace(search))
            {
                // Matches a substring of either the code or the name, so "01" finds both code
                // "A01" and a name containing "01".
                queryable = queryable.Where(item => item.type_no.Contains(search) || item.type_name.Contains(search));
            }

            // Gives the paged query a stable order; Entity Framework also requires an OrderBy
            // before Skip.
            queryable = queryable.OrderBy(item => item.type_no);

            #endregion

            #region 取参

            // Counted before paging, so the total reflects every match and not just the rows on
            // the current page.
            var count = queryable.Count();

            if (!pager.IgoredPager) queryable = queryable.Skip(pager.RowFrom).Take(pager.RowTo);


            // Skip and Take have already been applied to the database query; only the mapping
            // through ToDto runs in memory.
            var list = queryable.Select(ToDto).ToList();

            #endregion

            #region 返回值

            return new Result<ListPage<BeauticianTypeDTO>>
            {
                Data = new ListPage<BeauticianTypeDTO>(list, pager, count)
            };

            #endregion
        }

        /// <summary>
        /// 增加技师类型
        /// </summary>
        public Result Add(string typeNo, string typeName, string memo)
        {
            if (string.IsNullOrEmpty(typeNo)) return new Result(StateCode.ArgumentNotValid, "类型编码不能为空。");
            if (string.IsNullOrEmpty(typeName)) return new Result(StateCode.ArgumentNotValid, "类型名称不能为空。");

            #region 查重

            // Both the code and the name must be unique across all types; the code is checked
            // first, so its message wins when both clash.
            if (_evmetorRepository.t_cl_beautician_type.Any(type => type.type_no == typeNo))
                return new Result(StateCode.ArgumentNotValid, "类型编码与已有数据重复，请重新输入。");
            if (_evmetorRepository.t_cl_beautician_type.Any(type => type.type_name == typeName))
                return new Result(StateCode.ArgumentNotValid, "类型名称与已有数据重复，请重新输入。");

            #endregion

            var entity = new t_cl_beautician_type()
                      {
                          type_no = typeNo,
                          type_name = typeName,
                          memo = memo
                      };

            _evmetorRepository.t_cl_beautician_type.Add(entity);
            // SaveChanges returns the number of affected rows; zero means nothing was written and
            // is reported as failure.
            var result = _evmetorRepository.SaveChanges() > 0;

            var message = result ? "技师类型已成功保存。" : "技师类型保存失败。";
            return new Result(result.ToStateCode(), message);
        }
        /// <summary>
        /// 更新技师类型
        /// </summary>
        public Result Update(string typeNo, string typeName, string memo)
        {
            if (string.IsNullOrEmpty(typeNo)) return new Result(StateCode.ArgumentNotValid, "类型编码不能为空。");
            if (string.IsNullOrEmpty(typeName)) return new Result(StateCode.ArgumentNotValid, "类型名称不能为空。");


            #region 查重

            // Excludes the record itself, so keeping the current name passes, e.g. updating "A01"
            // with the name "A01" already has.
            if (_evmetorRepository.t_cl_beautician_type.Any(type => type.type_no != typeNo && type.type_name == typeName))
                return new Result(StateCode.ArgumentNotValid, "类型名称与已有数据重复，请重新输入。");
            if (!_evmetorRepository.t_cl_beautician_type.Any(type => type.type_no == typeNo))
                return new Result(StateCode.ArgumentNotValid, "没有此类型编码，更新失败。");

            #endregion

            var entity = new t_cl_beautician_type()
            {
                type_no = typeNo,
                type_name = typeName,
                memo = memo
            };
            // A fresh, untracked entity is attached as Modified, so all three columns are written
            // from the arguments; a null memo clears the stored memo.
            _evmetorRepository.Entry(entity).State = EntityState.Modified;
            var result = _evmetorRepository.SaveChanges() > 0;

            var message = result ? "技师类型已成功修改。" : "技师类型修改失败。";
            return new Result(result.ToStateCode(), message);
        }
        /// <summary>
        /// 删除技师类型
        /// </summary>
        public Result Remove(string typeNo)
        {
            if (string.IsNullOrWhiteSpace(typeNo)) return new Result<BeauticianTypeDTO>(StateCode.ArgumentNotValid, string.Format(Message.ArgNull, "typeNo"));
            // Types still referenced by beautician records cannot be deleted. The code is trimmed
            // here and for the lookup below, so " A01 " matches "A01".
            if (_evmetorRepository.t_cl_beautician_info.Any(info => info.type_no == typeNo.Trim())) return new Result(StateCode.ArgumentNotValid,"该技师类型下存在技师信息，不允许删除。");

            var entity = _evmetorRepository.t_cl_beautician_type.Find(typeNo.Trim());
            if (entity == null) return new Result(StateCode.ArgumentNotValid, "没有此类型编码，删除失败。");
            _evmetorRepository.t_cl_beautician_type.Remove(entity);
            var result = _evmetorRepository.SaveChanges() > 0;

            var message = result ? "技师类型已成功删除。" : "技师类型删除失败。";
            return new Result(result.ToStateCode(), message);
        }
        /// <summary>
        /// Copies the code, name and memo; it is called on entities already in memory, never inside
        /// a database query.
        /// </summary>
        private static BeauticianTypeDTO ToDto(t_cl_beautician_type entity)
        {
            return new BeauticianTypeDTO()
                {
                    type_no = entity.type_no,
                    type_name = entity.type_name,
                    memo = entity.memo
                };
        }
    }

    /// <summary>
    /// Carries the same three fields as the entity, keeping the entity's own field names.
    /// </summary>
    public class BeauticianTypeDTO
    {
        public string type_no { get; set; }

        public string type_name { get; set; }

        public string memo { get; set; }
    }
}
