/*
 * Loads the application's AppConfig from Config.xml in the working directory using SOAP
 * deserialization, then points it and each of its commands back to the owning Quidic object. If
 * reading fails, a default AppConfig is built instead; a missing file stays silent, while other
 * errors show a message box. An explicit Dispose writes the current configuration back to the same
 * file, but finalization does not.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Windows.Forms;

namespace Quidic {
	class ConfigFileManager : IDisposable {

		private AppConfig appConfigObj;
		public AppConfig AppConfigObj {
			get { return appConfigObj; }
			set { appConfigObj = value; }
		}

		public ConfigFileManager(Quidic quidicObj) {
			SoapFormatter formatter = new SoapFormatter();
			try {
				// FileShare.Read lets other readers open the file while it is being loaded.
				using (FileStream fileStream = new FileStream("Config.xml", FileMode.Open, FileAccess.Read, FileShare.Read)) {
					appConfigObj = (AppConfig)formatter.Deserialize(fileStream);
					appConfigObj.QuidicObj = quidicObj;
					foreach (Command commandObj in appConfigObj.ListCommandObj) {
						commandObj.QuidicObj = quidicObj;
					}
				}
			} catch (FileNotFoundException) {
				this.appConfigObj = new AppConfig(quidicObj);
			} catch (IOException ex) {
				MessageBox.Show(ex.Message, "例外");
				this.appConfigObj = new AppConfig(quidicObj);
			} catch (SerializationException ex) {
				MessageBox.Show(ex.Message, "例外");
				this.appConfigObj = new AppConfig(quidicObj);
			} catch (TargetInvocationException ex) {	// Mono は読み込み中の例外を包んで投げる
				MessageBox.Show(ex.InnerException.Message, "例外");
				this.appConfigObj = new AppConfig(quidicObj);
			} catch (SystemException ex) {
				MessageBox.Show(ex.Message, "未知の例外");
				this.appConfigObj = new AppConfig(quidicObj);
			}
		}

#region IDisposable Support

		private bool disposed;

		~ConfigFileManager() {
			this.Dispose(false);
		}

		protected virtual void Dispose(bool disposing) {
			if (this.disposed) {
				return;
			}

			// 設定の保存は明示的な Dispose のときだけ行う
			if (disposing) {
				SoapFormatter formatter = new SoapFormatter();
				// FileMode.Create replaces any existing Config.xml completely.
				using (Stream stream = new FileStream("Config.xml", FileMode.Create)) {
					formatter.Serialize(stream, this.appConfigObj);
				}
			}
			GC.SuppressFinalize(this);

			disposed = true;
		}
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

#endregion

	}
}
