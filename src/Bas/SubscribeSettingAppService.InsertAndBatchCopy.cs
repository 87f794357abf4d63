/*
 * Builds the branch list with a flag telling whether each branch already has an appointment
 * setting, saves one branch's setting together with its time slots, weekday rows and services,
 * reads a setting back, and copies one reference branch's setting onto several other branches. A
 * setting is linked to its time and service rows by flow_id, and each time row to its week row by
 * time_no. Writes therefore go in that order: the setting is saved before its time rows, and each
 * time row is saved before its week row, so the keys read back after each save can be copied down.
 * Insert and BatchCopy each wrap their writes in one database transaction and report failures
 * through the err reference parameter with a false return.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class SubscribeSettingAppService
    {
        /// <summary>
        /// Virtual so a subclass can change the direction; here it always asks for ascending order.
        /// </summary>
        protected virtual bool IsAscOrderBy()
        {
            return true;
        }
        /// <summary>
        /// Default sort key for the branch list built by CreateEntityDTO, boxed to object so one
        /// expression type fits any key type.
        /// </summary>
        protected Expression<Func<BranchSetDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<BranchSetDTO, object>> orderby = e =>
                e.branch_no;
            return orderby;
        }
        /// <summary>
        /// Filters branches and left-joins them with appointment settings on branch_no; the result
        /// stays an IQueryable, so the database runs the whole query only when the caller
        /// enumerates it.
        /// </summary>
        protected IQueryable<BranchSetDTO> CreateEntityDTO(IQueryable<t_bd_branch_info> entities, string query)
        {
            // Only branches whose trade_type is one of these four codes are listed.
            var arr = new List<String> { "0", "1", "3", "8" };
            List<Expression<Func<t_bd_branch_info, bool>>> exs = new List<Expression<Func<t_bd_branch_info, bool>>>();
            // Each filter is applied below as its own Where, so together they act as an AND.
            exs.Add(e => arr.Contains(e.trade_type));
            if (!string.IsNullOrEmpty(query))
            {
                // Added only for a non-empty query; it matches a branch whose number or name
                // contains the text, so query "01" matches branch number "A010".
                exs.Add(e => e.branch_no.Contains(query) || e.branch_name.Contains(query));
            }
            exs.ForEach(e => entities = entities.Where(e));
            // A branch with no setting row still yields one DTO with has_set "0"; a branch with a
            // matching setting gets "1", and a branch with several matching setting rows appears
            // once per row.
            var result = entities.GroupJoin(Repository.t_bd_appointment_set, i => i.branch_no, set => set.branch_no,
                (i, left) => new { i, left })
                .SelectMany(t => t.left.DefaultIfEmpty(), (t, s) => new BranchSetDTO
                {
                    branch_no = t.i.branch_no,
                    branch_name = t.i.branch_name,
                    has_set = s == null ? "0" : "1"
                });
            return result;
        }
        /// <summary>
        /// 门店预约设置
        /// </summary>
        /// <param name="curBranchNo">门店</param>
        /// <param name="err">错误信息</param>
        /// <param name="set">设置数据传输对象</param>
        /// <param name="times">时间段集合</param>
        /// <param name="addServcies">新增部分服务集合</param>
        /// <param name="delServices">被删除的服务集合</param>
        /// <returns>错误请返回无有效数据</returns>
        public bool Insert(string curBranchNo, ref string err, SubscribeSettingDTO set,
            List<Time> times, List<Service> services, List<Service> addServcies, List<Service> delServices)
        {
            // Entities are built before the transaction opens, so a failure while converting goes
            // straight to the outer catch without touching the database. A flow_id above zero
            // means the setting already exists and is replaced; otherwise it is inserted.
            try
            {
                var setEntity = CreateSetEntity(set);
                // The second OrderBy becomes the primary key, and because it is stable it keeps
                // begin_time order among equal end times: slots 10:00-12:00 and 09:00-12:00 come
                // out as 09:00-12:00, then 10:00-12:00.
                times = times.OrderBy(e => e.begin_time).OrderBy(e => e.end_time).ToList();//时间段排序
                var timeEntity = CreateTimeEntity(set.flow_id, times);
                // Week rows pair with time rows by index, so both lists must be the same length;
                // weekEntity[i] later takes the time_no of timeEntity[i].
                var weekEntity = CreateWeekEntity(times);
                var serviceEntity = CreateServiceEntity(set.flow_id, services);
                var addServceEntity = CreateServiceEntity(set.flow_id, addServcies);
                var delServiceEntity = CreateServiceEntity(set.flow_id, delServices);
                using (var scope = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        if (setEntity.flow_id > 0)//修改情况
                        {
                            Repository.Update<t_bd_appointment_set>(setEntity);
                            #region 清除原始时间段，星期，服务信息

                            // Each old time row is deleted together with the first week row that
                            // carries its time_no.
                            var arr = Repository.t_bd_appointment_time.Where(e => e.flow_id == setEntity.flow_id).ToList();
                            foreach (var t in arr)
                            {
                                var w = Repository.t_bd_appointment_week.FirstOrDefault(e => e.time_no == t.time_no);
                                if (w != null)
                                    Repository.Remove<t_bd_appointment_week>(w);
                                Repository.Remove<t_bd_appointment_time>(t);
                            }
                            // The deletions are saved before the new rows go in, inside the same
                            // transaction, so a later failure still rolls them back.
                            Repository.SaveChanges();
                            #endregion
                            #region 重新进行数据插入
                            // Each time row is saved on its own so its time_no can be read right
                            // after the save and copied into the paired week row.
                            for (var i = 0; i < timeEntity.Count; i++)
                            {
                                Repository.Add<t_bd_appointment_time>(timeEntity[i]);
                                Repository.SaveChanges();
                                weekEntity[i].time_no = timeEntity[i].time_no;
                                Repository.Add<t_bd_appointment_week>(weekEntity[i]);
                                Repository.SaveChanges();
                            }
                            #endregion
                            #region 服务插入
                            // Services are replaced as a whole: every existing row for this
                            // flow_id is removed, then the full services list is added back with
                            // flow_id forced to the setting's.
                            var arr2 = Repository.t_bd_appointment_service.Where(e => e.flow_id == setEntity.flow_id).ToList();
                            arr2.ForEach(e => Repository.Remove<t_bd_appointment_service>(e));
                            Repository.SaveChanges();
                            serviceEntity.ForEach(e =>
                            {
                                e.flow_id = setEntity.flow_id;
                            });
                            Repository.Add<t_bd_appointment_service>(serviceEntity);
                            Repository.SaveChanges();
                            #endregion
                        }
                        else
                        {
                            #region 插入
                            // The new setting is saved first so its flow_id, read back after the
                            // save, can be stamped onto every time and service row.
                            Repository.Add<t_bd_appointment_set>(setEntity);
                            Repository.SaveChanges();
                            var flowId = setEntity.flow_id;
                            for (var i = 0; i < timeEntity.Count; i++)
                            {
                                timeEntity[i].flow_id = flowId;
                                Repository.Add<t_bd_appointment_time>(timeEntity[i]);
                                Repository.SaveChanges();
                                weekEntity[i].time_no = timeEntity[i].time_no;
                                Repository.Add<t_bd_appointment_week>(weekEntity[i]);
                                Repository.SaveChanges();
                            }
                            serviceEntity.ForEach(e =>
                            {
                                e.flow_id = flowId;
                            });
                            Repository.Add<t_bd_appointment_service>(serviceEntity);
                            Repository.SaveChanges();
                            #endregion
                        }
                        // Commit runs only after every step succeeded; an exception rolls back and
                        // is rethrown to the outer catch, which puts its message in err and
                        // returns false.
                        scope.Commit();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        scope.Rollback();
                        throw ex;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached both for rethrown transaction failures and for failures while building
                // the entities.
                err = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// FindSetByBranchNo
        /// </summary>
        /// <param name="branchNo">门店</param>
        /// <param name="err">错误信息</param>
        public SubscribeSettingDTO FindSetByBranchNo(string branchNo, ref string err)
        {
            // The first setting found for the branch is used; if there is none, err names the
            // branch and null is returned, so callers must check for null.
            var set = Repository.t_bd_appointment_set.FirstOrDefault(e => e.branch_no == branchNo);
            if (set == null)
            {
                err = string.Format("无法获取到该门店[{0}]的设置信息", branchNo);
                return null;
            }
            var flowId = set.flow_id;
            // Same ordering as Insert: by end_time, with ties broken by begin_time.
            var times = Repository.t_bd_appointment_time.Where(e => e.flow_id == flowId).OrderBy(e => e.begin_time).OrderBy(e => e.end_time).ToList();
            var timeNos = times.Select(e => e.time_no);
            // timeNos is a projection of the loaded list, so Contains becomes an IN filter over
            // those slot numbers; with no slots, no week rows come back.
            var weeks = Repository.t_bd_appointment_week.Where(e => timeNos.Contains(e.time_no)).ToList();
            var left = Repository.t_bd_appointment_service.Where(e => e.flow_id == flowId);
            var right = Repository.t_bd_service_info;
            // Left join to the service catalogue: a service row whose service_id has no catalogue
            // entry is still returned, with service_name set to an empty string.
            var serviceArr = left.GroupJoin(right, s => s.service_id, service => service.service_id,

                    (s, ss) => new { s, ss }).SelectMany(t => t.ss.DefaultIfEmpty(), (t, ss) => new Service
                    {
                        flow_no = t.s.flow_no,
                        flow_id = flowId,
                        service_id = t.s.service_id,
                        service_name = ss == null ? "" : ss.service_name
                    }).ToList();
            var result = Convert2DTO(set, times, weeks, serviceArr);
            return result;
        }
        /// <summary>
        /// 批量复制前置检测
        /// </summary>
        public bool BeforeBatchCopy(string refBranchNo, List<BranchSetDTO> branches, ref string err)
        {
            // The check fails if any listed branch already has a setting, including the reference
            // branch when it is in the list; err then lists those branch numbers joined by commas,
            // for example "B01,B03". An empty list passes.
            var branchnos = branches.Select(e => e.branch_no).ToList();
            var sets = Repository.t_bd_appointment_set.Where(e => branchnos.Contains(e.branch_no));
            if (sets.Any())
            {
                err = string.Format("该批量设置的门店中已有门店[{0}]存在设置信息，不能进行批量设置",
                    string.Join(",", sets.Select(e => e.branch_no).ToList()));
                return false;
            }
            return true;
        }
        /// <summary>
        /// 批量复制
        /// </summary>
        public bool BatchCopy(string refBranchNo, List<BranchSetDTO> branches, ref string err)
        {
            // Copying onto branches that already have a setting is refused before any transaction
            // opens, and the err from the check is passed back unchanged.
            var before = this.BeforeBatchCopy(refBranchNo, branches, ref err);
            if (!before)
                return before;
            using (var scope = Repository.Database.BeginTransaction())
            {
                try
                {
                    #region 删除被复制 (如果有)门店的信息
                    // Every listed branch except the reference one is looked up; for each setting
                    // found, key-only entities are built for the setting, its time and week rows
                    // and its services, and all of them are removed in one save.
                    var needset = branches.Where(e => e.branch_no != refBranchNo).Select(e => e.branch_no).ToList();
                    var sets = Repository.t_bd_appointment_set.Where(e => needset.Contains(e.branch_no));
                    // The projection runs as one query; each service's flow_no travels in the
                    // flow_id field of Service and is copied back into flow_no below.
                    var dtos = sets.Select(set => new SubscribeSettingDTO
                    {
                        flow_id = set.flow_id,
                        times = (from time in Repository.t_bd_appointment_time.Where(e => e.flow_id == set.flow_id)
                                 from week in Repository.t_bd_appointment_week
                                 where time.time_no == week.time_no
                                 select new Time { time_no = time.time_no, week_no = week.week_no }).ToList(),
                        services = Repository.t_bd_appointment_service.Where(e => e.flow_id == set.flow_id)
                                   .Select(e => new Service { flow_id = e.flow_no }).ToList()
                    }).ToList();
                    if (dtos.Any())
                    {
                        var setEntity = new List<t_bd_appointment_set>();
                        var timeEntity = new List<t_bd_appointment_time>();
                        var weekEntity = new List<t_bd_appointment_week>();
                        var serviceEntity = new List<t_bd_appointment_service>();
                        dtos.ForEach(e =>
                        {
                            setEntity.Add(new t_bd_appointment_set { flow_id = e.flow_id });
                            e.times.ForEach(x =>
                            {
                                timeEntity.Add(new t_bd_appointment_time { time_no = x.time_no });
                                weekEntity.Add(new t_bd_appointment_week { week_no = x.week_no });
                            });
                            e.services.ForEach(y =>
                            {
                                serviceEntity.Add(new t_bd_appointment_service { flow_no = y.flow_id });
                            });
                        });
                        Repository.Remove<t_bd_appointment_set>(setEntity);
                        Repository.Remove<t_bd_appointment_time>(timeEntity);
                        Repository.Remove<t_bd_appointment_week>(weekEntity);
                        Repository.Remove<t_bd_appointment_service>(serviceEntity);
                        Repository.SaveChanges();
                    }
                    #endregion
                    #region 插入
                    // If the reference branch has no setting, nothing is copied and the
                    // transaction still commits, returning true.
                    var newSet = Repository.t_bd_appointment_set.FirstOrDefault(e => e.branch_no == refBranchNo);
                    if (newSet != null)
                    {
                        var newTimes = Repository.t_bd_appointment_time.Where(e => e.flow_id == newSet.flow_id).ToList();
                        var timenos = newTimes.Select(e => e.time_no).ToList();
                        var newWeeks = Repository.t_bd_appointment_week.Where(e => timenos.Contains(e.time_no)).ToList();
                        var newservices = Repository.t_bd_appointment_service.Where(e => e.flow_id == newSet.flow_id).ToList();
                        // timejoin is filled in newTimes order, so timejoin[i] belongs to
                        // newTimes[i] in the loop below.
                        var timejoin = new List<Time>();
                        newTimes.ForEach(x =>
                        {
                            // First throws when a time slot has no week row; the catch then rolls
                            // back and reports the message in err.
                            var week = newWeeks.First(e => e.time_no == x.time_no);
                            timejoin.Add(new Time
                            {
                                time_no = x.time_no,
                                week_no = week.week_no,
                                week_val = week.week_val,
                                begin_time = x.begin_time,
                                end_time = x.end_time
                            });
                        });
                        // The same loaded setting and time objects are reused for every target
                        // branch: branch_no or flow_id is overwritten, the object is added and
                        // saved, and the flow_id read back after the save links that branch's
                        // copies.
                        branches.ForEach(e =>
                        {
                            newSet.branch_no = e.branch_no;
                            Repository.Add<t_bd_appointment_set>(newSet);
                            Repository.SaveChanges();
                            var flowId = newSet.flow_id;
                            for (var i = 0; i < newTimes.Count; i++)
                            {
                                newTimes[i].flow_id = flowId;
                                Repository.Add<t_bd_appointment_time>(newTimes[i]);
                                Repository.SaveChanges();
                                // timejoin[i] holds the weekday joined to slot i by its reference
                                // time_no; the copy gets a new week row (time_no is part of the
                                // key of the loaded rows, so they cannot be re-pointed).
                                Repository.Add<t_bd_appointment_week>(new t_bd_appointment_week { time_no = newTimes[i].time_no, week_no = timejoin[i].week_no, week_val = timejoin[i].week_val });
                                Repository.SaveChanges();
                            }
                            // New service rows too: flow_id is part of the key of the loaded rows.
                            Repository.Add<t_bd_appointment_service>(newservices.Select(ep => new t_bd_appointment_service { flow_id = flowId, service_id = ep.service_id, branch_no = ep.branch_no, flow_no = ep.flow_no }).ToList());
                            Repository.SaveChanges();
                        });
                    }
                    #endregion
                    // All branches share one transaction, so a single failing copy undoes every
                    // copy already made.
                    scope.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    scope.Rollback();
                    err = ex.Message;
                    return false;
                }
            }
        }
    }
}
