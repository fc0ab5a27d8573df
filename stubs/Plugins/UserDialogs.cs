// Stand-in for Acr.UserDialogs (not served here): the calls the app makes, shown by the host
// through Stubs.Phone. Alerts, confirms and progress dialogs wait for the person's answer.
using System;
using System.Threading.Tasks;
using Stubs;

namespace Acr.UserDialogs
{
    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public string CancelText { get; set; }
        public bool IsDeterministic { get; set; }
        public Action OnCancel { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
    }

    public interface IProgressDialog : IDisposable
    {
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(ConfirmConfig config);
        void Toast(string title);
        IProgressDialog Progress(ProgressDialogConfig config);
        void ShowSuccess(string message, int timeoutMillis = 2000);
        void ShowError(string message, int timeoutMillis = 2000);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        private class ProgressDialog : IProgressDialog
        {
            private readonly Prompt prompt;

            public ProgressDialog(ProgressDialogConfig config)
            {
                prompt = new Prompt { Title = config.Title, Message = "...", CancelText = config.CancelText, OnCancel = config.OnCancel };
            }

            public void Show() { Phone.Show(prompt); }
            public void Hide() { Phone.Remove(prompt); }
            public void Dispose() { Hide(); }
        }

        private class Closer : IDisposable
        {
            private readonly Prompt prompt;
            public Closer(Prompt prompt) { this.prompt = prompt; }
            public void Dispose() { Phone.Remove(prompt); }
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            return new Closer(Phone.Show(new Prompt { Title = title, Message = message, OkText = okText ?? "Ok" }));
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            return Phone.Show(new Prompt { Title = title, Message = message, OkText = okText ?? "Ok" }).Answer;
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            return Phone.Show(new Prompt { Title = config.Title, Message = config.Message, OkText = config.OkText, CancelText = config.CancelText }).Answer;
        }

        public void Toast(string title) { Phone.Say("Toast: " + title); }
        public IProgressDialog Progress(ProgressDialogConfig config) { return new ProgressDialog(config); }
        /// <summary>
        /// timeoutMillis is ignored: the notice stays among the phone's messages until the host
        /// takes them, while Acr.UserDialogs hides its notice after the timeout.
        /// </summary>
        public void ShowSuccess(string message, int timeoutMillis = 2000) { Phone.Say("Success: " + message); }
        public void ShowError(string message, int timeoutMillis = 2000) { Phone.Say("Error: " + message); }
    }
}
