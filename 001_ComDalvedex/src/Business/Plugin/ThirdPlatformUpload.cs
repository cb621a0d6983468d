/*
 * Loads upload plugins once, from plugins/upload under the current directory, when the singleton
 * is created, and later hands each plugin an order ID to upload. Before each upload, the plugin's
 * Port is set from the local "portnum" setting, which defaults to "8090".
 */
using Com.Dalvedex.Common;

using Com.Dalvedex.Interface;

using System;
using System.Collections.Generic;
using System.IO;

namespace Com.Dalvedex.Business.Plugin
{
    public class ThirdPlatformUpload
    {
        public List<AvailablePlugin> pluginList;
        public static ThirdPlatformUpload Instance = new ThirdPlatformUpload();
        public ThirdPlatformUpload()
        {
            string path = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + @"plugins" + Path.DirectorySeparatorChar + @"upload" + Path.DirectorySeparatorChar;
            // This is PluginManager's shared list, so any later FindPlugins call replaces its
            // contents.
            pluginList = PluginManager.Instance.FindPlugins(path, typeof(I_UPLOAD));
        }

        public void UploadData(string orderID)
        {
            foreach (AvailablePlugin ap in pluginList)
            {
                try
                {
                    I_UPLOAD reportPlugin = ap.Instance as I_UPLOAD;
                    if (!object.Equals(null, reportPlugin))
                    {
                        int portnum;
                        // A setting that does not parse as an integer leaves the plugin's Port
                        // unchanged.
                        if (int.TryParse(Com.Dalvedex.Common.Settings.GetLocalSetting<string>("portnum", "8090"), out portnum))
                        {
                            reportPlugin.Port = portnum;
                        }
                        reportPlugin.Upload(orderID);
                    }
                }
                catch (Exception exp)
                {
                    // A failing plugin is logged and the loop continues, so the other plugins
                    // still upload.
                    Log.WriteLog("ThirdPlatformUpload UploadData():\r\n" + exp.ToString());
                }
            }
        }
    }
}
