/*
 * Plays audio files one after another on a background thread. Callers hand AudioPlayerFile entries
 * to AudioPlayerQueue, for example through its static Instance, which stores them in a concurrent
 * queue and then starts or wakes a single worker thread. The worker plays each entry through
 * AudioPlayer the requested number of times, polling until playback ends, and deletes entries
 * flagged IsTts afterwards. StopPlaying halts the current sound, empties both the queue and the
 * synthesis folder, and signals the worker to leave its loop.
 */
using NAudio.Wave;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Com.Dalvedex.Common
{

    /// <summary>
    /// One queued playback request: the file path, how many times to play it in a row, and whether
    /// the file is deleted once it has played.
    /// </summary>
    public class AudioPlayerFile
    {
        public string FilePath { get; set; }
        public int PlayCount { get; set; }
        public bool IsTts { get; set; }

        /// <summary>
        /// Defaults IsTts to true, so files queued through this constructor are deleted after they
        /// have played.
        /// </summary>
        public AudioPlayerFile(string filePath, int playCount)
        {
            FilePath = filePath;
            PlayCount = playCount;
            IsTts = true;
        }

        public AudioPlayerFile(string filePath, int playCount,bool isTts)
        {
            FilePath = filePath;
            PlayCount = playCount;
            IsTts = isTts;
        }
    }

    /// <summary>
    /// 语音播放
    /// </summary>
    internal class AudioPlayer
    {
        /// <summary>
        /// One output device is reused for every file; only the reader is replaced for each file.
        /// </summary>
        private WaveOutEvent waveOut;
        private AudioFileReader audioFileReader;

        public AudioPlayer()
        {
            waveOut = new WaveOutEvent();
        }

        public PlaybackState PlayState
        {
            get
            {
                return waveOut.PlaybackState;
            }
        }

        /// <summary>
        /// Starts playback and returns at once, without waiting for the sound to end, so callers
        /// poll PlayState to learn when it has finished. The previous reader is disposed first so
        /// that only one file is held open at a time.
        /// </summary>
        public void PlayAudio(string filePath)
        {
            // 释放之前的资源
            if (audioFileReader != null)
            {
                audioFileReader.Dispose();
            }
            // 创建新的AudioFileReader实例
            audioFileReader = new AudioFileReader(filePath);
            // 使用NAudio的WaveOutEvent来播放WAV文件
            waveOut.Init(audioFileReader);
            waveOut.Play();
        }

        /// <summary>
        /// Disposing and clearing the reader after stopping releases the file, which is what lets
        /// PlayAll delete it afterwards; when nothing is playing, this call only clears the reader.
        /// </summary>
        public void StopAudio()
        {
            if (waveOut != null && waveOut.PlaybackState == PlaybackState.Playing)
            {
                waveOut.Stop();
            }
            // 确保在停止播放后释放资源
            if (audioFileReader != null)
            {
                audioFileReader.Dispose();
                audioFileReader = null;
            }
        }
        /// <summary>
        /// 释放非托管资源
        /// </summary>
        public void Dispose()
        {
            // 确保在释放资源前停止播放
            StopAudio();

            // 释放WaveOutEvent实例
            if (waveOut != null)
            {
                // After this the player cannot be used again, since PlayState and PlayAudio read
                // waveOut directly.
                waveOut.Dispose();
                waveOut = null;
            }
        }
    }


    public class AudioPlayerQueue
    {
        private ConcurrentQueue<AudioPlayerFile> _audioQueue;
        private AudioPlayer _player;
        private Thread _playThread;
        /// <summary>
        /// Volatile because StopPlaying clears it from another thread while PlayAll reads it.
        /// </summary>
        private volatile bool _isPlaying;
        /// <summary>
        /// Auto-reset, so each Set wakes the waiting worker once and then closes again.
        /// </summary>
        private AutoResetEvent _audioAddedEvent;
        //线程关闭用
        private CancellationTokenSource? _cancellationTokenSource;

        /// <summary>
        /// Shared instance; the constructor stays public, so any other instance gets its own player
        /// and thread.
        /// </summary>
        public static AudioPlayerQueue Instance = new AudioPlayerQueue();

        /// <summary>
        /// Creating an instance, including the static one, deletes files left in the synthesis
        /// folder.
        /// </summary>
        public AudioPlayerQueue()
        {
            _audioQueue = new ConcurrentQueue<AudioPlayerFile>();
            _player = new AudioPlayer();
            _audioAddedEvent = new AutoResetEvent(false);
            // 初始化的时候删除一次遗留的文件
            ClearDirectory();
        }

        public void ClearDirectory()
        {
            try
            {
                // 删除临时语音文件夹里面所有的文件 
                FileProcessor.DeleteDirectory(Settings.ApplicationRootPath + "sound" + Path.DirectorySeparatorChar + "合成");
            }
            catch (Exception e)
            {
                Log.WriteLog("初始化AudioPlayerQueue报错：\r\n" + e.ToString());
            }
        }

        /// <summary>
        /// A file that does not exist at enqueue time is logged and dropped rather than queued.
        /// </summary>
        public void EnqueueAudioFile(AudioPlayerFile file)
        {
            if (File.Exists(file.FilePath))
            {
                _audioQueue.Enqueue(file);
                StartPlaying();
            }
            else
            {
                Log.WriteLog("语音文件 " + file.FilePath + " 不存在。");
            }
        }

        /// <summary>
        /// Starts a new worker with a fresh token source only when none is alive; otherwise it just
        /// sets the event so that a worker blocked on an empty queue picks up the new entry.
        /// </summary>
        private void StartPlaying()
        {
            if (_playThread == null || !_playThread.IsAlive)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                _playThread = new Thread(() => PlayAll(_cancellationTokenSource.Token));
                _playThread.Start();
            }
            else
            {
                _audioAddedEvent.Set();
            }
        }

        private void PlayAll(CancellationToken cancellationToken)
        {
            _isPlaying = true;

            // The loop ends when StopPlaying clears _isPlaying or cancels the token; a worker
            // blocked in WaitOne only notices this after the event is set.
            while (_isPlaying && !cancellationToken.IsCancellationRequested)
            {
                if (_audioQueue.TryDequeue(out AudioPlayerFile? file) && file != null)
                {
                    Console.WriteLine($"正在播放 {file}");
                    try
                    {
                        // Checks the stop flags before each repeat. With PlayCount 2 the file
                        // plays twice; with 0 or less it does not play at all, but it is still
                        // deleted if IsTts is set.
                        for (var i = file.PlayCount; i > 0 && _isPlaying && !cancellationToken.IsCancellationRequested; i--)
                        {
                            _player.PlayAudio(file.FilePath);
                            // Polls every 100 ms until the device leaves the Playing state.
                            while (_player.PlayState == PlaybackState.Playing)
                            {
                                Thread.Sleep(100);
                            }
                        }

                        // StopAudio runs before File.Delete so that the reader no longer holds the
                        // file open; a failed delete is only reported to the console.
                        if(file.IsTts) {
                            try
                            {
                                // 释放并删除音频文件
                                _player.StopAudio();
                                File.Delete(file.FilePath);
                                Console.WriteLine("已删除音频文件: " + file.FilePath);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("删除文件 " + file.FilePath + " 出错: " + ex.Message);
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        // Errors are caught per file, so one bad file does not end the worker.
                        Console.WriteLine("播放 " + file.FilePath + " 时出错: " + ex.Message);
                    }
                }
                else
                {
                    // Blocks until EnqueueAudioFile or StopPlaying sets the event.
                    _audioAddedEvent.WaitOne(); // 等待新音频添加事件
                }
            }
        }

        /// <summary>
        /// Stops the current sound, deletes the contents of the synthesis folder and discards
        /// everything still queued. It then cancels the worker and sets the event, so that a worker
        /// waiting on an empty queue wakes up and exits.
        /// </summary>
        public void StopPlaying()
        {
            _isPlaying = false;

            // 停止当前正在播放的语音
            if (_player != null)
            {
                _player.StopAudio();
            }

            ClearDirectory();

            // 清空队列
            while (_audioQueue.TryDequeue(out _)) ;

            if (_playThread != null && _playThread.IsAlive)
            {
                try
                {
                    // A token source that was already disposed is ignored.
                    _cancellationTokenSource.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    // 已处理，无需再次处理
                }
                _audioAddedEvent.Set();
            }
        }
    }


}
