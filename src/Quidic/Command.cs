/*
 * A user-defined command that acts on a recognized word according to its type: it opens a URL,
 * starts a program, or passes the word to the Quidic object's IPC server. Before acting, it
 * substitutes the word, and for programs also the mouse position, into placeholder text. Saving
 * goes through ISerializable, which writes every field except the Quidic reference. A deserialized
 * command therefore has a null quidicObj until QuidicObj is set, and of the three types only
 * SendMemorictionary reads it.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Quidic {
	/// <summary>
	/// 利用者が登録するコマンド（Web ページを開く・プログラムを実行する・Memorictionary に送る）
	/// </summary>
	[Serializable]
	class Command : ISerializable {

		public enum eCommandType {
			OpenWeb,
			RunExe,
			SendMemorictionary,
		}

		#region private メンバ変数
		private Quidic quidicObj;
		private string name;
		private string url;
		private string exePath;
		private string exeCommand;
		private eCommandType commandType;
		private KeyCombination keyCombination;
		private bool showPopup;
		#endregion

		#region public プロパティ
		public Quidic QuidicObj {
			get { return quidicObj; }
			set { quidicObj = value; }
		}
		public string Name {
			get { return name; }
			set { name = value; }
		}
		public string URL {
			get { return url; }
			set { url = value; }
		}
		public string ExePath {
			get { return exePath; }
			set { exePath = value; }
		}
		public string ExeCommand {
			get { return exeCommand; }
			set { exeCommand = value; }
		}
		public eCommandType CommandType {
			get { return commandType; }
			set { commandType = value; }
		}
		public KeyCombination KeyCombination {
			get { return keyCombination; }
			set { keyCombination = value; }
		}
		public bool ShowPopup {
			get { return showPopup; }
			set { showPopup = value; }
		}
		#endregion

		// 新規作成（Google 検索を既定とする）
		public Command(Quidic quidicObj) {
			this.quidicObj = quidicObj;
			name = "";
			// <word> is the placeholder that Execute replaces with the recognized word, so a fresh
			// command searches the web for that word.
			url = "https://www.google.com/search?q=<word>";
			exePath = "";
			exeCommand = "";
			commandType = eCommandType.OpenWeb;
			keyCombination = new KeyCombination();
			showPopup = false;
		}

		// 一覧の「動作」列に表示する名前（設定画面のラジオボタンと同じ文言）
		public static string GeteCommandTypeName(eCommandType commandType) {
			switch (commandType) {
				case eCommandType.OpenWeb:
					return "Web ページを開く";
				case eCommandType.RunExe:
					return "プログラムを実行する";
				case eCommandType.SendMemorictionary:
					return "Memorictionary に送る";
				default:
					return "";
			}
		}

		/// <summary>
		/// 認識した単語に対してコマンドを実行する
		/// </summary>
		/// <param name="word">認識した単語</param>
		/// <param name="mouseX">マウスX座標</param>
		/// <param name="mouseY">マウスY座標</param>
		public void Execute(string word, int mouseX, int mouseY) {
			try {
				switch (commandType) {
					case eCommandType.OpenWeb:
						Process.Start(url.Replace("<word>", word));
						break;
					case eCommandType.RunExe:
						// Every occurrence of each placeholder is replaced. For example,
						// exeCommand "-w <word> -x <mouseX>" with word "cat" and mouseX 120 gives
						// "-w cat -x 120". The word goes in as it is, so a word with spaces
						// becomes several arguments unless the template quotes <word>.
						string arguments = exeCommand.Replace("<word>", word).Replace("<mouseX>", mouseX.ToString()).Replace("<mouseY>", mouseY.ToString());
						Process.Start(exePath, arguments);
						break;
					case eCommandType.SendMemorictionary:
						quidicObj.IpcServerObj.SendSearch(word);
						break;
				}
			} catch (Exception e) {
				// An exception from starting the process or sending the word is shown in a message
				// box instead of reaching the caller, so a popup button or a shortcut handler
				// never sees it.
				MessageBox.Show(e.Message, "Quidic 例外");
			}
		}

		#region シリアライズ・デシリアライズ
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("name", name, typeof(string));
			info.AddValue("url", url, typeof(string));
			info.AddValue("exePath", exePath, typeof(string));
			info.AddValue("exeCommand", exeCommand, typeof(string));
			// enum は名前で保存する（Mono の SOAP フォーマッタは ISerializable 内の enum を既定値で読む）
			info.AddValue("commandType", commandType.ToString(), typeof(string));
			// The key combination is stored as a nested object, so the formatter must be able to
			// serialize KeyCombination itself.
			info.AddValue("keyCombination", keyCombination, typeof(KeyCombination));
			info.AddValue("showPopup", showPopup, typeof(bool));
		}

		// quidicObj は保存しないので、読み込み後に ConfigFileManager が設定する
		public Command(SerializationInfo info, StreamingContext context) {
			name = (string)info.GetValue("name", typeof(string));
			url = (string)info.GetValue("url", typeof(string));
			exePath = (string)info.GetValue("exePath", typeof(string));
			exeCommand = (string)info.GetValue("exeCommand", typeof(string));
			// Enum.Parse throws for a saved name that matches no member, so renaming an
			// eCommandType member stops older saved commands from loading.
			commandType = (eCommandType)Enum.Parse(typeof(eCommandType), (string)info.GetValue("commandType", typeof(string)));
			keyCombination = (KeyCombination)info.GetValue("keyCombination", typeof(KeyCombination));
			showPopup = (bool)info.GetValue("showPopup", typeof(bool));
		}
		#endregion シリアライズ・デシリアライズ
	}
}
