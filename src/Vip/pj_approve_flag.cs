namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>Values of approve_flag of an evaluation plan (t_vip_pj_plan_master): not yet in force, in force, stopped.</summary>
    public static class pj_approve_flag
    {
        public const string UnValid = "0";
        public const string Valid = "1";
        public const string Stopped = "2";
    }
}
