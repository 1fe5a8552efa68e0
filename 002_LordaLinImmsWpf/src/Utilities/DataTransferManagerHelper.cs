/*
 * Opens the Windows share feature from a desktop window handle through the COM interop interface
 * of DataTransferManager. The interop object is obtained with As on each access and is then used
 * to get the per-window manager or to show the share UI for that window.
 */
using System;
using System.Runtime.InteropServices;
using WinRT;
using Windows.ApplicationModel.DataTransfer;

namespace LordaLin.Imms.Wpf.Utilities
{
    public static class DataTransferManagerHelper
    {
        [ComImport]
        [Guid("3A3DCD6C-3EAB-43DC-BCDE-45671CE800C8")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IDataTransferManagerInterop
        {
            IntPtr GetForWindow([In] IntPtr appWindow, [In] ref Guid riid);
            void ShowShareUIForWindow(IntPtr appWindow);
        }

        /// <summary>
        /// Interface id passed to GetForWindow to request the DataTransferManager interface back.
        /// </summary>
        static readonly Guid DtmIid = new Guid(0xa5caee9b, 0x8708, 0x49d1, 0x8d, 0x36, 0x67, 0xd2, 0x5a, 0x8d, 0xa0, 0x0c);

        private static IDataTransferManagerInterop DataTransferManagerInterop => DataTransferManager.As<IDataTransferManagerInterop>();

        public static DataTransferManager GetForWindow(IntPtr hwnd)
        {
            // Copied into a local because the interop method takes the id by ref, which a static
            // readonly field cannot be passed as.
            var iid = DtmIid;
            var result = DataTransferManagerInterop.GetForWindow(hwnd, ref iid);
            // Wraps the returned raw ABI pointer in a projected DataTransferManager.
            return DataTransferManager.FromAbi(result);
        }

        public static void ShowShareUiForWindow(IntPtr hwnd)
        {
            DataTransferManagerInterop.ShowShareUIForWindow(hwnd);
        }
    }
}
