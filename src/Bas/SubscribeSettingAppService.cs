/*
 * Reads branch rows as a paged, ordered list and maintains appointment settings, each made of one
 * set row plus its time-slot, week and service rows. The Create helpers turn an incoming DTO into
 * entities, and they build their lists in the same order so callers can pair time and week rows by
 * index. Add copies one setting to many branches, Update replaces a setting's child rows and
 * writes the slots back into the DTO, and Remove deletes a branch's setting with its children.
 * Rows are saved one at a time, and a set's flow_id and each slot's time_no are read back only
 * after their own SaveChanges, before dependent rows use them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class SubscribeSettingAppService : BaseAppService
    {

        #region 查询

        /// <summary>
        /// Returns branch rows built by CreateEntityDTO from the query string. Total is counted
        /// before paging, so it reflects every match and not just the page. The default sort key
        /// and direction come from CreateDefaultOrderByExpression and IsAscOrderBy, and only a
        /// non-null orderBy or an asc that has a value replaces them.
        /// </summary>
        public virtual List<BranchSetDTO> LoadData(string query,
            int? pageIndex,
            int? pageSize,
            Expression<Func<BranchSetDTO, object>> orderBy,
            bool? asc,
            out int total)
        {
            IQueryable<BranchSetDTO> entities = CreateEntityDTO(Repository.Set<Entity.t_bd_branch_info>().AsQueryable(), query);
            total = entities.Count();

            Expression<Func<BranchSetDTO, object>> _orderBy = CreateDefaultOrderByExpression();
            bool _asc = IsAscOrderBy();

            if (orderBy != null) _orderBy = orderBy;
            if (asc.HasValue) _asc = asc.Value;

            // Paging happens only when both pageIndex and pageSize are given, and pageIndex is
            // 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes rows 41 to 60.
            // Otherwise every ordered row is returned.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                return (_asc ? entities.OrderBy(_orderBy) : entities.OrderByDescending(_orderBy))
                        .Skip(pageSize.Value * (pageIndex.Value - 1))
                        .Take(pageSize.Value)
                        .ToList();
            }

            return (_asc ? entities.OrderBy(_orderBy) : entities.OrderByDescending(_orderBy))
                 .ToList();
        }


        #endregion

        #region 将从界面获取的转换为实体类
        //创建预约设定
        private Entity.t_bd_appointment_set CreateSetEntity(SubscribeSettingDTO set)
        {
            // The DTO's app_arrive goes into the entity's better_arrive, and flow_id is copied as
            // given.
            return new Entity.t_bd_appointment_set()
            {
                flow_id = set.flow_id,
                app_qty = set.app_qty,
                app_interval = set.app_interval,
                better_arrive = set.app_arrive,
                auto_confirm = set.auto_confirm,
                branch_no = set.branch_no
            };
        }

        //创建时间段
        private List<Entity.t_bd_appointment_time> CreateTimeEntity(decimal flow_id, List<Time> times)
        {
            // Each Time yields one slot row in list order, and all rows are stamped with the given
            // flow_id; the callers here pass 0 and set the real value before saving.
            List<Entity.t_bd_appointment_time> models = new List<Entity.t_bd_appointment_time>();
            times.ForEach(
                e =>
                {
                    Entity.t_bd_appointment_time model = new Entity.t_bd_appointment_time();
                    model.flow_id = flow_id;
                    model.time_no = e.time_no;
                    model.begin_time = e.begin_time;
                    model.end_time = e.end_time;
                    models.Add(model);
                }
            );
            return models;
        }

        /// <summary>
        /// Builds one week row per Time in the same order as CreateTimeEntity, so index n of both
        /// lists describes the same slot. The week row keeps the DTO's time_no until a caller
        /// overwrites it with the saved slot's number.
        /// </summary>
        public List<Entity.t_bd_appointment_week> CreateWeekEntity(List<Time> times)
        {
            List<Entity.t_bd_appointment_week> models = new List<Entity.t_bd_appointment_week>();
            times.ForEach(e =>
            {
                Entity.t_bd_appointment_week model = new Entity.t_bd_appointment_week();
                model.time_no = e.time_no;
                model.week_no = e.week_no;
                model.week_val = e.week_val;
                models.Add(model);
            });
            return models;
        }

        //创建服务类型
        private List<Entity.t_bd_appointment_service> CreateServiceEntity(decimal flow_id, List<Service> services)
        {
            // Each service keeps its own flow_no, and flow_id ties it to the given set; an empty
            // list gives an empty result.
            List<Entity.t_bd_appointment_service> models = new List<Entity.t_bd_appointment_service>();
            services.ForEach(e =>
            {
                Entity.t_bd_appointment_service model = new Entity.t_bd_appointment_service();
                model.flow_no = e.flow_no;
                model.flow_id = flow_id;
                model.service_id = e.service_id;
                models.Add(model);
            });
            return models;
        }
        #endregion

        #region 初始化数据

        //保存到本地转成DTO
        private SubscribeSettingDTO Convert2DTO(Entity.t_bd_appointment_set set,
                List<Entity.t_bd_appointment_time> times,
                List<Entity.t_bd_appointment_week> weeks,
                List<Service> services)
        {
            // Copies the set's scalar fields, mapping better_arrive back to app_arrive, then fills
            // the lists the DTO constructor created.
            SubscribeSettingDTO dto = new SubscribeSettingDTO();
            dto.flow_id = set.flow_id;
            dto.app_qty = set.app_qty;
            dto.app_interval = set.app_interval;
            dto.app_arrive = set.better_arrive;
            dto.auto_confirm = set.auto_confirm;
            dto.branch_no = set.branch_no;
            times.ForEach(e =>
            {
                // Each slot is matched to its week row by time_no. First throws
                // InvalidOperationException when a slot has no week row, and when several match,
                // only the first is used.
                Entity.t_bd_appointment_week week = weeks.First(ex => ex.time_no == e.time_no);
                dto.times.Add(new Time()
                {
                    time_no = e.time_no,
                    begin_time = e.begin_time,
                    end_time = e.end_time,
                    week_no = week.week_no,
                    week_val = week.week_val
                });
            });
            // The Service objects themselves are added, not copies, so later changes to them show
            // through the DTO.
            dto.services.AddRange(services);
            return dto;
        }
        #endregion

        #region 把门店配置复制一份出来
        /// <summary>
        /// Copies the setting in setDTO to every branch in newSet, writing a set row and its slot,
        /// week and service rows for each; an empty newSet writes nothing.
        /// </summary>
        public virtual void SubscribeSetAdd(List<BranchSetDTO> newSet, SubscribeSettingDTO setDTO)
        {
            string refBranchNo = setDTO.branch_no;
            List<string> needset = new List<string>();
            Entity.t_bd_appointment_set newSetEntity = this.CreateSetEntity(setDTO);

            //把需要配置的门店取出来

            List<Entity.t_bd_appointment_set> setEntity = new List<Entity.t_bd_appointment_set>();
            List<Entity.t_bd_appointment_time> timeEntity = new List<Entity.t_bd_appointment_time>();
            List<Entity.t_bd_appointment_week> weekEntity = new List<Entity.t_bd_appointment_week>();
            List<Entity.t_bd_appointment_service> serviceEntity = new List<Entity.t_bd_appointment_service>();


            setDTO.Changes(e =>
            {
                setEntity.Add(new Entity.t_bd_appointment_set() { flow_id = e.flow_id});
                e.times.ForEach(x =>
                {
                    timeEntity.Add(new Entity.t_bd_appointment_time(){time_no = x.time_no});
                    weekEntity.Add(new Entity.t_bd_appointment_week(){week_no = x.week_no});
                });

                e.services.ForEach(y =>
                {
                    serviceEntity.Add(new Entity.t_bd_appointment_service(){flow_no = y.flow_id});
                });
            });


            if (newSet.Count > 0)
            {
                //新的数据
                List<Entity.t_bd_appointment_time> newTimes = CreateTimeEntity(0, setDTO.times);
                List<Entity.t_bd_appointment_week> newWeeks = CreateWeekEntity(setDTO.times);
                List<Entity.t_bd_appointment_service> newservices = CreateServiceEntity(0, setDTO.services);
                List<decimal> timenos = new List<decimal>();
                List<Time> timejoin = new List<Time>();
                // The same newSetEntity object receives each branch's branch_no in turn and is
                // added and saved. Its flow_id is read only after SaveChanges, and then the child
                // rows take it.
                newSet.ForEach(e =>
                {
                    int n;
                    newSetEntity.branch_no = e.branch_no;
                    Repository.Add(newSetEntity);
                    Repository.SaveChanges();
                    decimal flowId = newSetEntity.flow_id;
                    // Each slot is saved before its week row, which then copies the slot's
                    // time_no. Pairing by index n relies on CreateTimeEntity and CreateWeekEntity
                    // both following the order of setDTO.times.
                    for (n = 0; n < newTimes.Count; n++)
                    {
                        newTimes[n].flow_id = flowId;
                        Repository.Add(newTimes[n]);
                        Repository.SaveChanges();
                        newWeeks[n].time_no = newTimes[n].time_no;
                        Repository.Add(newWeeks[n]);
                        Repository.SaveChanges();
                    }
                    // All services for this branch are stamped with the branch's flow_id and saved
                    // with one Add and one SaveChanges.
                    newservices.ForEach(ep => ep.flow_id = flowId);
                    Repository.Add(newservices);
                    Repository.SaveChanges();
                });

                newTimes.ForEach(x =>
                {
                    Entity.t_bd_appointment_week week = newWeeks.First(e => e.time_no == x.time_no);
                    timejoin.Add(new Time()
                    {
                        time_no = x.time_no,
                        week_no = week.week_no,
                        week_val = week.week_val,
                        begin_time = x.begin_time,
                        end_time = x.end_time
                    });
                });
            }
        }
        #endregion

        #region 修改预约设定
        /// <summary>
        /// Rewrites an existing setting. The set rows reported through Changes get the DTO's
        /// values, the old slot, week and service rows are deleted, and new ones are built from
        /// setDTO and saved. On return, setDTO.flow_id holds the updated set's number and
        /// setDTO.times holds the joined slots.
        /// </summary>
        public virtual void SubscribeSetUpdate(SubscribeSettingDTO setDTO)
        {
            //先查询，如果有则修改，没有则新增

            //先检查该门店是否已经存在，如果存在
            List<Entity.t_bd_appointment_set> set = Repository.Find<Entity.t_bd_appointment_set>(e => e.flow_id == setDTO.flow_id).ToList();

            List<Entity.t_bd_appointment_set> setEntity = new List<Entity.t_bd_appointment_set>();
            List<Entity.t_bd_appointment_time> timeEntity = new List<Entity.t_bd_appointment_time>();
            List<Entity.t_bd_appointment_week> weekEntity = new List<Entity.t_bd_appointment_week>();
            List<Entity.t_bd_appointment_service> serviceEntity = new List<Entity.t_bd_appointment_service>();


            // For each DTO the callback receives, it collects set rows keyed by flow_id, the
            // time_no of each slot (used below to find old week rows), and each service's flow_id
            // copied into flow_no.
            setDTO.Changes(e =>
            {
                setEntity.Add(new Entity.t_bd_appointment_set() { flow_id = e.flow_id });
                e.times.ForEach(x =>
                {
                    timeEntity.Add(new Entity.t_bd_appointment_time(){time_no = x.time_no});
                    weekEntity.Add(new Entity.t_bd_appointment_week(){week_no = x.week_no});
                });

                e.services.ForEach(y =>
                {
                    serviceEntity.Add(new Entity.t_bd_appointment_service(){flow_no = y.flow_id});
                });
            });
               
            setEntity.ForEach(e => e.branch_no = setDTO.branch_no);


            // Each collected set gets the DTO's values and is saved, and its flow_id is copied
            // into setDTO. With several sets the last one wins, and with none setDTO.flow_id stays
            // as passed in. Every later delete and insert uses that flow_id.
            setEntity.ForEach(e =>
            {
                setDTO.flow_id = e.flow_id; //把流水号赋出来，下面新增的预约标准会用到
                e.branch_no = setDTO.branch_no;
                e.app_qty = setDTO.app_qty;
                e.app_interval = setDTO.app_interval;
                e.better_arrive = setDTO.app_arrive;
                e.auto_confirm = setDTO.auto_confirm;

                Repository.Update(e);
                Repository.SaveChanges();
            });

            //把原来的时间移除，方便新增
            List<Entity.t_bd_appointment_time> oldTimes = Repository.Find<Entity.t_bd_appointment_time>(e => e.flow_id == setDTO.flow_id).ToList();
            // Old slots are found by the set's flow_id and deleted before the new ones are added.
            Repository.Remove(oldTimes);
            Repository.SaveChanges();

            // Old week rows are matched against the time_no values gathered by the Changes
            // callback, not against the oldTimes just removed.
            List<Entity.t_bd_appointment_week> oldWeeks = Repository.Find<Entity.t_bd_appointment_week>(e => timeEntity.Select(x => x.time_no).Contains(e.time_no)).ToList();
            Repository.Remove(oldWeeks);
            Repository.SaveChanges();

            // The existing services of this set are removed before the new ones are added.
            List<Entity.t_bd_appointment_service> oldServices = Repository.Find<Entity.t_bd_appointment_service>(e => e.flow_id == setDTO.flow_id).ToList();
            Repository.Remove(oldServices);
            Repository.SaveChanges();

            // New slots start with flow_id 0 and get setDTO.flow_id in the loop below, while
            // services get it here.
            List<Entity.t_bd_appointment_time> newTimes = CreateTimeEntity(0, setDTO.times);
            List<Entity.t_bd_appointment_week> newWeeks = CreateWeekEntity(setDTO.times);
            List<Entity.t_bd_appointment_service> newservices = CreateServiceEntity(setDTO.flow_id, setDTO.services);
            
            // Collects the slots in the form that replaces setDTO.times at the end.
            List<Time> timejoin = new List<Time>();

            {
                int n;

                //将修改后的同步到DTO
                newTimes.ForEach(x =>
                {
                    // Each slot is joined to its week row by time_no before anything is saved, so
                    // timejoin keeps the time_no values that came in with the DTO. If two slots
                    // share a time_no, both take the first matching week row.
                    Entity.t_bd_appointment_week week = newWeeks.First(e => e.time_no == x.time_no);
                    timejoin.Add(new Time() 
                    { 
                        time_no = x.time_no,
                        week_no=week.week_no,
                        week_val=week.week_val,
                        begin_time=x.begin_time,
                        end_time=x.end_time 
                    });
                });


                // The new services are added and saved here, once.
                newservices.ForEach(e => e.flow_id = setDTO.flow_id);
                Repository.Add(newservices);
                Repository.SaveChanges();

                // Slots and week rows are saved alternately, and each week row takes its slot's
                // time_no after that slot's SaveChanges; index n pairs them as built from
                // setDTO.times.
                for (n = 0; n < newTimes.Count; n++)
                {
                    newTimes[n].flow_id = setDTO.flow_id;
                    Repository.Add(newTimes[n]);
                    Repository.SaveChanges();
                    newWeeks[n].time_no = newTimes[n].time_no;
                    Repository.Add(newWeeks[n]);
                    Repository.SaveChanges();
                }
            }

            // Clearing the old list also empties it for anything else still holding it, before
            // setDTO.times points to the joined slots.
            setDTO.times.Clear();
            setDTO.times = timejoin;
        }

        #endregion

        #region 删除预约设置
        /// <summary>
        /// Deletes the first setting found for setDTO.branch_no together with its slots, week rows
        /// and services. Any other settings for the same branch stay.
        /// </summary>
        public virtual void SubscribeSetRemove(SubscribeSettingDTO setDTO)
        {
            //删除预约设定
            Entity.t_bd_appointment_set set = Repository.Find<Entity.t_bd_appointment_set>(e => e.branch_no == setDTO.branch_no).FirstOrDefault();
            // This removal is not saved on its own; it goes out with the SaveChanges that follows
            // the slot removal.
            Repository.Remove(set);

            //删除时间段
            List<Entity.t_bd_appointment_time> oldTimes = Repository.Find<Entity.t_bd_appointment_time>(e => e.flow_id == set.flow_id).ToList();
            // Slot numbers are captured before the slots are removed, so the matching week rows
            // can still be looked up afterwards.
            List<decimal> timenos = oldTimes.Select(x => x.time_no).ToList();
            Repository.Remove(oldTimes);
            Repository.SaveChanges();

            List<Entity.t_bd_appointment_week> oldWeeks = Repository.Find<Entity.t_bd_appointment_week>(e => timenos.Contains(e.time_no)).ToList();
            Repository.Remove(oldWeeks);
            Repository.SaveChanges();

            //删除服务类型
            List<Entity.t_bd_appointment_service> oldServices = Repository.Find<Entity.t_bd_appointment_service>(e => e.flow_id == set.flow_id).ToList();
            Repository.Remove(oldServices);
            Repository.SaveChanges();
        }

        #endregion
    }
    
    #region 数据传输DTO

    /// <summary>
    /// Carries one appointment setting between the interface and this service: the set's fields
    /// plus its time slots and services.
    /// </summary>
    public class SubscribeSettingDTO:BaseEntityDTO
    {
        /// <summary>
        /// Every list starts empty so callers such as Convert2DTO can add to it without a null
        /// check.
        /// </summary>
        public SubscribeSettingDTO()
        {
            times = new List<Time>();
            services = new List<Service>();
            addServices = new List<Service>();
            delServices = new List<Service>();
        }
        public decimal flow_id { get; set; }            //流水号
        public int app_qty { get; set; }                //数量
        public int app_interval { get; set; }           //间隔（分）
        public int app_arrive { get; set; }             //提前到店时间（分）
        public string auto_confirm { get; set; }        //自动确认
        public string branch_no { get; set; }           //店铺

        public List<Time> times { get; set; }           //时间段
        public List<Service> services { get; set; }      //已修改服务类型

        //查询出来的已经存在的服务类型
        public List<Service> addServices { get; set; }      //未修改服务类型
        public List<Service> delServices { get; set; }      //已修改服务类型
    }

    /// <summary>
    /// One time slot merged with its week row: time_no, begin_time and end_time come from the slot,
    /// and week_no and week_val come from the week row.
    /// </summary>
    public class Time
    {
        public decimal time_no { get; set; }
        public string begin_time { get; set; }
        public string end_time { get; set; }
        public decimal week_no { get; set; }
        public string week_val { get; set; }
    }

    /// <summary>
    /// flow_no is the service row's own number and flow_id is the set it belongs to; the Changes
    /// callbacks copy flow_id into an entity's flow_no.
    /// </summary>
    public class Service
    {
        public decimal flow_no { get; set; }
        public decimal flow_id { get; set; }
        public string service_id { get; set; }
        public string service_name { get; set; }
    }
    #endregion
}
