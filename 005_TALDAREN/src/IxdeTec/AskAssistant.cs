using System;

namespace IxdeTec
{
    // An AI chat site Ask can show: its own hosts, where it signs in, its pages, and how its
    // message box and send button are found.
    public class AskAssistant
    {
        // Sign-in hosts any of them may pass through.
        public static readonly string[] CommonSignIn = { "login.microsoftonline.com", "login.live.com", "appleid.apple.com", "github.com" };

        public string Id, Start, NewChat, Login;
        public string[] Own, Auth, Boxes, Sends;
        // Own hosts match only exactly, not their subdomains.
        public bool Exact;
        // Each keeps its sign-in in a browser profile of its own.
        public string Profile { get { return "ask-" + Id; } }

        static readonly AskAssistant[] Known = {
            new AskAssistant { Id = "chatgpt", Own = new[] { "chatgpt.com" }, Auth = new[] { "auth.openai.com", "openai.com" },
                Start = "https://chatgpt.com/", NewChat = "https://chatgpt.com/", Login = "https://chatgpt.com/auth/login",
                Boxes = new[] { "#prompt-textarea" }, Sends = new[] { "button[data-testid='send-button']" } },
            new AskAssistant { Id = "claude", Own = new[] { "claude.ai" }, Auth = new[] { "anthropic.com" },
                Start = "https://claude.ai/new", NewChat = "https://claude.ai/new", Login = "https://claude.ai/login",
                Boxes = new[] { "div[contenteditable='true']" }, Sends = new[] { "button[aria-label='Send message']" } },
            new AskAssistant { Id = "gemini", Own = new[] { "gemini.google.com" }, Auth = new string[0], Exact = true,
                Start = "https://gemini.google.com/app", NewChat = "https://gemini.google.com/app", Login = "https://gemini.google.com/app",
                Boxes = new[] { "rich-textarea div[contenteditable='true']" }, Sends = new[] { "button.send-button" } },
            new AskAssistant { Id = "copilot", Own = new[] { "copilot.microsoft.com" }, Auth = new string[0], Exact = true,
                Start = "https://copilot.microsoft.com/", NewChat = "https://copilot.microsoft.com/", Login = "https://copilot.microsoft.com/",
                Boxes = new[] { "textarea" }, Sends = new[] { "button[type='submit']" } } };

        // A known assistant by id (the first when none is named), or "other" at an https address;
        // null for anything else.
        public static AskAssistant From(string id, string url)
        {
            if (string.IsNullOrEmpty(id)) id = Known[0].Id;
            foreach (AskAssistant a in Known)
                if (a.Id == id) return a;
            Uri u;
            if (id != "other" || !Uri.TryCreate(url ?? string.Empty, UriKind.Absolute, out u) || u.Scheme != Uri.UriSchemeHttps || !u.IsDefaultPort) return null;
            return new AskAssistant { Id = "other", Own = new[] { u.Host.ToLowerInvariant() }, Auth = new string[0], Exact = true,
                Start = u.AbsoluteUri, NewChat = u.AbsoluteUri, Login = u.AbsoluteUri, Boxes = new string[0], Sends = new string[0] };
        }
    }
}
