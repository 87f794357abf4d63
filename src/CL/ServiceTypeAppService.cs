/*
 * Reads, pages, adds, updates and deletes service types in t_cl_service_type, returning a Result
 * whose state code and message report the outcome. All methods share one repository built in the
 * constructor. Reads map rows through ToDto. Writes validate input and uniqueness first, then
 * count any nonzero SaveChanges result as success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.CL
{
    public class ServiceTypeAppService
    {
        /// <summary>
        /// Shared by every method, so entities tracked by one call stay tracked for later calls on
        /// the same instance.
        /// </summary>
        private readonly EvmetorRepository _evmetorRepository;
        public ServiceTypeAppService()
        {
            _evmetorRepository = new EvmetorRepository();
        }

        /// <summary>
        /// 查询，单笔业务信息
        /// </summary>
        /// <param name="typeNo"></param>
        /// <returns></returns>
        public Result<ServiceTypeDTO> Find(string typeNo)
        {
            if (string.IsNullOrWhiteSpace(typeNo))
                return new Result<ServiceTypeDTO>(StateCode.Failure, string.Format(Message.ArgNull, "typeNo"));
            // Find looks the row up by its key value, type_no.
            var data = _evmetorRepository.t_cl_service_type.Find(typeNo);
            if (data == null) return new Result<ServiceTypeDTO>(StateCode.Failure, "没有此类型编码。");
            var rt = new Result<ServiceTypeDTO>
            {
                Data = ToDto(data)
            };
            return rt;
        }

        /// <summary>
        /// 查询并分页
        /// </summary>
        /// <param name="search"></param>
        /// <param name="pager"></param>
        /// <returns></returns>
        public Result<ListPage<ServiceTypeDTO>> Search(string search, GridPager pager)
        {
            var iqo = new
            {
                search = search
            };
            var data = _evmetorRepository.t_cl_service_type.AsQueryable();
            // An empty or whitespace search keeps all rows; otherwise a row matches when its code
            // or its name contains the text.
            if (!string.IsNullOrWhiteSpace(iqo.search))
                data = data.Where(item => item.type_no.Contains(iqo.search) || item.type_name.Contains(iqo.search));
            // Entity Framework needs an ordering before Skip, and sorting by code keeps page
            // contents stable.
            data = data.OrderBy(item => item.type_no);
            // Counted before paging, so 25 matching rows give a total of 25 even when the page
            // holds fewer.
            var total = data.Count();
            if (!pager.IgoredPager)
                data = data.Skip(pager.RowFrom).Take(pager.RowTo);
            // ToDto is a method group, so Select binds to the in-memory overload: the query runs
            // here and mapping follows the fetch.
            var list = data.Select(ToDto).ToList();
            var rt = new Result<ListPage<ServiceTypeDTO>>
            {
                Data = new ListPage<ServiceTypeDTO>(list, pager, total)
            };
            return rt;
        }

        public Result Add(string typeNo, string typeName, string memo)
        {
            var iqo = new
            {
                typeNo = typeNo,
                typeName = typeName
            };
            // Only null or empty is rejected here; a code made of spaces passes.
            if (string.IsNullOrEmpty(iqo.typeNo)) return new Result(StateCode.Failure, "类型编码不能为空。");
            if(string.IsNullOrEmpty(iqo.typeName)) return new Result(StateCode.Failure, "类型名称不能为空。");

            // Code and name must each be unique; when both collide, the code message is returned.
            if (_evmetorRepository.t_cl_service_type.Any(type => type.type_no == iqo.typeNo)) return new Result(StateCode.Failure, "类型编码与已有数据重复，请重新输入。");
            if (_evmetorRepository.t_cl_service_type.Any(type => type.type_name == iqo.typeName)) return new Result(StateCode.Failure, "类型名称与已有数据重复，请重新输入。");

            var entity = new t_cl_service_type()
            {
                type_no = iqo.typeNo,
                type_name = iqo.typeName,
                memo = memo,
            };
            _evmetorRepository.t_cl_service_type.Add(entity);
            // SaveChanges returns the number of written entries, so zero is reported as failure.
            var b = _evmetorRepository.SaveChanges() > 0;
            var msg = b ? "服务类型已成功保存。" : "服务类型保存失败。";
            return new Result(b.ToStateCode(), msg);
        }

        public Result Update(string typeNo, string typeName, string memo)
        {
            var iqo = new
            {
                typeNo = typeNo,
                typeName = typeName
            };
            if(string.IsNullOrEmpty(iqo.typeNo)) return new Result(StateCode.Failure, "类型编码不能为空。");
            if(string.IsNullOrEmpty(iqo.typeName)) return new Result(StateCode.Failure, "类型名称不能为空。");

            // The name may repeat only on this code's own row; because this runs before the
            // existence check, an unknown code with a taken name gets the name message.
            if (_evmetorRepository.t_cl_service_type.Any(type => type.type_no != iqo.typeNo && type.type_name == iqo.typeName)) return new Result(StateCode.Failure, "类型名称与已有数据重复，请重新输入。");
            if (!_evmetorRepository.t_cl_service_type.Any(type => type.type_no == iqo.typeNo)) return new Result(StateCode.Failure, "没有此类型编码，更新失败。");
            var entity = new t_cl_service_type()
            {
                type_no = iqo.typeNo,
                type_name = iqo.typeName,
                memo = memo,
            };
            // Marking a fresh entity Modified updates the row without loading it, writing every
            // column, so a null memo clears the stored one.
            _evmetorRepository.Entry(entity).State = System.Data.Entity.EntityState.Modified;
            var b = _evmetorRepository.SaveChanges() > 0;
            var msg = b ? "服务类型已成功修改。" : "服务类型修改失败。";
            return new Result(b.ToStateCode(), msg);
        }

        public Result Remove(string typeNo)
        {
            var iqo = new
            {
                typeNo = typeNo,
            };
            if (string.IsNullOrWhiteSpace(iqo.typeNo))
                return new Result<ServiceTypeDTO>(StateCode.Failure, string.Format(Message.ArgNull, "typeNo"));

            // Deletion is refused while any t_cl_beautician_info row references this code; the
            // trimmed code is used here and for the lookup.
            if (_evmetorRepository.t_cl_beautician_info.Any(info => info.type_no == iqo.typeNo.Trim())) return new Result(StateCode.Failure, "该服务类型下存在服务项目信息，不允许删除。");
            var entity = _evmetorRepository.t_cl_service_type.Find(iqo.typeNo.Trim());
            if (entity == null) return new Result(StateCode.Failure, "没有此类型编码，删除失败。");
            _evmetorRepository.t_cl_service_type.Remove(entity);
            var b = _evmetorRepository.SaveChanges() > 0;
            var msg = b ? "服务类型已成功删除。" : "服务类型删除失败。";
            return new Result(b.ToStateCode(), msg);
        }

        /// <summary>
        /// Copies code, name and memo; used by Find and by Search.
        /// </summary>
        private static ServiceTypeDTO ToDto(t_cl_service_type entity)
        {
            return new ServiceTypeDTO()
            {
                type_no = entity.type_no,
                type_name = entity.type_name,
                memo = entity.memo
            };
        }
    }
}
