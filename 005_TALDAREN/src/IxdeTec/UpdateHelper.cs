/*
 * Shows an update progress window in a separate hidden PowerShell process, so the window outlives
 * Writer while a new version installs. Start writes the plain script to a temp folder first, then
 * tries the drawn script, which loads a temp copy of this DLL and runs UpdateWindow; the plain
 * script is its fallback, and it is run directly if the drawn path cannot be set up. Both take
 * Writer's process id, the installer, the version, the log path and a dark flag. The new Writer
 * calls SayReady, which sets the named event the window polls, and the window then reports success
 * and closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace IxdeTec
{
    /// <summary>
    /// Everything here is static; the only shared state is the IxdeTecUpdate temp folder, the log
    /// file and the named event, and none of it lives in memory between calls.
    /// </summary>
    public static class UpdateHelper
    {
        // Named so that the PowerShell progress windows below can watch
        // for this exact name. Change it in both places or it will quietly
        // stop working.
        public const string ReadyEvent = "Local\\IxdeTec.Ready";

        // The update window. A small PowerShell script, not a form drawn
        // inside this app, deliberately: it has to survive Writer closing
        // under it and keep running after the app is gone.
        public const string Script = @"param([string]$Installer,[int]$WriterPid,[string]$Version,[string]$Log,[int]$Dark)
$ErrorActionPreference = 'Continue'
function Note([string]$t){ try { Add-Content -LiteralPath $Log -Value ((Get-Date -Format 'yyyy-MM-dd HH:mm:ss') + '  Update window: ' + $t) } catch {} }
Add-Type -AssemblyName System.Windows.Forms, System.Drawing
[System.Windows.Forms.Application]::EnableVisualStyles()
# 0.5.32: no SetProcessDPIAware here: Windows scales this plain window as a whole, so no words are cut off at 125 % or 150 %
$ready = New-Object System.Threading.EventWaitHandle($false, [System.Threading.EventResetMode]::ManualReset, 'Local\IxdeTec.Ready')
$ready.Reset() | Out-Null
if ($Dark -eq 1) { $bg = [System.Drawing.Color]::FromArgb(27,34,48); $fg = [System.Drawing.Color]::FromArgb(236,239,243); $dim = [System.Drawing.Color]::FromArgb(160,168,180); $ok = [System.Drawing.Color]::FromArgb(111,209,154) }
else { $bg = [System.Drawing.Color]::FromArgb(247,248,250); $fg = [System.Drawing.Color]::FromArgb(22,26,33); $dim = [System.Drawing.Color]::FromArgb(90,98,112); $ok = [System.Drawing.Color]::FromArgb(30,135,80) }
$font = 'Segoe UI'
$f = New-Object System.Windows.Forms.Form
$f.Text = 'Updating IxdeTec'
$f.FormBorderStyle = 'FixedDialog'; $f.MaximizeBox = $false; $f.MinimizeBox = $true; $f.ShowInTaskbar = $true
$f.StartPosition = 'CenterScreen'; $f.TopMost = $true; $f.BackColor = $bg; $f.ForeColor = $fg
$f.AutoScaleDimensions = New-Object System.Drawing.SizeF(96, 96); $f.AutoScaleMode = 'Dpi'; $f.ClientSize = New-Object System.Drawing.Size(460, 232)
$title = New-Object System.Windows.Forms.Label
$title.Text = 'Updating IxdeTec to ' + $Version; $title.Font = New-Object System.Drawing.Font($font, 13, [System.Drawing.FontStyle]::Bold)
$title.AutoSize = $false; $title.SetBounds(24, 20, 412, 30); $f.Controls.Add($title)
$steps = @('Saving your reports and closing Writer', 'Installing the new version', 'Opening Writer again')
$rows = @()
for ($i = 0; $i -lt 3; $i++) {
  $l = New-Object System.Windows.Forms.Label; $l.AutoSize = $false; $l.SetBounds(24, 62 + 28 * $i, 412, 24)
  $l.Font = New-Object System.Drawing.Font($font, 10.5); $l.ForeColor = $dim; $l.Text = '   ' + $steps[$i]; $f.Controls.Add($l); $rows += $l }
$bar = New-Object System.Windows.Forms.ProgressBar; $bar.Style = 'Marquee'; $bar.MarqueeAnimationSpeed = 30; $bar.SetBounds(24, 152, 412, 6); $f.Controls.Add($bar)
$foot = New-Object System.Windows.Forms.Label; $foot.AutoSize = $false; $foot.SetBounds(24, 166, 412, 40); $foot.ForeColor = $dim
$foot.Font = New-Object System.Drawing.Font($font, 9.5); $foot.Text = 'Your reports are saved. Please do not open Writer: it opens again by itself, usually within half a minute.'; $f.Controls.Add($foot)
$btn = New-Object System.Windows.Forms.Button; $btn.Text = 'Close'; $btn.SetBounds(356, 196, 80, 28); $btn.Visible = $false; $btn.Add_Click({ $f.Close() }); $f.Controls.Add($btn)
function Step([int]$n){ for ($i = 0; $i -lt 3; $i++) {
  if ($i -lt $n) { $rows[$i].ForeColor = $ok; $rows[$i].Text = ([char]0x2713) + '  ' + $steps[$i] }
  elseif ($i -eq $n) { $rows[$i].ForeColor = $fg; $rows[$i].Text = ([char]0x2022) + '  ' + $steps[$i] + '...' }
  else { $rows[$i].ForeColor = $dim; $rows[$i].Text = '   ' + $steps[$i] } } }
function Done([string]$msg, [bool]$good){ $timer.Stop(); $bar.Style = 'Blocks'; $bar.Value = $(if ($good) { 100 } else { 0 }); $foot.Text = $msg; $foot.ForeColor = $fg; $btn.Visible = $true; $f.TopMost = $false }
$state = 'closing'; $t0 = Get-Date; $tState = Get-Date; $proc = $null; $opened = $false; $closer = $null
$link = Join-Path ([Environment]::GetFolderPath('Programs')) 'IxdeTec.lnk'
Step 0; Note ('shown for ' + $Version)
$timer = New-Object System.Windows.Forms.Timer; $timer.Interval = 300
$timer.Add_Tick({
  $since = ((Get-Date) - $tState).TotalSeconds
  if ($state -eq 'closing') {
    $alive = $false; try { $alive = [bool](Get-Process -Id $WriterPid -ErrorAction Stop) } catch {}
    if ($since -gt 10 -and $alive) { $foot.Text = 'Writer is still finishing a save and closing. This can take a little longer with a long report.' }
    if (-not $alive -or $since -gt 50) {
      Note ($(if ($alive) { 'Writer still open after 50 s; starting the installer, which waits for it' } else { 'Writer closed after ' + [int]$since + ' s' }))
      try { $script:proc = Start-Process -FilePath $Installer -ArgumentList '/S' -PassThru -ErrorAction Stop; $null = $script:proc.Handle; $script:state = 'install'; $script:tState = Get-Date; Step 1
            $foot.Text = 'Your reports are saved. Please do not open Writer: it opens again by itself, usually within half a minute.' }
      catch { Note ('installer did not start: ' + $_); Done 'The update could not start. Writer is opening as it was; you can try again from its home screen.' $false; try { Start-Process $link } catch {} } } }
  elseif ($state -eq 'install') {
    if ($proc.HasExited) {
      $code = $proc.ExitCode; Note ('installer finished with ' + $code)
      if ($code -eq 0 -or $null -eq $code) { $script:state = 'opening'; $script:tState = Get-Date; Step 2 }
      else { Done 'The update did not finish. Writer is opening as it was; you can try again from its home screen.' $false; try { Start-Process $link } catch {} } }
    elseif ($since -gt 150) { Note 'installer still running after 150 s'; $foot.Text = 'Installing is taking longer than usual. Writer opens when it has finished.' } }
  elseif ($state -eq 'opening') {
    if ($ready.WaitOne(0)) { Note 'new Writer ready'; Step 3; $timer.Stop(); $bar.Style = 'Blocks'; $bar.Value = 100; $foot.Text = 'Writer is open again.'
      $script:closer = New-Object System.Windows.Forms.Timer; $script:closer.Interval = 900; $script:closer.Add_Tick({ $script:closer.Stop(); $f.Close() }); $script:closer.Start() }
    elseif ($since -gt 25 -and -not $opened) { $script:opened = $true; if ($since -lt 60) { try { Start-Process $link; Note 'opened Writer from the Start menu' } catch {} } }
    elseif ($since -gt 60) { Note 'new Writer not ready after 60 s'; Done 'Writer has been updated but has not opened yet. Open it from the Start menu.' $true } }
})
$f.Add_Shown({ $f.Activate(); $timer.Start() })
[System.Windows.Forms.Application]::Run($f)
";

        // 0.5.38: the update window drawn by Writer's own UpdateWindow,
        // loaded from a copy of this DLL. First choice; $Script above is the
        // fallback, run when the drawn window cannot be loaded.
        public const string Drawn = @"param([string]$Installer,[int]$WriterPid,[string]$Version,[string]$Log,[int]$Dark,[string]$Dll,[string]$Icon,[string]$Fallback)
$ErrorActionPreference = 'Stop'
try {
  Add-Type -AssemblyName System.Windows.Forms, System.Drawing
  $null = [System.Reflection.Assembly]::LoadFrom($Dll)
  [IxdeTec.UpdateWindow]::Run($Installer, $WriterPid, $Version, $Log, $Dark, $Icon)
} catch {
  try { Add-Content -LiteralPath $Log -Value ((Get-Date -Format 'yyyy-MM-dd HH:mm:ss') + '  Update window: drawn window failed, plain one instead: ' + $_) } catch {}
  $ErrorActionPreference = 'Continue'
  & $Fallback -Installer $Installer -WriterPid $WriterPid -Version $Version -Log $Log -Dark $Dark
}
try { Remove-Item -LiteralPath $Dll -Force -ErrorAction SilentlyContinue } catch {}
";

        // Quote marks cannot appear in a path or version; dropping them keeps
        // a value from breaking out of its quoted argument.
        private static string Clean(string value)
        {
            // Null becomes an empty string, and a value such as C:\x".exe becomes C:\x.exe, so one
            // stray quote cannot end the argument early.
            return (value ?? "").Replace("\"", "");
        }

        /// <summary>
        /// Returns true as soon as a PowerShell process has been launched, not when the update
        /// succeeds; the installer's outcome is reported only by the window and the log.
        /// </summary>
        public static bool Start(string installer, string version)
        {
            try
            {
                // The folder name is fixed, so each run overwrites the files an earlier update
                // left there.
                string dir = Path.Combine(Path.GetTempPath(), "IxdeTecUpdate");
                Directory.CreateDirectory(dir);
                string script = Path.Combine(dir, "update-window.ps1");
                // The plain script is written before anything else because the drawn path passes
                // its file as -Fallback. The byte-order mark makes PowerShell read the file as
                // UTF-8.
                File.WriteAllText(script, Script, new UTF8Encoding(true));

                // 0.5.38: the drawn window. The running DLL is copied into the
                // temp folder, so the update window is EXACTLY the build that
                // is running now. If anything about it fails we fall back to
                // the plain window above rather than to nothing.
                try
                {
                    // Location is empty for an assembly not loaded from a file; in that case, or
                    // if the file is missing, no exception is raised and control falls through to
                    // the plain window without a log line.
                    string dll = typeof(UpdateHelper).Assembly.Location;
                    if (!string.IsNullOrEmpty(dll) && File.Exists(dll))
                    {
                        // The process id in the name gives each Writer its own copy, which the
                        // drawn script deletes once the window returns.
                        string local = Path.Combine(dir, "Writer-update-" + Process.GetCurrentProcess().Id + ".dll");
                        File.Copy(dll, local, true);
                        // The new window wants the Writer icon beside it.
                        string src = Path.Combine(Path.GetDirectoryName(dll), "Writer.ico");
                        // This path is passed to the window even when the copy below does not
                        // happen.
                        string ico = Path.Combine(dir, "Writer.ico");
                        try { if (File.Exists(src)) File.Copy(src, ico, true); } catch { }
                        // The WebView2 libraries are put beside the copied DLL, where LoadFrom
                        // looks for its dependencies; a failed copy is ignored.
                        foreach (string name in new[] { "Microsoft.Web.WebView2.Core.dll", "Microsoft.Web.WebView2.WinForms.dll" })
                        {
                            try
                            {
                                string from = Path.Combine(Path.GetDirectoryName(dll), name);
                                string to = Path.Combine(dir, name);
                                // Copies that already exist are kept, not refreshed.
                                if (File.Exists(from) && !File.Exists(to)) File.Copy(from, to, true);
                            }
                            catch { }
                        }
                        string drawn = Path.Combine(dir, "update-drawn.ps1");
                        File.WriteAllText(drawn, Drawn, new UTF8Encoding(true));
                        // The window polls this id to learn when the current Writer has exited.
                        int pid = Process.GetCurrentProcess().Id;
                        // The scripts append to the same log.txt as Native.Log, each line tagged
                        // "Update window:".
                        string log = Path.Combine(Native.DataDir, "log.txt");
                        // Any failure to read the theme means the light colours.
                        int dark = 0; try { dark = Native.AppsDark() ? 1 : 0; } catch { }
                        // Each switch matches a parameter of the drawn script. -WindowStyle Hidden
                        // and CreateNoWindow hide the console, so only the form appears.
                        var di = new ProcessStartInfo("powershell.exe",
                            "-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -File \"" + drawn + "\" -Installer \"" + Clean(installer) +
                            "\" -WriterPid " + pid + " -Version \"" + Clean(version) + "\" -Log \"" + log + "\" -Dark " + dark + " -Dll \"" + local + "\" -Icon \"" + ico + "\" -Fallback \"" + script + "\"")
                        { UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = dir };
                        // The process is not waited on; Writer can close at once, and PowerShell
                        // keeps running on its own.
                        Process.Start(di);
                        Native.Log("Update window (drawn) started for " + version + ".");
                        // Returning here keeps the plain window from also being launched.
                        return true;
                    }
                }
                catch (Exception e2) { Native.Log("Drawn update window not used: " + e2.Message); }

                // Reached when the DLL copy was unavailable or any step of the drawn setup threw.
                int processId = Process.GetCurrentProcess().Id;
                string logPath = Path.Combine(Native.DataDir, "log.txt");
                int darkMode = 0;
                try { darkMode = Native.AppsDark() ? 1 : 0; } catch { }

                // The plain script ticks every 300 ms. While closing, it starts the installer with
                // /S once Writer's id is gone or after 50 s. On exit code 0 it waits for the ready
                // event, launches the Start menu shortcut once at 25 s and gives up at 60 s. For
                // example, Writer exits at 4 s and the installer returns 0 at 20 s. If the new
                // Writer signals 8 s later, the window shows "Writer is open again." and closes
                // 900 ms after that.
                var info = new ProcessStartInfo("powershell.exe",
                    "-NoProfile -ExecutionPolicy Bypass -WindowStyle Hidden -File \"" + script + "\" -Installer \"" + Clean(installer) +
                    "\" -WriterPid " + processId + " -Version \"" + Clean(version) + "\" -Log \"" + logPath + "\" -Dark " + darkMode)
                { UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = dir };
                // Same detached launch as the drawn path, without the -Dll, -Icon and -Fallback
                // arguments.
                Process.Start(info);
                Native.Log("Update window started for " + version + ".");
                return true;
            }
            catch (Exception e)
            {
                // False means even the plain script could not be written or launched, so no window
                // is showing.
                Native.Log("Update window did not start: " + e.Message);
                return false;
            }
        }

        // Signals the update window that the new Writer is up, so it can
        // finish and close. The event is kept open for a while so the window
        // has time to see it.
        public static void SayReady()
        {
            try
            {
                // This opens the same named event the window created, or creates it if no window
                // is running. Manual reset keeps it signalled for the window's zero-timeout
                // WaitOne polls, and the plain script resets it at startup.
                var e = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset, ReadyEvent);
                e.Set();
                // The handle is released after 15 s; the named event disappears once every handle
                // to it is closed.
                var t = new System.Threading.Thread(() => { Thread.Sleep(15000); try { e.Close(); } catch { } });
                // As a background thread it does not keep Writer's process alive at shutdown.
                t.IsBackground = true;
                // Any failure is swallowed; the window then falls back to its 25 s and 60 s
                // timeouts.
                t.Start();
            }
            catch { }
        }
    }
}
