/*
 * Drives a live instance of the program, shared through ProgramFixture, with both direct calls and
 * synthetic X input sent through xdotool. Each case checks one end-to-end behaviour: the settings
 * window at start, the popup shortcut, the hover marker, popup placement, running commands, and
 * sending to Memorictionary over IPC. Control objects are only touched inside program.Run, and
 * input is sent outside it, so the program's UI thread stays free to react. WaitFor polls for the
 * asynchronous results. Every test that changes shared state puts it back in a finally block,
 * because later tests in the collection see the same instance.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ipc;
using Xunit;

namespace Quidic.Tests
{
    /// <summary>
    /// Being in the "program" collection means xUnit shares one ProgramFixture with SettingsTests
    /// and never runs these cases in parallel with them, so two tests never move the pointer at the
    /// same time.
    /// </summary>
    [Collection("program")]
    public class ProgramTests
    {
        private readonly ProgramFixture program;
        private readonly PopupForm popup;

        public ProgramTests(ProgramFixture program)
        {
            this.program = program;
            // Cached once, because the popup form is the same object for the life of the shared
            // program.
            popup = program.QuidicObj.UIObj.PopupFormObj;
        }

        [Fact]
        public void StartShowsSettingsWithFirstCommandSelected()
        {
            program.Run(() =>
            {
                // The four tab titles are checked in order; SettingsTests reaches the same pages
                // by index 0 to 3.
                Assert.Equal(new[] { "コマンド", "文字列処理", "認識設定", "バージョン情報" }, program.ConfigFormObj.TabControlObj.TabPages.Cast<TabPage>().Select(p => p.Text));
                var page = program.ConfigFormObj.TabPageCommandObj;
                Assert.Equal(0, page.DGV.SelectedRows[0].Index);
                Assert.Equal("Weblio", page.TextBoxObj[0].Text);
                Assert.True(page.TextBoxObj[2].Enabled);
                Assert.Equal(new[] { "Weblio", "Google", "Memorictionary" }, popup.ButtonObj.Select(b => b.Text));
                Assert.True(program.QuidicObj.MouseTrackerObj.Enable);
            });
        }

        [Fact]
        public void PopupShortcutShowsTheWordBelowIt()
        {
            // The pointer is placed on the word first, because the Alt+A shortcut reads whatever
            // lies under the pointer.
            Helper.Xdotool($"mousemove {program.WordPoint.X} {program.WordPoint.Y}");
            Helper.PressKeys("alt", "a");
            Assert.True(Helper.WaitFor(() => program.Run(() => popup.Visible)));
            program.Run(() =>
            {
                Assert.Equal("word", popup.TextBoxObj[0].Text);
                // The popup's top edge must land between the pointer's Y and 20 pixels below it,
                // just under the word.
                Assert.InRange(popup.Top, program.WordPoint.Y, program.WordPoint.Y + 20);
                Assert.False(program.QuidicObj.UIObj.MarkerFormObj.Visible);
                popup.Hide();
            });
        }

        [Fact]
        public void WordWhoseCaptureReachesPastTheScreenEdgeIsRead()
        {
            var marker = program.QuidicObj.UIObj.MarkerFormObj;
            // The shift moves the word form so that the word's point sits at X = 150, close enough
            // to the left edge that the capture around it runs past the screen.
            int shift = 150 - program.WordPoint.X;
            var point = new Point(program.WordPoint.X + shift, program.WordPoint.Y);
            program.Run(() => program.WordForm.Left += shift);
            try
            {
                Helper.RestPointerOn(point);
                Assert.True(Helper.WaitFor(() => program.Run(() => marker.Visible && marker.Bounds.Contains(point))));
                Rectangle rect;
                Assert.Equal("word", program.Run(() => program.QuidicObj.AnalyzerObj.Analyze(point.X, point.Y, out rect)));
            }
            finally
            {
                // The marker is hidden and the form moved back even if an assertion failed, so
                // later tests find the word at program.WordPoint again.
                program.Run(() => { marker.Hide(); program.WordForm.Left -= shift; });
            }
        }

        [Fact]
        public void PopupButtonRunsItsCommandOnTheWordAndHides()
        {
            string output = Path.Combine(program.Folder, "popup.txt");
            // The command writes its expanded placeholders to a file inside the fixture's folder.
            // That is how the test sees what the command received.
            var command = new Command(program.QuidicObj) { Name = "sh", CommandType = Command.eCommandType.RunExe, ExePath = "/bin/sh", ExeCommand = "-c \"echo <word> <mouseX> <mouseY> > " + output + "\"", ShowPopup = true };
            program.Run(() =>
            {
                program.AppConfigObj.ListCommandObj.Add(command);
                popup.SetCommandButton();
                popup.ShowPopup("word", 12, 34, new Rectangle(0, 0, 40, 20));
                // X comes from mouseX (12), and Y from the bottom of the word rectangle (0 + 20 =
                // 20) rather than from mouseY (34).
                Assert.Equal(new Point(12, 20), popup.Location);
                popup.ButtonObj.Last().PerformClick();
                Assert.False(popup.Visible);
            });
            try
            {
                // The output comes from a separate shell, so the file is read once it has been
                // written instead of right after the click.
                Assert.Equal("word 12 34", Helper.ReadWhenWritten(output));
            }
            finally
            {
                // Removing the command and rebuilding the buttons brings the popup back to its
                // three starting buttons.
                program.Run(() => { program.AppConfigObj.ListCommandObj.Remove(command); popup.SetCommandButton(); });
            }
        }

        [Fact]
        public void PopupStaysOnTheScreen()
        {
            program.Run(() =>
            {
                Rectangle screen = Screen.PrimaryScreen.WorkingArea;
                // The pointer and word sit 5 and 10 pixels inside the bottom-right corner, so a
                // popup placed below them would overflow the working area.
                popup.ShowPopup("word", screen.Right - 5, screen.Bottom - 5, new Rectangle(screen.Right - 20, screen.Bottom - 10, 20, 10));
                // The popup is pushed back so that its right and bottom edges lie exactly on the
                // working area's edges.
                Assert.Equal(new Point(screen.Right - popup.Width, screen.Bottom - popup.Height), popup.Location);
                popup.Hide();
            });
        }

        [Fact]
        public async Task CommandShortcutSendsTheWordToMemorictionary()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Memorictionary.exe");
            // Standard output is redirected so that the test can read what the receiver prints.
            var memorictionary = Process.Start(new ProcessStartInfo("mono", exe) { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // The first line it prints is consumed here, so the next line read can only be the
                // one caused by the shortcut.
                memorictionary.StandardOutput.ReadLine();
                Helper.Xdotool($"mousemove {program.WordPoint.X} {program.WordPoint.Y}");
                Helper.PressKeys("alt", "x");
                var line = memorictionary.StandardOutput.ReadLineAsync();
                // WhenAny against a 20-second delay acts as a timeout. Assert.Same passes only if
                // the read finished first.
                Assert.Same(line, await Task.WhenAny(line, Task.Delay(20000)));
                Assert.Equal("word", await line);
            }
            finally
            {
                memorictionary.Kill();
            }
        }

        [Fact]
        public void SendSearchDropsMessagesOlderThanTenSeconds()
        {
            // The server's private remote object is read by reflection so the queued messages can
            // be checked directly.
            var remote = Helper.Field<RemoteObject>(program.QuidicObj.IpcServerObj, "remoteObjectObj");
            program.Run(() => program.QuidicObj.IpcServerObj.SendSearch("old"));
            // The "old" message is backdated 11 seconds, just past the 10-second limit, before the
            // next send.
            remote.ListMessage.Last().Dt = DateTime.Now.AddSeconds(-11).ToBinary();
            program.Run(() => program.QuidicObj.IpcServerObj.SendSearch("new"));
            Assert.DoesNotContain(remote.ListMessage, m => (string)m.dic["keyword"] == "old");
            var message = remote.ListMessage.Last();
            Assert.Equal("search", message.dic["method"]);
            Assert.Equal("new", message.dic["keyword"]);
            // Along with the keyword, each message carries sender version 2, and its timestamp
            // also becomes the object's lastUpdateTime.
            Assert.Equal(2, message.SenderVer);
            Assert.Equal(message.Dt, remote.lastUpdateTime);
        }

        [Fact]
        public void RestingPointerOutlinesTheWordUntilItMoves()
        {
            var marker = program.QuidicObj.UIObj.MarkerFormObj;
            Helper.RestPointerOn(program.WordPoint);
            Assert.True(Helper.WaitFor(() => program.Run(() => marker.Visible)));
            program.Run(() =>
            {
                bool enable;
                // The marker must cover exactly the rectangle that the analyzer computes for the
                // same point.
                Assert.Equal(program.QuidicObj.AnalyzerObj.AnalyzeRect(program.WordPoint.X, program.WordPoint.Y, out enable), marker.Bounds);
                Assert.Equal(program.AppConfigObj.MarkerColor.ToArgb(), marker.BackColor.ToArgb());
                Assert.Equal(0.25, marker.Opacity, 2);
            });
            // A 30-pixel move off the resting point must hide the marker again.
            Helper.Xdotool("mousemove_relative 30 0");
            Assert.True(Helper.WaitFor(() => program.Run(() => !marker.Visible)));
        }

        [Fact]
        public void AutomaticPopupFollowsTheRestOrTheClick()
        {
            try
            {
                program.Run(() => program.AppConfigObj.Popup = AppConfig.ePopup.auto_ACOnly);
                Helper.RestPointerOn(program.WordPoint);
                // In auto_ACOnly mode, resting alone must not open the popup; 1.5 seconds gives it
                // time to wrongly appear.
                Thread.Sleep(1500);
                Assert.False(program.Run(() => popup.Visible));
                // A click held for 200 ms on the rested word is what opens the popup in this mode.
                Helper.Xdotool("mousedown 1");
                Thread.Sleep(200);
                Helper.Xdotool("mouseup 1");
                Assert.True(Helper.WaitFor(() => program.Run(() => popup.Visible)));
                Assert.Equal("word", program.Run(() => popup.TextBoxObj[0].Text));

                // In plain auto mode, resting on the word by itself is enough.
                program.Run(() => { popup.Hide(); program.AppConfigObj.Popup = AppConfig.ePopup.auto; });
                Helper.RestPointerOn(program.WordPoint);
                Assert.True(Helper.WaitFor(() => program.Run(() => popup.Visible)));
            }
            finally
            {
                // Manual is the mode the program starts with (see RestartTests), so the shared
                // instance goes back to it.
                program.Run(() => { program.AppConfigObj.Popup = AppConfig.ePopup.manual; popup.Hide(); });
            }
        }

        [Fact]
        public void DebugWindowShowsTheCaptureAndTheText()
        {
            // The form is created and attached on the program's thread. Debug is a plain flag and
            // is set outside it.
            var form = program.Run(() => program.QuidicObj.UIObj.AnalyzerFormObj = new AnalyzeForm());
            program.QuidicObj.Debug = true;
            try
            {
                Assert.Equal("word", program.Analyze());
                program.Run(() =>
                {
                    Assert.Equal("word", form.TextBoxObj[0].Text);
                    // The debug image has the analyzer's capture width, so it shows the raw
                    // capture and not the word alone.
                    Assert.Equal(program.QuidicObj.AnalyzerObj.Width, form.PictureBoxObj.Image.Width);
                });
            }
            finally
            {
                program.QuidicObj.Debug = false;
                program.Run(() => { form.Dispose(); program.QuidicObj.UIObj.AnalyzerFormObj = null; });
            }
        }
    }
}
