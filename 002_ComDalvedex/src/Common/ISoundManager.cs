namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 声音播放
    /// </summary>
    public interface ISoundManager
    {
        /// <summary>
        /// 播放音频文件
        /// </summary>
        void PlaySpecifyPath(string path, bool isLoop, int playCount = 1);

        /// <summary>
        /// 停止播放
        /// </summary>
        void Stop();

        /// <summary>
        /// 播放订单提示音
        /// </summary>
        void Sound(E_ORDER_SOUND soundType, bool isLoop);

        /// <summary>
        /// 播放程序目录下的声音文件
        /// </summary>
        void Play(string fileName, bool isLoop);
    }
}
