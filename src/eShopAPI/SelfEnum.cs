/*
 * Small enums for log storage, upload file kinds, request method and date granularity. Their
 * values are explicit, so stored or sent numbers stay the same if members are reordered.
 */
using System.Web;




namespace EVMETOR.ESHOP5.Application.eShopAPI
{
    /// <summary>
    /// 开发日志类型
    /// </summary>
    public enum DevLogType : byte
    {
        TxtFile = 0,
        Database = 1
    }

    /// <summary>
    /// 上传文件类型
    /// </summary>
    public enum UploadsFileType : byte
    {
        OperatorHeadPortrait = 0, //操作员头像
        DevLog = 1
    }

    /// <summary>
    /// 网络请求方式
    /// </summary>
    public enum ERequestMode
    {
         Get = 0,
         Post = 1
    }

    /// <summary>
    /// Ordered from finest to coarsest period, Day 0 through Year 4.
    /// </summary>
    public enum DatetimeType : byte
    {
        Day = 0,
        Week = 1,
        Month = 2,
        Quarter = 3,
        Year = 4
    }
}
