/*
 * Holds the application's user settings: popup mode and its key combination, marker display, the
 * command list, the recognition area size and the text processing flags. Several property setters
 * push the new value straight into the owning object, enabling its mouse tracker, restyling the
 * marker form or resizing the analyzer, while the constructors assign fields directly and trigger
 * none of this. A fresh instance gets defaults and is marked as newly created. A saved one is
 * rebuilt through ISerializable, where the stored version decides whether loading is allowed. The
 * owner reference is not serialized, so it must be set through QuidicObj before any setter that
 * uses it runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Patagames.Ocr;
using System.Runtime.Serialization;

namespace Quidic {
	[Serializable]
	class AppConfig: ISerializable {

		#region private メンバ変数
		/// <summary>
		/// Owner through which setters and GetObjectData reach the UI, the analyzer and the mouse
		/// tracker; it stays null after deserialization until assigned.
		/// </summary>
		private Quidic quidicObj;
		/// <summary>
		/// Version the settings were written with; checked by the deserializing constructor and
		/// then replaced with the current one.
		/// </summary>
		private Version versionObj;
		/// <summary>
		/// Refreshed from the live config form each time GetObjectData runs.
		/// </summary>
		private Rectangle rectConfigForm;
		private bool configFormShow; // 設定フォームの表示状態（最大化・最小化・普通）
		private bool newCreated; // 新規に作成されたかどうか

		private ePopup popup;
		private KeyCombination popupKeyComb;

		private bool showMarker;
		private Color markerColor;
		private float markerAlpha;

		/// <summary>
		/// Saved and restored through the dorvevia.Serialize list helpers under the key
		/// "listCommandObj".
		/// </summary>
		private List<Command> listCommandObj;

		// 認識サイズ
		private eRecognizeSize recognizeSize;
		// テキスト処理設定
		private bool texLargeToSmall; // 大文字を小文字に
		private bool texRemovePC; // ピリオド、コロンを削除
		private bool texDoubleQuote; // ダブルクォーテーションを＜ ＞に
		private bool texExpress; // ハイフンをイーオー
		private bool texOnlyCenter; // 中央行のみ取得
		#endregion


		#region enum定義
		public enum ePopup {
			none, // ポップアップしない
			manual,
			auto_ACOnly,
			auto,
		}

		// 認識範囲サイズの定義
		public enum eRecognizeSize {
			small,
			normal,
			large,
		}

		// とりあえず明示的な関数で、可読性のため
		public void GetRecognizeSize(eRecognizeSize recognizeSize, out int width, out int height) {
			// Each size step doubles both sides and width is always four times height: small is
			// 200x50 and large is 800x200. Any value outside the enum falls back to the normal
			// size of 400x100.
			switch (recognizeSize) {
				case eRecognizeSize.small:
					width = 200;
					height = 50;
					return;
				case eRecognizeSize.normal:
					width = 400;
					height = 100;
					return;
				case eRecognizeSize.large:
					width = 800;
					height = 200;
					return;
				default:
					width = 400;
					height = 100;
					return;
			}
		}
		#endregion enum定義

		#region public プロパティ
		public Quidic QuidicObj {
			get { return quidicObj; }
			set { quidicObj = value; }
		}

		public Rectangle RectConfigForm {
			get { return rectConfigForm; }
			set { rectConfigForm = value; }
		}

		public bool ConfigFormShow {
			get { return configFormShow; }
			set { configFormShow = value; }
		}

		public bool NewCreated {
			get { return newCreated; }
			set { newCreated = value; }
		}

		public ePopup Popup {
			get { return popup; }
			set { 
				// The field is assigned first because SetMouseTracker reads it.
				popup = value;
				// クリック時刻のトラッキングの有効・無効を適切に設定する
				// 常にポップアップするわけではないので、ポップアップのサイクルは使わない
				SetMouseTracker();
			}
		}
		public KeyCombination PopupKeyComb {
			get { return popupKeyComb; }
			set { popupKeyComb = value; }
		}

		public bool ShowMarker {
			get { return showMarker; }
			set {
				showMarker = value;
				// クリック時刻のトラッキングの有効・無効を適切に設定する
				SetMouseTracker();
			}
		}

		public Color MarkerColor {
			get { return markerColor; }
			set { 
				markerColor = value;
				if (quidicObj.UIObj != null)	// 解析異常発生してAppConfigの内容を復元した場合、UIの構築より前に色の情報が設定される
					quidicObj.UIObj.MarkerFormObj.BackColor = markerColor;
			}
		}

		/// <summary>
		/// Forms take opacity from 0 to 1; the default of 0.25 makes the marker a quarter opaque.
		/// </summary>
		public float MarkerAlpha {
			get { return markerAlpha; }
			set { 
				markerAlpha = value; 
				if (quidicObj.UIObj != null)
					quidicObj.UIObj.MarkerFormObj.Opacity = markerAlpha;
			}
		}

		public List<Command> ListCommandObj {
			get { return listCommandObj; }
			set {
				listCommandObj = value;
			}
		}

		// 認識サイズ
		public eRecognizeSize RecognizeSize {
			get { return recognizeSize; }
			set { recognizeSize = value;
				// Without an analyzer only the field changes; for example, setting small writes
				// width 200 and height 50 into the analyzer.
				if (quidicObj.AnalyzerObj != null) {
					int width, height;
					GetRecognizeSize(recognizeSize, out width, out height);
					quidicObj.AnalyzerObj.Width = width;
					quidicObj.AnalyzerObj.Height = height;
				}
			}
		}
		// テキスト処理設定
		public bool TexLargeToSmall { // 大文字を小文字に
			get { return texLargeToSmall; }
			set { texLargeToSmall = value; }
		}
		public bool TexRemovePC { // ピリオド、コロンを削除
			get { return texRemovePC; }
			set { texRemovePC = value; }
		}
		public bool TexDoubleQuote { // ダブルクォーテーションを＜ ＞に
			get { return texDoubleQuote; }
			set { texDoubleQuote = value; }
		}
		public bool TexExpress { // ハイフンをイーオーに
			get { return texExpress; }
			set { texExpress = value; }
		}
		public bool TexOnlyCenter { // 中央行のみ取得
			get { return texOnlyCenter; }
			set { texOnlyCenter = value; }
		}
		
		#endregion

		#region コンストラクタ
		// 新規作成
		public AppConfig(Quidic quidicObj) {
			// Fields are assigned directly here, so none of the setter side effects on the mouse
			// tracker, marker form or analyzer happen during construction.
			this.quidicObj = quidicObj;
			configFormShow = true;
			versionObj = new Version();
			newCreated = true;

			// ポップアップアクション
			popup = ePopup.manual;
			// Keys.LMenu is the left Alt key.
			List<Keys> listKey = new List<Keys>() { Keys.LMenu, Keys.A }; 
			popupKeyComb = new KeyCombination(listKey); // デフォルトではAlt+Aキー
			// マーカー表示設定
			showMarker = true;
			// Fully opaque blue; its see-through look comes from markerAlpha.
			markerColor = Color.FromArgb(0, 0, 255);
			markerAlpha = 0.25f;

			// 利用者的にはデフォルト設定にするわけにいかないのでどのみち設定してもらう必要がある
			// 開発者的にはサンプルの実装を提示すると良さそうなので、ここに登録することにする
			listCommandObj = new List<Command>();
			var tmp = new Command(quidicObj) {
				CommandType = Command.eCommandType.OpenWeb,
				URL = "http://ejje.weblio.jp/content/<word>",
				Name = "Weblio",
				KeyCombination = new KeyCombination(new List<Keys> { Keys.LMenu, Keys.Z }),
				ShowPopup = true,
			};
			listCommandObj.Add(tmp);
			// No CommandType, URL or KeyCombination is given, so this entry keeps whatever
			// defaults Command supplies.
			tmp = new Command(quidicObj) {
				Name = "Google",
				ShowPopup = true,
			};
			listCommandObj.Add(tmp);
			tmp = new Command(quidicObj) {
				CommandType = Command.eCommandType.SendMemorictionary,
				Name = "Memorictionary",
				KeyCombination = new KeyCombination(new List<Keys> { Keys.LMenu, Keys.X }),
				ShowPopup = true,
			};
			listCommandObj.Add(tmp);

			// 認識サイズ
			recognizeSize = eRecognizeSize.normal;
			// テキスト処理設定
			texLargeToSmall = true; // 大文字を小文字に
			texRemovePC = true; // ピリオド、コロンを削除
			texDoubleQuote = true; // ダブルクォーテーションを＜ ＞に
			texExpress = true; // ハイフンをイーオー
			texOnlyCenter = false; // 中央行のみ取得
		}
		#endregion コンストラクタ

		#region クリック時刻トラッキングの有効・無効を設定
		/// <summary>
		/// Tracking is on for either automatic popup mode, or whenever the marker is shown; only
		/// none or manual with the marker hidden turn it off.
		/// </summary>
		public void SetMouseTracker() {
			// autoモードでないと肥大化するのを回避したくて無効モードを用意した
			if (popup == ePopup.auto || popup == ePopup.auto_ACOnly || ShowMarker) {
				quidicObj.MouseTrackerObj.Enable = true;
			} else {
				quidicObj.MouseTrackerObj.Enable = false;
			}
		}
		#endregion クリック時刻トラッキングの有効・無効を設定

		#region シリアライズ・デシリアライズ
		delegate Rectangle delGetFormBounds(Form form);
		/// <summary>
		/// The config form must already exist, because its bounds are read before anything is
		/// written. When the form is maximized or minimized, RestoreBounds is saved so the stored
		/// rectangle is its normal-state size. The keys used here must match those read by the
		/// deserializing constructor.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			// フォームの位置を記録
			delGetFormBounds GetFormBounds = delegate(Form form) {
				if (form.WindowState == System.Windows.Forms.FormWindowState.Normal)
					return form.Bounds;
				else
					return form.RestoreBounds;
			};
			rectConfigForm = GetFormBounds(quidicObj.UIObj.ConfigFormObj);

			info.AddValue("versionObj", versionObj, typeof(Version));
			info.AddValue("rectConfigForm", rectConfigForm, typeof(Rectangle));
			info.AddValue("configWindowState", configFormShow, typeof(bool));
			// The enum is stored by its name, as recognizeSize is: Mono's SOAP formatter reads an
			// enum inside this object back as its default value.
			info.AddValue("popup", popup.ToString(), typeof(string));
			info.AddValue("popupKeyComb", popupKeyComb, typeof(KeyCombination));
			info.AddValue("showMarker", showMarker, typeof(bool));
			info.AddValue("markerColor", markerColor, typeof(Color));
			info.AddValue("markerAlpha", markerAlpha, typeof(float));
			// The command list is written through the list helper rather than AddValue, and read
			// back with the matching DeserializeList call.
			dorvevia.Serialize.SerializeList<Command>(info, listCommandObj, "listCommandObj");

			// 認識サイズ
			info.AddValue("recognizeSize", recognizeSize.ToString(), typeof(string));
			// テキスト処理設定
			info.AddValue("texLargeToSmall", texLargeToSmall, typeof(bool)); // 大文字を小文字に
			info.AddValue("texRemovePC", texRemovePC, typeof(bool)); // ピリオド、コロンを削除
			info.AddValue("texDoubleQuote", texDoubleQuote, typeof(bool)); // ダブルクォーテーションを＜ ＞に
			info.AddValue("texExpress", texExpress, typeof(bool)); // ハイフンをイーオー
			info.AddValue("texOnlyCenter", texOnlyCenter, typeof(bool)); // 中央行のみ取得
		}

		/// <summary>
		/// A file loads only when its major number is 0 and its minor number is not above the
		/// current one. A larger minor number, or any nonzero major number, throws a
		/// SerializationException. Fields are assigned directly and quidicObj is left null, so the
		/// caller has to attach the owner afterwards.
		/// </summary>
		public AppConfig(SerializationInfo info, StreamingContext context) {
			versionObj = (Version)info.GetValue("versionObj", typeof(Version));
			Version curVersionObj = new Version();

			if(versionObj.MajorVer == 0) {
				if(versionObj.MinorVer <= curVersionObj.MinorVer) {
					// マイナーバージョンが現在以下の場合のみ
					rectConfigForm = (Rectangle)info.GetValue("rectConfigForm", typeof(Rectangle));
					configFormShow = (bool)info.GetValue("configWindowState", typeof(bool));
					// Enum.Parse throws when the stored name matches no ePopup member.
					popup = (ePopup)Enum.Parse(typeof(ePopup), (string)info.GetValue("popup", typeof(string)));
					popupKeyComb = (KeyCombination)info.GetValue("popupKeyComb", typeof(KeyCombination));
					showMarker = (bool)info.GetValue("showMarker", typeof(bool));
					markerColor = (Color)info.GetValue("markerColor", typeof(Color));
					markerAlpha = (float)info.GetValue("markerAlpha", typeof(float));
					listCommandObj = dorvevia.Serialize.DeserializeList<Command>(info, "listCommandObj");
					recognizeSize = (eRecognizeSize)Enum.Parse(typeof(eRecognizeSize), (string)info.GetValue("recognizeSize", typeof(string)));
					texLargeToSmall = (bool)info.GetValue("texLargeToSmall", typeof(bool));
					texRemovePC = (bool)info.GetValue("texRemovePC", typeof(bool));
					texDoubleQuote = (bool)info.GetValue("texDoubleQuote", typeof(bool));
					texExpress = (bool)info.GetValue("texExpress", typeof(bool));
					texOnlyCenter = (bool)info.GetValue("texOnlyCenter", typeof(bool));
				} else {	// 未来バーションの対処はできないんっす(;´Д｀)
					throw new SerializationException("設定ファイルのバージョンが未対応のものです。");
				}
			} else {
				throw new SerializationException("設定ファイルのバージョンが未対応のものです。");
			}

			// 復元された設定の中には、変更が行われて復元後の状態ではバージョンが違うものが存在する
			// 常に更新しておくのが良い
			versionObj = new Version();

			// Lets callers tell restored settings apart from defaults built by the other
			// constructor.
			newCreated = false;
		}
		#endregion シリアライズ・デシリアライズ
	}
}
