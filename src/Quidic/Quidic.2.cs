using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace Quidic
{
    internal class Quidic : IDisposable
    {
        public bool Debug;
        private UI uiObj;
        public UI UIObj { get { return this.uiObj; } set { this.uiObj = value; } }
        private ConfigFileManager configFileManagerObj;
        public ConfigFileManager ConfigFileManagerObj { get { return this.configFileManagerObj; } set { this.configFileManagerObj = value; } }
        public Analyzer AnalyzerObj { get; set; }
        private KeyBoard keyBoardObj;
        private IpcServer ipcServerObj;
        public IpcServer IpcServerObj { get { return this.ipcServerObj; } set { this.ipcServerObj = value; } }
        private MouseTracker mouseTrackerObj;
        public MouseTracker MouseTrackerObj { get { return this.mouseTrackerObj; } set { this.mouseTrackerObj = value; } }

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool created;
            string mutexName = "Quidic";
            // The named semaphore acts as a system-wide single-instance guard. It stays open for
            // the whole run, and created is false when another process already holds the name.
            using (new Semaphore(initialCount: 1, maximumCount: 1, name: mutexName, createdNew: out created))
            {
                if (!created)
                {
                    MessageBox.Show("Quidic は既に起動しています。", "Quidic");
                    return;
                }

                // The constructor blocks inside Application.Run, so this using block disposes only
                // after the message loop has ended.
                using (var quidicObj = new Quidic())
                {
                    return;
                }
            }
        }
        private bool disposed = false;

        private Quidic()
        {
            configFileManagerObj = new ConfigFileManager(quidicObj: this);
            int recognizeWidth;
            int recognizeHeight;
            // The configuration must be loaded first because the Analyzer takes its recognition
            // size from the settings.
            configFileManagerObj.AppConfigObj.GetRecognizeSize(configFileManagerObj.AppConfigObj.RecognizeSize, out recognizeWidth, out recognizeHeight);
            AnalyzerObj = new Analyzer(this, recognizeWidth, recognizeHeight);

            mouseTrackerObj = new MouseTracker(owner: this);
            configFileManagerObj.AppConfigObj.SetMouseTracker();
            uiObj = new UI(this);
            keyBoardObj = new KeyBoard(this);
            keyBoardObj.shortCut += new KeyBoard.EventHandler(KeyBoardObj_shortCut);

            ipcServerObj = new IpcServer();
            // Everything the message loop needs, including the shortcut handler, is set up before
            // this call. Nothing after it runs until the loop exits.
            Application.Run();
        }
        ~Quidic()
        {
            this.Dispose(false);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing.
            if (this.disposed)
            {
                return;
            }
            // Owned objects are released only on an explicit Dispose, never from the finalizer.
            if (disposing)
            {
                this.configFileManagerObj.Dispose();
                this.ipcServerObj.Dispose();
            }
            this.disposed = true;
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void KeyBoardObj_shortCut(object sender, KeyBoardEventArgs e)
        {
            // The marker is hidden on every shortcut, even when no text is found.
            uiObj.MarkerFormObj.Hide();
            int mouseX = System.Windows.Forms.Cursor.Position.X;
            int mouseY = System.Windows.Forms.Cursor.Position.Y;

            Rectangle showMarkerRect;
            string analyzedMessage = AnalyzerObj.Analyze(mouseX, mouseY, out showMarkerRect);
            if (analyzedMessage == "")
            {
                return;
            }

            // A shortcut shows a popup only in manual mode and only for the configured popup
            // combination.
            if (configFileManagerObj.AppConfigObj.Popup == AppConfig.ePopup.manual)
            {
                if (e.KeyCombination == configFileManagerObj.AppConfigObj.PopupKeyComb)
                {
                    uiObj.PopupFormObj.ShowPopup(analyzedMessage, mouseX, mouseY, showMarkerRect);
                }
            }

            // A command whose own shortcut was pressed runs on the word.
            foreach (Command commandObj in configFileManagerObj.AppConfigObj.ListCommandObj)
            {
                if (commandObj.KeyCombination == e.KeyCombination)
                {
                    commandObj.Execute(analyzedMessage, mouseX, mouseY);
                }
            }
        }

        public void ShowMarker(int mouseX, int mouseY)
        {
            bool flag;
            Rectangle result = AnalyzerObj.AnalyzeRect(mouseX, mouseY, out flag);
            // When no area is found, the marker is left unchanged.
            if (!flag)
            {
                return;
            }
            this.uiObj.MarkerFormObj.ShowMaker(result);
        }

        public void ShowPopup(int mouseX, int mouseY)
        {
            uiObj.MarkerFormObj.Hide();
            Rectangle showMarkerRect;
            string analyzedMessage = AnalyzerObj.Analyze(mouseX, mouseY, out showMarkerRect);
            if (analyzedMessage != "")
            {
                uiObj.PopupFormObj.ShowPopup(analyzedMessage, mouseX, mouseY, showMarkerRect);
            }
        }
    }


}
