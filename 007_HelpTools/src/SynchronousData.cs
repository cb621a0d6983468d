namespace HelpTools
{
    /// <summary>
    /// 数据同步（文件恢复时创建，不带成员）
    /// </summary>
    public class SynchronousData
    {
    }
}
