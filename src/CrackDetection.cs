using System.IO;
using UnityEngine;

namespace Dordevo
{
    /// <summary>
    /// Tells a cracked copy of the app from one installed by the store. A store install is signed:
    /// the app folder (the parent of the data folder) holds its code signature and the store's
    /// receipt, and its Info.plist has no SignerIdentity entry, which cracking tools add.
    /// </summary>
    public static class CrackDetection
    {
        public static bool IsCracked()
        {
            string appPath = Path.GetDirectoryName(Path.GetFullPath(Application.dataPath).TrimEnd(Path.DirectorySeparatorChar));
            string infoPath = Path.Combine(appPath, "Info.plist");
            if (!File.Exists(Path.Combine(appPath, "_CodeSignature", "CodeResources")))
            {
                return true;
            }
            if (!File.Exists(Path.Combine(appPath, "_MASTER", "receipt")))
            {
                return true;
            }
            if (!File.Exists(infoPath) || File.ReadAllText(infoPath).Contains("SignerIdentity"))
            {
                return true;
            }
            return false;
        }
    }
}
