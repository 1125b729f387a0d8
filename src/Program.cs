using System;
using System.Windows.Forms;

namespace OfficeWorker {
	static class Program {
		/// <summary>
		/// アプリケーションのメイン エントリ ポイント
		/// </summary>
		[STAThread]
		static void Main() {
			Application.Run(new OfficeWorker());
		}
	}
}
