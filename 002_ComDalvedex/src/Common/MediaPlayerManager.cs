/*
 * Plays audio files through a Windows Media Player COM object created once in the constructor. If
 * that creation throws, the error is logged and the player stays null, so PlaySpecifyPath logs and
 * returns and Stop does nothing. Failures are logged, never rethrown.
 */
using Com.Dalvedex.Common;
using System;
using WMPLib;

namespace Com.Dalvedex.Common
{
    public class MediaPlayerManager : SoundManager
    {
        /// <summary>
        /// Null if COM creation failed; every member checks before use.
        /// </summary>
        private WindowsMediaPlayer _player = null;
        public MediaPlayerManager()
        {
            try
            {
                _player = new WindowsMediaPlayerClass();
            }
            catch (Exception ex)
            {
                Log.WriteLog("MediaPlayerManager:\r\n" + ex.ToString());
            }
        }

        public override void PlaySpecifyPath(string path, bool isLoop, int playCount = 1)
        {
            try
            {
                if (!System.IO.File.Exists(path))
                {
                    Log.WriteLog("MediaPlayerManager play():\r\n未找到文件" + path);
                    return;
                }
                if (Equals(_player, null))
                {
                    Log.WriteLog("MediaPlayerManager play():\r\n播放器未实例化");
                    return;
                }
                // Loop mode and play count are set before URL, the assignment that loads the file,
                // so they apply to it.
                _player.settings.setMode("loop", isLoop);
                _player.settings.playCount = playCount;
                _player.URL = path;
            }
            catch (Exception ex)
            {

                Log.WriteLog("MediaPlayerManager PlaySpecifyPath():\r\n" + ex.ToString());
            }
        }
        public override void Stop()
        {
            try
            {
                if (!Equals(null, _player))
                {
                    // Stops the current file; the same object serves the next PlaySpecifyPath.
                    _player.close();
                }
            }
            catch (Exception ex)
            {
                Com.Dalvedex.Common.Log.WriteLog("SoundPlayerManager Stop():\r\n" + ex.ToString());
            }
        }
    }
}
