using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace LTDClient.Core.Tests
{
    /// <summary>
    /// Works windows as a user does: finds their controls, and answers the dialogs that open
    /// while an action runs.
    /// </summary>
    internal static class Dialogs
    {
        internal static T Get<T>(object owner, string field) =>
            (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

        internal static void Raise(Control control, string onEvent, EventArgs args) =>
            control.GetType().GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });

        internal static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        internal static void Click(Form form, string buttonText) =>
            All(form).OfType<Button>().First(b => b.Text == buttonText).PerformClick();

        /// <summary>
        /// Runs action; each window that opens meanwhile gets the next answer, in order. Returns
        /// the texts of the windows answered.
        /// </summary>
        internal static List<string> Answering(Action action, params Action<Form>[] answers)
        {
            var pending = new Queue<Action<Form>>(answers);
            var seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            var texts = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !seen.Contains(f) && f.Visible);
                    if (form != null && pending.Count > 0)
                    {
                        seen.Add(form);
                        // Mono's message box draws its text itself instead of in a control.
                        var message = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(form);
                        texts.Add(form.Text + ": " + message + string.Join(" ", All(form).Select(c => c.Text)));
                        pending.Dequeue()(form);
                    }
                };
                timer.Start();
                action();
            }
            Assert.Empty(pending);
            return texts;
        }
    }
}
