using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EMLtoMSGConverter.Tests
{
    /// <summary>
    /// Answers the modal dialogs that an action raises, with a WinForms timer on the test thread.
    /// </summary>
    internal static class Dialogs
    {
        /// <summary>
        /// Runs action, then pumps messages until count dialogs have been answered by clicking
        /// their button with the text buttonText (a folder dialog first gets folder as its
        /// selected path). Returns how many were answered.
        /// </summary>
        internal static int Answer(string buttonText, int count, Action action, string folder = null)
        {
            int answered = 0;
            using (Timer timer = new Timer())
            {
                timer.Interval = 10;
                timer.Tick += delegate
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToArray())
                    {
                        FolderBrowserDialog folderDialog = dialog.GetType().GetField("owner", PrivateField.Flags)?.GetValue(dialog) as FolderBrowserDialog;
                        if (folderDialog != null)
                        {
                            folderDialog.SelectedPath = folder;
                        }
                        Button button = dialog.Controls.OfType<Button>().FirstOrDefault(candidate => candidate.Text == buttonText);
                        if (button != null)
                        {
                            answered++;
                            button.PerformClick();
                        }
                    }
                };
                timer.Start();
                action();
                Stopwatch waited = Stopwatch.StartNew();
                while (answered < count && waited.Elapsed.TotalSeconds < 20)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }
            }
            return answered;
        }
    }
}

namespace EMLtoMSGConverter.Tests
{
    internal static class PrivateField
    {
        internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;

        internal static object Get(object target, string field)
        {
            return target.GetType().GetField(field, Flags).GetValue(target);
        }

        internal static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, Flags).SetValue(target, value);
        }
    }
}
