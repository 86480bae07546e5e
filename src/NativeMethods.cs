/*
 * Wraps Windows CE calls from coredll.dll so the rest of the program can query device power, tell
 * whether a window is in the foreground, toggle a window's border, keep the device awake, read the
 * system clock and build a device identifier string. Every member is static and keeps no state
 * between calls. GetDeviceID is the involved path: it calls KernelIoControl with a buffer whose
 * first four bytes hold the buffer size, grows the buffer when the call reports it is too small,
 * then turns two byte ranges of the result into hex text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.WindowsCE.Forms;
using OpenNETCF.WindowsCE;

namespace BelviMex
{
    /// <summary>
    /// 各Class用委派Method
    /// </summary>
    public class NativeMethods{
          
        /// <summary>
        /// Win32 error codes that GetDeviceID compares against Marshal.GetLastWin32Error after a
        /// failed KernelIoControl call.
        /// </summary>
        private const int ERROR_NOT_SUPPORTED = 50;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// Style index and bit used by ShowBorder to read, set or clear the window's border bit.
        /// </summary>
        private const int GWL_STYLE = -16;                   // 調整視窗外觀的參數
        private const int WS_BORDER = 0x00800000;            // 欲加上的邊界類型

        /// <summary>
        /// SetWindowPos flags: with NOSIZE and NOMOVE the position and size arguments are ignored,
        /// so only FRAMECHANGED has an effect.
        /// </summary>
        private const int SWP_NOSIZE = 0x00001;              // 啟動外見設計參數
        private const int SWP_NOMOVE = 0x00002;              // 啟動外見設計參數
        private const int SWP_FRAMECHANGED = 0x0020;         // 啟動外見設計參數

        /// <summary>
        /// Flags for GetDevicePower; values can be combined with bitwise OR.
        /// </summary>
        [Flags]
        public enum DevicePowerFlags
        {
            None = 0,
            /// <summary>
            /// The device to control is by friendly name.
            /// </summary>
            POWER_NAME = 0x0001,


            POWER_FORCE = 0x00001000,


            POWER_DUMPDW = 0x00002000

        }

        /// <summary>
        /// Device power levels returned by GetDevicePower, from D0 (full on) to D4 (off).
        /// </summary>
        public enum CEDEVICE_POWER_STATE
        {
            /// <summary>
            /// Power not specified.
            /// </summary>
            PwrDeviceUnspecified = -1,


            /// <summary>
            /// Full on: full power, full functionality.
            /// </summary>
            D0 = 0,


            /// <summary>
            /// Low power, fully functional
            /// </summary>
            D1 = 1,


            /// <summary>
            /// Partial power, partial functionality
            /// </summary>
            D2 = 2,


            /// <summary>
            /// Low power, partial functionality.
            /// </summary>
            D3 = 3,


            /// <summary>
            /// Off. with power to restore state
            /// </summary>
            D4 = 4,


            /// <summary>
            /// Maximum device power state.
            /// </summary>
            PwrDeviceMaximum = 5
        }

        /// <summary>
        /// Message codes passed as the first argument of PowerPolicyNotify; the meaning of the
        /// second argument depends on the message, as each entry describes.
        /// </summary>
        public enum PPNMessage
        {
            /// <summary>
            /// 重新設定狀態消息:
            /// wParam = PowerSystemState|PowerDeviceGroup, lParam = 0
            /// </summary>
            PPN_REEVALUATESTATE = 1,
            
            /// <summary>
            /// 電源狀態改變消息: 
            /// wParam = new SystemPowerState, lParam bitmask is defined by:
            ///(POWER_STATE_RESUME) Resuming from the indicated power state
            ///  exactly one of the following flags will be set:
            ///= POWER_STATE_ON
            ///= POWER_STATE_SUSPEND
            ///= POWER_STATE_CRITICAL
            ///= POWER_STATE_BOOT
            ///= POWER_STATE_IDLE
            ///= POWER_STATE_RESET
            ///
            /// (POWER_STATE_OFF) Going to the indicated power state
            /// exaclty one of the following flags will be set:
            /// = POWER_STATE_USERIDLE
            /// </summary>
            PPN_POWERCHANGE = 2,
            
            /// <summary>
            /// 無人值守消息: 
            /// wParam = bIdleDetectorReset, lParam = last input timer reset
            /// </summary>
            PPN_UNATTENDEDMODE = 3,
            
            /// <summary>
            /// 喚醒按鈕按下消息: 
            /// wParam = 0, lParam = 0
            /// </summary>
            PPN_SUSPENDKEYPRESSED = 4,
            
            /// <summary>
            /// 電源按鈕按下消息: 
            /// wParam = 0, lParam = 0
            /// </summary>
            PPN_POWERBUTTONPRESSED = 4,
            
            /// <summary>
            /// 喚醒按鈕鬆開消息: 
            /// wParam = 0, lParam = 0
            /// </summary>
            PPN_SUSPENDKEYRELEASED = 5,
            
            /// <summary>
            /// 應用程序按鈕按下消息: 
            /// wParam = 0, lParam = 0
            /// </summary>
            PPN_APPBUTTONPRESSED = 6
        }

        /// <summary>
        /// Sequential layout keeps the eight ushort fields in the order the native call fills them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }


        //CE管理程式API
        [DllImport("CoreDll.dll")]
        public static extern int GetDevicePower(String device, DevicePowerFlags flags, out CEDEVICE_POWER_STATE PowerState);


        /// <summary>
        /// Returns true only when the given handle equals the current foreground window; a handle
        /// of a child control would not match.
        /// </summary>
        public static Boolean AmIActive(IntPtr hWnd)
        {
            return hWnd == GetForegroundWindow();
        }

        /// <summary>
        /// Turns the window border on or off by editing the style bits, then forces the frame to be
        /// redrawn.
        /// </summary>
        public static void ShowBorder(IntPtr handle, Boolean bShow)
        {
            // The whole style is read first so that only the border bit changes and every other
            // style bit is written back unchanged.
            int style = GetWindowLong(handle, GWL_STYLE);
            if (bShow)
                style |= WS_BORDER; // 加上邊欄
            else
                style &= ~(WS_BORDER);  // 停用邊欄

            // 再寫回Window
            SetWindowLong(handle, GWL_STYLE, style);
            // Without this FRAMECHANGED call the new style is stored but the non-client frame is
            // not recalculated, so the border may not appear or disappear.
            SetWindowPos(handle, IntPtr.Zero, 0, 0, 0, 0,
                SWP_NOSIZE | SWP_NOMOVE | SWP_FRAMECHANGED);
        }

        //Pocket PC 2005 or Pocket PC 2007
        //強制設備停止進入休眠狀態,直到下一次按下按鈕
        [DllImport("CoreDll.dll")]
        public static extern void SystemIdleTimerReset();
        //wince下保持螢幕長亮
        [DllImport("CoreDll.dll")]
        public static extern int PowerPolicyNotify(PPNMessage dwMessage, int option);
        
        
        /// <summary>
        /// SetLastError = true is what lets GetDeviceID read the failure reason through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "KernelIoControl", SetLastError = true)]
        
        private static extern Boolean KernelIoControl(Int32 dwIoControlCode,
        
        IntPtr lpInBuf,
       
        Int32 nInBufSize,
        
        Byte[] lpOutBuf,
        
        Int32 nOutBufSize,
       
        ref Int32 lpBytesReturned);

        private static Int32 METHOD_BUFFERED = 0;

        private static Int32 FILE_ANY_ACCESS = 0;
        
        private static Int32 FILE_DEVICE_HAL = 0x00000101;

        /// <summary>
        /// Built from the static fields above: (0x101 &lt;&lt; 16) | (0 &lt;&lt; 14) | (21 &lt;&lt;
        /// 2) | 0 gives 0x01010054.
        /// </summary>
        private static Int32 IOCTL_HAL_GET_DEVICEID = ((FILE_DEVICE_HAL) << 16) | ((FILE_ANY_ACCESS) << 14) | ((21) << 2) | (METHOD_BUFFERED);
        
        
        [DllImport("coredll.dll")]
        public static extern IntPtr GetCapture();

        // 取得前景Window, P/Invoke
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("coredll.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("coredll.dll")]
        public static extern void SetWindowLong(IntPtr hwnd, int nIndex, int dwNewLong);

        [DllImport("coredll.dll")]
        public static extern bool SetWindowPos(IntPtr hwnd, IntPtr hWndInsertAfter,
            int x, int y, int cx, int cy, int uflags);

        [DllImport("coredll.dll")]
        private static extern void GetSystemTime(ref SYSTEMTIME lpSystemTime);

        [DllImport("coredll.dll")]
        private static extern UInt32 SetSystemTime(ref SYSTEMTIME lpSystemTime);


        /// <summary>
        /// 取得裝置的識別碼
        /// </summary>
        /// <returns>Device ID</returns>
        public static string GetDeviceID()
       {
           int iLastError, dwPresetIDOffset, dwPlatformIDOffset, dwPresetIDBytes, dwPlatformIDBytes;

           // Twenty bytes leave room for five Int32 values: the size field plus the two
           // offset/length pairs read after the loop.
           Byte[] outBuffer = new Byte[20];

           Int32 dwBytesReturned;

           Boolean bKeepGoing = false;

           int iOutBufAllocSize = outBuffer.Length;

           // The first four bytes carry the buffer size to the call; with the initial buffer this
           // writes 20.
           BitConverter.GetBytes(iOutBufAllocSize).CopyTo(outBuffer, 0);

           dwBytesReturned = 0;
           // Repeats until the call succeeds; the only way to retry is the insufficient-buffer
           // case, the other failures throw.
           while (bKeepGoing == false)
           {
 
              // No input buffer is passed; the result goes into outBuffer, whose length the size
              // argument must match.
              if (KernelIoControl(IOCTL_HAL_GET_DEVICEID, IntPtr.Zero, 0, outBuffer, iOutBufAllocSize, ref dwBytesReturned))
           {
                 bKeepGoing = true;
            }

             else
             {
                  iLastError = Marshal.GetLastWin32Error();

                  switch (iLastError)
                  {
                         case ERROR_NOT_SUPPORTED:

                     throw new System.NotSupportedException("IOCTL_HAL_GET_DEVICEID is not supported on this device", new Win32Exception(iLastError));

                      case ERROR_INSUFFICIENT_BUFFER:

                      // On this error the code takes the required size from the first four bytes
                      // of the returned buffer and allocates a buffer of exactly that size.
                      iOutBufAllocSize = BitConverter.ToInt32(outBuffer, 0);

                      outBuffer = new Byte[iOutBufAllocSize];

                      // The new size is written into the new buffer's first four bytes before the
                      // loop calls again, just as for the first call.
                      BitConverter.GetBytes(iOutBufAllocSize).CopyTo(outBuffer, 0);break;

                      default:

                       // Any other error code ends the method with the native error number kept in
                       // the exception.
                       throw new Win32Exception(iLastError, "Unexpected error");

                 }
              }
          }

            // After success, bytes 4 to 19 hold two offset/length pairs that point into outBuffer
            // itself.
            dwPresetIDOffset = BitConverter.ToInt32(outBuffer, 4);

            dwPresetIDBytes = BitConverter.ToInt32(outBuffer, 8);

            dwPlatformIDOffset = BitConverter.ToInt32(outBuffer, 12);
           
             dwPlatformIDBytes = BitConverter.ToInt32(outBuffer, 16);


             StringBuilder Device_ID_StringBuilder = new StringBuilder();
             // Each byte becomes two uppercase hex digits, e.g. offset 20 with length 4 turns
             // bytes 20 to 23 into eight characters.
             for (int i = dwPresetIDOffset; i < dwPresetIDOffset + dwPresetIDBytes; i++)
             {

                 Device_ID_StringBuilder.Append(string.Format("{0:X2}", outBuffer[i]));

             }

             // The dash separates the two hex runs, so the result has the form PRESET-PLATFORM.
             Device_ID_StringBuilder.Append("-");

            for (int i = dwPlatformIDOffset; i < dwPlatformIDOffset + dwPlatformIDBytes; i++)
              {

                Device_ID_StringBuilder.Append(string.Format("{0:X2}", outBuffer[i])); }

            return Device_ID_StringBuilder.ToString();
        }



        /// <summary>
        /// 讀取系統時間
        /// </summary>
        /// <returns>System time</returns>
        public static DateTime GetTime()
        {
            // GetSystemTime fills the struct with the clock in UTC.
            SYSTEMTIME _st = new SYSTEMTIME();

            GetSystemTime(ref _st);

            // Milliseconds and day of week are not used, so the result is truncated to whole
            // seconds and its Kind is Unspecified even though the values are UTC.
            return new DateTime(_st.wYear, _st.wMonth, _st.wDay, _st.wHour, _st.wMinute, _st.wSecond);
        
        }




    }

}
