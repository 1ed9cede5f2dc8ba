/*
 * A single status window runs on its own STA thread with its own message loop, and other threads
 * drive it through static members. The first static call that reaches Instance starts that thread,
 * which builds the form, hooks Load and calls Application.Run, while the caller blocks until Load
 * signals that the window exists. Each instance setter marshals to the form thread with Invoke
 * when needed. The visibility and progress setters then resize the form to its visible panels and
 * apply IsVisible. Closing clears the instance, so a later static call creates a fresh thread and
 * window.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace ZennoVan.Common.VersionUpdater
{
    public partial class AppStarter : Form
    {
        private delegate void Callback();
        private delegate DialogResult DialogResultCallback(string filename);
        private delegate void SetStatusCallback(string text);
        private delegate void SetVisibleCallback(bool visible);
        private static object _locker = new object();
        /// <summary>
        /// Set by _form_Load once the form thread has created the window, so Instance never returns
        /// a form that cannot yet accept Invoke; being auto-reset, each signal releases one wait.
        /// </summary>
        private static AutoResetEvent _waitHandle = new AutoResetEvent(false);
        private static AppStarter _form = null;
        private static Thread _formThread = null;

        public event FormClosedEventHandler CloseEvent;
        public AppStarter()
        {
            InitializeComponent();
        }

        public static string StatusText
        {
            set
            {
                AppStarter.Instance.SetStatusText(value);
            }
        }

        public static bool ProgressVisible
        {
            set
            {
                AppStarter.Instance.SetProgressVisible(value);
            }
        }

        public static bool StatusVisible
        {
            set
            {
                AppStarter.Instance.SetStatusVisible(value);
            }
        }

        public static void SetFormCloseHandler(FormClosedEventHandler eventHandler)
        {
            AppStarter.Instance.CloseEvent += eventHandler;
        }

        public static void OnProgressEvent(object sender, string fileName, int percent)
        {
            AppStarter.Instance.SetOnProgressEvent(sender, fileName, percent);
        }

        public static DialogResult ShowForm()
        {
            return AppStarter.Instance._show(null);
        }

        public static void CloseForm()
        {
            // Without a window there is nothing to close.
            if (!IsInstanciated())
                return;
            try
            {
                AppStarter.Instance._form_close();
                _formThread.Abort();
            }
            catch (Exception)
            { }
        }

        public static void SetVisible(bool value)
        {
            AppStarter.Instance.IsVisible = value;
        }

        private static AppStarter Instance
        {
            get
            {
                // The lock is held through the wait, so concurrent first callers queue behind a
                // single thread start instead of each creating a form.
                lock (_locker)
                {
                    if (_form == null)
                    {
                        // GetInstance assigns _form before Application.Run, and Load fires inside
                        // Run, so _form is set by the time WaitOne returns.
                        _formThread = new Thread(GetInstance);
                        _formThread.SetApartmentState(ApartmentState.STA);
                        _formThread.Start();
                        _waitHandle.WaitOne();
                    }
                    return _form;
                }
            }
        }

        /// <summary>
        /// Reads _form without the lock, so the answer can change as soon as it returns.
        /// </summary>
        public static bool IsInstanciated()
        {
            return _form != null;
        }

        private static void _form_Load(Object sender, EventArgs e)
        {
            if (_waitHandle != null)
                _waitHandle.Set();
        }

        private static void GetInstance()
        {
            _form = new AppStarter();
            _form.Load += _form_Load;
            Application.Run(_form);
        }

        /// <summary>
        /// Defaults to false, which keeps the window hidden; SetVisibleCore and ShowStatus both
        /// apply it, and _show does nothing while it is false.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Application.Run shows the window at once, which also raises Load. Until IsVisible is
        /// set the window is hidden again in the same call, before it is drawn.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(value);
            if (value && !IsVisible)
                base.SetVisibleCore(false);
        }

        public void SetOnProgressEvent(object sender, string fileName, int percent)
        {
            // Re-enters through the static OnProgressEvent, which reaches this same form through
            // Instance and takes the else branch on the form thread.
            if (this.InvokeRequired)
                this.Invoke(new Resco.IO.Zip.ProgressDelegate(AppStarter.OnProgressEvent), new object[] { sender, fileName, percent });
            else
            {
                // ProgressBar throws ArgumentOutOfRangeException outside Minimum..Maximum, which
                // the designer leaves at 0 to 100.
                this.ultraProgressBar1.Value = percent;
                ShowStatus();
            }
        }

        public void SetStatusText(string value)
        {
            if (this.ulbStatus.InvokeRequired)
                this.Invoke(new SetStatusCallback(SetStatusText), new object[] { value });
            else
                this.ulbStatus.Text = value;
        }

        public void SetProgressVisible(bool value)
        {
            if (this.InvokeRequired)
                this.Invoke(new SetVisibleCallback(SetProgressVisible), new object[] { value });
            else
            {
                this.pnlProgress.Visible = value;
                ShowStatus();
            }
        }

        public void SetStatusVisible(bool value)
        {
            if (this.InvokeRequired)
                this.Invoke(new SetVisibleCallback(SetStatusVisible), new object[] { value });
            else
            {
                this.pnlStatus.Visible = value;
                ShowStatus();
            }
        }

        private void ShowStatus()
        {
            // Sums the heights of the visible panels: with only pnlStatus (71) visible the form
            // becomes 121 tall, and with both panels (71 + 66) it becomes 187.
            int height = 0;
            foreach (Control control in this.flowLayoutPanel1.Controls)
                if(control.Visible)
                    height += control.Height;
            this.Height = height + 50;

            // Every visibility or progress change re-applies IsVisible, so these calls can also
            // show or hide the window.
            this.Visible = IsVisible;
            this.Refresh();
        }

        public void _form_close()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Callback(_form_close));
            }
            else
            {
                Close();
            }
        }

        public DialogResult _show(String fileName)
        {
            if (!IsVisible)
            {
                return DialogResult.OK;
            }
            else if (this.InvokeRequired)
            {
                // Passes null as the file name, which _show ignores; on the form thread the call
                // takes the last branch.
                return (DialogResult)this.Invoke(new DialogResultCallback(_show), new object[] { null });
            }
            else
            {
                // Show is modeless, so ShowForm returns OK at once instead of waiting for a user
                // choice.
                base.Show();
                return DialogResult.OK;
            }
        }

        private void AppStarter_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clearing the instance means the next static call starts a new thread and window. The
            // lock keeps Instance from returning the instance cleared between its check and return.
            lock (_locker)
                _form = null;
            // Raised after _form is cleared, so a handler that uses AppStarter's static members
            // starts a new window.
            if (CloseEvent != null)
                CloseEvent(sender, e);
        }
    }
}
