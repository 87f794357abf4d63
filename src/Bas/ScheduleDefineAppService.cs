/*
 * Hooks for schedule class saving and deletion: the save check passes everything, a class being
 * deleted gets class_del set to "1", and its child time rows are removed through the repository.
 */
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
            // Performs no check and leaves err unchanged.
            return true;
        }


        /// <summary>
        /// 删除前将班次标记为已删除
        /// </summary>
        private static Action<t_bd_base_classes> BeforeDeleteCheck = (e) =>
        {
            // Only the in-memory entity changes; saving it is left to whoever invokes the hook.
            e.class_del = "1";
            return;
        };


        /// <summary>
        /// 删除子表信息
        /// </summary>
        private void AfterDeleteChild(t_bd_class_time e)
        {
            Repository.Remove<t_bd_class_time>(e);
        }
    }
}
