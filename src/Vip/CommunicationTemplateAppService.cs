/*
 * Serves communication template records through the shared base-info service, sorting lists by
 * model_no by default and, before export, replacing the coded talk_type and status values of each
 * row with display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Web;
using System.Security.AccessControl;
namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 类名：CommunicationTemplateAppService
    /// 描述：沟通模板档案应用服务
    /// </summary>
    public partial class CommunicationTemplateAppService : BaseInfoAppService<CommunicationTemplateListDTO, CommunicationTemplateDTO, t_vip_gt_model>
    {
        #region 构造方法
        public CommunicationTemplateAppService()
        {

        }
        #endregion
        #region protected virtual方法
        /// <summary>
        /// 创建默认排序表达式
        /// 默认为按模板编码排序
        /// </summary>
        /// <returns></returns>
        protected override Expression<Func<CommunicationTemplateListDTO, object>> CreateDefaultOrderByExpression()
        {
            Expression<Func<CommunicationTemplateListDTO, object>> func = (t => t.model_no);
            return func;
        }
        #endregion
        #region 导出
        /// <summary>
        /// Rewrites each item in place rather than building new rows, so after the call the list
        /// holds display text and the original codes are gone; an empty list is left as it is.
        /// </summary>
        protected virtual void HandleExportDatas(List<CommunicationTemplateListDTO> lst)
        {
            foreach (var item in lst)
            {
                // Codes "0" through "4" each map to one channel label; any other code, null
                // included, becomes an empty string, so "7" exports as blank.
                if (item.talk_type == "0")
                    item.talk_type = "电话";
                else if (item.talk_type == "1")
                    item.talk_type = "短信";
                else if (item.talk_type == "2")
                    item.talk_type = "微信";
                else if (item.talk_type == "3")
                    item.talk_type = "QQ";
                else if (item.talk_type == "4")
                    item.talk_type = "邮件";
                else
                    item.talk_type = "";


                // Only "1" reads as stopped; every other value, including null or "0", is shown as
                // the normal status.
                if (item.status == "1")
                    item.status = "停用";
                else 
                    item.status = "正常";
            }
        }
        #endregion
    }
}
