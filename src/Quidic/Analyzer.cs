/*
 * Captures a width-by-height patch of the screen centred on the mouse and finds the single word
 * under the cursor. A black-and-white copy is scanned for blank rows and wide blank column gaps,
 * which give the top, bottom, left and right cuts around that word. Analyze crops the colour
 * capture to those cuts, runs OCR on it and cleans the text according to AppConfig. AnalyzeRect
 * runs the same capture and scan steps but only returns the rectangle and whether recognition
 * would run. Both read the shared width, height and OCR engine, so Dispose must come last.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Patagames.Ocr;
using Patagames.Ocr.Enums;

namespace Quidic {
	class Analyzer : IDisposable {

		private Quidic quidicObj;

		/// <summary>
		/// Capture size in pixels; every scan array and row or column loop is sized from width and
		/// height, so they must match the captured bitmap.
		/// </summary>
		private int width;
		public int Width {
			get { return width; }
			set { width = value; }
		}
		private int height;
		public int Height {
			get { return height; }
			set { height = value; }
		}

		/// <summary>
		/// Created and initialised for English once in the constructor, reused by every Analyze
		/// call and released only through Dispose.
		/// </summary>
		private OcrApi ocrAPIObj;

		public Analyzer(Quidic quidicObj, int width, int height) {
			this.quidicObj = quidicObj;
			this.width = width;
			this.height = height;
			ocrAPIObj = OcrApi.Create();
			ocrAPIObj.Init(Languages.English);
		}

#region IDisposable Support

		private bool disposed;

		~Analyzer() {
			this.Dispose(false);
		}

		/// <summary>
		/// Both the finalizer and Dispose release the OCR engine here; the disposed flag stops a
		/// second release.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (this.disposed) {
				return;
			}
			ocrAPIObj.Dispose();
			disposed = true;
		}
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

#endregion

		/// <summary>
		/// 画像検索を実行する
		/// </summary>
		/// <param name="mouseX">マウスX座標</param>
		/// <param name="mouseY">マウスY座標</param>
		/// <param name="rect">検索範囲</param>
		/// <returns>認識結果</returns>
		public string Analyze(int mouseX, int mouseY, out Rectangle rect) {

			AnalyzeForm analyzeFormObj = quidicObj.UIObj.AnalyzerFormObj;

			#region 分析

			Bitmap bmp1;
			ScreenCapture(out bmp1, mouseX, mouseY);
			// Every pixel loop below steps 4 bytes per pixel and reads blue, green and red at
			// index, index+1 and index+2, so any other format is rejected up front.
			if (bmp1.PixelFormat != PixelFormat.Format32bppArgb) {
				throw new Exception("Format32bppArgb 以外の画像フォーマットでスクリーンキャプチャされました。");
			}
			// bmp1 stays in colour for OCR, while bmp2 becomes the black-and-white image used for
			// scanning.
			Bitmap bmp2 = (Bitmap)bmp1.Clone();
			Binarization(bmp2);

			int cutTop, cutBottom, cutLeft, cutRight;

			// Analyze1 disposes the bmp2 passed in and hands back a new one through ref.
			Analyze1(mouseX, mouseY, ref bmp1, ref bmp2, out cutTop, out cutBottom, out cutLeft, out cutRight);

			// Screen coordinates, using the same origin as ScreenCapture, shrunk by the four cuts.
			rect = new Rectangle(
				mouseX - (int)(width * 0.5),
				mouseY - (int)(height * 0.5),
				width, height
			);
			rect.X += cutLeft;
			rect.Width -= cutLeft + cutRight;
			rect.Y += cutTop;
			rect.Height -= cutTop + cutBottom;

			// The rectangle is already set, so a caller still gets it when the empty string is
			// returned.
			if (!GetRectEnable(cutTop, cutBottom, cutLeft, cutRight)) {
				bmp1.Dispose();
				bmp2.Dispose();
				return "";
			}

			VerticalCut(bmp2, cutTop, cutBottom); // ノイズ除去
			HorizontalCut(bmp1, cutLeft, cutRight); // ノイズ除去
			VerticalCut(bmp1, cutTop, cutBottom); // ノイズ除去

			// The same area as rect, but in capture-bitmap coordinates.
			Rectangle _rect = new Rectangle(cutLeft, cutTop, width - (cutLeft + cutRight), height - (cutTop + cutBottom));
			Bitmap bmp = bmp1.Clone(_rect, bmp1.PixelFormat);

			// In debug mode the picture box keeps bmp2, so the image it showed before is disposed
			// first.
			if (quidicObj.Debug) {
				if (analyzeFormObj.PictureBoxObj.Image != null) {
					analyzeFormObj.PictureBoxObj.Image.Dispose();
				}
				analyzeFormObj.PictureBoxObj.Image = bmp2;
			} else {
				bmp2.Dispose();
			}
			#endregion

			#region OCR（文字認識）

			string result = ocrAPIObj.GetTextFromImage(bmp);
			if (result == null) result = "";

			#endregion

			#region 終了処理

			bmp1.Dispose();
			bmp.Dispose();

			#endregion


			// Turning LF into CRLF and then removing CRLF joins all lines with no space between
			// them.
			result = result.Replace("\n", "\r\n");	// LF -> CRLF
			result = result.Replace("\r\n", "");    // 改行を消去
			// OCR can return the single ligature characters; they are split back into two letters.
			result = result.Replace("ﬁ", "fi");
			result = result.Replace("ﬂ", "fl");
			result = TextProcess(result);

			if (quidicObj.Debug) {
				quidicObj.UIObj.AnalyzerFormObj.TextBoxObj[0].Text = result;
			}
			return result;
		}

		/// <summary>
		/// 認識した単語を加工する
		/// </summary>
		/// <param name="word">認識した単語</param>
		/// <returns>処理結果</returns>
		public string TextProcess(string word) {
			AppConfig appConfigObj = quidicObj.ConfigFileManagerObj.AppConfigObj;
			if (appConfigObj.TexLargeToSmall) {
				word = word.ToLower();
			}
			if (appConfigObj.TexRemovePC) {
				word = word.Replace(".", "");
				word = word.Replace(",", "");
			}
			if (appConfigObj.TexDoubleQuote) {
				word = word.Replace("\"", "");
			}
			if (appConfigObj.TexExpress) {
				word = word.Replace("!", "");
				word = word.Replace("?", "");
			}
			if (appConfigObj.TexOnlyCenter) {
				// charCnt holds the word number of each character and -1 for spaces; for "the cat
				// sat" it is 0,0,0,-1,1,1,1,-1,2,2,2 and cnt ends at 2.
				int[] charCnt = new int[word.Length];
				int cnt = 0;
				for (int i = 0; i < word.Length; i++) {
					if (word[i] == ' ') {
						charCnt[i] = -1;
						continue;
					}
					if (i > 0 && word[i - 1] == ' ') {
						cnt++;
					}
					charCnt[i] = cnt;
				}
				if (cnt > 0) {
					// 中央あたりの数値を取得
					int centerWordCnt = 0;
					// Walks left from the middle to the first non-space; in "the cat sat" index 5
					// is 'a', so only word 1, "cat", is kept.
					for (int i = (int)(word.Length * 0.5);i >= 0;i--) {
						if (charCnt[i] != -1) {
							centerWordCnt = charCnt[i];
							break;
						}
					}
					string result = "";
					for (int i = 0; i < word.Length; i++) {
						if (charCnt[i] == centerWordCnt) {
							result += word[i];
						}
					}
					word = result;
				} else {
					// A single word only has its spaces removed; an empty string passes through
					// unchanged.
					word = word.Replace(" ", "");
				}
			}
			return word;
		}

		/// <summary>
		/// 画像検索対象範囲を解析する
		/// </summary>
		/// <param name="mouseX">マウスX座標</param>
		/// <param name="mouseY">マウスY座標</param>
		/// <param name="enable">画像認識を許可するか</param>
		/// <returns>検索範囲</returns>
		public Rectangle AnalyzeRect(int mouseX, int mouseY, out bool enable) {
			AnalyzeForm analyzeFormObj = quidicObj.UIObj.AnalyzerFormObj;

			#region 分析

			Bitmap bmp1;
			ScreenCapture(out bmp1, mouseX, mouseY);
			if (bmp1.PixelFormat != PixelFormat.Format32bppArgb) {
				throw new Exception("Format32bppArgb 以外の画像フォーマットでスクリーンキャプチャされました。");
			}
			Bitmap bmp2 = (Bitmap)bmp1.Clone();
			Binarization(bmp2);

			int cutTop, cutBottom, cutLeft, cutRight;

			Analyze1(mouseX, mouseY, ref bmp1, ref bmp2, out cutTop, out cutBottom, out cutLeft, out cutRight);

			Rectangle rect = new Rectangle(
				mouseX - (int)(width * 0.5),
				mouseY - (int)(height * 0.5),
				width, height
			);
			rect.X += cutLeft;
			rect.Width -= cutLeft + cutRight;
			rect.Y += cutTop;
			rect.Height -= cutTop + cutBottom;


			#endregion

			#region 終了処理

			bmp1.Dispose();
			bmp2.Dispose();

			#endregion

			// The rectangle is returned even when enable is false.
			enable = GetRectEnable(cutTop, cutBottom, cutLeft, cutRight);
			return rect;
		}
		/// <summary>
		/// 画像検索対象範囲を解析する
		/// </summary>
		/// <param name="bmp1">元ビットマップ</param>
		/// <param name="bmp2">白黒ビットマップ</param>
		/// <param name="cutTop">スクリーンキャプチャの上カット</param>
		/// <param name="cutBottom">スクリーンキャプチャの下カット</param>
		/// <param name="cutLeft">スクリーンキャプチャの左カット</param>
		/// <param name="cutRight">スクリーンキャプチャの右カット</param>
		private void Analyze1(int mouseX, int mouseY, ref Bitmap bmp1, ref Bitmap bmp2, out int cutTop, out int cutBottom, out int cutLeft, out int cutRight) {

			// The 0.7 ratio treats a row as a line separator when its longest white run covers 70%
			// of the width, so the text line through the cursor is isolated first.
			VerticalScan(bmp2, out cutTop, out cutBottom, 0.7);   // 上下から走査

			VerticalCut(bmp2, cutTop, cutBottom);    // 上下から走査した結果 + ノイズ除去

			HorizontalScan(bmp2, out cutLeft, out cutRight);       // 左右から走査

			// With other lines whitened, the later column scan only sees ink from the cursor's
			// line.
			HorizontalCut(bmp2, cutLeft, cutRight);   // すでに左右から走査した結果 + ノイズ除去

			// 上下から走査
			bmp2.Dispose();
			// A fresh binarised copy gets only the left and right cuts, so the second vertical
			// scan measures the chosen word alone.
			bmp2 = (Bitmap)bmp1.Clone();
			Binarization(bmp2);
			HorizontalCut(bmp2, cutLeft, cutRight);
			// A ratio of 1.0 needs a fully white row, which gives tight top and bottom bounds
			// around that word.
			VerticalScan(bmp2, out cutTop, out cutBottom, 1.0);
		}

		/// <summary>
		/// 認識の実行許可をする
		/// </summary>
		/// <param name="cutTop">上カット</param>
		/// <param name="cutBottom">下カット</param>
		/// <param name="cutLeft">左カット</param>
		/// <param name="cutRight">右カット</param>
		/// <returns>認識の実行許可</returns>
		private bool GetRectEnable(int cutTop, int cutBottom, int cutLeft, int cutRight) {
			// Recognition runs only if cutLeft+cutRight and cutTop+cutBottom are both positive and
			// more than 2 rows remain.
			int _width = width - (cutLeft + cutRight);
			int _height = height - (cutTop + cutBottom);

			// 小さすぎるスクリーンキャプチャは文字認識させない
			if (_width >= width) {
				return false;
			}
			// 小さすぎるスクリーンキャプチャは文字認識させない
			if (_height >= height) {
				return false;
			}
			// 小さすぎるスクリーンキャプチャは文字認識させない
			if (_height <= 2) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// スクリーンキャプチャを実行する
		/// </summary>
		/// <param name="bmp">ビットマップ</param>
		/// <param name="mouseX">マウスX座標</param>
		/// <param name="mouseY">マウスY座標</param>
		private void ScreenCapture(out Bitmap bmp, int mouseX, int mouseY) {
			// new Bitmap(width, height) is 32bpp ARGB, which is the format the callers check for.
			bmp = new Bitmap(width, height);
			Graphics g = Graphics.FromImage(bmp);
			// 画面からはみ出した部分はコピーせずに残す
			Point origin = new Point(mouseX - (int)(width * 0.5), mouseY - (int)(height * 0.5));
			// Only the part of the patch that overlaps the virtual screen is copied, at its
			// matching offset inside the bitmap.
			Rectangle part = Rectangle.Intersect(new Rectangle(origin, bmp.Size), System.Windows.Forms.SystemInformation.VirtualScreen);
			try {
				g.CopyFromScreen(part.Location, new Point(part.X - origin.X, part.Y - origin.Y), part.Size);
			} catch {
				// コピーできなかったときは作ったビットマップも捨てる
				bmp.Dispose();
				throw;
			} finally {
				g.Dispose();
			}
		}

		/// <summary>
		/// 画像を白黒イメージに変換する
		/// </summary>
		/// <param name="bmp">画像</param>
		private void Binarization(Bitmap bmp) {

			BitmapData srcData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);

			// The pointer arithmetic assumes rows run top-down with a positive stride.
			if (srcData.Stride < 0) {
				bmp.UnlockBits(srcData);
				throw new Exception("ボトムアップ画像でした。");
			}
			unsafe {
				// 最初の画素へのポインタ
				byte* p = (byte*)(void*)srcData.Scan0;

				for (int y = 0; y < srcData.Height; ++y) {
					//１ライン分のデータ数だけループ
					for (int x = 0; x < srcData.Stride; x += 4) {
						//画素番号
						int index = srcData.Stride * y + x;
						// Blue+green+red below 450 (an average under 150) becomes black, else
						// white; alpha is left as it is.
						if (p[index] + p[index + 1] + p[index + 2] < 450) {
							//黒に変換
							p[index] = p[index + 1] = p[index + 2] = 0x00;
						} else {
							//白に変換
							p[index] = p[index + 1] = p[index + 2] = 0xff;
						}
					}
				}
			}

			bmp.UnlockBits(srcData);
		}

		/// <summary>
		/// 上下から走査する
		/// </summary>
		/// <param name="bmp">画像</param>
		/// <param name="cutTop">スクリーンキャプチャの上カット</param>
		/// <param name="cutBottom">スクリーンキャプチャの下カット</param>
		/// <param name="cRatio">認識パーセント</param>
		private void VerticalScan(Bitmap bmp, out int cutTop, out int cutBottom, double cRatio) {
			// For each row, Ys holds the longest run of white pixels.
			int[] Ys = new int[height];
			BitmapData srcData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
			unsafe {
				// 最初の画素へのポインタ
				byte* p = (byte*)(void*)srcData.Scan0;

				for (int y = 0; y < srcData.Height; ++y) {
					int w = 0;
					int wMax = 0;
					//１ライン分のデータ数だけループ
					for (int x = 0; x < srcData.Stride; x += 4) {
						//画素番号
						int index = srcData.Stride * y + x;

						if (p[index] == 0xff) {
							w++;
						} else {
							if (w > wMax) wMax = w;
							w = 0;
						}
					}
					if (w > wMax) wMax = w;
					Ys[y] = wMax;
				}
			}

			int wH1 = height / 2 - 1;
			int wH2 = height / 2;
			// Searches upward from just above the middle for the first separator row; if none is
			// found, cutTop stays 0.
			for (int y = height / 2 - 1; y >= 0; y--) {
				if (Ys[y] >= width * cRatio) {
					wH1 = height / 2 - 1 - y;
					break;
				}
			}
			for (int y = height / 2; y < height; y++) {
				if (Ys[y] >= width * cRatio) {
					wH2 = y - height / 2;
					break;
				}
			}
			// For height 40 and a separator at y=12, wH1=19-12=7 and cutTop=19-7=12, so rows 0 to
			// 11 are whitened. Below the middle, a separator at y=30 gives cutBottom=40-30=10,
			// which whitens rows 30 to 39.
			cutTop = height / 2 - 1 - wH1;
			cutBottom = height / 2 - wH2;

			bmp.UnlockBits(srcData);
		}
		/// <summary>
		/// 上下から走査した結果のカット
		/// </summary>
		/// <param name="bmp">画像</param>
		/// <param name="cutTop">スクリーンキャプチャの上カット</param>
		/// <param name="cutBottom">スクリーンキャプチャの下カット</param>
		private void VerticalCut(Bitmap bmp, int cutTop, int cutBottom) {
			BitmapData srcData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
			unsafe {
				// 最初の画素へのポインタ
				byte* p = (byte*)(void*)srcData.Scan0;
				for (int y = 0; y < cutTop; ++y) {
					//１ライン分のデータ数だけループ
					for (int x = 0; x < srcData.Stride; x += 4) {
						//画素番号
						int index = srcData.Stride * y + x;
						//白に変換
						p[index] = p[index + 1] = p[index + 2] = 0xff;
					}
				}

				for (int i = 0; i < cutBottom; ++i) {
					int y = height - 1 - i;
					//１ライン分のデータ数だけループ
					for (int x = 0; x < srcData.Stride; x += 4) {
						//画素番号
						int index = srcData.Stride * y + x;
						//白に変換
						p[index] = p[index + 1] = p[index + 2] = 0xff;
					}
				}
			}
			bmp.UnlockBits(srcData);
		}

		/// <summary>
		/// 左右から走査する
		/// </summary>
		/// <param name="bmp">画像</param>
		/// <param name="cutLeft">スクリーンキャプチャの左カット</param>
		/// <param name="cutRight">スクリーンキャプチャの右カット</param>
		private void HorizontalScan(Bitmap bmp, out int cutLeft, out int cutRight) {
			cutRight = cutLeft = 0;

			int[] Xs = new int[width];
			BitmapData srcData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
			unsafe {
				// 最初の画素へのポインタ
				byte* p = (byte*)(void*)srcData.Scan0;

				// Xs[x] is 1 when column x holds any black pixel and 0 when it is blank.
				for (int x = 0; x < srcData.Width; ++x) {
					Xs[x] = 0;

					//１ライン分のデータ数だけループ
					for (int y = 0; y < srcData.Height; ++y) {
						//画素番号
						int index = srcData.Stride * y + x * 4;
						if (p[index] == 0x00) {
							Xs[x] = 1;
							break;
						}
					}
				}
			}

			int[] TokenTotal = new int[width];

			foreach (int x in TokenTotal) {
				TokenTotal[x] = 0;
			}

			// Builds a histogram of blank-gap widths: token counts the columns since the last
			// ink-to-blank edge, and TokenTotal[g] is incremented when a gap of g columns ends in
			// ink.
			bool tokenCharFirstFlag = false;
			int token = 0;
			for (int x = 1; x < Xs.Length; ++x) {
				if (Xs[x - 1] == 1 && Xs[x] == 0) {
					tokenCharFirstFlag = true;
					token = 0;
				}

				if (Xs[x - 1] == 0 && Xs[x] == 1) {
					tokenCharFirstFlag = false;
					TokenTotal[token]++;
				}

				if (tokenCharFirstFlag) {
					++token;
				}
			}

			// Gaps wider than this threshold count as word breaks; narrower ones are gaps between
			// letters.
			double wThreshold = seekTokenThreshold(TokenTotal);

			bool flag = false;
			int wBase = 0;
			// Walks left from the middle; wBase marks the gap's right edge and x its first ink
			// column on the left.
			for (int x = width / 2 - 1; x >= 0; x--) {
				if (Xs[x + 1] == 1 && Xs[x] == 0) {
					flag = true;
					wBase = x;
				}
				if (Xs[x + 1] == 0 && Xs[x] == 1) {
					if (flag) {
						int wHole = (wBase - x);
						if (wHole > wThreshold) {
							// Cuts at the middle of the gap: a gap from 30 down to 21 with ink at
							// 20 has wHole=10, so cutLeft=25.
							cutLeft = x + (int)(wHole * 0.5);
							break;
						}
					}
				}
			}

			flag = false;
			for (int x = width / 2; x < width; x++) {
				if (Xs[x - 1] == 1 && Xs[x] == 0) {
					flag = true;
					wBase = x;
				}
				if (Xs[x - 1] == 0 && Xs[x] == 1) {
					if (flag) {
						int wHole = (x - wBase);
						if (wHole > wThreshold) {
							// With width 200, wBase=120 and ink at 130, wHole=10 and
							// cutRight=200-130+5=75, which whitens columns 125 to 199.
							cutRight = width - x + (int)(wHole * 0.5);
							break;
						}
					}
				}
			}

			bmp.UnlockBits(srcData);
		}
		/// <summary>
		/// 左右から走査した結果のカット
		/// </summary>
		/// <param name="bmp">画像</param>
		/// <param name="cutLeft">スクリーンキャプチャの左カット</param>
		/// <param name="cutRight">スクリーンキャプチャの右カット</param>
		private void HorizontalCut(Bitmap bmp, int cutLeft, int cutRight) {
			BitmapData srcData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
			unsafe {
				// 最初の画素へのポインタ
				byte* p = (byte*)(void*)srcData.Scan0;

				for (int x = 0; x < cutLeft; ++x) {
					//１ライン分のデータ数だけループ
					for (int y = 0; y < height; y++) {
						//画素番号
						int index = srcData.Stride * y + x * 4;
						//白に変換
						p[index] = p[index + 1] = p[index + 2] = 0xff;
					}
				}
				for (int i = 0; i < cutRight; ++i) {
					int x = width - 1 - i;
					//１ライン分のデータ数だけループ
					for (int y = 0; y < height; y++) {
						//画素番号
						int index = srcData.Stride * y + x * 4;
						//白に変換
						p[index] = p[index + 1] = p[index + 2] = 0xff;
					}
				}
			}
			bmp.UnlockBits(srcData);
		}

		/// <summary>
		/// 基準を取得する
		/// </summary>
		/// <param name="tokenTotal">文字配列</param>
		private double seekTokenThreshold(int[] tokenTotal) {
			// Finds the most frequent gap width, taking the first on ties.
			int max = 0;
			int maxIndex = 0;
			for (int index = 0; index < tokenTotal.Length; index++) {
				if (tokenTotal[index] > max) {
					max = tokenTotal[index];
					maxIndex = index;
				}
			}

			double a;
			// Moves to wider gaps until the next count drops by at least half of the current
			// count.
			while (true) {
				a = tokenTotal[maxIndex] - tokenTotal[maxIndex + 1];
				if (a >= tokenTotal[maxIndex] * 0.5) {
					break;
				}
				maxIndex++;
			}
			// For counts [2]=10 and [3]=3, a=7 and the result is 2+10/7≈3.43, so gaps of 4 or more
			// columns separate words.
			return maxIndex + tokenTotal[maxIndex] / a;
		}
	}
}
