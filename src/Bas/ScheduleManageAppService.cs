/*
 * Reads and writes technicians' work schedules through raw SQL and the repository. Two loaders
 * return each active technician of a branch, with either a default class per weekday or the
 * classes of one week keyed by GetWeekOfYear. Single and batch saves turn DTOs into entities with
 * CreateEntity. They update when flow_id is positive and insert otherwise. CopyLastWeekSchedule
 * replaces one week's rows with the previous week's, shifted by seven days.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class ScheduleManageAppService : BaseAppService
    {
        /// <summary>
        /// 加载技师默认排班
        /// </summary>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public List<TechnicianDefaultClassDTO> LoadTechnicianDefaultSchedule(string branchNo, ref string err)
        {
            List<TechnicianDefaultClassDTO> results = new List<TechnicianDefaultClassDTO>();

            // The left join keeps technicians with no default schedule, giving null day ids and
            // names; each day's class name comes from its own TOP 1 subquery on that day's class
            // id.
            StringBuilder sbr = new StringBuilder();
            sbr.Append(" SELECT tc.flow_id,tc.we_mon,tc.we_tues,tc.we_wed,tc.we_thur,tc.we_fri,tc.we_sat,tc.we_sun,tc.time_stamp,");
            sbr.Append(" info.technician_no,info.technician_name,");
            sbr.Append(" we_mon_name = (SELECT TOP 1 ISNULL(class_name,'') FROM dbo.t_bd_base_classes WHERE flow_id=tc.we_mon),");
            sbr.Append(" we_tues_name = (SELECT TOP 1 ISNULL(class_name,'') FROM dbo.t_bd_base_classes WHERE flow_id=tc.we_tues),");
            sbr.Append(" we_wed_name = (SELECT TOP 1 ISNULL(class_name,'') FROM dbo.t_bd_base_classes WHERE flow_id=tc.we_wed),");
            sbr.Append(" we_thur_name = (SELECT TOP 1 ISNULL(class_name,'') FROM dbo.t_bd_base_classes WHERE flow_id=tc.we_thur),");
            sbr.Append(" we_fri_name = (SELECT TOP 1 ISNULL(class_name,'') FROM dbo.t_bd_base_classes WHERE flow_id=tc.we_fri),");
            sbr.Append(" we_sat_name = (SELECT TOP 1 ISNULL(class_name,'') FROM dbo.t_bd_base_classes WHERE flow_id=tc.we_sat),");
            sbr.Append(" we_sun_name = (SELECT TOP 1 ISNULL(class_name,'') FROM dbo.t_bd_base_classes WHERE flow_id=tc.we_sun)");
            sbr.Append(" FROM dbo.t_bd_technician_info info");
            sbr.Append(" left join dbo.t_bd_technician_classes tc on tc.technician_no = info.technician_no");
            sbr.Append(" WHERE info.job='1' ");
            // Technicians with branch_no 'ALL' appear for every branch.
            sbr.Append(" AND (info.branch_no=@branch_no or info.branch_no='ALL') ");

            // The declared VarChar size of 8 means longer branch numbers are cut to 8 characters
            // when sent.
            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter("@branch_no",System.Data.SqlDbType.VarChar,8)
            };

            paras[0].Value = branchNo;

            // On failure err gets the message and the still-empty list is returned, so callers
            // must check err to tell an error from no data.
            try
            {
                var tctrs = Repository.Database.SqlQuery<TechnicianDefaultClassDTO>(sbr.ToString(), paras).ToList();

                if (tctrs.Any())
                {
                    results.AddRange(tctrs);
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return results;
            }

            return results;
        }

        /// <summary>
        /// 获得当前年周
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private static string GetWeekOfYear(DateTime dt)
        {
            // Weeks start on Monday and week 1 is the one holding January 1, so late December can
            // fall in week 53. The year is the date's own year, so one Monday-to-Sunday week that
            // spans New Year gets two keys.
            System.Globalization.GregorianCalendar gc = new System.Globalization.GregorianCalendar();
            string weekOfYear = gc.GetWeekOfYear(dt, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Monday).ToString();
            int year = dt.Year;
            // Example: week 7 of year Y gives Y followed by "07", a six-character key that fits
            // the VarChar(6) week parameters.
            return year + weekOfYear.PadLeft(2, '0');
        }

        /// <summary>
        /// 加载技师排班
        /// </summary>
        /// <param name="branchNo"></param>
        /// <param name="cla_date"></param>
        /// <returns></returns>
        public List<ScheduleManageDTO> LoadTechnicianClass(string branchNo, DateTime cla_date, ref string err)
        {
            List<ScheduleManageDTO> results = new List<ScheduleManageDTO>();

            StringBuilder sbr = new StringBuilder();
            sbr.Append(" SELECT info.technician_no,info.technician_name,");
            sbr.Append(" tc.flow_id,tc.cla_date,tc.class_id,tc.cla_week,tc.time_stamp,class_name=ISNULL(clas.class_name,'')");
            sbr.Append(" FROM (SELECT * FROM dbo.t_bd_technician_info WHERE job='1') info");
            // The week is matched in the join, so technicians with no entry for that week still
            // appear with null flow_id, date and class, and class_name becomes an empty string.
            sbr.Append(" LEFT JOIN dbo.t_bd_technician_cla tc ON info.technician_no=tc.technician_no AND tc.cla_week=@cla_week");
            sbr.Append(" LEFT join dbo.t_bd_base_classes clas ON tc.class_id=clas.flow_id");
            sbr.Append(" WHERE ");
            sbr.Append(" (info.branch_no =@branch_no or info.branch_no='ALL') ");
            // Keeps rows for the requested week plus technicians without any matched entry.
            sbr.Append(" AND (tc.cla_week =@cla_week or tc.cla_week is null) ");

            SqlParameter[] paras = new SqlParameter[]
            {
                new SqlParameter("@branch_no",System.Data.SqlDbType.VarChar,8),
                new SqlParameter("@cla_week",System.Data.SqlDbType.VarChar,6)
            };

            paras[0].Value = branchNo;
            // Any day that maps to the same week key returns the same rows.
            paras[1].Value = GetWeekOfYear(cla_date);

            try
            {
                var tctrs = Repository.Database.SqlQuery<ScheduleManageDTO>(sbr.ToString(), paras).ToList();
                if (tctrs.Any())
                {
                    results.AddRange(tctrs);
                }
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return results;
            }

            return results;
        }

        /// <summary>
        /// 创建排班记录实体
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        private t_bd_technician_cla CreateEntity(ScheduleManageDTO dto)
        {
            // A null flow_id becomes 0, which the save methods treat as a new row. cla_week is
            // recomputed from cla_date, or from the current time when the date is null, and the
            // DTO's own cla_week is ignored.
            t_bd_technician_cla tc = new t_bd_technician_cla
            {
                flow_id = dto.flow_id ?? 0,
                technician_no = dto.technician_no,
                class_id = dto.class_id,
                cla_date = dto.cla_date,
                cla_week = GetWeekOfYear(dto.cla_date ?? DateTime.Now),
                time_stamp = dto.time_stamp,
            };
            return tc;
        }

        /// <summary>
        /// 保存之后操作
        /// </summary>
        /// <param name="tc"></param>
        /// <param name="schedule"></param>
        private void AfterSave(t_bd_technician_cla tc, ref ScheduleManageDTO schedule)
        {
            // Writes the entity's values after SaveChanges back through the ref parameter, so the
            // caller's DTO carries whatever flow_id and time_stamp the save left on the entity.
            schedule.time_stamp = tc.time_stamp;
            schedule.flow_id = tc.flow_id;
            schedule.class_id = tc.class_id;
        }

        /// <summary>
        /// 保存技师上班信息
        /// </summary>
        /// <param name="schedule"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool SaveScheduleManage(ref ScheduleManageDTO schedule, ref string err)
        {
            t_bd_technician_cla tct = null;
            try
            {
                tct = CreateEntity(schedule);
                // A positive flow_id means an existing row to update; 0 means insert.
                if (tct.flow_id > 0)
                {
                    Repository.Update(tct);
                }
                else
                {
                    Repository.Add(tct);
                }
                Repository.SaveChanges();
                // Runs only after a successful SaveChanges; on an exception the DTO keeps its
                // earlier values and err holds the message.
                AfterSave(tct, ref schedule);
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
        /// <summary>
        ///  拷贝上周的排班
        /// </summary>
        /// <param name="branch_no"></param>
        /// <param name="lastWeek"></param>
        /// <param name="thisWeek"></param>
        /// <returns></returns>
        public bool CopyLastWeekSchedule(string branch_no, string lastWeek, string thisWeek)
        {
            SqlParameter[] paras = new SqlParameter[]
            {
                 new SqlParameter("@branch_no",System.Data.SqlDbType.VarChar,8) { Value = branch_no },
                 new SqlParameter("@lastWeek",System.Data.SqlDbType.VarChar,6) { Value = lastWeek },
                 new SqlParameter("@thisWeek",System.Data.SqlDbType.VarChar,6) { Value = thisWeek },
            };

            // Two statements in one command. The first deletes this week's entries for the
            // branch's technicians and the 'ALL' technicians. The second copies last week's
            // entries for the same set, with cla_date moved forward 7 days and cla_week set to
            // thisWeek. Week strings are expected in GetWeekOfYear's six-character form.
            string sql = @"delete from [t_bd_technician_cla] where cla_week = @thisWeek and [technician_no] in (select [technician_no] from t_bd_technician_info where branch_no = @branch_no or branch_no = 'ALL');INSERT INTO [dbo].[t_bd_technician_cla]([technician_no],[cla_date],[class_id],[cla_week])select c.[technician_no],dateadd(dd,7,c.[cla_date]),c.[class_id],@thisWeek from [t_bd_technician_cla] c left join t_bd_technician_info i on i.[technician_no] = c.[technician_no] where cla_week = @lastWeek and (i.branch_no = @branch_no or i.branch_no = 'ALL')";

            // With no try/catch here, database errors propagate to the caller; otherwise the
            // result is always true.
            Repository.Database.ExecuteSqlCommand(sql, paras);
            return true;
        }
        /// <summary>
        /// 批量保存技师上班信息
        /// 处理一周的数据
        /// </summary>
        /// <param name="schedules"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool SaveScheduleManageByWeek(List<ScheduleManageDTO> schedules, ref string err)
        {
            try
            {
                List<t_bd_technician_cla> entities = new List<t_bd_technician_cla>();
                schedules.ForEach(x =>
                {
                    entities.Add(CreateEntity(x));
                });

                entities.ForEach(entity =>
                {
                    if (entity.flow_id > 0)
                    {
                        Repository.Update(entity);
                    }
                    else
                    {
                        Repository.Add(entity);
                    }
                });

                // One SaveChanges call covers every queued add and update, and an empty list saves
                // nothing and still returns true. Unlike SaveScheduleManage, new ids and time
                // stamps are not copied back to the DTOs.
                Repository.SaveChanges();
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
    }
}
