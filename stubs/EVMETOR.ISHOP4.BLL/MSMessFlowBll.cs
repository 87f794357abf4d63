// Stand-in for the maker's older business-logic library: MSMessFlowBll, whose error texts for the
// SMS gateways' answers this program reads (an empty text means the message was sent).
namespace EVMETOR.ISHOP4.BLL
{
    public class MSMessFlowBll
    {
        /// <summary>
        /// For a numeric answer: 吉信通 and 快易通 answer 0 ("000") when sent, 三三得玖 "OK:" (read as 200).
        /// </summary>
        public string getErrMsg(int result, string supplier)
        {
            if (supplier == "三三得玖")
                return result == 200 ? string.Empty : "短信发送失败";
            switch (result)
            {
                case 0: return string.Empty;
                case -1: return "当前账号余额不足";
                case -2: return "当前用户ID错误";
                case -3: return "当前密码错误";
                case -4: return "参数不够或参数内容的类型错误";
                case -5: return "手机号码格式不对";
                case -6: return "短信内容编码不对";
                case -7: return "短信内容含有敏感字符";
                case -8: return "无接收数据";
                case -9: return "系统维护中..";
                case -10: return "手机号码数量超长（100个/次 超100个请自行做循环）";
                case -11: return "短信内容超长（70个字符）";
                case -12: return "其它错误";
                case -110: return "IP被限制";
                default: return "可能是网络问题";
            }
        }

        /// <summary>
        /// For a text answer (久宁短信): the message id when sent, a negative code when not.
        /// </summary>
        public string getErrMsg(string result, string supplier)
        {
            result = (result ?? string.Empty).Trim();
            if (result.Length > 0 && !result.StartsWith("-"))
                return string.Empty;
            switch (result)
            {
                case "-2": return "帐号/密码不正确";
                case "-4": return "余额不足支持本次发送";
                case "-5": return "数据格式错误";
                case "-6": return "参数有误";
                case "-7": return "权限受限";
                case "-8": return "流量控制错误";
                case "-9": return "扩展码权限错误";
                case "-10": return "内容长度长";
                case "-11": return "内部数据库错误";
                case "-12": return "序列号状态错误";
                case "-14": return "服务器写文件失败";
                case "-17": return "没有权限";
                case "-19": return "禁止同时使用多个接口地址";
                case "-20": return "相同手机号，相同内容重复提交";
                case "-22": return "Ip鉴权失败";
                case "-23": return "缓存无此序列号信息";
                case "-601": return "序列号为空，参数错误";
                case "-602": return "序列号格式错误，参数错误";
                case "-603": return "密码为空，参数错误";
                case "-604": return "手机号码为空，参数错误";
                case "-605": return "内容为空，参数错误";
                case "-606": return "ext长度大于9，参数错误";
                case "-607": return "参数错误 扩展码非数字";
                case "-608": return "参数错误 定时时间非日期格式";
                case "-609": return "rrid长度大于18,参数错误";
                case "-610": return "参数错误 rrid非数字";
                case "-611": return "参数错误 内容编码不符合规范";
                default: return "可能是网络问题";
            }
        }
    }
}
