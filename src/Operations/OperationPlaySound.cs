using System;
using IxbeVio.Protocols.CalrifenProtocol.Messages;
using IxbeVio.Common;
using System.IO;
using System.Reflection;

namespace IxbeVio.Operations
{
    /* 
     * This operation handles the reply-message; 
     * WPSoundInquiry, 
     * uses the class Sound
     */

    class OperationPlaySound : NonSharedOperationBase
    {
        private WPSoundInquiry soundMessage;

        public OperationPlaySound(Guid connectionID, WPSoundInquiry message)
        {
            this.httpOrigin = message.OriginatesFromHttp;
            this.soundMessage = message;
            this.connectionID = connectionID;
            this.operationType = OperationTypes.NonSharedOperation;
        }
        
        public override void Start()
        {
            // Find the directory on which the executable resides.
            string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // and concatenate the sound directory.
            string soundPath = exePath + "\\Sound\\";
            // Rejected names are logged and skipped while the rest still play. The reply is sent
            // either way, so it does not say whether any sound played.
            foreach (string file in soundMessage.FileList)
            {
                if (!IsInSoundDirectory(file))
                {
                    Log.WriteWarningToMainLog(this.ToString(), "Start",
                        "Sound file name \"" + file + "\" does not refer to the sound directory.");
                    continue;
                }
                new Sound(soundPath + file).Play();
            }

            WPMessageBase message = creator.CreateSoundReply();
            message.OriginatesFromHttp = httpOrigin;

            InvokeNewMessageToSend(message, connectionID);
            InvokeOperationComplete(this, ConnectionID);
        }

        public override void Stop()
        {
        }

        // A sound file name is relative to the sound directory and does not leave it.
        private static bool IsInSoundDirectory(string file)
        {
            // Null and rooted names are refused, so a name can only resolve below the Sound
            // folder.
            if (file == null || Path.IsPathRooted(file))
            {
                return false;
            }
            // Both separators are checked and each part is trimmed, so "a/../b" and " .. " are
            // refused too.
            foreach (string part in file.Split('\\', '/'))
            {
                if (part.Trim() == "..")
                {
                    return false;
                }
            }
            return true;
        }
        
    }
}
