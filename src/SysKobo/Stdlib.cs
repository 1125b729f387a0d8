// SysKobo: 製品共通ライブラリ (OfficeWorker が使う部分)
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace SysKobo.Stdlib {
	/// <summary>
	/// 共通の道具
	/// </summary>
	public static class Tool {
		/// <summary>製品名: メッセージボックスの見出しとログファイルの名前</summary>
		public static string ProductName { get; set; } = Application.ProductName;

		/// <summary>
		/// appSettings の値を取得する。キーが無ければ既定値。
		/// </summary>
		/// <param name="bOption">呼び出し元はどれも false を渡す。読まない。</param>
		public static string GetAppSettings(string strKey, string strDefault, bool bOption) {
			// A key missing from appSettings gives null and so the default, while a key present
			// with an empty value returns the empty string, not the default.
			return ConfigurationManager.AppSettings[strKey] ?? strDefault;
		}

		/// <summary>パスの %環境変数% を展開する</summary>
		public static string PathReplace(string strPath) {
			// Names of variables that are not set stay as written, so "%NOPE%\x" comes back
			// unchanged.
			return Environment.ExpandEnvironmentVariables(strPath);
		}

		/// <summary>個人用フォルダ (マイドキュメント)</summary>
		public static string GetPersonalPath() {
			return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		}

		/// <summary>null、DBNull、空文字のとき false</summary>
		public static bool IsNoEmpty(object obj) {
			// Only the length of ToString counts: "" gives false, but " " and 0 give true, since
			// nothing is trimmed.
			return !(obj == null || obj is DBNull || obj.ToString().Length == 0);
		}

		/// <summary>
		/// プログラムのフォルダにある DLL からクラスを読み込む。DLL かクラスが無ければ null。
		/// メッセージは呼び出し元が出す。
		/// </summary>
		public static Type LoadClass(Form owner, string strDll, string strClassName) {
			string strPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strDll);
			if (!File.Exists(strPath)) return null;
			// A file that is present but is not an assembly makes LoadFrom throw; a class missing
			// from a loaded DLL makes GetType return null.
			return Assembly.LoadFrom(strPath).GetType(strClassName);
		}
	}

	/// <summary>
	/// プログラムの横の INI ファイル (OfficeWorker.ini) を読む
	/// </summary>
	public class IniFileHandler {
		// キーは "セクション\0キー"。Windows の INI と同じく大文字小文字を区別しない
		readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public IniFileHandler() {
			// The INI file sits beside the executable with the same name, so OfficeWorker.exe
			// reads OfficeWorker.ini.
			string strPath = Path.ChangeExtension(Application.ExecutablePath, ".ini");
			// With no file the table stays empty, and every GetIniString call returns its default.
			if (!File.Exists(strPath)) return;

			string strSection = null;
			foreach (string raw in File.ReadAllLines(strPath)) {
				string line = raw.Trim();
				int eq = line.IndexOf('=');
				// Lines before the first [section], ; comments and lines with no key before '='
				// are skipped. Only the first '=' splits, so "Copies = 2=3" under [Print] stores
				// "Print\0Copies" as "2=3", and a repeated key keeps its last value.
				if (line.StartsWith("[") && line.EndsWith("]")) {
					strSection = line.Substring(1, line.Length - 2).Trim();
				} else if (strSection != null && eq > 0 && !line.StartsWith(";")) {
					values[strSection + "\0" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
				}
			}
		}

		/// <summary>値を取得する。ファイル、セクション、キーが無ければ既定値。</summary>
		public string GetIniString(string strSection, string strKey, string strDefault) {
			string value;
			return values.TryGetValue(strSection + "\0" + strKey, out value) ? value : strDefault;
		}
	}

	/// <summary>
	/// 生きている間は待ちカーソル、Dispose で元のカーソルに戻す
	/// </summary>
	public class CCursor : IDisposable {
		readonly Form form;
		readonly Cursor oldCursor;

		/// <param name="f">フォーム。null ならアプリケーション全体のカーソル</param>
		public CCursor(Form f) {
			// With null, Cursor.Current is swapped instead of the form's cursor, and Dispose
			// restores whichever one was saved.
			form = f;
			if (form != null) {
				oldCursor = form.Cursor;
				form.Cursor = Cursors.WaitCursor;
			} else {
				oldCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
			}
		}

		public void Dispose() {
			if (form != null) {
				form.Cursor = oldCursor;
			} else {
				Cursor.Current = oldCursor;
			}
		}
	}

	/// <summary>
	/// エラー情報: ログとメッセージ
	/// </summary>
	public static class errinfo {
		/// <summary>個人用フォルダの &lt;製品名&gt;.log に 1 行追記する</summary>
		public static void WarningLog(object sender, string strMessage, string strMethod) {
			// Each call appends one line holding the time, the sender's full type name, strMethod
			// and the message, and creates the file if needed; a null sender throws, since its
			// type is read.
			string strPath = Path.Combine(Tool.GetPersonalPath(), Tool.ProductName + ".log");
			File.AppendAllText(strPath, string.Format("{0:yyyy/MM/dd HH:mm:ss} {1} {2} {3}{4}",
				DateTime.Now, sender.GetType().FullName, strMethod, strMessage, Environment.NewLine));
		}

		public static void MsgShow(Form f, Exception ex) {
			MsgShow(f, ex.Message);
		}

		public static void MsgShow(Form f, string strMessage) {
			MessageBox.Show(f, strMessage, Tool.ProductName);
		}
	}

	/// <summary>
	/// プログラム独自のウィンドウメッセージ
	/// </summary>
	public enum KoboProcessMessage {
		/// <summary>
		/// 0x8000 is WM_APP, where Windows starts the message numbers left free for applications,
		/// so the quit request is 0x8001.
		/// </summary>
		WM_APP = 0x8000,
		/// <summary>製品から OfficeWorker への終了要求</summary>
		WM_OW_MESSAGE_QUIT = WM_APP + 1,
	}
}
