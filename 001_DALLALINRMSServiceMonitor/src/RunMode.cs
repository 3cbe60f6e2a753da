namespace DALLALIN.RMS.ServiceMonitor
{
    /// <summary>
    /// 监控方式：服务/exe（RunMode.dt 保存其整数值）
    /// </summary>
    public enum RunMode
    {
        Service = 0,
        Exe = 1
    }
}
