/*
 * Polls the cursor every 50 ms once Enable is set true. After the cursor has stayed still for 500
 * ms it acts once, showing the popup or else the marker at the cursor as the popup setting
 * decides, unless the cursor is over a visible popup. Any movement hides the marker and restarts
 * the wait. Left clicks from the last 2 s are kept, and the auto_ACOnly setting pops up only when
 * at least one remains.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Quidic {
	/// <summary>
	/// マウスの位置とクリック時刻を監視し、マウスが止まったらマーカーやポップアップを表示する
	/// </summary>
	class MouseTracker {
		[DllImport("user32.dll")]
		private static extern short GetAsyncKeyState(int vKey);

		private const int RestTime = 500; // マウスが止まったとみなす時間 [ms]
		private const int ClickTime = 2000; // クリック後にポップアップする時間 [ms]

		private Quidic owner;
		private Timer timerObj;
		private Point lastPosition;
		private DateTime lastMoveTime;
		private bool rested; // 止まった後の処理を済ませたか
		private bool lButtonDown;
		private List<DateTime> listClickTime;

		public bool Enable {
			get { return timerObj.Enabled; }
			set { timerObj.Enabled = value; }
		}

		public MouseTracker(Quidic owner) {
			this.owner = owner;
			listClickTime = new List<DateTime>();
			lastPosition = Cursor.Position;
			lastMoveTime = DateTime.Now;
			timerObj = new Timer();
			timerObj.Interval = 50;
			timerObj.Tick += TimerObj_Tick;
		}

		private void TimerObj_Tick(object sender, EventArgs e) {
			DateTime now = DateTime.Now;
			Point position = Cursor.Position;

			// クリック時刻を記録し、古いものは捨てる（クリックの後に止まったとみなすため、止まり始めも更新する）
			bool down = (GetAsyncKeyState((int)Keys.LButton) & 0x8000) != 0;
			// Only the moment of pressing counts, so a held button is recorded once. The click
			// also restarts the wait, so clicking without moving acts again after 500 ms.
			if (down && !lButtonDown) {
				listClickTime.Add(now);
				lastMoveTime = now;
				rested = false;
			}
			lButtonDown = down;
			listClickTime.RemoveAll(t => (now - t).TotalMilliseconds > ClickTime);

			if (position != lastPosition) {
				lastPosition = position;
				lastMoveTime = now;
				rested = false;
				owner.UIObj.MarkerFormObj.Hide();
				return;
			}
			if (rested || (now - lastMoveTime).TotalMilliseconds < RestTime) {
				return;
			}
			rested = true;

			// 自身のポップアップの上では何もしない
			PopupForm popupFormObj = owner.UIObj.PopupFormObj;
			if (popupFormObj.Visible && popupFormObj.Bounds.Contains(position)) {
				return;
			}
			AppConfig appConfigObj = owner.ConfigFileManagerObj.AppConfigObj;
			if (appConfigObj.Popup == AppConfig.ePopup.auto || (appConfigObj.Popup == AppConfig.ePopup.auto_ACOnly && listClickTime.Count > 0)) {
				owner.ShowPopup(position.X, position.Y);
			} else if (appConfigObj.ShowMarker) {
				owner.ShowMarker(position.X, position.Y);
			}
		}
	}
}
