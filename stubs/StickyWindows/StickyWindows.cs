// Stand-in for the StickyWindows library, which no package registry serves: only the members that
// SIInformer2's MainWindow calls. Registered windows snap to the screen's work area edges and to
// each other's edges while they are moved (Win32 WM_MOVING).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace StickyWindows
{
    /// <summary> A window that carries native behaviors. </summary>
    public interface INativeBehavioral
    {
        NativeBehaviors NativeBehaviors { get; set; }
    }

    /// <summary> The windows that snap to each other. </summary>
    public static class WindowManager
    {
        internal static readonly List<Window> Windows = new List<Window>();

        public static void RegisterWindow(Window window)
        {
            if (!Windows.Contains(window))
                Windows.Add(window);
        }

        public static void UnregisterWindow(Window window)
        {
            Windows.Remove(window);
        }
    }

    /// <summary> The behaviors of one window, fed with its messages. </summary>
    public class NativeBehaviors : Collection<SnapToBehavior>
    {
        public NativeBehaviors(Window window)
        {
            var handle = new WindowInteropHelper(window).Handle;
            if (handle != IntPtr.Zero)
                HwndSource.FromHwnd(handle).AddHook(WndProc);
            else
                window.SourceInitialized += (o, e) =>
                    HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            foreach (var behavior in this)
                behavior.WndProc(hwnd, msg, wParam, lParam, ref handled);
            return IntPtr.Zero;
        }
    }

    /// <summary> Snaps OriginalForm to the work area and to the other registered windows. </summary>
    public class SnapToBehavior
    {
        private const int WmMoving = 0x0216;

        /// <summary> in device pixels </summary>
        private const int SnapDistance = 10;

        public Window OriginalForm { get; set; }

        [StructLayout(LayoutKind.Sequential)]
        private struct Rect
        {
            public int Left, Top, Right, Bottom;
        }

        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != WmMoving || OriginalForm == null)
                return IntPtr.Zero;
            var source = PresentationSource.FromVisual(OriginalForm);
            var toDevice = source != null ? source.CompositionTarget.TransformToDevice : Matrix.Identity;
            var rect = (Rect)Marshal.PtrToStructure(lParam, typeof(Rect));

            var xs = new List<double>();
            var ys = new List<double>();
            var area = SystemParameters.WorkArea;
            Add(xs, ys, area.Left, area.Top, area.Right, area.Bottom, toDevice);
            foreach (var window in WindowManager.Windows)
                if (window != OriginalForm && window.IsVisible)
                    Add(xs, ys, window.Left, window.Top, window.Left + window.ActualWidth, window.Top + window.ActualHeight, toDevice);

            int dx = Shift(rect.Left, rect.Right, xs);
            int dy = Shift(rect.Top, rect.Bottom, ys);
            rect.Left += dx;
            rect.Right += dx;
            rect.Top += dy;
            rect.Bottom += dy;
            Marshal.StructureToPtr(rect, lParam, false);
            handled = true;
            return IntPtr.Zero;
        }

        private static void Add(List<double> xs, List<double> ys, double left, double top, double right, double bottom, Matrix toDevice)
        {
            xs.Add(left * toDevice.M11);
            xs.Add(right * toDevice.M11);
            ys.Add(top * toDevice.M22);
            ys.Add(bottom * toDevice.M22);
        }

        /// <summary> The move that brings the nearer edge onto a line closer than SnapDistance. </summary>
        private static int Shift(int start, int end, IEnumerable<double> lines)
        {
            int best = 0;
            int bestDistance = SnapDistance + 1;
            foreach (var line in lines)
                foreach (var edge in new[] {start, end})
                {
                    int shift = (int)Math.Round(line) - edge;
                    if (Math.Abs(shift) < bestDistance)
                    {
                        best = shift;
                        bestDistance = Math.Abs(shift);
                    }
                }
            return best;
        }
    }
}
