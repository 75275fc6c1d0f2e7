using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace NotionLiteBaseUtil.Tests
{
    /// <summary>
    /// Runs the program's own entry point on a UI thread of its own, so a test can act on its
    /// windows as a user does while the program's message loop keeps running.
    /// </summary>
    internal sealed class RunningProgram : IDisposable
    {
        private readonly Thread uiThread;

        public RunningProgram()
        {
            this.uiThread = new Thread(() => typeof(NotionLiteBaseUtil).Assembly.EntryPoint.Invoke(null, null));
            this.uiThread.SetApartmentState(ApartmentState.STA);
            this.uiThread.Start();
            this.MainForm = (NotionLiteBaseUtil)this.WaitForWindow(form => form is NotionLiteBaseUtil);
        }

        public NotionLiteBaseUtil MainForm { get; private set; }

        public T Ui<T>(Func<T> action)
        {
            return (T)this.MainForm.Invoke(action);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// Clicks a menu item or button of a window, as the mouse would.
        /// </summary>
        public void Click(object owner, string name)
        {
            this.Ui(() =>
            {
                object control = Field<object>(owner, name);
                (control as ToolStripItem)?.PerformClick();
                (control as Button)?.PerformClick();
                return true;
            });
        }

        public Form WaitForWindow(Func<Form, bool> match)
        {
            for (DateTime end = DateTime.Now.AddSeconds(15); DateTime.Now < end; Thread.Sleep(50))
            {
                Form found = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(form => form.IsHandleCreated && match(form));
                if (found != null)
                {
                    return found;
                }
            }
            throw new TimeoutException("No such window opened");
        }

        public bool Exited()
        {
            return this.uiThread.Join(TimeSpan.FromSeconds(10));
        }

        public void Dispose()
        {
            if (this.uiThread.IsAlive)
            {
                this.MainForm.BeginInvoke(new Action(() => Application.Exit()));
                this.Exited();
            }
        }
    }
}
