/*
 * Static shortcut actions, each performing one system or audio operation. The microphone and
 * mute-all actions call the shared HXAudio.Instance. The speaker volume actions send message 0x319
 * to the main form's own window. The media-key actions inject keyboard input with SendInput, and
 * the Control Panel action starts a process.
 */
using System;
using ValriRex.Common.Native;
using static ValriRex.Common.Native.Win32API;
using ValriRex.Audio;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace ValriRex.Common.RPCFunctions
{
    public static class WindowsShortcutFunctions
    {
        internal static void MuteMicrophone() { HXAudio.Instance.MuteMicrophone(); }
        internal static void MuteAll() { HXAudio.Instance.MuteAll(); }
        internal static void MicVolumeDown() { HXAudio.Instance.MicrophoneVolumeDown(); }
        internal static void MicVolumeUp() { HXAudio.Instance.MicrophoneVolumeUp(); }
        internal static void VolumeUp() 
        { 
            // The main form's handle is passed both as the target window and as wParam. The three
            // volume methods differ only in the lParam value.
            IntPtr hWnd = MainForm.CurrentForm.Handle;
            Win32API.SendMessage(hWnd, 0x319, hWnd, (IntPtr)0xA0000);
        }
        internal static void VolumeDown() {
            IntPtr hWnd = MainForm.CurrentForm.Handle;
            Win32API.SendMessage(hWnd, 0x319, hWnd, (IntPtr)0x90000); }
        internal static void Mute() {
            IntPtr hWnd = MainForm.CurrentForm.Handle;
            Win32API.SendMessage(hWnd, 0x319, hWnd, (IntPtr)0x80000);
        }
        internal static void PlayPause()
        {
            // A one-element INPUT array with type 1 and its ki member set, so SendInput receives a
            // single keyboard event carrying only this virtual-key code. The track and stop
            // methods below follow the same pattern with a different code.
            INPUT[] keyDown = new INPUT[1];
            keyDown[0].type = 1;
            keyDown[0].inputUnion.ki.wVk = 0xB3;
            Win32API.SendInput(1, keyDown, Marshal.SizeOf(typeof(INPUT)));
        }

        internal static void NextTrack()
        {
            INPUT[] keyDown = new INPUT[1];
            keyDown[0].type = 1;
            keyDown[0].inputUnion.ki.wVk = 0xB0;
            Win32API.SendInput(1, keyDown, Marshal.SizeOf(typeof(INPUT)));
        }
        internal static void PreviousTrack()
        {
            INPUT[] keyDown = new INPUT[1];
            keyDown[0].type = 1;
            keyDown[0].inputUnion.ki.wVk = 0xB1;
            Win32API.SendInput(1, keyDown, Marshal.SizeOf(typeof(INPUT)));
        }
        internal static void OpenControlPanel()
        {
            // Any exception from starting control.exe in the system directory is swallowed, so a
            // failure to launch happens silently.
            try
            {
                Process.Start(Path.Combine(Environment.SystemDirectory, "control.exe"));
            }
            catch (Exception) { }
        }
        internal static void StopPlayer()
        {
            INPUT[] keyDown = new INPUT[1];
            keyDown[0].type = 1;
            keyDown[0].inputUnion.ki.wVk = 0xB2;
            Win32API.SendInput(1, keyDown, Marshal.SizeOf(typeof(INPUT)));
        }
    }
}
