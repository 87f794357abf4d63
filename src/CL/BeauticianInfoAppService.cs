/*
 * Manages beautician records held in the t_cl_beautician_info set of one repository, covering
 * lookup by code, a filtered and paged search joined to beautician types, and validated add,
 * update and remove. Each public method reports validation problems as a Result carrying
 * StateCode.Failt and a message, and returns without touching the database. Writes build entities
 * through ToEntity. Reads use ToDto or an inline projection. Both translate the stored status code
 * "0" to and from the display text "启用". All methods share the single repository created in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.CL
{
    public class BeauticianInfoAppService
    {
        /// <summary>
        /// Created once per service instance; every query and SaveChanges call in this class goes
        /// through it.
        /// </summary>
        private readonly EvmetorRepository _evmetorRepository;

        public BeauticianInfoAppService()
        {
            _evmetorRepository = new EvmetorRepository();
        }

        /// <summary>
        /// 根据技师编码查询技师信息
        /// </summary>
        /// <param name="beauticianNo"></param>
        /// <returns></returns>
        public Result<BeauticianInfoDTO> Find(string beauticianNo)
        {
            // Whitespace-only codes are rejected with the shared ArgNull message. Otherwise the
            // code reaches Find untrimmed, whereas Remove trims it first.
            if (string.IsNullOrWhiteSpace(beauticianNo))
                return new Result<BeauticianInfoDTO>(StateCode.Failt, string.Format(Message.ArgNull, "beauticianNo"));
            // Find looks up by key. A missing code still yields a default Result whose Data is
            // null, not a failure.
            var entity = _evmetorRepository.t_cl_beautician_info.Find(beauticianNo);
            return new Result<BeauticianInfoDTO>() { Data = entity == null ? null : ToDto(entity) };
        }

        /// <summary>
        /// 根据类型编码，技师编码或技师姓名模糊查询技师信息
        /// </summary>
        /// <param name="typeNo"></param>
        /// <param name="search"></param>
        /// <param name="pager"></param>
        /// <returns></returns>
        public Result<ListPage<BeauticianInfoDTO>> Search(string typeNo, string search, GridPager pager)
        {
            // This is an inner join, so beauticians whose type_no has no matching row in
            // t_cl_beautician_type never appear. The projection fills type_name from the type row
            // but leaves branch_no unset, unlike ToDto.
            var queryJoin = _evmetorRepository.t_cl_beautician_info.AsQueryable().Join(
                _evmetorRepository.t_cl_beautician_type, 
                info => info.type_no, 
                type => type.type_no, 
                (info, type) => new BeauticianInfoDTO()
                {
                    beautician_no = info.beautician_no,
                    beautician_name = info.beautician_name,
                    type_no = info.type_no,
                    type_name = type.type_name,
                    status = info.status == "0" ? "启用" : "禁用",
                    memo = info.memo
                });
            if (!string.IsNullOrWhiteSpace(typeNo))
            {
                // Filters apply to the projected DTO, so they are composed into the same query
                // before anything is read.
                queryJoin = queryJoin.Where(item => item.type_no == typeNo);
            }
            if (!string.IsNullOrWhiteSpace(search))
                queryJoin = queryJoin.Where(item => item.beautician_no.Contains(search) || item.beautician_name.Contains(search));
            queryJoin = queryJoin.OrderBy(item => item.beautician_no);

            // Counted after filtering but before paging, so totalCount is the full number of
            // matches the pager needs.
            var totalCount = queryJoin.Count();
            // RowTo is passed to Take as a row count. The OrderBy above gives Skip a fixed order
            // to page through.
            if (!pager.IgoredPager) queryJoin = queryJoin.Skip(pager.RowFrom).Take(pager.RowTo);
            var list = queryJoin.ToList();
            return new Result<ListPage<BeauticianInfoDTO>>()
            {
                Data = new ListPage<BeauticianInfoDTO>(list, pager, totalCount)
            };
        }

        /// <summary>
        /// 添加技师信息
        /// </summary>
        /// <param name="beautician"></param>
        /// <returns></returns>
        public Result Add(BeauticianInfoDTO beautician)
        {
            // Checks run in order and stop at the first failure. The two duplicate queries
            // therefore only run once the code and name are non-empty, and they run before type_no
            // is checked.
            if (string.IsNullOrEmpty(beautician.beautician_no))
                return new Result(StateCode.Failt, "技师编码不能为空。");
            if (string.IsNullOrEmpty(beautician.beautician_name))
                return new Result(StateCode.Failt, "技师名称不能为空。");
            if (_evmetorRepository.t_cl_beautician_info.Any(type => type.beautician_no == beautician.beautician_no))
                return new Result(StateCode.Failt, "技师编码与已有数据重复，请重新输入。");
            // The name must also be unique across all beauticians, not only the code.
            if (_evmetorRepository.t_cl_beautician_info.Any(type => type.beautician_name == beautician.beautician_name))
                return new Result(StateCode.Failt, "技师名称与已有数据重复，请重新输入。");
            if (string.IsNullOrEmpty(beautician.type_no))
                return new Result(StateCode.Failt, "类型编码不能为空。");
            if (!_evmetorRepository.t_cl_beautician_type.Any(t => t.type_no == beautician.type_no))
                return new Result(StateCode.Failt, "类型编码不存在。");
            var entity = ToEntity(beautician);
            _evmetorRepository.t_cl_beautician_info.Add(entity);
            // Success means SaveChanges reported at least one affected row.
            var flag = _evmetorRepository.SaveChanges() > 0;
            var msg = flag ? "技师信息已成功保存。" : "技师信息保存失败。";
            return new Result(flag.ToStateCode(), msg);
        }

        /// <summary>
        /// 修改技师信息
        /// </summary>
        /// <param name="beautician"></param>
        /// <returns></returns>
        public Result Update(BeauticianInfoDTO beautician)
        {
            if (string.IsNullOrEmpty(beautician.beautician_no))
                return new Result(StateCode.Failt, "技师编码不能为空。");
            if (string.IsNullOrEmpty(beautician.beautician_name))
                return new Result(StateCode.Failt, "技师名称不能为空。");
            // Excludes the record being edited, so saving a beautician under its own unchanged
            // name passes.
            if (_evmetorRepository.t_cl_beautician_info.Any(type => type.beautician_no != beautician.beautician_no && type.beautician_name == beautician.beautician_name))
                return new Result(StateCode.Failt, "技师名称与已有数据重复，请重新输入。");
            if (!_evmetorRepository.t_cl_beautician_info.Any(type => type.beautician_no == beautician.beautician_no))
                return new Result(StateCode.Failt, "没有此技师编码，更新失败。");
            // Update has no separate empty check on type_no, so an empty value is judged only by
            // this existence query.
            if (!_evmetorRepository.t_cl_beautician_type.Any(t => t.type_no == beautician.type_no))
                return new Result(StateCode.Failt, "类型编码不存在。");
            var entity = ToEntity(beautician);
            // Marks a freshly built, untracked entity as Modified, so SaveChanges writes every
            // mapped column from the DTO values, including ones the caller left empty.
            _evmetorRepository.Entry(entity).State = EntityState.Modified;
            var flag = _evmetorRepository.SaveChanges() > 0;
            var msg = flag ? "技师信息已成功修改。" : "技师信息修改失败。";
            return new Result(flag.ToStateCode(), msg);
        }

        /// <summary>
        /// 删除技师信息
        /// </summary>
        /// <param name="beauticianNo"></param>
        /// <returns></returns>
        public Result Remove(string beauticianNo)
        {
            if (string.IsNullOrWhiteSpace(beauticianNo))
                return new Result<BeauticianInfoDTO>(StateCode.Failt, string.Format(Message.ArgNull, "beauticianNo"));
            // Trimmed before lookup, so " B01 " removes B01.
            var type = _evmetorRepository.t_cl_beautician_info.Find(beauticianNo.Trim());
            if (type == null)
                return new Result(StateCode.Failt, "没有此技师编码，删除失败。");
            _evmetorRepository.t_cl_beautician_info.Remove(type);
            var flag = _evmetorRepository.SaveChanges() > 0;
            var msg = flag ? "技师信息已成功删除。" : "技师信息删除失败。";
            return new Result(flag.ToStateCode(), msg);
        }

        /// <summary>
        /// Any status other than "0", including null, is shown as "禁用".
        /// </summary>
        private static BeauticianInfoDTO ToDto(t_cl_beautician_info entity)
        {
            return new BeauticianInfoDTO()
            {
                beautician_no = entity.beautician_no,
                beautician_name = entity.beautician_name,
                type_no = entity.type_no,
                branch_no = entity.branch_no,
                status = entity.status == "0" ? "启用" : "禁用",
                memo = entity.memo
            };
        }

        /// <summary>
        /// Only "启用" is converted back to "0". Any other status, such as "禁用", is stored exactly as
        /// given.
        /// </summary>
        private static t_cl_beautician_info ToEntity(BeauticianInfoDTO dto)
        {
            return new t_cl_beautician_info()
            {
                beautician_no = dto.beautician_no,
                beautician_name = dto.beautician_name,
                type_no = dto.type_no,
                branch_no = dto.branch_no,
                status = dto.status == "启用" ? "0" : dto.status,
                memo = dto.memo
            };
        }
    }
}
