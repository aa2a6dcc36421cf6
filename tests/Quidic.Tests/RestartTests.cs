/*
 * Starts Quidic.exe under mono as a separate process in a fresh working folder, waits for its
 * settings window by title among the X windows that are new since the start, and closes it the way
 * a window manager would. After the process exits, the test reads the Config.xml it wrote. One
 * test edits that file between two runs to check that position and options survive. The other
 * raises the minor version to check that the program refuses the file and falls back to defaults.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Quidic.Tests
{
    /// <summary>
    /// Starts the program as its own process, the way the README does, and closes its settings
    /// window as a window manager would.
    /// </summary>
    public class RestartTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder, and
        /// its Config.xml starts absent.
        /// </summary>
        private readonly string folder = Helper.NewFolder();
        private string ConfigPath { get { return Path.Combine(folder, "Config.xml"); } }

        private string RunUntilClosed(Action<string> whileOpen, string message = null)
        {
            // Window ids are taken before the start so that only windows that appear afterwards
            // count.
            var before = Windows();
            var quidic = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Quidic.exe")) { WorkingDirectory = folder, UseShellExecute = false });
            try
            {
                if (message != null)
                {
                    // When a message window is expected, it shows before the settings window and
                    // must be closed first.
                    Helper.CloseWindow(WaitForWindow(message, before));
                }
                whileOpen(WaitForWindow("Quidic 設定", before));
                // Closing the settings window must end the process within 20 seconds. The config
                // is read only after it exits.
                Assert.True(quidic.WaitForExit(20000));
                return File.ReadAllText(ConfigPath);
            }
            finally
            {
                // The process is killed if it is still running, so a failed test does not leave a
                // program holding windows open.
                if (!quidic.HasExited)
                {
                    quidic.Kill();
                }
            }
        }

        private static string[] Windows()
        {
            return Helper.Xdotool("search --name .").Split('\n');
        }

        /// <summary>A new window of that title, found by its name (xdotool's own search misses Japanese titles).</summary>
        private static string WaitForWindow(string title, string[] before)
        {
            string window = Helper.WaitFor(() => Windows().Except(before).FirstOrDefault(id => Helper.Xdotool("getwindowname " + id) == title));
            Assert.NotNull(window);
            return window;
        }

        [Fact]
        public void ClosingSavesTheSettingsAndTheNextStartRestoresThem()
        {
            string saved = RunUntilClosed(window =>
            {
                Helper.Xdotool($"windowmove --sync {window} 60 70");
                Helper.CloseWindow(window);
            });
            Assert.Contains("<x>60</x>", saved);
            var edits = new[]
            {
                new[] { ">manual</popup>", ">auto_ACOnly</popup>" }, new[] { "<texOnlyCenter>false", "<texOnlyCenter>true" },
                new[] { ">Google</name>", ">Search</name>" }, new[] { ">SendMemorictionary</commandType>", ">RunExe</commandType>" },
                new[] { ">normal</recognizeSize>", ">large</recognizeSize>" }, new[] { "<showMarker>true", "<showMarker>false" },
                new[] { "<markerAlpha>0.25", "<markerAlpha>0.5" },
            };
            string edited = saved;
            foreach (var edit in edits)
            {
                // Each original value must be present before it is replaced. Otherwise a changed
                // default would leave the file unedited, and the round trip would still pass.
                Assert.Contains(edit[0], edited);
                edited = edited.Replace(edit[0], edit[1]);
            }
            File.WriteAllText(ConfigPath, edited);

            string savedAgain = RunUntilClosed(window =>
            {
                Assert.Contains("Position: 60,70", Helper.Xdotool("getwindowgeometry " + window));
                Helper.CloseWindow(window);
            });
            // The second run must load every edited value and write it back unchanged.
            Assert.Equal(edited, savedAgain);
        }

        [Fact]
        public void SettingsFromANewerVersionGiveAMessageAndTheDefaults()
        {
            string defaults = RunUntilClosed(Helper.CloseWindow);
            // Only the minor version and one option are changed, so the comparison can show that
            // the option was dropped.
            File.WriteAllText(ConfigPath, defaults.Replace("<minorVer>2</minorVer>", "<minorVer>3</minorVer>").Replace("<texOnlyCenter>false", "<texOnlyCenter>true"));
            string saved = RunUntilClosed(Helper.CloseWindow, "例外");
            // After the exception message, the program saves plain defaults, identical to what the
            // first run wrote.
            Assert.Equal(defaults, saved);
        }
    }
}
