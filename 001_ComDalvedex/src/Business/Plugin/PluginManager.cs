/*
 * Discovers plugins by loading each .dll in a folder, creating every public non-abstract type that
 * implements a given interface, calling its Initialize and keeping it in a list. The singleton
 * Instance owns that list; each FindPlugins call clears it and returns the same list object, so a
 * caller holding an earlier result sees it replaced. InvokeMethod separately loads one assembly,
 * creates a named type and calls one method by name, turning invoke errors into a HandleResult
 * message.
 */
using Com.Dalvedex.Common;
using Com.Dalvedex.Interface;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Com.Dalvedex.Business.Plugin
{

    public class PluginManager
    {
        public List<AvailablePlugin> plugins;
        public static  PluginManager Instance = new PluginManager();
        public PluginManager()
        {
            plugins = new List<AvailablePlugin>();
        }
        public List<AvailablePlugin> FindPlugins(string Path, Type interfaceType)
        {
            // The list is cleared rather than recreated, so every caller's reference to it changes
            // along with it.
            plugins.Clear();
            try
            {
                // A missing folder is created, so a first run returns an empty list instead of
                // failing.
                if (!Directory.Exists(Path))
                {
                    Directory.CreateDirectory(Path);
                }
                string[] fileList = Directory.GetFiles(Path);

                FileInfo file;
                foreach (string fileName in fileList)
                {
                    file = new FileInfo(fileName);
                    // The comparison is case-sensitive: a file ending in ".DLL" is skipped.
                    if (file.Extension.Equals(".dll"))
                    {
                        AddPlugin(fileName, interfaceType);
                    }
                }
            }
            catch (Exception exp)
            {
                // An error here stops the scan; plugins added before it stay in the returned list.
                Log.WriteLog("PluginManager FindPlugins():\r\n" + exp.ToString());
            }
            return this.plugins;
        }

        /// <summary>
        /// Every matching type in the assembly becomes its own plugin. Any failure (load, type
        /// listing, cast, Initialize) is caught silently, and types already added from that
        /// assembly stay in the list.
        /// </summary>
        private void AddPlugin(string fileName, Type interfaceType)
        {
            try
            {
                Assembly assembly;

                {
                    assembly = Assembly.LoadFrom(fileName);
                    foreach (Type type in assembly.GetTypes())
                    {
                        // GetInterface is called with ignoreCase true, so the interface's full
                        // name matches regardless of letter case.
                        if (type.IsPublic && !type.IsAbstract && !object.Equals(type.GetInterface(interfaceType.FullName, true), null))
                        {
                            AvailablePlugin register = new AvailablePlugin();

                            register.AssemblyPath = fileName;
                            // The type needs a public parameterless constructor and must implement
                            // I_PLUGIN; otherwise the cast throws and the remaining types of this
                            // assembly are not examined.
                            register.Instance = (I_PLUGIN)Activator.CreateInstance(assembly.GetType(type.ToString()));
                            //调用初始化方法
                            register.Instance.Initialize();
                            this.plugins.Add(register);
                            register = null;
                        }
                    }
                    assembly = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates the public concrete type whose full name equals typeName and calls its public
        /// method named method. Parameters are ignored for a parameterless method and required for
        /// any other. ResultCode 0 marks success; a failure sets a "[Exception]" message and stops
        /// the search. If the call did not succeed and no message was set, a not-found message is
        /// filled in.
        /// </summary>
        public static HandleResult InvokeMethod(string dllName, string typeName, string method, object[] parameters)
        {
            HandleResult result = new HandleResult();
            Assembly assembly = Assembly.LoadFrom(dllName);
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsPublic && !type.IsAbstract && object.Equals(type.FullName, typeName))
                {
                    System.Reflection.MethodInfo methodInfo = assembly.GetType(type.ToString()).GetMethod(method);
                    //参数为空或长度为0
                    System.Reflection.ParameterInfo[] methodParameter = methodInfo.GetParameters();
                    object asmObj =  Activator.CreateInstance(assembly.GetType(type.ToString()));


                    object invokeObj = null;
                    //无参方法
                    if (object.Equals(methodParameter, null) || methodParameter.Length == 0)
                    {
                        try
                        {
                            invokeObj = methodInfo.Invoke(asmObj, null);
                            result.Data = object.Equals(null, invokeObj) && object.Equals(methodInfo.ReturnParameter.ToString().Trim(), "Void") ? "" : invokeObj;
                            result.Data = invokeObj;
                            result.ResultCode = 0;//正确的
                        }
                        catch (Exception ex)
                        {
                            result.Message = "[Exception]"+ex.Message;
                            break;
                        }
                    }
                    else//有参
                    {
                        try
                        {
                            // A method with parameters is not invoked when the array is null or
                            // empty.
                            if (object.Equals(null, parameters) || parameters.Count() <= 0)
                            {
                                result.Message = "[Exception]输入参数错误";
                                break;
                            }
                            invokeObj = methodInfo.Invoke(asmObj, parameters);
                            // A null result from a method whose return parameter prints as "Void"
                            // after trimming is stored as an empty string; any other result is
                            // stored as is.
                            result.Data = object.Equals(null, invokeObj) && object.Equals(methodInfo.ReturnParameter.ToString().Trim(), "Void") ? "" : invokeObj;
                            result.ResultCode = 0;//正确的
                        }
                        catch (Exception)
                        {
                            // Any invoke failure, including an exception thrown inside the called
                            // method, gets this same parameter-error message.
                            result.Message = "[Exception]输入参数错误";
                            break;
                        }   
                    }
                }
            }
            if (!result.CompleteSuccess && string.IsNullOrWhiteSpace(result.Message))
            {
                result.Message = "未找到合适的函数";
            }
            return result;
        }
    }

    /// <summary>
    /// Pairs a created plugin with the path of its assembly; the MarshalByRefObject base lets it be
    /// referenced across application domains.
    /// </summary>
    public class AvailablePlugin : MarshalByRefObject
    {
        private I_PLUGIN myInstance;
        public I_PLUGIN Instance
        {
            get { return myInstance; }
            set { myInstance = value; }
        }
        private string myAssemblyPath = "";
        public string AssemblyPath
        {
            get { return myAssemblyPath; }
            set { myAssemblyPath = value; }
        }
    }
}
