using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataNormGenerator.Tests
{
    /// <summary>
    /// Answers the modal dialogs of the program as a user would (Mono's Windows Forms under Xvfb):
    /// each answer is taken by the next dialog that opens, and every dialog is logged as
    /// "title: text".
    /// </summary>
    internal static class UiDriver
    {
        private static readonly Queue<Action<Form>> s_Answers = new Queue<Action<Form>>();
        private static Timer s_Timer;
        private static Form s_Answered;

        public static readonly List<string> Dialogs = new List<string>();

        public static void Answer(Action<Form> answer)
        {
            s_Answers.Enqueue(answer);
            if (s_Timer != null) return;
            s_Timer = new Timer { Interval = 100 };
            s_Timer.Tick += delegate
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                // a file or folder dialog keeps its form, so it counts as answered only while shown
                if (s_Answered != null && !s_Answered.Visible) s_Answered = null;
                if (dialog == null || s_Answers.Count == 0 || dialog == s_Answered) return;
                s_Answered = dialog;
                var text = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                Dialogs.Add(dialog.Text + ": " + text?.GetValue(dialog));
                s_Answers.Dequeue()(dialog);
            };
            s_Timer.Start();
        }

        /// <summary>
        /// Answers a message box with the given button.
        /// </summary>
        public static void AnswerMessage(DialogResult result)
        {
            Answer(dialog => dialog.DialogResult = result);
        }

        /// <summary>
        /// Presses the button of that caption in a file or folder dialog.
        /// </summary>
        public static void AnswerDialog(string button)
        {
            Answer(dialog => Buttons(dialog).First(b => b.Text == button).PerformClick());
        }

        public static void Reset()
        {
            s_Answers.Clear();
            Dialogs.Clear();
        }

        public static T Control<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true).Single();
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static IEnumerable<Button> Buttons(Control control)
        {
            foreach (Control child in control.Controls)
            {
                if (child is Button button) yield return button;
                foreach (Button inner in Buttons(child)) yield return inner;
            }
        }
    }
}
