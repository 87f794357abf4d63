namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 供应商交款梯度设置（t_rm_tdm_master / t_rm_tdm_detail）。现金交款单只按它的类型返回列表，不读写其中的列。
    /// </summary>
    public class TdmSetDTO
    {
    }
}
