/*
 * Runs a single-instance background program that, when a keyboard shortcut is pressed, recognizes
 * the text under the mouse cursor and shows it in a popup or passes it to user-defined commands.
 * Main holds a named semaphore and builds Quidic, whose constructor creates the config manager,
 * the analyzer sized from the config, the mouse tracker, the UI and the keyboard hook, then blocks
 * in the message loop. Shortcut events flow through KeyBoardObj_shortCut into Analyzer.Analyze and
 * on to the popup or commands. IpcServer publishes a shared message list that SendSearch appends
 * to under a named mutex. KeyCombination is an order-independent set of keys that serializes as
 * key names.
 */
using Patagames.Ocr;
using Patagames.Ocr.Enums;
using Ipc;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Security.Cryptography;
using System.Threading;

namespace Quidic
{
    /// <summary>
    /// Owns every component and hands itself to each, so they reach one another through its
    /// properties; Dispose releases only the config manager and the IPC server.
    /// </summary>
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
            // The semaphore exists system-wide while a handle to it is open, so holding it across
            // the whole run makes a second launch see created == false.
            using (new Semaphore(1, 1, "Quidic", out created))
            {
                if (!created)
                {
                    MessageBox.Show("Quidic は既に起動しています。", "Quidic");
                    return;
                }

                // The constructor returns only after the message loop ends, so reaching return
                // here means the program is exiting and the using block then disposes the
                // instance.
                using (var quidicObj = new Quidic())
                {
                    return;
                }
            }
        }
        private bool disposed = false;

        private Quidic()
        {
            // Created first because the analyzer size and the mouse tracker settings below are
            // read from it.
            configFileManagerObj = new ConfigFileManager(this);
            int recognizeWidth;
            int recognizeHeight;
            // Splits the configured RecognizeSize setting into the width and height the analyzer
            // recognizes around the cursor.
            configFileManagerObj.AppConfigObj.GetRecognizeSize(configFileManagerObj.AppConfigObj.RecognizeSize, out recognizeWidth, out recognizeHeight);
            AnalyzerObj = new Analyzer(this, recognizeWidth, recognizeHeight);

            mouseTrackerObj = new MouseTracker(this);
            // Called only after mouseTrackerObj has been assigned.
            configFileManagerObj.AppConfigObj.SetMouseTracker();
            uiObj = new UI(this);
            keyBoardObj = new KeyBoard(this);
            keyBoardObj.shortCut += new KeyBoard.EventHandler(KeyBoardObj_shortCut);

            ipcServerObj = new IpcServer();
            // Starts a message loop with no main form, so the program keeps running invisibly
            // until the loop is ended elsewhere.
            Application.Run();
        }
        ~Quidic()
        {
            this.Dispose(false);
        }
        /// <summary>
        /// The finalizer path passes false and only sets the flag; the members are released only
        /// through an explicit Dispose, and the flag makes repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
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
            uiObj.MarkerFormObj.Hide();
            int mouseX = Cursor.Position.X;
            int mouseY = Cursor.Position.Y;

            Rectangle showMarkerRect;
            // Analyze returns the recognized text and fills the marker rectangle; an empty string
            // means nothing was recognized, so neither the popup nor any command runs.
            string analyzedMessage = AnalyzerObj.Analyze(mouseX, mouseY, out showMarkerRect);
            if (analyzedMessage == "")
            {
                return;
            }

            // The popup opens from the keyboard only in manual mode and only when the pressed
            // combination equals PopupKeyComb, compared regardless of key order.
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
                // Every command bound to this combination runs, so two commands sharing a shortcut
                // both execute, and a command sharing the popup key runs alongside the popup.
                if (commandObj.KeyCombination == e.KeyCombination)
                {
                    commandObj.Execute(analyzedMessage, mouseX, mouseY);
                }
            }
        }

        public void ShowMarker(int mouseX, int mouseY)
        {
            bool enable;
            // When enable comes back false the marker is left as it was.
            Rectangle rect = AnalyzerObj.AnalyzeRect(mouseX, mouseY, out enable);
            if (!enable)
            {
                return;
            }
            this.uiObj.MarkerFormObj.ShowMarker(rect);
        }

        /// <summary>
        /// Same analysis as the shortcut path, but shows the popup whatever the popup mode or key.
        /// </summary>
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

    class IpcServer : IDisposable
    {
        private RemoteObject remoteObjectObj;
        private Mutex mtx;

        public IpcServer()
        {
            // Named and not initially owned, so any process opening the same name contends for it
            // while the message list is changed.
            mtx = new Mutex(false, "quid_mem");

            string portName = "quid_mem";
            var dic = new Dictionary<string, string>();
            dic["portName"] = portName;
            var binaryServerFormatterSinkProvider = new BinaryServerFormatterSinkProvider();
            binaryServerFormatterSinkProvider.TypeFilterLevel = TypeFilterLevel.Low;
            // Listens on the IPC port named portName, using the binary formatter provider
            // configured above.
            ChannelServices.RegisterChannel(new System.Runtime.Remoting.Channels.Ipc.IpcChannel(dic, null, binaryServerFormatterSinkProvider), false);
            this.remoteObjectObj = new RemoteObject();
            // Publishes this single instance under the URI "remoteObj", so clients share the same
            // ListMessage and lastUpdateTime.
            RemotingServices.Marshal(this.remoteObjectObj, "remoteObj", typeof(RemoteObject));
        }

        public void SendSearch(string str)
        {
            try
            {
                mtx.WaitOne();

                // 古いデータを削除
                remoteObjectObj.ListMessage.RemoveAll(s => { return (DateTime.Now - DateTime.FromBinary(s.Dt)).TotalSeconds > 10; });

                // 更新
                RemoteObject.Message msg = new RemoteObject.Message();
                // ToBinary keeps the DateTime kind, so FromBinary in the pruning step round-trips
                // it; a message stamped 12 seconds ago is removed, one stamped exactly 10 seconds
                // ago is kept.
                msg.Dt = DateTime.Now.ToBinary();
                msg.Enable = true;
                msg.SenderName = "Quidic";
                Version ver = new Version();
                // Packs the version into one number, e.g. major 1 and minor 5 give 105.
                msg.SenderVer = ver.MajorVer * 100 + ver.MinorVer;

                // Dictionary
                msg.dic.Add("method", "search");
                msg.dic.Add("keyword", str);

                // 要素追加
                remoteObjectObj.ListMessage.Add(msg);

                // 更新時間
                remoteObjectObj.lastUpdateTime = msg.Dt;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Quidic 例外");
            }
            finally
            {
                // Released in finally so the mutex is freed even when the update throws and the
                // error is only shown in a message box.
                mtx.ReleaseMutex();         
            }
        }

        #region IDisposable Support
        ~IpcServer()
        {
            Dispose(false);
        }

        private bool disposed = false; // 重複する呼び出しを検出するには
        /// <summary>
        /// Unregisters the channel looked up by the name "ipc", the name an IpcChannel gets when
        /// none is set in its properties.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                mtx.Dispose();
                // 待ち受けを止める（Mono では止めないと待ち受けスレッドが残り、終了しないことがある）
                ChannelServices.UnregisterChannel(ChannelServices.GetChannel("ipc"));
            }

            disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// A set of held keys; listKey keeps press order for display, while equality and hashing ignore
    /// order.
    /// </summary>
    [Serializable]
    class KeyCombination : ISerializable
    {
        public List<Keys> listKey = null;

        public KeyCombination()
        {
            listKey = new List<Keys>();
        }

        /// <summary>
        /// Wraps the given list without copying, so later changes by the caller show here; Clone
        /// makes an independent copy.
        /// </summary>
        public KeyCombination(List<Keys> listKey)
        {
            this.listKey = listKey;
        }

        public KeyCombination Clone()
        {
            return new KeyCombination(new List<Keys>(this.listKey));
        }

        /// <summary>
        /// Adds a key only once, returning false for a key already held, such as a repeated
        /// key-down, and true when it is newly added.
        /// </summary>
        public bool KeyDown(Keys key)
        {
            foreach (var k in listKey)
            {
                if (key == k) return false;
            }

            listKey.Add(key);
            return true;
        }

        public bool KeyUp(Keys key)
        {
            return listKey.Remove(key);
        }

        /// <summary>
        /// Joins key names in press order, e.g. [ControlKey, A] gives "ControlKey + A"; an empty
        /// list gives "".
        /// </summary>
        public string GetString()
        {
            string str = "";
            bool bLoop = true;
            foreach (var k in listKey)
            {
                if (bLoop == true)
                {
                    str = k.ToString();
                    bLoop = false;
                    continue;
                }

                str += " + " + k.ToString();
            }
            return str;
        }

        /// <summary>
        /// True when both lists have the same count and each key of obj1 appears in obj2, so
        /// {ControlKey, A} equals {A, ControlKey}.
        /// </summary>
        public static bool operator ==(KeyCombination obj1, KeyCombination obj2)
        {
            if (obj1.listKey.Count != obj2.listKey.Count)
                return false;

            foreach (var k1 in obj1.listKey)
            {
                bool bFind = false;
                foreach (var k2 in obj2.listKey)
                {
                    if (k1 == k2)
                    {
                        bFind = true;
                        break;
                    }
                }
                if (bFind == false)
                    return false;
            }
            return true;
        }

        public static bool operator !=(KeyCombination obj1, KeyCombination obj2)
        {
            return !(obj1 == obj2);
        }

        public override bool Equals(object obj)
        {
            // nullまたは同じ型でない場合はfalse
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            // 同じ値を持つかどうかを比較
            return this == (KeyCombination)obj;
        }
        /// <summary>
        /// XOR ignores order, so combinations that are equal under == produce the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            // == と同じく、キーの順序によらない値にする
            int hash = 0;
            foreach (var k in listKey)
            {
                hash ^= (int)k;
            }
            return hash;
        }

        /// <summary>
        /// Stores the count under listStr_num and each key name under listStr0, listStr1 and so on,
        /// e.g. [ControlKey, A] becomes 2, "ControlKey", "A".
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            List<string> listStr = new List<string>();
            foreach (var item in listKey)    // ToString
            {
                listStr.Add(item.ToString());
            }

            // GetObjectData()メソッドでListのバックアップ
            info.AddValue("listStr_num", listStr.Count);
            for (int i = 0; i < listStr.Count; i++)
                info.AddValue("listStr" + i, listStr[i]);
        }

        /// <summary>
        /// Reads the count and names written by GetObjectData and parses each name back into a Keys
        /// value in the same order.
        /// </summary>
        public KeyCombination(SerializationInfo info, StreamingContext context)
        {
            // 値を取り出すと同時にListのコンストラクタで必要な型にキャストする
            List<string> listStr = new List<string>();
            int num = (int)info.GetValue("listStr_num", typeof(int));
            for (int i = 0; i < num; i++) 
                listStr.Add((string)info.GetValue("listStr" + i, typeof(string)));

            // 取得した値からList構築
            listKey = new List<Keys>();
            foreach (var item in listStr)
            {
                listKey.Add((Keys)Enum.Parse(typeof(Keys), item));
            }
        }
    }
}
