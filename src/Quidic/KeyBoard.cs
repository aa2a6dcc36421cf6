/*
 * Polls a fixed list of keys every 20 ms through GetAsyncKeyState and keeps the set currently held
 * in a KeyCombination. Whenever a key newly goes down, it raises shortCut with a copy of that set,
 * but only if the set equals the popup key or some command's key. While the shortcut box on the
 * settings command page has focus, the combination is written into that page instead and no event
 * is raised. The timer starts in the constructor, so polling begins as soon as the object exists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Quidic {
	class KeyBoardEventArgs : EventArgs {
		private KeyCombination keyCombination;
		public KeyCombination KeyCombination {
			get { return keyCombination; }
		}

		public KeyBoardEventArgs(KeyCombination keyCombination) {
			this.keyCombination = keyCombination;
		}
	}

	/// <summary>
	/// 全体のキー入力を監視し、ショートカットキーが押されたら通知する
	/// </summary>
	class KeyBoard {
		[DllImport("user32.dll")]
		private static extern short GetAsyncKeyState(int vKey);

		public delegate void EventHandler(object sender, KeyBoardEventArgs e);
		public event EventHandler shortCut;

		private Quidic quidicObj;
		private Timer timerObj;
		private KeyCombination keyCombinationObj; // 現在押されているキー
		private List<Keys> listWatchKey;

		public KeyBoard(Quidic quidicObj) {
			this.quidicObj = quidicObj;
			keyCombinationObj = new KeyCombination();

			// 左右を区別できるキーは左右別々に監視する（Alt+A は "LMenu + A" になる）
			listWatchKey = new List<Keys>() {
				Keys.LMenu, Keys.RMenu, Keys.LShiftKey, Keys.RShiftKey, Keys.LControlKey, Keys.RControlKey, Keys.LWin, Keys.RWin,
				Keys.Space, Keys.Enter, Keys.Escape, Keys.Tab, Keys.Back, Keys.Left, Keys.Up, Keys.Right, Keys.Down,
				Keys.Insert, Keys.Delete, Keys.Home, Keys.End, Keys.PageUp, Keys.PageDown,
			};
			for (Keys key = Keys.A; key <= Keys.Z; key++) listWatchKey.Add(key);
			for (Keys key = Keys.D0; key <= Keys.D9; key++) listWatchKey.Add(key);
			for (Keys key = Keys.F1; key <= Keys.F12; key++) listWatchKey.Add(key);

			// UI スレッドでイベントを起こすため Forms のタイマーを使う
			timerObj = new Timer();
			timerObj.Interval = 20;
			timerObj.Tick += TimerObj_Tick;
			timerObj.Start();
		}

		private void TimerObj_Tick(object sender, EventArgs e) {
			bool pressed = false;
			foreach (var key in listWatchKey) {
				// Bit 0x8000 of the result is set while the key is down. KeyDown returns true only
				// for a key that was not already held, so holding a combination fires once rather
				// than on every tick.
				if ((GetAsyncKeyState((int)key) & 0x8000) != 0) {
					pressed |= keyCombinationObj.KeyDown(key);
				} else {
					keyCombinationObj.KeyUp(key);
				}
			}
			if (pressed) {
				// A clone is passed because keyCombinationObj keeps changing on later ticks.
				OnKeyDown(keyCombinationObj.Clone());
			}
		}

		private void OnKeyDown(KeyCombination keyCombination) {
			// 設定画面のショートカットキー欄にフォーカスがあるときは、キーを登録するだけ
			TabPageCommand tabPageCommandObj = quidicObj.UIObj.ConfigFormObj.TabPageCommandObj;
			if (tabPageCommandObj.TextBoxObj[1].Focused) {
				tabPageCommandObj.SetShortCutKey(keyCombination);
				tabPageCommandObj.TextBoxObj[1].Text = keyCombination.GetString();
				return;
			}

			AppConfig appConfigObj = quidicObj.ConfigFileManagerObj.AppConfigObj;
			bool shortCutKey = keyCombination == appConfigObj.PopupKeyComb;
			foreach (var commandObj in appConfigObj.ListCommandObj) {
				shortCutKey |= keyCombination == commandObj.KeyCombination;
			}
			if (shortCutKey && shortCut != null) {
				shortCut(this, new KeyBoardEventArgs(keyCombination));
			}
		}
	}
}
