using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace IxdeTec {
    public partial class WriterWindow : Form {

		// ================================================================= Ask the AI
		// A real AI chat runs inside Writer, in its own WebView2. Ctrl+Shift+A
		// inside it asks the page to toggle it.

		// Settings for an Ask view. Only the AI's own site may read the
		// clipboard, and the main view saves downloads where the user keeps them.
		private void AskSetUp(CoreWebView2 core, bool main) {
			CoreWebView2Settings s = core.Settings;
			// Dev tools are on only when a devtools.txt file is in the data folder.
			s.AreDevToolsEnabled = File.Exists(Path.Combine(Native.DataDir, "devtools.txt"));
			s.IsStatusBarEnabled = false;
			s.AreHostObjectsAllowed = false;
			s.IsWebMessageEnabled = false;
			try { s.IsSwipeNavigationEnabled = false; } catch { }
			try {
				core.PermissionRequested += delegate(object sender, CoreWebView2PermissionRequestedEventArgs a) {
					try {
						if (a.PermissionKind == CoreWebView2PermissionKind.ClipboardRead) {
							Uri u;
							if (Uri.TryCreate(a.Uri ?? string.Empty, UriKind.Absolute, out u) && IsAskSite(u)) a.State = CoreWebView2PermissionState.Allow;
						}
					} catch (Exception pex) { Native.Log("Ask clipboard permission: " + pex.Message); }
				};
			} catch (Exception ex) { Native.Log("Ask permission handler: " + ex.Message); }
			// Only the main view changes the profile's download folder.
			if (!main) return;
			try {
				string d = DownloadsFolder();
				if (d != null) core.Profile.DefaultDownloadFolderPath = d;
			} catch (Exception ex) { Native.Log("Ask downloads folder: " + ex.Message); }
		}

		// The user's Downloads folder, wherever it has been moved to, or null.
		private static string DownloadsFolder() {
			try {
				IntPtr p;
				// This is the known folder id for Downloads, which follows the user if they move
				// it. The string the shell returns is freed with FreeCoTaskMem either way.
				if (SHGetKnownFolderPath(new Guid("374DE290-123F-4565-9164-39C4925E467B"), 0u, IntPtr.Zero, out p) == 0 && p != IntPtr.Zero) {
					try {
						string path = Marshal.PtrToStringUni(p);
						if (!string.IsNullOrEmpty(path) && Directory.Exists(path)) return path;
					} finally { Marshal.FreeCoTaskMem(p); }
				}
			} catch { }
			// If the shell call fails, the usual place under the user profile is tried. null means
			// the WebView2 default stays.
			string fallback = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
			return Directory.Exists(fallback) ? fallback : null;
		}

		// Ctrl+Shift+A inside the Ask view never reaches Writer on its own,
		// so the view's controller is asked for it.
		private void AskKeys(WebView2 view) {
			try {
				// The controller is private in the WinForms WebView2 control, so it is reached by
				// reflection. If the field is missing or not yet set, no key handling is added.
				FieldInfo f = typeof(WebView2).GetField("_coreWebView2Controller", BindingFlags.Instance | BindingFlags.NonPublic);
				CoreWebView2Controller c = f == null ? null : f.GetValue(view) as CoreWebView2Controller;
				if (c == null) return;
				c.AcceleratorKeyPressed += delegate(object s, CoreWebView2AcceleratorKeyPressedEventArgs a) {
					try {
						if (a.KeyEventKind != CoreWebView2KeyEventKind.KeyDown) return;
						if (a.VirtualKey != (uint)Keys.A) return;
						// Exactly Ctrl+Shift, with Alt not held, so that Ctrl+Shift+Alt+A is left
						// to the page.
						if ((Control.ModifierKeys & (Keys.Shift | Keys.Control | Keys.Alt)) != (Keys.Shift | Keys.Control)) return;
						a.Handled = true;
						Post(Msg.Of("askKey", "key", "toggle"));
						if (web != null) web.Focus();
					} catch (Exception kex) { Native.Log("Ask key: " + kex.Message); }
				};
			} catch (Exception ex) { Native.Log("Ask keys not set up: " + ex.Message); }
		}

		private void AskState(object loading) {
			if (loading is bool) askLoading = (bool)loading;
			try {
				if (ask == null || ask.CoreWebView2 == null) return;
				CoreWebView2 core = ask.CoreWebView2;
				string url = core.Source ?? string.Empty;
				Uri u;
				bool valid = Uri.TryCreate(url, UriKind.Absolute, out u);
				bool signIn = valid && (IsSignInHost(u) || IsAskLoginPage(u));
				Post(Msg.Of("askState", "loading", askLoading, "title", core.DocumentTitle ?? string.Empty, "url", url,
					"canGoBack", core.CanGoBack, "signIn", signIn, "own", valid && IsAskSite(u) && !signIn, "assistant", askAs.Id));
			} catch (Exception ex) { Native.Log("Ask state: " + ex.Message); }
		}

		// Said once, until the AI's own site is reached again.
		private void AskRefused(string how) {
			// askRefusedSent stays set until OnAskNavigated reaches the AI's site.
			if (askRefusedSent) return;
			askRefusedSent = true;
			Native.Log("Google refused sign-in in the Ask view (" + how + ")");
			Post(Msg.Of("askState", "googleRefused", true, "loading", false));
		}

		private void AskCheckUrl(string url) {
			if (GoogleRefusedUrl(url)) AskRefused("address");
		}

		// The AI's site and sign-in hosts load here, as do https redirects and
		// navigations the page made itself. Anything else the user clicked
		// opens in their own browser.
		private void OnAskNavigating(object sender, CoreWebView2NavigationStartingEventArgs a) {
			string url = a.Uri ?? string.Empty;
			Uri u;
			// An address that does not parse never loads.
			if (!Uri.TryCreate(url, UriKind.Absolute, out u)) { a.Cancel = true; return; }
			// Local schemes used by the page itself pass unchecked.
			if (u.Scheme == "about" || u.Scheme == "data" || u.Scheme == "blob") return;
			if (GoogleRefusedUrl(url)) AskRefused("navigation");
			if (IsAskSite(u) || IsSignInHost(u)) { AskState(true); return; }
			bool https = u.Scheme == Uri.UriSchemeHttps;
			bool user = true, redirected = false;
			try { user = a.IsUserInitiated; redirected = a.IsRedirected; } catch { }
			// Https navigations the user did not start, or that came from a redirect, stay in the
			// view. Plain http never does.
			if (https && (redirected || !user)) { AskState(true); return; }
			a.Cancel = true;
			// Other schemes are cancelled and not opened anywhere.
			if (https || u.Scheme == "mailto") Native.Open(u.AbsoluteUri);
		}

		private void OnAskNavigated(object sender, CoreWebView2NavigationCompletedEventArgs a) {
			AskState(false);
			CoreWebView2 core = sender as CoreWebView2;
			if (core == null) return;
			string url = core.Source ?? string.Empty;
			Uri u;
			if (!Uri.TryCreate(url, UriKind.Absolute, out u)) return;
			if (IsGoogle(u)) {
				AskCheckUrl(url);
				AskCheckPage(core, null);
				return;
			}
			if (IsAskSite(u)) {
				// Reaching the AI's site again lets a later refusal be reported once more.
				askRefusedSent = false;
				// Pending text waits for a navigation to the AI's own site before it starts.
				if (askText != null) AskTextStart();
			}
		}

		// Sign-in pages get a small window of their own, a few at most.
		// Every other new window opens in the user's browser.
		private void OnAskNewWindow(object sender, CoreWebView2NewWindowRequestedEventArgs a) {
			Uri u;
			bool valid = Uri.TryCreate(a.Uri ?? string.Empty, UriKind.Absolute, out u);
			// At most three sign-in popups are open at a time. Past that, a sign-in page is
			// treated like any other new window.
			if (valid && (IsSignInHost(u) || IsAskLoginPage(u)) && askPopups.Count < 3) {
				// The deferral keeps the request open while AskPopup builds its window.
				CoreWebView2Deferral def = a.GetDeferral();
				AskPopup(a, def);
				return;
			}
			a.Handled = true;
			if (valid && (u.Scheme == Uri.UriSchemeHttps || u.Scheme == "mailto")) Native.Open(u.AbsoluteUri);
		}

		// Navigate only while the WebView2 can hear us.
		private void AskGo2(string url) {
			try {
				if (askReady && ask != null && ask.CoreWebView2 != null) ask.CoreWebView2.Navigate(url);
			} catch (Exception ex) { Native.Log("Ask go: " + ex.Message); }
		}
		private void AskPutText(string text, bool send) {
			// askTextAt starts the ten-minute limit, and the new chat's navigation picks the text
			// up when it completes.
			askText = text; askTextSend = send; askTextAt = DateTime.Now;
			askTextTries = 0;
			AskGo2(askAs.NewChat);
		}

		// A new chat takes a while to draw its box, so the text is tried on a
		// timer until it lands. Text older than ten minutes is dropped, and
		// while the page is mid sign in nothing starts.
		private void AskTextStart() {
			if (askText == null) return;
			// Text pending for more than ten minutes is dropped rather than put into whatever chat
			// is open by then.
			if ((DateTime.Now - askTextAt).TotalMinutes > 10) { askText = null; return; }
			string url = string.Empty;
			try { url = ask.CoreWebView2.Source ?? string.Empty; } catch { }
			Uri u;
			// The timer is not started on a login page. Another completed navigation calls this
			// again.
			if (Uri.TryCreate(url, UriKind.Absolute, out u) && IsAskLoginPage(u)) return;
			askTextTries = 0;
			if (askTextTimer == null) {
				askTextTimer = new System.Windows.Forms.Timer();
				askTextTimer.Interval = 400;
				askTextTimer.Tick += delegate { AskTextTick(); };
			}
			askTextTimer.Start();
		}

		// Puts the text in the box, and sends it if asked.
		// On a sign-in page it leaves the page alone and says so.
		private string InsertScript(string text, bool send) {
			// Each value goes into the script as a JSON literal, so the text cannot close the
			// string or run as script.
			string enctext = json.Serialize(text), boxes = json.Serialize(askAs.Boxes), sends = json.Serialize(askAs.Sends);
			return "(function(t,send,Q,B){try{" +
				// Sign-in page: leave it alone.
				"if(/^\\/(login|log-in|signin|sign-in|auth)(\\/|$)/i.test(location.pathname))return 'signin';" +
				// Visible editable element matching the selectors.
				"var vis=function(e){if(!e||e.offsetParent===null)return false;var r=e.getBoundingClientRect();return r.width>40&&r.height>10};" +
				"var ok=function(e){return e&&(e.tagName==='TEXTAREA'||e.isContentEditable)&&!e.disabled&&!e.readOnly};" +
				"var box=null;" +
				// Selectors in order, then the focused element, then the largest editable area.
				"for(var i=0;i<Q.length&&!box;i++){var all=document.querySelectorAll(Q[i]);for(var k=0;k<all.length;k++){var e=all[k];if(e.tagName!=='TEXTAREA'&&!e.isContentEditable){var inner=e.querySelector('[contenteditable=\"true\"],textarea');if(inner)e=inner}if(vis(e)&&ok(e)){box=e;break}}}" +
				"if(!box){var a=document.activeElement;if(ok(a)&&vis(a))box=a}" +
				"if(!box){var best=0,c=document.querySelectorAll('[contenteditable=\"true\"],textarea');for(var m=0;m<c.length;m++){var x=c[m];if(!vis(x)||!ok(x))continue;var rr=x.getBoundingClientRect();if(rr.width*rr.height>best){best=rr.width*rr.height;box=x}}}" +
				"if(!box)return 'wait';" +
				// Already there: a second attempt must not add the text again.
				"var flat=function(s){return String(s||'').replace(/\\s+/g,'')};var key=flat(t).slice(0,60);var has=function(){return flat(box.tagName==='TEXTAREA'?box.value:box.innerText).indexOf(key)>=0};if(has())return 'ok';" +
				// Plain text box.
				"box.focus();" +
				"if(box.tagName==='TEXTAREA'){var d=Object.getOwnPropertyDescriptor(HTMLTextAreaElement.prototype,'value');d.set.call(box,(box.value?box.value+'\\n':'')+t);box.dispatchEvent(new Event('input',{bubbles:true}))}" +
				"else{" +
				// Paste looks like what the page expects of a programmatic edit.
				"var s=getSelection(),r=document.createRange();r.selectNodeContents(box);r.collapse(false);s.removeAllRanges();s.addRange(r);" +
				"try{var dt=new DataTransfer();dt.setData('text/plain',t);box.dispatchEvent(new ClipboardEvent('paste',{clipboardData:dt,bubbles:true,cancelable:true}))}catch(e){}" +
				"if(!has())document.execCommand('insertText',false,t)}" +
				"if(!has())return 'fail';" +
				"if(send)setTimeout(function(){var b=null;for(var j=0;j<B.length&&!b;j++){b=document.querySelector(B[j])}if(b&&!b.disabled)b.click()},300);" +
				"return 'ok'" +
			"}catch(e){return 'wait'}})(" + enctext + "," + (send ? "true" : "false") + "," + boxes + "," + sends + ")";
		}

		// ---------------------------------------------------------------- sign out
		// The id goes back with any error, so the page can match it to its request.
		private void AskSignOut(object id) {
			// Without an environment there is nothing to sign out of, so an error is posted with
			// the request's id.
			if (env == null) { Post(Msg.Of("error", "of", "askSignOut", "id", id, "message", "Ask has not started in this window.")); return; }
			if (!askReady) {
				// The request runs again once the view is ready. If no view exists or is starting,
				// one is started on the login page.
				askAfterReady.Add(delegate { AskSignOut(id); });
				if (!askStarting && ask == null) { askPending = askAs.Login; AskEnsure(); }
				return;
			}
			AskClear(id);
		}

		// The page's colour scheme follows Writer's. The background is set
		// even before the page exists.
		private void AskTheme() {
			try {
				if (ask != null) ask.DefaultBackgroundColor = BackColor;
				// The colour scheme needs the core and its profile, so it waits until the view is
				// ready.
				if (!askReady || ask == null || ask.CoreWebView2 == null) return;
				ask.CoreWebView2.Profile.PreferredColorScheme = dark ? CoreWebView2PreferredColorScheme.Dark : CoreWebView2PreferredColorScheme.Light;
			} catch (Exception ex) { Native.Log("Ask theme: " + ex.Message); }
		}

		private void AskDispose() {
			if (askTextTimer != null) { askTextTimer.Stop(); askTextTimer.Dispose(); askTextTimer = null; }
			// A copy of the list is walked, because closing a popup may take it out of askPopups.
			foreach (Form f in new List<Form>(askPopups)) { try { f.Close(); } catch { } }
			// false stops and frees the timer and clears the handle. The browser window is closed
			// only while docked.
			BesideClose(false);
			if (ask == null) return;
			try { ask.Dispose(); } catch { }
			ask = null; askReady = false;
		}

		// ---------------------------------------------------------------- Ask Beside
		// The AI's own app window, opened in a browser the user picks and
		// docked against the Writer window's right edge.
		//
		// It is another program's window, so Writer finds it among the new
		// top level windows and then follows it: while docked it moves with
		// Writer; moved elsewhere by the user, it is left there.

		private static Rectangle R(RECT r) { return Rectangle.FromLTRB(r.Left, r.Top, r.Right, r.Bottom); }

		private static Rectangle Frame(IntPtr h) {
			// The DWM frame leaves out the invisible resize borders. GetWindowRect is used only
			// when that call fails or returns an empty width.
			RECT fr; try { if (DwmGetWindowAttribute(h, (int)DWMWA_EXTENDED_FRAME_BOUNDS, out fr, Marshal.SizeOf(typeof(RECT))) == 0 && fr.Right > fr.Left) return R(fr); } catch { }
			RECT rr;
			return GetWindowRect(h, out rr) ? R(rr) : Rectangle.Empty;
		}

		private static Rectangle WinRect(IntPtr h) { RECT rr; return GetWindowRect(h, out rr) ? R(rr) : Rectangle.Empty; }

		private static string ProcName(IntPtr h) {
			try { uint p; GetWindowThreadProcessId(h, out p); using (Process pr = Process.GetProcessById((int)p)) return pr.ProcessName.ToLowerInvariant(); }
			catch { return string.Empty; }
		}

		// Visible, titled, unowned top level windows of processes with this name.
		private static List<IntPtr> TopWindowsOf(string proc) {
			List<IntPtr> all = new List<IntPtr>();
			Dictionary<uint, bool> match = new Dictionary<uint, bool>();
			EnumWindows(delegate(IntPtr h, IntPtr l) {
				try {
					// Owned windows, such as dialogs, are never taken as the app window.
					if (!IsWindowVisible(h) || GetWindow(h, (uint)GW_OWNER) != IntPtr.Zero) return true;
					if (GetWindowTextLength(h) == 0) return true;
					uint pid; GetWindowThreadProcessId(h, out pid);
					bool m;
					// Each process id is looked up only once for each enumeration.
					if (!match.TryGetValue(pid, out m)) {
						m = false;
						try { using (Process pr = Process.GetProcessById((int)pid)) m = string.Equals(pr.ProcessName, proc, StringComparison.OrdinalIgnoreCase); }
						catch { }
						match[pid] = m;
					}
					if (m) all.Add(h);
				} catch { }
				return true;
			}, IntPtr.Zero);
			return all;
		}

		private Dictionary<string, object> BrowsersMessage(object id) {
			List<object> items = new List<object>();
			foreach (Browsers.Info x in Browsers.Found()) items.Add(Msg.Of("browser", "id", x.Id, "name", x.Name));
			Browsers.Info d = Browsers.Default();
			Dictionary<string, object> m = Msg.Of("askBrowsers", "items", items, "defaultId", d == null ? "" : d.Id,
				"defaultName", d == null ? "" : d.Name, "open", BesideAlive(), "docked", besideDocked);
			if (id != null) m["id"] = id;
			return m;
		}

		private bool BesideAlive() { return besideHwnd != IntPtr.Zero && IsWindow(besideHwnd); }

		private void BesideStatePost(string message) {
			Dictionary<string, object> m = Msg.Of("askBesideState", "open", BesideAlive(), "docked", besideDocked && BesideAlive(),
				"browser", besideBrowser, "finding", besideFinding);
			if (message != null) m["message"] = message;
			Post(m);
		}

		private void BesideOpen(Dictionary<string, object> d) {
			// Front an open one rather than open another.
			if (BesideAlive()) {
				besideDocked = true;
				if (IsIconic(besideHwnd)) ShowWindow(besideHwnd, SW_RESTORE);
				BesideMakeRoom(); BesideDock();
				Native.Front(besideHwnd);
				BesideStatePost(null);
				return;
			}
			// While a search is under way, another open request is ignored.
			if (besideFinding) return;
			string url = Msg.S(d, "url");
			// Only an absolute address on the AI's site is passed on. Anything else opens the
			// start page.
			Uri u; if (url.Length == 0 || !Uri.TryCreate(url, UriKind.Absolute, out u) || !IsAskSite(u)) url = askAs.Start;
			else url = u.AbsoluteUri;
			Browsers.Info b = Browsers.Pick(Msg.S(d, "browser"));
			if (b == null) {
				BesideStatePost("Writer could not find Edge, Chrome or Brave on this computer, so Ask opens in your browser instead.");
				Native.Open(url); return;
			}
			besideBrowser = b.Name;
			besideProc = Path.GetFileNameWithoutExtension(b.Exe).ToLowerInvariant();
			// Taken before the start, so the new window is whatever appears after it.
			besideBefore = new HashSet<IntPtr>(TopWindowsOf(besideProc));
			// --app opens it as an app window, without toolbar or address bar.
			try { Process.Start(new ProcessStartInfo(b.Exe, "--app=\"" + url + "\"") { UseShellExecute = false }); }
			catch (Exception ex) {
				Native.Log("Beside: browser did not start: " + ex.Message);
				BesideStatePost(b.Name + " did not start, so Ask opens in your browser instead.");
				Native.Open(url); return;
			}
			// The flag keeps a second click from opening a second window while this one is being found.
			besideFinding = true;
			besideFindUntil = DateTime.Now.AddSeconds(15);
			BesideTimer();
			BesideStatePost(null);
		}

		private void BesideTimer() {
			if (besideTimer != null) { besideTimer.Start(); return; }
			besideTimer = new System.Windows.Forms.Timer(); besideTimer.Interval = 250;
			besideTimer.Tick += delegate { BesideTick(); };
			besideTimer.Start();
		}

		private void BesideTick() {
			if (IsDisposed) return;
			// The browser's window does not exist for a few seconds while it
			// starts. New visible top level windows of that process name are
			// the candidates, and only the first is taken.
			if (besideFinding) {
				IntPtr found = IntPtr.Zero;
				// Windows that were already open before the browser started are in besideBefore,
				// so a browser that was already running is not taken as the new one.
				foreach (IntPtr h in TopWindowsOf(besideProc)) if (!besideBefore.Contains(h)) { found = h; break; }
				if (found == IntPtr.Zero) {
					// The search gives up 15 seconds after the start.
					if (DateTime.Now > besideFindUntil) {
						besideFinding = false; besideTimer.Stop();
						BesideStatePost("The window opened, but Writer could not find it to place it beside the advice.");
					}
					return;
				}
				besideFinding = false; besideHwnd = found; besideDocked = true;
				// Once the window is found, the timer only follows it, so it ticks more slowly
				// than while searching.
				besideTimer.Interval = 400;
				// A maximised or minimised window is not one to dock against.
				if (IsZoomed(found) || IsIconic(found)) ShowWindow(found, SW_RESTORE);
				// Make room first, so the dock has somewhere to go.
				BesideMakeRoom(); BesideDock();
				BesideStatePost(null);
				return;
			}
			// The browser window is gone, so the dock ends and Writer goes back where it was, if
			// it has not been touched since.
			if (!BesideAlive()) {
				besideHwnd = IntPtr.Zero; besideDocked = false; besideTimer.Stop();
				BesideRestoreWriter();
				BesideStatePost(null);
				return;
			}
			// Minimising is the user's own.
			if (WindowState == FormWindowState.Minimized || IsIconic(besideHwnd)) return;
			Rectangle now = WinRect(besideHwnd);
			if (besideDocked) {
				// besideSet is read back after the dock's own SetWindowPos, so an unchanged
				// rectangle means nobody else has moved it.
				if (now == besideSet) return;
				// The Ask window was maximised by its own means, so the dock is over.
				if (IsZoomed(besideHwnd)) { besideDocked = false; BesideStatePost(null); return; }
				// The user dragged its right edge: left edge and height
				// unchanged, only a different width. That width is kept.
				if (now.Left == besideSet.Left && now.Top == besideSet.Top && now.Height == besideSet.Height && now.Width != besideSet.Width) {
					// The frame width is kept, not the window rectangle's width, because
					// BesideDock adds the invisible borders back on top of the stored width.
					besideWidth = Frame(besideHwnd).Width;
					try { Settings.Set("askBesideWidth", besideWidth); } catch { }
					besideSet = now;
					return;
				}
				// Any other move is the user placing that window elsewhere, so the dock ends.
				besideDocked = false; BesideStatePost(null);
				return;
			}
			// Dragged back against Writer, and the drag has ended: join them again.
			Rectangle writer = Frame(Handle), frame = Frame(besideHwnd);
			// Within 24 pixels of Writer's right edge, overlapping its height by more than 40 at
			// each end, with the left mouse button up. Checking the button waits for the drag to
			// end, so the window is not pulled into place while the user still holds it.
			if (Math.Abs(frame.Left - writer.Right) <= 24
				&& frame.Bottom > writer.Top + 40 && frame.Top < writer.Bottom - 40
				&& (Control.MouseButtons & MouseButtons.Left) == 0) {
				besideDocked = true; BesideDock(); BesideStatePost(null);
			}
		}

		// The width the Ask window is kept: remembered once it has been
		// dragged by hand, read back as a setting so it holds between runs,
		// and at most half the screen Writer is on.
		private int BesideWidthPx() {
			if (besideWidth <= 0) {
				object v;
				Dictionary<string, object> s = Settings.Load();
				try { if (s.TryGetValue("askBesideWidth", out v) && v != null) besideWidth = Convert.ToInt32(v, CultureInfo.InvariantCulture); }
				catch { }
				// With nothing stored, 460 scaled to the screen is used. At 150% scaling that is
				// 690.
				if (besideWidth <= 0) besideWidth = (int)(460f * Native.ScaleFor(Bounds));
			}
			Rectangle r = Screen.FromHandle(Handle).WorkingArea;
			// At least 340 and at most half the work area, both scaled for the screen. If half the
			// work area is below 340, the minimum wins.
			return Math.Max((int)(340f * Native.ScaleFor(Bounds)), Math.Min(besideWidth, r.Width / 2));
		}

		// Places Writer, and removes a maximised state if it has one, so the
		// Ask window has somewhere to be. Remembers both, because going back
		// puts Writer exactly where the user left it, and a window still
		// maximised goes back maximised.
		private void BesideMakeRoom() {
			if (WindowState == FormWindowState.Minimized) return;
			Rectangle work = Screen.FromHandle(Handle).WorkingArea;
			int w = BesideWidthPx();
			Rectangle fr = Frame(Handle);
			// Nothing moves when Writer is not maximised and the Ask width already fits to its
			// right.
			bool has = WindowState != FormWindowState.Maximized && fr.Right + w <= work.Right;
			if (has) return;
			writerWasMax = WindowState == FormWindowState.Maximized;
			// A maximised form's Bounds is the maximised rectangle, so RestoreBounds is kept
			// instead, and that is what the user gets back.
			writerBeforeBeside = writerWasMax ? RestoreBounds : Bounds;
			if (writerWasMax) WindowState = FormWindowState.Normal;
			Rectangle set = Bounds;
			Rectangle cur = Frame(Handle);
			// l, r2 and b are how far Bounds reaches past the visible frame on the left, right and
			// bottom. They are measured after any maximised state is removed, because a maximised
			// window's borders differ.
			int l = cur.Left - set.Left, r2 = set.Right - cur.Right, b = set.Bottom - cur.Bottom;
			int width = Math.Min(fr.Width, work.Width - w);
			// A maximised Writer takes all the width the Ask window leaves.
			if (writerWasMax) width = work.Width - w;
			// Never below Writer's own minimum width.
			width = Math.Max(MinimumSize.Width - l - r2, width);
			// Keeps Writer's left edge where it was unless the Ask window would then go past the
			// work area's right edge; it is never pushed left of the work area. For example, with
			// a 1920 wide work area, Ask 460 wide and Writer 1200 wide at 500, left becomes
			// min(500, 1920 - 460 - 1200) = 260.
			int left = Math.Max(work.Left, Math.Min(fr.Left, work.Right - w - width));
			int top = writerWasMax ? work.Top : Math.Max(work.Top, fr.Top);
			int height = writerWasMax ? work.Height : Math.Min(fr.Height, work.Bottom - top);
			// Frame to bounds: the invisible borders are added back.
			Bounds = new Rectangle(left - l, top, width + l + r2, height + b);
			// Remembered so the restore only moves Writer back if it is still here.
			writerSetForBeside = Bounds;
		}

		private void BesideRestoreWriter() {
			if (writerBeforeBeside.IsEmpty) return;
			try {
				// Only back where it was put: if the user has moved or resized it since,
				// that is what they want now, and putting it back would be a surprise.
				if (WindowState == FormWindowState.Normal && Bounds == writerSetForBeside) {
					if (writerWasMax) WindowState = FormWindowState.Maximized;
					else Bounds = writerBeforeBeside;
				}
			} catch { }
			writerBeforeBeside = Rectangle.Empty;
			writerSetForBeside = Rectangle.Empty;
		}

		// Places the Ask window against Writer's right edge, as tall as
		// Writer, allowing for its invisible borders.
		private void BesideDock() {
			if (!besideDocked || !BesideAlive() || IsDisposed) return;
			try {
				if (WindowState == FormWindowState.Minimized) return;
				Rectangle wr = Frame(Handle);
				int w = BesideWidthPx();
				Rectangle br = WinRect(besideHwnd), fr = Frame(besideHwnd);
				// These are the invisible borders between GetWindowRect and the DWM frame on each
				// side. They are added back so the visible edges meet Writer exactly.
				int ll = fr.Left - br.Left, tt = fr.Top - br.Top, rr = br.Right - fr.Right, bb = br.Bottom - fr.Bottom;
				// Sane ranges only: a maximised or half off result makes
				// bad borders, not bad placement.
				if (ll < 0 || ll > 30) ll = 0; if (tt < 0 || tt > 30) tt = 0;
				if (rr < 0 || rr > 30) rr = 0; if (bb < 0 || bb > 30) bb = 0;
				// The left edge moves left by the left border so the visible frame touches
				// Writer's right edge. The top and height follow Writer's visible frame.
				Rectangle pos = new Rectangle(wr.Right - ll, wr.Top - tt, w + ll + rr, wr.Height + tt + bb);
				// Placed only, never focused, and just behind Writer in the z-order.
				SetWindowPos(besideHwnd, Handle, pos.X, pos.Y, pos.Width, pos.Height, SWP_NOACTIVATE | SWP_NOOWNERZORDER);
				besideSet = WinRect(besideHwnd);
			} catch (Exception ex) { Native.Log("Beside dock: " + ex.Message); }
		}

		private void BesideFront() {
			if (!BesideAlive()) { BesideStatePost(null); return; }
			if (IsIconic(besideHwnd)) ShowWindow(besideHwnd, SW_RESTORE);
			Native.Front(besideHwnd);
		}

		private void BesideClose(bool tell) {
			// tell closes the window even when it is undocked, and keeps the timer going, so the
			// next tick sees the window is gone and restores Writer.
			try { if (BesideAlive()) { if (tell || besideDocked) PostMessage(besideHwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero); } }
			catch { }
			if (!tell) {
				if (besideTimer != null) { besideTimer.Stop(); besideTimer.Dispose(); besideTimer = null; }
				besideHwnd = IntPtr.Zero;
			}
		}
		// The dock follows Writer when it moves or is resized.
		protected override void OnMove(EventArgs e) { base.OnMove(e); if (besideDocked) BesideDock(); }
		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);
			if (!besideDocked || !BesideAlive()) return;
			// Minimised along with Writer, without taking focus.
			if (WindowState == FormWindowState.Minimized) { ShowWindow(besideHwnd, SW_SHOWMINNOACTIVE); return; }
			if (IsIconic(besideHwnd)) ShowWindow(besideHwnd, SW_SHOWNOACTIVATE);
			BesideDock();
		}
		// The docked window comes up with Writer when Writer is activated.
		protected override void OnActivated(EventArgs e) {
			base.OnActivated(e);
			// Moves the Ask window just behind Writer in the z-order without moving it or giving
			// it focus.
			try { if (besideDocked && BesideAlive() && !IsIconic(besideHwnd)) SetWindowPos(besideHwnd, Handle, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE | SWP_NOOWNERZORDER); } catch { }
		}
		// Whether a desk run is in progress.
		private static bool DeskBusy { get { return deskWork.Busy; } }
	}
}
