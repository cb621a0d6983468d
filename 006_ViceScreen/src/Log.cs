namespace ViceScreen;

/// <summary>
/// 诊断日志：按天追加到程序目录下 Log\yyyyMMdd.log
/// </summary>
public static class Log
{
    private static readonly object locker = new();

    /// <summary>
    /// 写一条带时间的日志，写失败时忽略
    /// </summary>
    public static void WriteLog(string message)
    {
        try
        {
            lock (locker)
            {
                var dir = Path.Combine(new FileInfo(typeof(Program).Assembly.Location).DirectoryName, "Log");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }
        catch
        {
            //ignore
        }
    }
}
