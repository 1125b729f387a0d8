// SysKobo: 製品共通ライブラリ (OfficeWorker が使う部分)
using System.Windows.Forms;

namespace SysKobo.Forms {
	/// <summary>
	/// 製品のフォームの基底クラス
	/// </summary>
	public class formBase : Form {
	}

	/// <summary>
	/// メニューから部品 (UseVB.dll など) に渡す引数
	/// </summary>
	public class MenuParam {
		public Form fOwner;
		public string strTitle;
		/// <summary>true なら QR コード</summary>
		public bool bQRCode;
		/// <summary>部品への指定 (バーコードでは出力ファイル名)</summary>
		public string strOptions = string.Empty;

		/// <param name="objParam1">呼び出し元は null を渡す。読まない。</param>
		/// <param name="objParam2">呼び出し元は null を渡す。読まない。</param>
		/// <param name="nParam1">呼び出し元は 0 を渡す。読まない。</param>
		/// <param name="nParam2">呼び出し元は 0 を渡す。読まない。</param>
		public MenuParam(Form owner, object objParam1, object objParam2, string title, bool bQR, int nParam1, int nParam2) {
			fOwner = owner;
			strTitle = title;
			bQRCode = bQR;
		}
	}
}
