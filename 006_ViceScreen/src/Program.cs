using System.Text;

namespace ViceScreen;

static class Program
{
    /// <summary>
    ///  The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        // Lets Encoding.GetEncoding resolve legacy code pages, which .NET 6 does not include by
        // default.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // To customize application configuration such as set high DPI settings or default font,
        // see https://aka.ms/applicationconfiguration.
        ApplicationConfiguration.Initialize();

        var mf = new MainForm();
        if (!Equals(args, null) && args.Length > 0)
        {
            // Branded mode needs an exact, case-sensitive first argument "oem". Anything else
            // starts normal mode.
            if ("oem".Equals(args[0]))
            {
                mf.IsOem = true;
            }
        }

        Application.Run(mf);
    }
}
