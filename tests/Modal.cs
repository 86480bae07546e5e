using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace BelviMex.Tests
{
    /// <summary>
    /// Stands in for the person at the handheld: while an action runs, each window it opens is
    /// handed once to an answer, which closes it or works it.
    /// </summary>
    internal static class Modal
    {
        public static List<string> Run(Action action, Action<Form> answer)
        {
            return Run(action, form =>
            {
                answer(form);
                return true;
            });
        }

        /// <summary>
        /// As Run, with an answer that returns false to leave the window alone for now; it is
        /// offered again on the next tick.
        /// </summary>
        public static List<string> Run(Action action, Func<Form, bool> answer)
        {
            List<string> opened = new List<string>();
            HashSet<Form> seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            HashSet<Form> recorded = new HashSet<Form>();
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.Visible && seen.Add(form))
                    {
                        if (recorded.Add(form))
                        {
                            opened.Add(form.GetType().Name + ": " + form.Text);
                        }
                        if (!answer(form))
                        {
                            seen.Remove(form);
                        }
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
            }
            return opened;
        }

        /// <summary>
        /// Clicks a control, as a tap on the handheld would.
        /// </summary>
        public static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// Calls a form's own handler, as a click or key on the handheld would.
        /// </summary>
        public static void Invoke(object target, string handler, params object[] args)
        {
            target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }
    }
}
