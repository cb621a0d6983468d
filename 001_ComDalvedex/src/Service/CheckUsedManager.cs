using System;
using System.Runtime.InteropServices;
using System.Timers;
using Com.Dalvedex.Common;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 快餐模式自动注销：无人操作超过设定分钟数（系统参数 AutoLogoutMinutes，默认5）时触发事件
    /// </summary>
    public class CheckUsedManager
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        private static CheckUsedManager _instance;
        private static readonly object lockObject = new object();

        private readonly Timer timer = new Timer(1000);
        private event EventHandler TimeToFinishedEvent;
        private DateTime lastActiveTime = DateTime.Now;
        private uint lastInputTick;

        public static CheckUsedManager GetInstance()
        {
            lock (lockObject)
            {
                if (_instance == null)
                {
                    _instance = new CheckUsedManager();
                }
                return _instance;
            }
        }

        private CheckUsedManager()
        {
            timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// 设置超时事件（替换之前设置的事件）
        /// </summary>
        public void SetEvent(EventHandler handler)
        {
            TimeToFinishedEvent = handler;
        }

        public void Start()
        {
            lastActiveTime = DateTime.Now;
            lastInputTick = GetLastInputTick();
            timer.Start();
        }

        public void Stop()
        {
            timer.Stop();
        }

        private static uint GetLastInputTick()
        {
            LASTINPUTINFO info = new LASTINPUTINFO();
            info.cbSize = (uint)Marshal.SizeOf(info);
            try
            {
                return GetLastInputInfo(ref info) ? info.dwTime : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            uint tick = GetLastInputTick();
            if (tick != lastInputTick)
            {
                lastInputTick = tick;
                lastActiveTime = DateTime.Now;
                return;
            }
            int minutes;
            if (!int.TryParse(Settings.GetSystemConfig("AutoLogoutMinutes", "5"), out minutes) || minutes <= 0)
            {
                minutes = 5;
            }
            if ((DateTime.Now - lastActiveTime).TotalMinutes >= minutes)
            {
                Stop();
                TimeToFinishedEvent?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
