/*
 * Drives the status window through its static members in one pass. Once the status text and close
 * handler are set, exactly one form is open. It stays hidden until SetVisible(true), even when
 * ShowForm is called. Progress updates set its bar and resize it. Closing runs the registered
 * handler on a thread other than the test's and leaves no instance.
 */
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ZennoVan.Common.VersionUpdater.Tests
{
    public class AppStarterTests
    {
        [Fact]
        public void StatusWindowOpensOnItsOwnThreadUpdatesShowsAndCloses()
        {
            var closedOnThread = -1;
            AppStarter.StatusText = "Starter";
            // The handler records the id of the thread it runs on, so -1 afterwards means it never
            // ran.
            AppStarter.SetFormCloseHandler((sender, e) => closedOnThread = Thread.CurrentThread.ManagedThreadId);
            var form = Application.OpenForms.OfType<AppStarter>().Single();
            Assert.True(AppStarter.IsInstanciated());
            Assert.Equal("Starter", form.Controls.Find("ulbStatus", true)[0].Text);

            // Hidden until SetVisible(true); the panels count only in a shown window.
            Assert.False(form.Visible);
            AppStarter.ProgressVisible = true;
            Assert.False(form.Visible);
            // A hidden form still returns OK from ShowForm, without becoming visible.
            Assert.Equal(DialogResult.OK, AppStarter.ShowForm());
            Assert.False(form.Visible);
            AppStarter.SetVisible(true);
            AppStarter.ShowForm();
            Assert.True(form.Visible);

            AppStarter.OnProgressEvent(null, "a.dll", 40);
            Assert.Equal(40, ((ProgressBar)form.Controls.Find("ultraProgressBar1", true)[0]).Value);
            int status = form.Controls.Find("pnlStatus", true)[0].Height, progress = form.Controls.Find("pnlProgress", true)[0].Height;
            // Height is the shown panels plus 50, so hiding the status panel leaves progress + 50.
            Assert.Equal(status + progress + 50, form.Height);
            AppStarter.StatusVisible = false;
            Assert.Equal(progress + 50, form.Height);

            AppStarter.CloseForm();
            Assert.NotEqual(-1, closedOnThread);
            // A different id from the test thread's shows the form runs and closes on its own
            // thread.
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, closedOnThread);
            Assert.False(AppStarter.IsInstanciated());
        }
    }
}
