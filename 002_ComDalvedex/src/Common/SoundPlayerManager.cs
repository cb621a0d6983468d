/*
 * Plays wav files with System.Media.SoundPlayer, loading each from a read-only FileStream. Each
 * call chooses one-shot or looping playback. Missing files and exceptions are logged, not thrown.
 * The last player created is kept in sp for Stop.
 */
using System;
using System.IO;
using System.Media;

namespace Com.Dalvedex.Common
{
    public class SoundPlayerManager : SoundManager
    {
        /// <summary>
        /// Replaced on each PlaySpecifyPath; Stop acts on the latest one and does nothing before
        /// the first play.
        /// </summary>
        private SoundPlayer sp;
        public override void PlaySpecifyPath(string path,bool isLoop, int playCount = 1)
        {
            try
            {
                if (!File.Exists(path))
                {
                    Log.WriteLog("SoundManager play():\r\n未找到文件" + path);
                    return;
                }
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    using (sp = new SoundPlayer(fs))
                    {
                        // Reads the stream synchronously while the FileStream is still open,
                        // before Play or PlayLooping starts.
                        sp.Load();
                        if(!isLoop)
                            sp.Play();
                        else
                            sp.PlayLooping();
                    }
                }
            }
            catch (Exception ex)
            {

                Log.WriteLog("SoundPlayerManager PlaySpecifyPath():\r\n" + ex.ToString());
            }
        }
        public override void Stop()
        {
            try
            {
                if (!Equals(null, sp))
                {
                    sp.Stop();
                }
            }
            catch (Exception ex)
            {

                Log.WriteLog("SoundPlayerManager Stop():\r\n" + ex.ToString());
            }
        }
    }
}
