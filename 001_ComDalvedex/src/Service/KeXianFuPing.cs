using System;
using System.Threading;
using Com.Dalvedex.Common;
using Com.Dalvedex.Service.NamePipe;

namespace Com.Dalvedex.Service
{
    /// <summary>
    /// 客显复屏：写复屏程序（FastExt.exe）读取的菜品/结算文件，并通过命名管道 ViceScreen 显示复屏
    /// </summary>
    public static class KeXianFuPing
    {
        private static bool IsUse
        {
            get { return !"0".Equals(Settings.GetLocalSetting<string>("useFPKeXian", "0")); }
        }

        /// <summary>
        /// 显示账单菜品及结算
        /// </summary>
        public static void ShowKXFPDish(string orderId)
        {
            if (!IsUse)
            {
                return;
            }
            Write(orderId);
            ThreadPool.QueueUserWorkItem(o =>
            {
                var result = (NamePipeClient.GetInstance(E_NAME_PIPE_TYPE.ViceScreen) as ViceScreen).Show<string>();
                if (!result.CompleteSuccess)
                {
                    Log.WriteLog("KeXianFuPing ShowKXFPDish():" + result.Message);
                }
            });
        }

        /// <summary>
        /// 清空复屏菜品及结算
        /// </summary>
        public static void Clear()
        {
            if (IsUse)
            {
                Write("");
            }
        }

        private static void Write(string orderId)
        {
            try
            {
                JavaScriptInterop.Instance.writeKXDishFile(orderId);
                JavaScriptInterop.Instance.writeKXJieSuanFile(orderId);
            }
            catch (Exception ex)
            {
                Log.WriteLog("KeXianFuPing Write():" + ex.Message);
            }
        }
    }
}
