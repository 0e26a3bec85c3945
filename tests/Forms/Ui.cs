using System.Collections.Generic;
using System.Windows.Forms;

namespace Sig.Tests.Forms
{
    /// <summary>
    /// Reaches a form's controls by their designer names and answers the modal windows an action opens:
    /// a file dialog gets the path typed into its name box and is confirmed; any other window (a
    /// MessageBox) is closed and its caption recorded.
    /// </summary>
    static class Ui
    {
        public static T Get<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        public static List<string> Answering(string? path, System.Action action)
        {
            var closed = new List<string>();
            var ticks = 0;
            using var timer = new System.Windows.Forms.Timer { Interval = 500 };
            timer.Tick += (_, _) =>
            {
                foreach (Form window in Application.OpenForms)
                {
                    if (!window.Modal || !window.Visible) continue;
                    // Confirmed at once, Mono's file dialog hangs; it is answered after two seconds.
                    if (++ticks % 4 != 0) return;
                    if (path != null && window.ActiveControl is ComboBox name)
                    {
                        name.Text = path;
                        window.BeginInvoke(new System.Action(window.AcceptButton.PerformClick));
                    }
                    else
                    {
                        closed.Add(window.Text);
                        window.Close();
                    }
                    return;
                }
            };
            timer.Start();
            action();
            return closed;
        }
    }
}
