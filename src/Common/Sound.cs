using System;
using System.Runtime.InteropServices;

namespace IxbeVio.Common
{
    /// <summary>
    /// A WAV file played through coredll's PlaySound; Play returns when the sound has ended.
    /// </summary>
    internal class Sound
    {
        /// <summary>
        /// SND_SYNC blocks the calling thread until the sound ends.
        /// </summary>
        private const int SND_SYNC = 0x0000;
        /// <summary>
        /// With SND_NODEFAULT a missing or unplayable file stays silent instead of playing the
        /// system default sound.
        /// </summary>
        private const int SND_NODEFAULT = 0x0002;
        private const int SND_FILENAME = 0x00020000;

        [DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool PlaySound(string pszSound, IntPtr hmod, int fdwSound);

        private string fileName;

        public Sound(string fileName)
        {
            this.fileName = fileName;
        }

        public void Play()
        {
            if (!PlaySound(this.fileName, IntPtr.Zero, SND_FILENAME | SND_SYNC | SND_NODEFAULT))
                Log.WriteWarningToMainLog(this.ToString(), "Play", "Could not play \"" + this.fileName + "\".");
        }
    }
}
