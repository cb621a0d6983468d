/*
 * Adds WinForms helpers for the browser code. Two of them run an action on a control's UI thread,
 * one queued and one blocking, and skip it when the control is disposing, disposed or has no
 * handle. Others activate a control, test whether it is the innermost active control of its form,
 * and move focus to the next control across nested containers.
 */
using System;
using System.Windows.Forms;

namespace Com.Dalvedex.Browser
{
    public static class ControlExtensions
    {
        /// <summary>
        /// 判断是否为UI线程（如果不是，则开启一个UI线程）
        /// </summary>
        /// <param name="control"></param>
        /// <param name="action"></param>
        internal static void InvokeOnUiThreadIfRequired(this Control control, Action action)
        {
            // Without a handle, InvokeRequired and BeginInvoke cannot marshal, so the action is
            // silently dropped.
            if (control.Disposing || control.IsDisposed || !control.IsHandleCreated)
            {
                //Control isn't visible, ignore
                return;
            }
            if (control.InvokeRequired)
            {
                //Use BeginInvoke rather than Invoke to avoid potential deadlock vs calls to CefSharp sync methods eg GetSourceAsync.
                //https://code.google.com/p/chromiumembedded/issues/detail?id=1146
                control.BeginInvoke((Action)(() =>
                {
                    // The state is checked again inside the queued delegate, because the control
                    // may be disposed between queuing and execution.
                    if (control.Disposing || control.IsDisposed || !control.IsHandleCreated)
                    {
                        //Control is dispossed, don't exec action.
                        return;
                    }
                    action();
                }));
            }
            else
            {
                action();
            }
        }
        /// <summary>
        /// 判断是否为UI线程（如果不是，则开启一个UI线程），阻塞Invoke
        /// </summary>
        /// <param name="control"></param>
        /// <param name="action"></param>
        internal static void InvokeSyncOnUiThreadIfRequired(this Control control, Action action)
        {
            if (control.Disposing || control.IsDisposed || !control.IsHandleCreated)
            {
                //Control isn't visible, ignore
                return;
            }

            if (control.InvokeRequired)
            {
                // Invoke blocks the caller until the UI thread finishes the action. Unlike the
                // queued version, the control's state is not checked again inside the delegate.
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }
        /// <summary>
        /// 激活窗体
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public static bool Activate(this Control control)
        {
            // Asks the nearest container to activate the control. It returns false when there is
            // no container, otherwise the container's result.
            IContainerControl c = control.GetContainerControl();
            if (c != null)
            {
                return c.ActivateControl(control);
            }
            return false;
        }
        /// <summary>
        /// 判断是否是活跃控件
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public static bool IsActiveControl(this Control control)
        {
            Form form = control.FindForm();
            if (form == null)
            {
                return false;
            }
            Control activeControl = form.ActiveControl;
            // Follows ActiveControl down through nested ContainerControls until it meets the
            // control or reaches a non-container. The control counts as active only if the walk
            // ends on it.
            while (activeControl != null && activeControl is ContainerControl && control != activeControl)
            {
                var ctl = (activeControl as ContainerControl);
                if (ctl != null)
                {
                    activeControl = ctl.ActiveControl;
                }
            }
            return (control == activeControl);
        }
        /// <summary>
        /// Tries to move focus within the nearest container, using tab stops, nested controls and
        /// no wrapping. When that fails it moves outward to the parent's container, stopping once a
        /// move succeeds or the top control has no parent.
        /// </summary>
        public static void SelectNextControl(this Control control, bool next)
        {
            IContainerControl containerControl = control.GetContainerControl();
            while (containerControl != null)
            {
                Control ctl = containerControl as Control;
                if (ctl == null)
                    break;
                Control tmp = containerControl.ActiveControl;

                if (ctl.SelectNextControl(tmp, next, true, true, false) ||
                    ctl.Parent == null)
                {
                    break;
                }
                containerControl = ctl.Parent.GetContainerControl();
            }
        }
    }
}
