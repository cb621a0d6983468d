using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using Xunit;

// 窗体都在 Mono 的一个 WinForms 线程模型里：测试不并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalvedex.Tests
{
    /// <summary>
    /// 测试辅助：按字段名取窗体上的控件，按方法名调用窗体的事件处理
    /// </summary>
    internal static class Ui
    {
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>
        /// 调用私有的事件处理方法；处理方法抛出的异常原样抛出
        /// </summary>
        public static void Invoke(object owner, string handler)
        {
            try
            {
                owner.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, new object[] { owner, EventArgs.Empty });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// 在 folder 里生成 Driver.exe：入口 Main(string[] args) 调用 drive(args)，使程序目录（Application.StartupPath）就是 folder
        /// </summary>
        public static void SaveDriver(string folder, MethodInfo drive)
        {
            var builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Driver"), AssemblyBuilderAccess.Save, folder);
            var type = builder.DefineDynamicModule("Driver", "Driver.exe").DefineType("Driver", TypeAttributes.Public);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string[]) });
            var il = main.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, drive);
            il.Emit(OpCodes.Ret);
            type.CreateType();
            builder.SetEntryPoint(main);
            builder.Save("Driver.exe");
        }
    }
}
