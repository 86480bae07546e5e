using System;
using System.IO;
using System.Media;
using System.Threading;
using BelviMex.Properties;

namespace BelviMex
{
    /// <summary>
    /// Plays a scan result sound at the chosen volume. The sounds are 16-bit PCM wav resources
    /// named after their SoundType, with the usual 44-byte header; their samples are scaled by the
    /// level, so HIGH plays them as stored.
    /// </summary>
    public class HHSoundPlayer
    {
        private const int WavHeaderSize = 44;

        private SoundPlayer player;
        private int lengthMS;

        private HHSoundPlayer(byte[] wav)
        {
            this.player = new SoundPlayer(new MemoryStream(wav));
            // Bytes per second stand at offset 28 of the header.
            this.lengthMS = (int)((wav.Length - WavHeaderSize) * 1000L / BitConverter.ToInt32(wav, 28));
        }

        /// <summary>
        /// Returns null for Volume.OFF, so nothing is played.
        /// </summary>
        public static HHSoundPlayer GetSoundPlayer(SoundType sound, Volume level)
        {
            if (level == Volume.OFF)
            {
                return null;
            }

            byte[] wav = (byte[])((byte[])Resources.ResourceManager.GetObject(sound.ToString())).Clone();
            for (int i = WavHeaderSize; i + 1 < wav.Length; i += 2)
            {
                short sample = (short)(BitConverter.ToInt16(wav, i) * (int)level / (int)Volume.HIGH);
                BitConverter.GetBytes(sample).CopyTo(wav, i);
            }
            return new HHSoundPlayer(wav);
        }

        /// <summary>
        /// Starts the sound on another thread and returns at once. The player is stopped once the
        /// sound's length has passed, since Mono's player never ends by itself where the machine
        /// has no sound card.
        /// </summary>
        public void PlayAsync()
        {
            this.player.Play();
            ThreadPool.QueueUserWorkItem(delegate
            {
                Thread.Sleep(this.lengthMS);
                this.player.Stop();
            });
        }
    }
}
