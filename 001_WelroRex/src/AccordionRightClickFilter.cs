/*
 * Implements a message filter that consumes right-button presses and releases aimed at a target
 * control or any control it contains. The press is swallowed with no callback. The release is also
 * swallowed, and its position is converted from the clicked control's client coordinates to the
 * target's client coordinates and passed to the callback. Messages for any other window pass
 * through untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelroRex
{
    /// <summary>
    /// Tüm uygulamadaki sağ tuş basma/kaldırma mesajlarını dinler. Hedef kontrolde
    /// (ve alt kontrollerinde) gerçekleşenleri yutar; tuş kaldırıldığında tıklama
    /// noktasını hedef kontrolün istemci koordinatlarında geri bildirir.
    /// </summary>
    internal class AccordionRightClickFilter : IMessageFilter
    {
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_RBUTTONUP = 0x0205;

        /// <summary>
        /// The container whose whole subtree is covered; a hit on any descendant is reported
        /// relative to this control.
        /// </summary>
        private readonly Control _target;
        private readonly Action<Point> _onRightClick;

        public AccordionRightClickFilter(Control target, Action<Point> onRightClick)
        {
            _target = target;
            _onRightClick = onRightClick;
        }

        /// <summary>
        /// Resolves the window handle to a WinForms control; handles that belong to no managed
        /// control yield null and are treated as outside the target.
        /// </summary>
        private bool IsTargetControl(IntPtr hWnd)
        {
            var hoverControl = Control.FromHandle(hWnd);
            return hoverControl != null && (hoverControl == _target || _target.Contains(hoverControl));
        }

        public bool PreFilterMessage(ref Message m)
        {
            // Swallowing the press too stops the control from seeing an unmatched down/up pair.
            if (m.Msg == WM_RBUTTONDOWN && IsTargetControl(m.HWnd))
                return true;

            if (m.Msg != WM_RBUTTONUP)
                return false;

            if (!IsTargetControl(m.HWnd))
                return false;

            var control = Control.FromHandle(m.HWnd);
            // LParam packs the client position as low word x and high word y; for example
            // 0x00320014 gives x = 20, y = 50.
            int x = (int)(m.LParam.ToInt64() & 0xFFFF);
            int y = (int)((m.LParam.ToInt64() >> 16) & 0xFFFF);
            // The coordinates are relative to the control actually hit, which may be a child, so
            // they go through screen space to become relative to the target.
            var screenPoint = control.PointToScreen(new Point(x, y));
            var targetPoint = _target.PointToClient(screenPoint);

            _onRightClick(targetPoint);
            return true;
        }
    }
}
