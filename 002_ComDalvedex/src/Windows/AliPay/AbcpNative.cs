// ADD-20210809:支付宝ABCE初始化
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace Com.Dalvedex.Windows.AliPay
{
    /// <summary>
    /// ABCP API实现
    /// 由于C#未实现多重继承的机制，并且ABCP底层API使用C语言实现，
    /// 因此不能直接通过调用的方式来使用ABCP的接口和常量。采用直
    /// 接访问DLL动态链接库的方式，使用核心与应用程序制作。
    /// </summary>
    public class AbcpNative
    {
        // 回调函数定义
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        // 回调函数定义
        public delegate void CallbackAbcpResponse(int seedId, int code,
            [MarshalAs(UnmanagedType.LPStr)] string subCode, [MarshalAs(UnmanagedType.LPStr)] string subMsg,
            [MarshalAs(UnmanagedType.LPStr)] string result);

        /// <summary>
        /// Callback shape for ZimIdInitTest, which hands back only a string. The marshaler turns
        /// each C# delegate into a native function pointer. Callers must keep a reference to these
        /// delegate instances for as long as the native library may call them, or the garbage
        /// collector can reclaim them.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        // 回调函数定义-(返回字符)
        public delegate void CallbackAbcpString(int seedId,
            [MarshalAs(UnmanagedType.LPStr)] string result);

        /// <summary>
        /// Handle of the loaded API library. It stays IntPtr.Zero until InitAPIDylib loads the
        /// file. Every call method checks it first and, when it is zero, reports a load failure
        /// through its callback instead of calling native code.
        /// </summary>
        private IntPtr mDylibAPI = IntPtr.Zero;

        /// <summary>
        /// Path given to the last InitAPIDylib call, kept only for error messages.
        /// </summary>
        private string mDylibFile = "";

        /// <summary>
        /// Win32 loader functions. Strings are marshalled as ANSI, so library paths and export
        /// names must be representable in the system code page.
        /// </summary>
        [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, SetLastError = true)]
        private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)]string lpLibFileName);

        /// <summary>
        /// Returns IntPtr.Zero when the library has no export of the given name. The call methods
        /// look the export up again on every call rather than caching it.
        /// </summary>
        [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

        [DllImport("kernel32.dll", CallingConvention = CallingConvention.Winapi, SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// 设置客户端的语言
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void type_bp_api_set_isv_lan(int type);

        /// <summary>
        /// 初始化bpaas服务
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void type_abcp_init(int seendId,
            [MarshalAs(UnmanagedType.LPStr)] string appId,
            [MarshalAs(UnmanagedType.LPStr)] string appVersion,
            [MarshalAs(UnmanagedType.LPStr)] string json,
            CallbackAbcpResponse process,
            CallbackAbcpResponse finish);

        /// <summary>
        /// 获取appId对应的元信息
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void type_abcp_get_meta_info(int seendId,
            [MarshalAs(UnmanagedType.LPStr)] string appId,
            [MarshalAs(UnmanagedType.LPStr)] string json,
            CallbackAbcpResponse process,
            CallbackAbcpResponse finish);

        /// <summary>
        /// 开始服务
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void type_abcp_start_service(int seendId,
            [MarshalAs(UnmanagedType.LPStr)] string appId,
            [MarshalAs(UnmanagedType.LPStr)] string serviceCode,
            [MarshalAs(UnmanagedType.LPStr)] string json,
            CallbackAbcpResponse process,
            CallbackAbcpResponse finish);

        /// <summary>
        /// 结束服务
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void type_abcp_stop_service(int seendId,
            [MarshalAs(UnmanagedType.LPStr)] string appId,
            [MarshalAs(UnmanagedType.LPStr)] string serviceCode,
            [MarshalAs(UnmanagedType.LPStr)] string json,
            CallbackAbcpResponse process,
            CallbackAbcpResponse finish);

        /// <summary>
        /// 初始化人脸识别(测试使用的接口)
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void type_abcp_zimid_init_for_test(int seendId,
            [MarshalAs(UnmanagedType.LPStr)] string zimmetainfo,
            [MarshalAs(UnmanagedType.LPStr)] string smileType,
            [MarshalAs(UnmanagedType.LPStr)] string smileFlag,
            CallbackAbcpString callback);

        /// <summary>
        /// Generic entry point that takes the method name as a string. BPSubscribeEvent and
        /// BPUnsubscribeEvent both go through it, with "SubscribeEvent" and "UnsubscribeEvent".
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void type_abcp_call(int seendId,
            [MarshalAs(UnmanagedType.LPStr)] string appId,
            [MarshalAs(UnmanagedType.LPStr)] string callMethod,
            [MarshalAs(UnmanagedType.LPStr)] string json,
            CallbackAbcpResponse process,
            CallbackAbcpResponse finish);

        /// <summary>
        /// Picks the dependency folder from pointer size: 4 bytes gives the x86 folder and 8 bytes
        /// the x64 folder. Any other size gives an empty string, which Directory.Exists rejects, so
        /// InitAPIDylib stops early.
        /// </summary>
        private string PathFolderSysDepends()
        {
            string path = "";

            //windows(x86)平台
            if (IntPtr.Size == 4)
            {
                path = "C:/opt/sysOSLibs/x86/";
            }
            else if (IntPtr.Size == 8)
            {
                path = "C:/opt/sysOSLibs/x64/";
            }

            return path;
        }

        /// <summary>
        /// 加载指定的DLL动态链接库
        /// </summary>
        /// <param name="dylib">动态链接库全路径文件名</param>
        public void InitAPIDylib(string dylib)
        {
            // Recorded before any check, so failure messages from the call methods name the file
            // even when loading never happened.
            mDylibFile = dylib;
            string sysDepends = PathFolderSysDepends();
            // Remembered so the working directory can be put back after the dependency folder has
            // been made current.
            string curFolder = Directory.GetCurrentDirectory();

            //加载系统依赖库
            if (Directory.Exists(sysDepends))
            {
                // The dependency folder is the working directory while libraries load, so a
                // relative dylib path below is also resolved against this folder.
                Directory.SetCurrentDirectory(sysDepends);

                // Every .dll in the folder is loaded, in enumeration order, before the API
                // library. Failures are only written to the console, and the returned handles are
                // not kept.
                foreach (var libFile in Directory.EnumerateFiles(sysDepends))
                {
                    //扩展名为dll才处理
                    if (Path.GetExtension(libFile) != ".dll")
                    {
                        // The extension test is case-sensitive, so a file named FOO.DLL is also
                        // skipped here.
                        Console.WriteLine("### NOT dylib file! [{0}]", libFile);
                        continue;
                    }

                    if(LoadLibrary(libFile) == IntPtr.Zero)
                    {
                        Console.WriteLine("### LoadLibrary failed! [{0}]", libFile);
                    }
                }
            }
            else
            {
                // Without the dependency folder, nothing is loaded and the working directory is
                // left untouched. mDylibAPI keeps its earlier value, which is IntPtr.Zero on a
                // first call, so later calls report a load failure.
                return;
            }

            //加载ALIPAY_ABCP的DLL
            if(File.Exists(dylib))
            {
                // A failed LoadLibrary also leaves IntPtr.Zero here, which the call methods treat
                // the same as a missing file.
                mDylibAPI = LoadLibrary(dylib);
            }
            else
            {
                Console.WriteLine("### ERROR: NO API lib file to load! [{0}]", dylib);
            }

            // Reached on both branches above, so the caller's working directory is restored
            // whether or not the API library loaded.
            Directory.SetCurrentDirectory(curFolder);
        }

        /// <summary>
        /// 初始化bpaas服务。Same error contract as BPGetMetaInfo: failures arrive through finish
        /// with code 3 and "E69001".
        /// </summary>
        public void BPCallInit(int seendId, string appId, string appVersion,
            string json, CallbackAbcpResponse process, CallbackAbcpResponse finish)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                string msg = "[api]" + " load failed! libFile=" + mDylibFile;
                Console.WriteLine("[{0}:{1}] ", "BPCallInit()", msg);
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            // The export is resolved by name on each call. A missing export is reported with the
            // same code 3 and "E69001" as a failed load, so the two cases differ only in the
            // message text.
            IntPtr ptr = GetProcAddress(mDylibAPI, "abcp_init");
            if (ptr == IntPtr.Zero)
            {
                string msg = "[api]" + " abcp_init NOT exist! libFile=" + mDylibFile;
                Console.WriteLine("[{0}:{1}] ", "BPCallInit()", msg);
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            try
            {
                // The delegate type must match the native function's parameters and Cdecl
                // convention exactly, since the marshaler cannot check it against the export.
                type_abcp_init func = (type_abcp_init)Marshal.GetDelegateForFunctionPointer(ptr, typeof(type_abcp_init));
                // process and finish are handed straight to native code, which reports through
                // them. On the error paths of this method, finish is called instead,
                // synchronously, before the method returns.
                func(seendId, appId, appVersion, json, process, finish);
            }
            catch (SystemException err)
            {
                // Only errors derived from SystemException, thrown while wrapping or calling,
                // become a finish callback. The full exception text is sent as subMsg.
                string msg = "[api]" + " abcp_init run exception!" + err.ToString();
                Console.Out.WriteLine("[{0}:{1}] ", "func", msg);
                finish(seendId, 3, "E69001", msg, "");
            }
        }

        /// <summary>
        /// Follows the same three steps as BPCallInit for abcp_get_meta_info: check the library
        /// handle, resolve the export, call it. Every failure goes to finish with code 3, "E69001",
        /// the message as subMsg and an empty result.
        /// </summary>
        public void BPGetMetaInfo(int seendId, string appId,
            string json, CallbackAbcpResponse process, CallbackAbcpResponse finish)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                string msg = "[api]" + " load failed! libFile=" + mDylibFile;
                Console.WriteLine("[{0}:{1}] ", "BPGetMetaInfo()", msg);
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            IntPtr ptr = GetProcAddress(mDylibAPI, "abcp_get_meta_info");
            if(ptr == IntPtr.Zero)
            {
                string msg = "[api]" + " abcp_get_meta_info NOT exist! libFile=" + mDylibFile;
                Console.WriteLine("[{0}:{1}] ", "BPGetMetaInfo()", msg);
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            try
            {
                type_abcp_get_meta_info func = (type_abcp_get_meta_info)Marshal.GetDelegateForFunctionPointer(ptr, typeof(type_abcp_get_meta_info));
                func(seendId, appId, json, process, finish);
            }
            catch (SystemException err)
            {
                string msg = "[api]" + " abcp_get_meta_info run exception!" + err.ToString();
                Console.Out.WriteLine("[{0}:{1}] ", "func", msg);
                finish(seendId, 3, "E69001", msg, "");
            }
        }

        /// <summary>
        /// Same pattern for abcp_start_service, with the service code passed through as the extra
        /// argument.
        /// </summary>
        public void BPStartService(int seendId, string appId, string serviceCode,
            string json, CallbackAbcpResponse process, CallbackAbcpResponse finish)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                string msg = "[api]" + " load failed! libFile=" + mDylibFile;
                Console.WriteLine("[{0}:{1}] ", "BPStartService()", msg);
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            IntPtr ptr = GetProcAddress(mDylibAPI, "abcp_start_service");
            if (ptr == IntPtr.Zero)
            {
                string msg = "[api]" + " abcp_start_service NOT exist! libFile=" + mDylibFile;
                Console.WriteLine("[{0}:{1}] ", "BPStartService()", msg);
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            try
            {
                type_abcp_start_service func = (type_abcp_start_service)Marshal.GetDelegateForFunctionPointer(ptr, typeof(type_abcp_start_service));
                func(seendId, appId, serviceCode, json, process, finish);
            }
            catch (SystemException err)
            {
                string msg = "[api]" + " abcp_start_service run exception!" + err.ToString();
                Console.Out.WriteLine("[{0}:{1}] ", "func", msg);
                finish(seendId, 3, "E69001", msg, "");
            }
        }

        /// <summary>
        /// Same pattern for abcp_stop_service; json is forwarded unchanged.
        /// </summary>
        public void BPStopService(int seendId, string appId, string serviceCode,
            string json, CallbackAbcpResponse process, CallbackAbcpResponse finish)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                string msg = "[api]" + " load failed! libFile=" + mDylibFile;
                Console.WriteLine("[{0}:{1}] ", "BPStopService()", msg);
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            IntPtr ptr = GetProcAddress(mDylibAPI, "abcp_stop_service");
            if (ptr == IntPtr.Zero)
            {
                string msg = "[api]" + " abcp_stop_service NOT exist! libFile=" + mDylibFile;
                Console.WriteLine("[{0}:{1}] ", "BPStopService()", msg);
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            try
            {
                type_abcp_stop_service func = (type_abcp_stop_service)Marshal.GetDelegateForFunctionPointer(ptr, typeof(type_abcp_stop_service));
                func(seendId, appId, serviceCode, json, process, finish);
            }
            catch (SystemException err)
            {
                string msg = "[api]" + " abcp_stop_service run exception!" + err.ToString();
                Console.Out.WriteLine("[{0}:{1}] ", "func", msg);
                finish(seendId, 3, "E69001", msg, "");
            }
        }

        /// <summary>
        /// Unlike the other call methods, every failure here is reported as an empty JSON object
        /// "{}" through callback, with no error code. This covers a missing library or export and a
        /// caught exception.
        /// </summary>
        public void ZimIdInitTest(int seendId, string zimmetainfo, string smileType, 
            string smileFlag, CallbackAbcpString callback)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                callback(seendId, "{}");
                return;
            }

            IntPtr ptr = GetProcAddress(mDylibAPI, "abcp_zimid_init_for_test");
            if (ptr == IntPtr.Zero)
            {
                callback(seendId, "{}");
                return;
            }

            try
            {
                type_abcp_zimid_init_for_test func = (type_abcp_zimid_init_for_test)Marshal.GetDelegateForFunctionPointer(
                    ptr, typeof(type_abcp_zimid_init_for_test));
                func(seendId, zimmetainfo, smileType, smileFlag, callback);
            }
            catch (SystemException err)
            {
                string msg = "[api]" + " abcp_zimid_init_for_test run exception!" + err.ToString();
                // The exception text goes only to the console; the callback still receives "{}".
                Console.Out.WriteLine("[{0}:{1}] ", "func", msg);

                callback(seendId, "{}");
            }
        }

        /// <summary>
        /// 订阅事件
        /// </summary>
        /// <param name="seendId"></param>
        /// <param name="appId"></param>
        /// <param name="json"></param>
        /// <param name="process"></param>
        /// <param name="finish"></param>
        public void BPSubscribeEvent(int seendId, string appId,
            string json, CallbackAbcpResponse process, CallbackAbcpResponse finish)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                string msg = "[api]" + " load failed! libFile=" + mDylibFile;
                Console.WriteLine("[{0}:{1}] ", "BPSubscribeEvent()", msg);
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            // Subscribing goes through the generic abcp_call export with the method name
            // "SubscribeEvent". The log tags name this method rather than the export.
            IntPtr ptr = GetProcAddress(mDylibAPI, "abcp_call");
            if (ptr == IntPtr.Zero)
            {
                string msg = "[api]" + " abcp_call NOT exist! libFile=" + mDylibFile;
                Console.WriteLine("[{0}:{1}] ", "BPSubscribeEvent()", msg);
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            try
            {
                type_abcp_call func = (type_abcp_call)Marshal.GetDelegateForFunctionPointer(
                    ptr, typeof(type_abcp_call));
                func(seendId, appId, "SubscribeEvent", json, process, finish);
            }
            catch (SystemException err)
            {
                string msg = "[api]" + " abcp_call(BPSubscribeEvent) run exception!" + err.ToString();
                Console.Out.WriteLine("[{0}:{1}] ", "func", msg);

                finish(seendId, 3, "E69001", msg, "");
            }
        }
        /// <summary>
        /// 取消订阅事件
        /// </summary>
        /// <param name="seendId"></param>
        /// <param name="appId"></param>
        /// <param name="json"></param>
        /// <param name="process"></param>
        /// <param name="finish"></param>
        public void BPUnsubscribeEvent(int seendId, string appId,
            string json, CallbackAbcpResponse process, CallbackAbcpResponse finish)
        {
            if (mDylibAPI == IntPtr.Zero)
            {
                string msg = "[api]" + " load failed! libFile=" + mDylibFile;
                Console.WriteLine("[{0}:{1}] ", "BPUnsubscribeEvent()", msg);
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            // Uses the same generic export as BPSubscribeEvent; only the method name
            // "UnsubscribeEvent" and the log tags differ.
            IntPtr ptr = GetProcAddress(mDylibAPI, "abcp_call");
            if (ptr == IntPtr.Zero)
            {
                string msg = "[api]" + " abcp_call NOT exist! libFile=" + mDylibFile;
                Console.WriteLine("[{0}:{1}] ", "BPUnsubscribeEvent()", msg);
                finish(seendId, 3, "E69001", msg, "");
                return;
            }

            try
            {
                type_abcp_call func = (type_abcp_call)Marshal.GetDelegateForFunctionPointer(
                    ptr, typeof(type_abcp_call));
                func(seendId, appId, "UnsubscribeEvent", json, process, finish);
            }
            catch (SystemException err)
            {
                string msg = "[api]" + " abcp_call(BPUnsubscribeEvent) run exception!" + err.ToString();
                Console.Out.WriteLine("[{0}:{1}] ", "func", msg);

                finish(seendId, 3, "E69001", msg, "");
            }
        }
    }
}
