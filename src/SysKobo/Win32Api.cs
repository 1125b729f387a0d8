// SysKobo: 製品共通ライブラリ (OfficeWorker が使う部分)
using System;
using System.Windows.Forms;

namespace SysKobo {
	/// <summary>
	/// Win32 API の呼び出し。user32 の無い所なので WinForms のウィンドウ表から答える。
	/// </summary>
	public class Win32Api {
		/// <summary>ハンドルが生きているウィンドウなら true。IntPtr.Zero はウィンドウではない。</summary>
		public static bool IsWindow(IntPtr hWnd) {
			return hWnd != IntPtr.Zero && Control.FromHandle(hWnd) != null;
		}
	}
}
