using Com.Dalvedex.Common;
using Com.Dalvedex.Data;
using Newtonsoft.Json;

namespace Com.Dalvedex.Handlers
{
    public class TestHandler : MethodHandler
    {
        /// <summary>
        /// Returns null for any arguments, so callers get no HandleResult back from this handler.
        /// </summary>
        public override HandleResult MethodInvoke(params object[] paramList)
        {
            return null;
        }
    }
}
