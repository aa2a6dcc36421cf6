/*
 * xUnit collection fixture that starts the real program once, on its own STA thread inside the
 * test process, with a fresh temporary folder as the current directory. It then shows a borderless
 * white window holding one label and waits until the program's analyzer reads that label as
 * "word". Tests reach the program's objects through the fields and must touch its forms only
 * through Run, which marshals onto the program's UI thread. Helper drives the pointer and keyboard
 * through the xdotool command and closes windows through X11, so an X display and xdotool are
 * needed. Parallelization is off for the whole assembly, so tests run one at a time against the
 * shared program.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quidic.Tests
{
    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }

    /// <summary>
    /// Starts the real program once, in this process, in a folder of its own, and shows a window
    /// with one word in it beside the settings window.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        internal Quidic QuidicObj;
        internal ConfigForm ConfigFormObj;
        internal AppConfig AppConfigObj;
        internal Form WordForm;
        internal Point WordPoint;
        internal readonly string Folder = Helper.NewFolder();
        private readonly Thread thread;

        public ProgramFixture()
        {
            // This is set before Main runs, so files the program writes by relative path land in
            // this folder.
            Directory.SetCurrentDirectory(Folder);
            // Main is looked up as a non-public static method. The thread is STA because Windows
            // Forms needs it, and it stays busy with the program until the settings form closes.
            thread = new Thread(() => typeof(Quidic).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Waits up to 20 s for a visible settings form, which then serves as the target of
            // every later Invoke.
            ConfigFormObj = Helper.WaitFor(() => Application.OpenForms.OfType<ConfigForm>().FirstOrDefault(f => f.Visible));
            QuidicObj = Run(() => ConfigFormObj.TabControlObj.QuidicObj);
            AppConfigObj = QuidicObj.ConfigFileManagerObj.AppConfigObj;
            WordForm = Run(() =>
            {
                var form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, BackColor = Color.White, Bounds = new Rectangle(700, 500, 500, 250) };
                new Label { Parent = form, Text = "Read the word here", Font = new Font(FontFamily.GenericSansSerif, 12), ForeColor = Color.Black, AutoSize = true, Location = new Point(180, 100) };
                form.Show();
                return form;
            });
            // The centre of the label in screen coordinates, which is the point that Analyze hands
            // to the analyzer.
            WordPoint = Run(() => { var label = WordForm.Controls[0]; return label.PointToScreen(new Point(label.Width / 2, label.Height / 2)); });
            // The word can be read once the window has been drawn.
            Helper.WaitFor(() => Analyze() == "word");
        }

        internal string Analyze()
        {
            Rectangle rect;
            return Run(() => QuidicObj.AnalyzerObj.Analyze(WordPoint.X, WordPoint.Y, out rect));
        }

        internal T Run<T>(Func<T> func)
        {
            // Control.Invoke runs the delegate on the thread that created ConfigFormObj and
            // returns its result as object, hence the cast. An exception thrown there is rethrown
            // on the test thread.
            return (T)ConfigFormObj.Invoke(func);
        }

        internal void Run(Action action)
        {
            ConfigFormObj.Invoke(action);
        }

        public void Dispose()
        {
            Run(() => ConfigFormObj.Close());
            // Closing the settings form makes the program exit, so the thread should end. Join
            // gives up after 20 s rather than hanging the test run.
            thread.Join(20000);
        }
    }

    static class Helper
    {
        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "quidic-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Polls every 100 ms until func returns a value other than default (null, false or 0) or
        /// the time runs out, then returns the last value. A timeout therefore gives default
        /// instead of throwing, and callers must check for it.
        /// </summary>
        internal static T WaitFor<T>(Func<T> func, int milliseconds = 20000)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                T value = func();
                if (!Equals(value, default(T)) || watch.ElapsedMilliseconds > milliseconds)
                {
                    return value;
                }
                Thread.Sleep(100);
            }
        }

        internal static string Xdotool(string arguments)
        {
            var process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }

        /// <summary>The text of a file once something has been written to it, or null.</summary>
        internal static string ReadWhenWritten(string path, int milliseconds = 20000)
        {
            // The text counts as written only once it ends with a newline, so a partly written
            // file is not taken. The result is trimmed, and it is null after the timeout.
            return WaitFor(() => File.Exists(path) && File.ReadAllText(path).EndsWith("\n") ? File.ReadAllText(path).Trim() : null, milliseconds);
        }

        /// <summary>Moves the pointer away and back onto a point, so that it comes to rest there.</summary>
        internal static void RestPointerOn(Point point)
        {
            // Moving away first makes the return a real movement, so the program's rest timer
            // restarts even if the pointer was already on the point.
            Xdotool("mousemove 20 1000");
            Thread.Sleep(200);
            Xdotool($"mousemove {point.X} {point.Y}");
        }

        /// <summary>Holds the keys down long enough for the program's polling to see them.</summary>
        internal static void PressKeys(params string[] keys)
        {
            Xdotool("keydown " + string.Join(" ", keys));
            // 300 ms spans many of the program's 20 ms key polls. The keys are then released in
            // the reverse order.
            Thread.Sleep(300);
            Xdotool("keyup " + string.Join(" ", keys.Reverse()));
        }

        internal static T Field<T>(object obj, string name)
        {
            // Only private instance fields declared on the object's own type are found; fields of
            // base classes are not.
            return (T)obj.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }

        /// <summary>
        /// The struct is padded to 192 bytes, the size of a full X event on 64-bit systems, so
        /// XSendEvent reads a complete event; only the leading fields are named.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 192)]
        private struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public int send_event;
            public IntPtr display;
            public IntPtr window;
            public IntPtr message_type;
            public int format;
            public IntPtr data0;
            public IntPtr data1;
        }

        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent e);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);

        /// <summary>Asks a window to close, as a window manager's close button does.</summary>
        internal static void CloseWindow(string windowId)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            var e = new XClientMessageEvent
            {
                type = 33, // ClientMessage
                display = display,
                window = new IntPtr(long.Parse(windowId)),
                message_type = XInternAtom(display, "WM_PROTOCOLS", false),
                format = 32,
                data0 = XInternAtom(display, "WM_DELETE_WINDOW", false),
            };
            // With propagate false and an empty event mask, X delivers the event to the client
            // that created the window.
            XSendEvent(display, e.window, false, IntPtr.Zero, ref e);
            XCloseDisplay(display);
        }
    }
}
