// Stands in for the Windows Media Player COM interop (WMPLib, not available here): a plain player that keeps the URL and settings it is given and makes no sound.
using System.Collections.Generic;

namespace WMPLib
{
    /// <summary>
    /// 播放器：设置 URL 即开始播放，close() 释放当前媒体。
    /// </summary>
    public interface WindowsMediaPlayer
    {
        WMPSettings settings { get; }
        string URL { get; set; }
        void close();
    }

    /// <summary>
    /// 播放设置：播放模式（如 "loop"）和播放次数
    /// </summary>
    public class WMPSettings
    {
        private readonly Dictionary<string, bool> modes = new Dictionary<string, bool>();

        public int playCount { get; set; } = 1;

        public void setMode(string bstrMode, bool varfMode)
        {
            modes[bstrMode] = varfMode;
        }
    }

    /// <summary>
    /// 本环境没有 Windows Media Player：只记下所设的 URL 和设置，不出声。
    /// </summary>
    public class WindowsMediaPlayerClass : WindowsMediaPlayer
    {
        private readonly WMPSettings playerSettings = new WMPSettings();

        public WMPSettings settings
        {
            get { return playerSettings; }
        }

        public string URL { get; set; } = "";

        public void close()
        {
            URL = "";
        }
    }
}
