/*
 * Drives the screen for tests: Run starts a 50 ms Windows Forms timer and then runs the code,
 * whose modal windows keep the message loop turning so the timer ticks. On each tick, if the
 * topmost visible form matches the step at the head of the queue, that step is dequeued and its
 * action is posted to the form. On and Box build steps, and Click, Find and DeviceChange help
 * actions. After 300 ticks or a failure, every tick closes the open forms so the code can return.
 * Run then rethrows the first failure and asserts that no steps are left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// Plays the person at the screen: while the code under test runs, a timer waits for the window of each
    /// step in turn, on top, and acts on it. Message boxes (VceMessageBox and Windows Forms' own) are
    /// answered through their buttons.
    /// </summary>
    internal static class Ui
    {
        internal sealed class Step
        {
            public Func<Form, bool> Match;
            public Action<Form> Act;
        }

        public static Step On<T>(Action<T> act) where T : Form
        {
            // Match tests the runtime type, so a step for a base form also takes derived forms.
            return new Step { Match = f => f is T, Act = f => act((T)f) };
        }

        /// <summary>Keeps the caption and text of a message box, then presses its button of this text.</summary>
        public static Step Box(string button, List<string> texts)
        {
            return new Step { Match = IsBox, Act = f => { texts.Add(f.Text + ": " + BoxText(f)); Click(f, button); } };
        }

        static bool IsBox(Form form)
        {
            // Message box classes are matched by type name alone.
            return form.GetType().Name == "InternalMessageBox" || form.GetType().Name == "MessageBoxForm";
        }

        static string BoxText(Form box)
        {
            RichTextBox text = box.Controls.OfType<RichTextBox>().FirstOrDefault();
            // Uses a RichTextBox child when there is one, else reads a private field by
            // reflection.
            return (text != null) ? text.Text
                : (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Single throws unless exactly one control of that name exists anywhere below parent.
            return (T)parent.Controls.Find(name, true).Single();
        }

        static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public static void Click(Control parent, string text)
        {
            // All searches depth-first; First throws when no visible button has exactly this text.
            All(parent).OfType<Button>().First(b => b.Text == text && b.Visible).PerformClick();
        }

        /// <summary>What Windows Forms does when a device arrives: hands WM_DEVICECHANGE to each message filter.</summary>
        public static void DeviceChange()
        {
            Message message = Message.Create(IntPtr.Zero, 0x0219, new IntPtr(0x8000), IntPtr.Zero);
            IEnumerable filters = (IEnumerable)typeof(Application).GetField("message_filters", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The list copy keeps the loop stable if a filter changes the filter list.
            foreach (IMessageFilter filter in filters.Cast<IMessageFilter>().ToList())
            {
                filter.PreFilterMessage(ref message);
            }
        }

        public static void Run(Action code, params Step[] steps)
        {
            Queue<Step> pending = new Queue<Step>(steps);
            HashSet<Form> answered = new HashSet<Form>();
            Exception failure = null;
            bool busy = false;
            int ticks = 0;
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    List<Form> open = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
                    // At 50 ms, 300 ticks is about 15 seconds.
                    if (++ticks > 300 || failure != null)
                    {
                        open.ForEach(f => f.Close());
                        return;
                    }
                    Form top = open.LastOrDefault();
                    // Only boxes are recorded in answered, so one ordinary form can serve several
                    // steps in turn.
                    if (busy || pending.Count == 0 || top == null || answered.Contains(top) || !pending.Peek().Match(top))
                    {
                        return;
                    }
                    Step step = pending.Dequeue();
                    if (IsBox(top))
                    {
                        answered.Add(top);
                    }
                    busy = true;
                    // The action runs later on the UI thread. busy is cleared before it starts, so
                    // while an action shows a modal window, ticks can still serve that window.
                    top.BeginInvoke((MethodInvoker)delegate
                    {
                        busy = false;
                        try
                        {
                            step.Act(top);
                        }
                        catch (Exception e)
                        {
                            // Only the first exception is kept.
                            failure = failure ?? e;
                        }
                    });
                };
                timer.Start();
                code();
            }
            if (failure != null)
            {
                // Rethrows with its original stack trace.
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
            Assert.AreEqual(0, pending.Count, "windows that did not come");
        }
    }
}
