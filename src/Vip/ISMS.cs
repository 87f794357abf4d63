using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Both Send overloads return only a success flag. Only the SMSInfo overload also gives back a
    /// message.
    /// </summary>
    public interface ISMS
    {
        /// <summary>
        /// 发送sms并且返回响应数据至config/sms/response
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        bool Send(SMSInfo info, out string msg);

        /// <summary>
        /// 发送，不把返回数据写入config/sms下，直接返回msg
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        bool Send(string url);

    }
}
