/*
 * Turns an order-sound type into a bundled wav file and plays it through one of two backends.
 * GetSoundPlayer and GetMediaPlayer each lazily create one instance of their subclass, cache it in
 * a static field and hand that same object to every caller. Sound maps the enum to a file name and
 * queues Play on the thread pool, returning at once. Play builds the path under the application
 * root's "sound" folder. It hands one-shot sounds to AudioPlayerQueue and sends looping ones to
 * the subclass's PlaySpecifyPath, whose playback that subclass's Stop can end.
 */
using System;

namespace Com.Dalvedex.Common
{
    public abstract class SoundManager:ISoundManager
    {
        /// <summary>
        /// Set on the first GetSoundPlayer call and never cleared here, so later calls reuse it.
        /// </summary>
        private static SoundPlayerManager _soundInstance;
        private static MediaPlayerManager _mediaInstance;

        /// <summary>
        /// 获取音频播放管理器
        /// </summary>
        /// <returns></returns>
        public static SoundManager GetSoundPlayer()
        {
            if (Equals(null, _soundInstance)) 
            {
                _soundInstance = new SoundPlayerManager();
            }

            return _soundInstance;
        }
        public static SoundManager GetMediaPlayer()
        {
            if (Equals(null, _mediaInstance))
            {
                _mediaInstance = new MediaPlayerManager();
            }

            return _mediaInstance;
        }

        /// <summary>
        /// 播放音频文件
        /// </summary>
        /// <param name="path">音频文件路径</param>
        public abstract void PlaySpecifyPath(string path, bool isLoop, int playCount = 1);

        /// <summary>
        /// 停止播放
        /// </summary>
        public abstract void Stop();
        /// <summary>
        /// 播放声音
        /// </summary>
        /// <param name="soundType">声音类型</param>
        public void Sound(E_ORDER_SOUND soundType)
        {
            // Defaults to non-looping, so the sound goes through the queue in Play rather than
            // straight to this instance.
            Sound(soundType, false);
        }

        /// <summary>
        /// 播放声音
        /// </summary>
        /// <param name="soundType">声音类型</param>
        /// <param name="isLoop">是否循环播放</param>
        public void Sound(E_ORDER_SOUND soundType, bool isLoop)
        {
            try
            {
                // Each case only queues work, so Sound never waits for file access or playback; an
                // enum value without a case plays nothing. The catch covers queuing only, because
                // exceptions thrown inside a queued Play run later on a pool thread.
                switch (soundType)
                {
                    case E_ORDER_SOUND.普通订单:
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem(a =>
                            {
                                Play("newOrder.wav", isLoop);
                            });
                        }
                        break;
                    case E_ORDER_SOUND.待确认账单:
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem(a =>
                            {
                                Play("confirmOrder.wav", isLoop);
                            });
                        }
                        break;
                    case E_ORDER_SOUND.微信桌台支付成功:
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem(a =>
                            {
                                Play("scanDeskPaid.wav", isLoop);
                            });
                        }
                        break;
                    case E_ORDER_SOUND.微信外卖送达时间提醒:
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem(a =>
                            {
                                Play("wxWaiMaiAlert.wav", isLoop);
                            });
                        }
                        break;
                    case E_ORDER_SOUND.新的口碑账单:
                        System.Threading.ThreadPool.QueueUserWorkItem(a =>
                        {
                            Play("kouBeiOrderArrived.wav", isLoop);
                        });
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("SoundManager sound():\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// 播放内置文件
        /// </summary>
        public void Play(string fileName,bool isLoop)
        {
            // Example: root "C:\App\" with "newOrder.wav" gives "C:\App\sound\newOrder.wav" on
            // Windows; no separator is added before "sound", so the root must already end with
            // one.
            string path = Settings.ApplicationRootPath + "sound" + System.IO.Path.DirectorySeparatorChar + fileName;
            if (!isLoop)
            {
                // One-shot sounds are wrapped as AudioPlayerFile(path, 1, false) and left to
                // AudioPlayerQueue instead of this instance.
                AudioPlayerQueue.Instance.EnqueueAudioFile(new AudioPlayerFile(path, 1, false));                
            }
            else
            {
                
                // Looping sounds play on this instance with playCount left at 1, so Stop on the
                // same instance is what ends them.
                PlaySpecifyPath(Settings.ApplicationRootPath + "sound" + System.IO.Path.DirectorySeparatorChar + fileName, isLoop);
            }
            
        }
    }
}
