// Part of the phone's stand-in (no phone here): what the phone shows besides the app's pages.
// Dialogs wait here until the person at the host (or a test) answers them; toasts, notices and
// notifications wait until the host prints them. The plug-in stand-ins in this folder use it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Stubs
{
    /// <summary>A dialog that waits for an answer: an alert, a confirm, a permission request or a progress dialog.</summary>
    public class Prompt
    {
        private readonly TaskCompletionSource<bool> answer = new TaskCompletionSource<bool>();

        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; }
        public string CancelText { get; set; }
        /// <summary>Runs when the person cancels (progress dialogs).</summary>
        public Action OnCancel { get; set; }

        public Task<bool> Answer { get { return answer.Task; } }

        /// <summary>Closes the prompt with the person's answer: yes/ok is true, no/cancel false.</summary>
        public void Close(bool yes)
        {
            Phone.Remove(this);
            if (!yes)
                OnCancel?.Invoke();
            answer.TrySetResult(yes);
        }

        public override string ToString()
        {
            var buttons = OkText == null ? "" : " [" + OkText + (CancelText == null ? "" : " / " + CancelText) + "]";
            if (OkText == null && CancelText != null)
                buttons = " [" + CancelText + "]";
            return (string.IsNullOrEmpty(Title) ? "" : Title.Trim() + ": ") + (Message ?? "").Trim() + buttons;
        }
    }

    public static class Phone
    {
        private static readonly object sync = new object();
        private static readonly List<Prompt> prompts = new List<Prompt>();
        private static readonly List<string> messages = new List<string>();

        /// <summary>The app's private data folder (XDG_DATA_HOME as .NET resolves it).</summary>
        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>Open prompts, the newest (the one on top) last.</summary>
        public static List<Prompt> Prompts
        {
            get { lock (sync) return new List<Prompt>(prompts); }
        }

        public static Prompt Show(Prompt prompt)
        {
            lock (sync) prompts.Add(prompt);
            return prompt;
        }

        internal static void Remove(Prompt prompt)
        {
            lock (sync) prompts.Remove(prompt);
        }

        /// <summary>A passing message: a toast, a success or error notice, a notification.</summary>
        public static void Say(string text)
        {
            lock (sync) messages.Add(text);
        }

        /// <summary>The messages said since the last call.</summary>
        public static List<string> TakeMessages()
        {
            lock (sync)
            {
                var taken = new List<string>(messages);
                messages.Clear();
                return taken;
            }
        }

        /// <summary>Runs the action on the main thread, as the phone raises plug-in events, and waits for it.</summary>
        public static Task OnMainThread(Action action)
        {
            if (Device.PlatformServices == null || !Device.IsInvokeRequired)
            {
                action();
                return Task.CompletedTask;
            }
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(() =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }
    }
}
