/*
 * Sends asynchronous requests to a native library and matches each answer to its caller by an
 * integer id. Each request method takes the next id from a shared counter under msLockObj and
 * stores the caller's delegates under that id. It then passes the id, with the static
 * native-callback delegates, to msAbcpNative. When native code calls back with the id, the
 * matching handler looks the delegates up under the same lock and invokes them after releasing it.
 * String requests and process/finish requests keep separate maps but share one id counter.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Com.Dalvedex.Windows.AliPay
{
    /// <summary>
    /// This class wraps the native API of native anti binding payment
    /// library.
    /// </summary>
    public class AbcpInvoke
    {

        /// <summary>
        /// Next request id, read and incremented only inside msLockObj, so two concurrent requests
        /// never get the same id; e.g. the first three requests get 256, 257 and 258.
        /// </summary>
        private static int msSeedId = 256;
        /// <summary>
        /// Guards msSeedId and both maps, which are used both by caller threads and by the native
        /// callback threads.
        /// </summary>
        private static object msLockObj = new object();
        /// <summary>
        /// Pending string callbacks by id; an entry is removed when its result arrives.
        /// </summary>
        private static Dictionary<int, CallbackString> msMapAbcpString = new Dictionary<int, CallbackString>();
        /// <summary>
        /// Pending process/finish pairs by id; an entry stays through any number of process
        /// callbacks and is removed on finish.
        /// </summary>
        private static Dictionary<int, ABCPCallback> msMapAbcpCallback = new Dictionary<int, ABCPCallback>();
        private static AbcpNative msAbcpNative = new AbcpNative();

        /// <summary>
        /// Static fields keep these delegate instances reachable for as long as the class is
        /// loaded, so native code can still call them later; the same instances are passed to every
        /// native call.
        /// </summary>
        private static AbcpNative.CallbackAbcpResponse msOnNativeProcess = new AbcpNative.CallbackAbcpResponse(OnAbcpProcess);
        private static AbcpNative.CallbackAbcpResponse msOnNativeFinish = new AbcpNative.CallbackAbcpResponse(OnAbcpFinish);
        private static AbcpNative.CallbackAbcpString msOnNativeAbcpstring = new AbcpNative.CallbackAbcpString(OnAbcpString);

        /// <summary>
        /// Called by native thread
        /// </summary>
        /// <param name="seedId"></param>
        /// <param name="result"></param>
        public static void OnAbcpString(int seedId, string result)
        {
            CallbackString cb = null;
            // Fetching and removing under the lock means a repeated or unknown id finds nothing,
            // so a callback runs at most once per id.
            lock (msLockObj)
            {
                if (msMapAbcpString.ContainsKey(seedId))
                {
                    cb = msMapAbcpString[seedId];
                    msMapAbcpString.Remove(seedId);
                }
            }

            // The caller's callback runs after the lock is released, so caller code never runs
            // while the maps are locked.
            if (cb != null)
            {
                cb(result);
            }
        }
        /// <summary>
        /// Interface only for testing.
        /// </summary>
        /// <param name="metainfo"></param>
        /// <param name="smileType">测试用, DLFLOW, HDCFLOW, CMOSFLOW ,HOMEFLOW, NORMALFLOW </param>
        /// <param name="smileFlag">no: 非3次闪烁; xyz:x y z z为0-9任意数字都表示3次闪烁，z为0表示固定频率闪烁 </param>
        /// <param name="callback"></param>
        public static void AbcpZimIdInitTest(string metainfo, string smileType, string smileFlag, CallbackString callback)
        {
            int seedId = 0;
            // The callback is registered before the native call, so the entry already exists even
            // if the answer arrives at once on another thread.
            lock (msLockObj)
            {
                seedId = msSeedId;
                msSeedId++;
                msMapAbcpString[seedId] = callback;
            }
            msAbcpNative.ZimIdInitTest(seedId, metainfo, smileType, smileFlag, msOnNativeAbcpstring);
        }

        public delegate void CallbackResponse(int code, string subCode, string subMsg, string result);
        public delegate void CallbackString(string result);

        /// <summary>
        /// Called by native thread
        /// </summary>
        /// <param name="seedId"></param>
        /// <param name="code"></param>
        /// <param name="subCode"></param>
        /// <param name="subMsg"></param>
        /// <param name="result"></param>
        public static void OnAbcpProcess(int seedId, int code, [MarshalAs(UnmanagedType.LPStr)] string subCode,[MarshalAs(UnmanagedType.LPStr)] string subMsg,[MarshalAs(UnmanagedType.LPStr)]string result)
        {
            // ABCPCallback is a struct, so an id with no entry leaves both delegates null and
            // nothing is invoked.
            ABCPCallback cb = new ABCPCallback();
            cb.process = null;

            lock (msLockObj)
            {
                // Process only reads the entry; it must stay for later progress reports and for
                // the finish callback.
                if (msMapAbcpCallback.ContainsKey(seedId))
                {
                    cb = msMapAbcpCallback[seedId];
                }
            }

            if (cb.process != null)
            {
                cb.process(code, subCode, subMsg, result);
            }
        }
        /// <summary>
        /// Called by native thread
        /// </summary>
        /// <param name="seedId"></param>
        /// <param name="code"></param>
        /// <param name="subCode"></param>
        /// <param name="subMsg"></param>
        /// <param name="result"></param>
        public static void OnAbcpFinish(int seedId, int code, [MarshalAs(UnmanagedType.LPStr)] string subCode, [MarshalAs(UnmanagedType.LPStr)] string subMsg, [MarshalAs(UnmanagedType.LPStr)] string result)
        {
            ABCPCallback cb = new ABCPCallback();
            cb.finish = null;

            lock (msLockObj)
            {
                // Finish removes the entry, so any callback that arrives afterwards for this id is
                // ignored.
                if (msMapAbcpCallback.ContainsKey(seedId))
                {
                    cb = msMapAbcpCallback[seedId];
                    msMapAbcpCallback.Remove(seedId);
                }
            }

            if (cb.finish != null)
            {
                cb.finish(code, subCode, subMsg, result);
            }
        }

        /// <summary>
        /// The path is passed straight to the native wrapper without any check here.
        /// </summary>
        public static void SetAPIPathFile(string file){
            msAbcpNative.InitAPIDylib(file);
        }

        /// <summary>
        /// The two caller delegates for one request; either may be null, and then that event is
        /// skipped.
        /// </summary>
        private struct ABCPCallback
        {
            public CallbackResponse process;
            public CallbackResponse finish;
        }

        /// <summary>
        /// Initializing the anti binding library. 
        /// </summary>
        public static void AbcpInit(string appId, string appVersion, string json, CallbackResponse process, CallbackResponse finish)
        {
            int seedId = 0;
            ABCPCallback cb;
            cb.process = process;
            cb.finish = finish;
            // The id is reserved and both delegates are stored before native code can see the id.
            lock (msLockObj)
            {
                seedId = msSeedId;
                msSeedId++;
                msMapAbcpCallback[seedId] = cb;
            }

            // The id is the only link between native responses and the stored delegates; progress
            // and completion come back through msOnNativeProcess and msOnNativeFinish.
            msAbcpNative.BPCallInit(seedId, appId, appVersion, json, msOnNativeProcess, msOnNativeFinish);


        }

        /// <summary>
        /// GetMetaInfo
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="json"></param>
        /// <param name="process"></param>
        /// <param name="finish"></param>
        static public void AbcpGetMetaInfo(string appId, string json, CallbackResponse process, CallbackResponse finish)
        {
            int seedId = 0;
            ABCPCallback cb;
            cb.process = process;
            cb.finish = finish;
            lock (msLockObj)
            {
                seedId = msSeedId;
                msSeedId++;
                msMapAbcpCallback[seedId] = cb;
            }

            // As in AbcpInit, the answers are matched to the caller by seedId.
            msAbcpNative.BPGetMetaInfo(seedId, appId, json, msOnNativeProcess, msOnNativeFinish);

        }


        /// <summary>
        /// StartService
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="serviceCode"></param>
        /// <param name="json"></param>
        /// <param name="process"></param>
        /// <param name="finish"></param>

        static public void AbcpStartService(string appId, string serviceCode, string json, CallbackResponse process, CallbackResponse finish)
        {
            int seedId = 0;
            ABCPCallback cb;
            cb.process = process;
            cb.finish = finish;
            lock (msLockObj)
            {
                seedId = msSeedId;
                msSeedId++;
                msMapAbcpCallback[seedId] = cb;
            }

            // A service call may report progress several times before finish clears its entry.
            msAbcpNative.BPStartService(seedId, appId, serviceCode, json, msOnNativeProcess, msOnNativeFinish);

        }

        /// <summary>
        /// StopService
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="serviceCode"></param>
        /// <param name="json"></param>
        /// <param name="process"></param>
        /// <param name="finish"></param>
        static public void AbcpStopService(string appId, string serviceCode, string json, CallbackResponse process, CallbackResponse finish)
        {
            int seedId = 0;
            ABCPCallback cb;
            cb.process = process;
            cb.finish = finish;
            lock (msLockObj)
            {
                seedId = msSeedId;
                msSeedId++;
                msMapAbcpCallback[seedId] = cb;
            }

            // Stopping a service uses the same registration and matching as starting one.
            msAbcpNative.BPStopService(seedId, appId, serviceCode, json, msOnNativeProcess, msOnNativeFinish);
        }
    }
}
