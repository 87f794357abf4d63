using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class ScheduleDefineAppService : BaseAppService
    {
        /// <summary>
        /// 保存前调用
        /// </summary>
        /// <param name="serviceinfo"></param>
        /// <param name="times"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool BeforeNewSave(t_bd_base_classes serviceinfo, List<t_bd_class_time> times, ref string err)
        {
            return true;
        }

        /// <summary>
        /// 修改前调用
        /// </summary>
        /// <param name="cla"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool BeforeUpdateSave(t_bd_base_classes cla, ref string err)
        {
            // Reads the branch stored before the edit, so it can be compared with the new branch
            // in cla.
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@flow_id", SqlDbType.Decimal) { Value = cla.flow_id, Precision = 16, Scale = 0 };
            var classinfo = Repository.Database.SqlQuery<ScheduleDefineDTO>("select branch_no from t_bd_base_classes where flow_id = @flow_id", parameters).ToList();
            //修改分店信息
            if (classinfo != null && classinfo.Count > 0 && classinfo[0].branch_no != cla.branch_no)
            {
                // This uses the old branch: the change is blocked only while a technician of that
                // branch is scheduled on this shift today or later.
                SqlParameter[] parameter = new SqlParameter[3];
                parameter[0] = new SqlParameter("branch_no", SqlDbType.VarChar, 8) { Value = classinfo[0].branch_no };
                parameter[1] = new SqlParameter("class_id", SqlDbType.Decimal, 16) { Value = cla.flow_id };
                parameter[2] = new SqlParameter("cla_date", SqlDbType.DateTime) { Value = DateTime.Now.Date };
                string sqlstr = "select top(1) b.branch_no from  t_bd_technician_cla a left join t_bd_technician_info b on a.technician_no = b.technician_no where b.branch_no = @branch_no and a.class_id = @class_id and cla_date >= @cla_date";
                var list = Repository.Database.SqlQuery<ScheduleDefineDTO>(sqlstr, parameter).ToList();
                if (list != null && list.Count > 0)
                {
                    err = "该班次已用于排班管理，请先对技师排班进行调整后再进行修改操作！";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 删除前将班次标记为已删除
        /// </summary>
        private static Action<t_bd_base_classes> BeforeDeleteCheck = (e) =>
        {
            // The shift is flagged with class_del "1" instead of being removed, so older schedule
            // rows that point at it still find it.
            e.class_del = "1";
            return;
        };

        /// <summary>
        /// 技师排班设置
        /// </summary>
        /// <param name="tc"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public bool ScheduleSetting(t_bd_technician_classes tc, ref string err)
        {
            try
            {
                if (BeforeScheduleSetting(tc, ref err) == false) return false;
                // Add followed by setting Modified turns the save into an UPDATE when flow_id
                // already exists. A flow_id of 0 or less is inserted as a new row.
                Repository.t_bd_technician_classes.Add(tc);
                if (tc.flow_id > 0)
                {
                    //设置修改状态
                    Repository.Entry(tc).State = System.Data.Entity.EntityState.Modified;
                }
                Repository.SaveChanges();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a failed check, comes back as false with the message in
                // err; nothing is thrown to the caller.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 删除子表信息
        /// </summary>
        private void AfterDeleteChild(t_bd_class_time e)
        {
            Repository.Remove<t_bd_class_time>(e);
        }
    }
}
