/*
 * Schedules web order polling and a periodic flush with two System.Timers timers owned by the
 * shared Instance. The WeiXin timer calls WebOrderHandler on each tick. A SignalRClient heartbeat
 * event lengthens its interval while the connection is down and restores it on reconnect, and a
 * connect event from the message listener triggers one immediate query. A flag guarded by
 * lockTimer stops ticks and immediate calls from running queries at the same time. The flush timer
 * calls AsynchronousOP every ten seconds.
 */
using Com.Dalvedex.Business;
using Com.Dalvedex.Common;
using System.Threading;
using System.Timers;

namespace Com.Dalvedex.Service
{
    public class TimerEvent
    {
        public static readonly TimerEvent Instance = new TimerEvent();
        protected System.Timers.Timer timerWeiXin;
        protected System.Timers.Timer timerFlush;
        protected bool isQueryWeiXin;
        //锁
        protected object lockTimer = new object();
        /// <summary>
        /// The timers are created stopped, so nothing ticks until the Start methods are called.
        /// </summary>
        public TimerEvent()
        {
            this.timerWeiXin =
                new System.Timers.Timer { Interval = Settings.WxQueryInterval };
            this.timerWeiXin.Elapsed += new ElapsedEventHandler(TimerWeiXin_Elapsed);

            this.timerFlush =
                new System.Timers.Timer { Interval = 10 * 1000 };
            this.timerFlush.Elapsed += new ElapsedEventHandler(TimerFlush_Elapsed);

            //网络状态发生改变时触发，用于调整网络订单轮询间隔
            SignalRClient.BeatHeartStatusChangedEvent += new SignalRClient.BeatHeartStatusEventHandler(SignalRClient_BeatHeartStatusChangedEvent);

            BaseMessageListener.ConnectChangedEvent += BaseMessageListener_ConnectChangedEvent;
        }

        private void BaseMessageListener_ConnectChangedEvent(E_MESSAGE_CONNECT_STATE status)
        {
            if (status == E_MESSAGE_CONNECT_STATE.Connected)
            {
                Log.WriteLog("消息侦听连接成功，开始自动获取订单");

                //立即查询一次
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    TimerWeiXin_Elapsed(null, null);
                });
            }
        }

        private void SignalRClient_BeatHeartStatusChangedEvent(object sender, bool isReconnected, System.DateTime lastTime)
        {
            // With the setting absent or "0", the interval is left unchanged.
            if (Settings.GetSystemConfig("IsYouHuaWebOrderQuery", "0") == "0")
            {
                return;
            }
            if (isReconnected == false)//断开
            {
                int minute = 1;
                // A failed parse writes 0, which the check below raises to 1 minute. For example,
                // "3" gives 3 * 60 * 1000 = 180000 ms.
                int.TryParse(Settings.GetSystemConfig("WebOrderQueryAbnormalInterval", "1"), out minute);
                if (minute < 1)
                {
                    minute = 1;
                }
                var interval = minute * 60 * 1000;
                // Compares before assigning so the log line appears only on an actual change.
                if (this.timerWeiXin.Interval != interval)
                {
                    this.timerWeiXin.Interval = interval;
                    Log.WriteLog("网络订单轮询间隔切换为" + minute+"分钟");
                }
            }
            else
            {
                if (this.timerWeiXin.Interval != Settings.WxQueryInterval)
                {
                    this.timerWeiXin.Interval = Settings.WxQueryInterval;
                    Log.WriteLog("网络订单轮询间隔恢复为5分钟");
                }
            }
        }

        public void StartWeiXinTimer()
        {
            // Runs one query right away when the timer is stopped, so the first result does not
            // wait a full interval. This query runs on the caller's thread.
            if (!this.timerWeiXin.Enabled)
            {
                TimerWeiXin_Elapsed(null, null);
            }

            this.timerWeiXin.Start();
        }
        public void StopWeiXinTimer()
        {
            this.timerWeiXin.Stop();
        }
        private void TimerWeiXin_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Only the check-and-set is locked. An overlapping tick or immediate call returns at
            // once rather than queuing behind the running query.
            lock (lockTimer)
            {
                if (this.isQueryWeiXin == true)
                    return;
                this.isQueryWeiXin = true;
            }

            try
            {
                var timer = sender as System.Timers.Timer;
                // Only a timer tick, never a direct call with a null sender, puts the interval
                // back to WxQueryInterval. A lengthened interval set by the heartbeat handler
                // therefore lasts until the next tick.
                if (!object.Equals(null, timer) && timer.Interval != Settings.WxQueryInterval)
                {
                    timer.Interval = Settings.WxQueryInterval;
                }

                // Passes true for direct calls with no sender and false for timer ticks.
                WebOrderHandler.HandleWeiXinByTimer(object.Equals(null, sender) ? true : false);
            }
            finally
            {
                // Cleared in finally so a failed query does not block later ones.
                this.isQueryWeiXin = false;
            }
        }

        public void StartFlushTimer()
        {
            this.timerFlush.Start();
        }
        public void StopFlushTimer()
        {
            this.timerFlush.Stop();
        }
        private void TimerFlush_Elapsed(object sender, ElapsedEventArgs e)
        {
            AsynchronousOP.getInstance.operate();
        }

    }
}
