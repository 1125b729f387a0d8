// UseVB.dll: 製品のバーコード部品。ExcelControl.CreateBarcode がこのクラスを読み込む。
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

using SysKobo.Forms;
using ZXing;
using ZXing.Common;

namespace UseVB {
	public class MainTabApp {
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MainTabApp() {
		}

		/// <summary>
		/// ファイル名 (strOptions から .jpg を除いた名前) の文字列を、bQRCode なら QR コード、
		/// そうでなければ Code 128 のバーコードにして、strOptions に JPEG で保存し、
		/// クリップボードに置く
		/// </summary>
		public void CreateBarcodeToClipboard(MenuParam arg) {
			// 区切りが \ のパスからも名前を取り出す
			string strText = Path.GetFileNameWithoutExtension(arg.strOptions.Replace('\\', '/'));

			var writer = new BarcodeWriter {
				Format = arg.bQRCode ? BarcodeFormat.QR_CODE : BarcodeFormat.CODE_128,
				Options = new EncodingOptions { Width = 200, Height = arg.bQRCode ? 200 : 80 },
			};
			Bitmap bmp = writer.Write(strText);

			using (var fs = new FileStream(arg.strOptions, FileMode.Create)) {
				bmp.Save(fs, ImageFormat.Jpeg);
			}
			// クリップボードが後で画像を読むので破棄しない
			Clipboard.SetImage(bmp);
		}
	}
}
