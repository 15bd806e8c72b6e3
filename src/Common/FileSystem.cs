using System;
using System.IO;

namespace IxbeVio.Common
{
    /// <summary>
    /// Tidies the program's folder.
    /// </summary>
    internal class FileSystem
    {
        /// <summary>
        /// Removes what the MIDlet install left in the program's folder: the JAD and its JAR. A
        /// file that is not there is no error.
        /// </summary>
        public void CleanUp()
        {
            string jadPath = Util.GetWorkingDirectory() + new MIDletHandler().GetJadName();
            this.Delete(jadPath);
            this.Delete(Path.ChangeExtension(jadPath, ".jar"));
        }

        private void Delete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception e)
            {
                Log.WriteErrorToMainLog(this.ToString(), "CleanUp", e.ToString());
            }
        }
    }
}
