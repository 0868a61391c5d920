/*
 * Plays the Windows exclamation system sound through the winmm PlaySound function, and Beep blocks
 * its caller until the sound has finished.
 */
using System;
using System.Runtime.InteropServices;

namespace PELVOTO
{
    class Beeper
    {
        enum PlaySoundFlags : int 
            { 
                SND_SYNC = 0x00000000, 
                SND_ASYNC = 0x00000001, 
                SND_NODEFAULT = 0x00000002, 

                SND_NOWAIT       = 0x00002000, 
                SND_ALIAS        = 0x00010000, 
                SND_ALIAS_ID     = 0x00110000, 
                SND_FILENAME     = 0x00020000, 
                SND_RESOURCE     = 0x00040004,

                SND_MEMORY       = 0x00000004, 
                SND_LOOP         = 0x00000008, 
                SND_NOSTOP       = 0x00000010
            }


        [DllImport("winmm.dll", EntryPoint = "PlaySound")]
        private static extern bool PlaySound(String szSound,IntPtr hModule, int flags);
                        
        public static void Beep()
        {
            // SND_SYNC is zero, so the name is looked up as a registered sound alias or else as a
            // file, and the call returns only after playback ends; its boolean result is ignored.
            PlaySound("SystemExclamation", IntPtr.Zero, (int)PlaySoundFlags.SND_SYNC);
        }
    }
}
