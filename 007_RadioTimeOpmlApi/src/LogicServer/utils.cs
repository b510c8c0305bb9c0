using System;

namespace LogicServer
{
    /// <summary>
    /// Platform checks of the program (Recorder, Log and ShellMessages set file owners on Linux).
    /// </summary>
    public static class utils
    {
        public static bool IsLinux
        {
            get { return Environment.OSVersion.Platform == PlatformID.Unix; }
        }
    }
}
