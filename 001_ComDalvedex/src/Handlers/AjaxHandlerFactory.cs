/*
 * Maps methodName to a concrete IAjaxHandler class of that name in this assembly's
 * Com.Dalvedex.Handlers namespace. It creates a new instance per call, or returns null if no such
 * class exists.
 */
using System;

using Com.Dalvedex.Common;
using Com.Dalvedex.Data;

namespace Com.Dalvedex.Handlers
{
    public static class AjaxHandlerFactory
    {
        public static IAjaxHandler GetHandler(string methodName)
        {
            Type handlerType = typeof(AjaxHandlerFactory).Assembly.GetType("Com.Dalvedex.Handlers." + methodName);
            if (handlerType == null || !handlerType.IsClass || handlerType.IsAbstract || !typeof(IAjaxHandler).IsAssignableFrom(handlerType))
            {
                return null;
            }
            return Activator.CreateInstance(handlerType) as IAjaxHandler;
        }
    }
}
