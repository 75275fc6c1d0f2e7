using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace NotionLiteBaseUtil.Tests
{
    /// <summary>
    /// Runs the program's own entry point on the UI thread, so a test can act on its windows as a
    /// user does while the program's message loop keeps running.
    /// </summary>
    internal sealed class RunningProgram : IDisposable
    {
        // Mono's WindowsFormsSynchronizationContext posts to a control of the first UI thread, so
        // every run of the program shares one UI thread.
        private static readonly BlockingCollection<Action> UiWork = StartUiThread();

        private readonly ManualResetEventSlim exited = new ManualResetEventSlim();

        public RunningProgram()
        {
            // No test sends to the broadcast address: searches and set-ups go to the stand-in.
            Properties.Settings.Default["BroadcastAddress"] = BaseUnits.Address;
            UiWork.Add(() =>
            {
                typeof(NotionLiteBaseUtil).Assembly.EntryPoint.Invoke(null, null);
                this.exited.Set();
            });
            this.MainForm = (NotionLiteBaseUtil)this.WaitForWindow(form => form is NotionLiteBaseUtil);
        }

        private static BlockingCollection<Action> StartUiThread()
        {
            var work = new BlockingCollection<Action>();
            var uiThread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            uiThread.IsBackground = true;
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            return work;
        }

        public NotionLiteBaseUtil MainForm { get; private set; }

        public T Ui<T>(Func<T> action)
        {
            return (T)this.MainForm.Invoke(action);
        }

        public void Ui(Action action)
        {
            this.MainForm.Invoke(action);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Clicks a menu item or button of a window, as the mouse would; it does not wait for what
        /// the click does, since that may be a modal window.
        /// </summary>
        public void Click(object owner, string name)
        {
            object control = Field<object>(owner, name);
            this.MainForm.BeginInvoke(new Action(() =>
            {
                (control as ToolStripItem)?.PerformClick();
                (control as Button)?.PerformClick();
            }));
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (DateTime end = DateTime.Now.AddSeconds(15); !condition(); Thread.Sleep(50))
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("Waited in vain");
                }
            }
        }

        public Form WaitForWindow(Func<Form, bool> match)
        {
            Form found = null;
            WaitFor(() => (found = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(form => form.IsHandleCreated && match(form))) != null);
            return found;
        }

        /// <summary>
        /// Waits for a message box with this caption and closes it.
        /// </summary>
        public void Dismiss(string caption)
        {
            Form message = this.WaitForWindow(form => form != this.MainForm && form.Text == caption);
            message.Invoke(new Action(message.Close));
        }

        public string StatusAfterSearch()
        {
            this.StatusOnceSearchEnds();
            this.Click(this.MainForm, "searchToolStripMenuItem");
            return this.StatusOnceSearchEnds();
        }

        /// <summary>
        /// Search is disabled while a search or set-up runs.
        /// </summary>
        public string StatusOnceSearchEnds()
        {
            WaitFor(() => this.Ui(() => Field<ToolStripMenuItem>(this.MainForm, "searchToolStripMenuItem").Enabled));
            return this.Ui(() => Field<ToolStripStatusLabel>(this.MainForm, "statusLabel").Text);
        }

        public bool Exited()
        {
            return this.exited.Wait(TimeSpan.FromSeconds(10));
        }

        public void Dispose()
        {
            if (!this.exited.IsSet)
            {
                this.MainForm.BeginInvoke(new Action(() => Application.Exit()));
                this.Exited();
            }
        }
    }
}
