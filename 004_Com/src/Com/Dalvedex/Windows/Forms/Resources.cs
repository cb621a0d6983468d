namespace Com.Dalvedex.Windows.Forms
{
    /// <summary>
    /// 窗体使用的图片资源（Resources.resx）
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("Com.Dalvedex.Windows.Forms.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// 启动窗体背景图
        /// </summary>
        internal static System.Drawing.Bitmap 菜么么开机启动
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("菜么么开机启动"); }
        }
    }
}
