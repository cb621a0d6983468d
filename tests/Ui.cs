using System;
using System.Diagnostics;
using System.IO;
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

        /// <summary>
        /// 在 folder 里运行 SaveDriver 生成的 Driver.exe（参数 args；程序目录、工作目录和 TMPDIR 都是 folder，程序集从测试的输出目录取），
        /// 至多等 milliseconds 毫秒：回答退出码，超时则结束它并回答 null
        /// </summary>
        public static int? RunDriver(string folder, string args, int milliseconds)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "Driver.exe") + "\" " + args) { UseShellExecute = false, WorkingDirectory = folder };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["MONO_PATH"] = Path.GetDirectoryName(new Uri(typeof(Ui).Assembly.CodeBase).LocalPath);
            info.EnvironmentVariables["TMPDIR"] = folder;
            using (Process driver = Process.Start(info))
            {
                if (!driver.WaitForExit(milliseconds))
                {
                    driver.Kill();
                    return null;
                }
                return driver.ExitCode;
            }
        }
    }
}
