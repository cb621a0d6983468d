using System;
using System.Speech.Synthesis;
using System.Threading.Tasks;

namespace Com.Dalvedex.Common
{
    /// <summary>
    /// 语音播报（系统语音合成）
    /// </summary>
    public class TTSManager
    {
        private static readonly TTSManager instance = new TTSManager();
        private readonly object lockObj = new object();

        private TTSManager()
        {
        }

        /// <summary>
        /// 唯一实例
        /// </summary>
        public static TTSManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// 播报文本 times 遍；isAsync 为 true 时在后台播报；同一时间只播报一段
        /// </summary>
        public void Play(string text, bool isAsync, int times)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            Action speak = () =>
            {
                lock (lockObj)
                {
                    try
                    {
                        using (SpeechSynthesizer synthesizer = new SpeechSynthesizer())
                        {
                            synthesizer.SetOutputToDefaultAudioDevice();
                            for (int i = 0; i < Math.Max(1, times); i++)
                            {
                                synthesizer.Speak(text);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("TTSManager Play():" + ex.Message);
                    }
                }
            };
            if (isAsync)
            {
                Task.Run(speak);
            }
            else
            {
                speak();
            }
        }
    }
}
