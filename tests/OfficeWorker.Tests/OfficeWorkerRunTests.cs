using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace OfficeWorker.Tests {
	/// <summary>
	/// 製品と同じように OfficeWorker.exe を起動し、製品のプロセスを終わらせる
	/// </summary>
	public class OfficeWorkerRunTests {
		static string RunUntilProductEnds(string strProduct, string strTemplate, string strExpected) {
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, strTemplate), "");
			string productExe = Path.Combine(dir, strProduct);
			// A copy of sleep named strProduct gives a process with the product's name, and the
			// argument 60 keeps it alive for 60 s unless it is killed.
			File.Copy("/bin/sleep", productExe);

			using (Process product = Process.Start(productExe, "60")) {
				// テンプレートは %変数% のまま渡し、OfficeWorker が展開する
				var info = new ProcessStartInfo("mono", string.Format("OfficeWorker.exe {0} %OW_TEST_DIR%/{1}", strProduct, strTemplate)) {
					UseShellExecute = false,
					RedirectStandardOutput = true,
					WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
				};
				info.EnvironmentVariables["OW_TEST_DIR"] = dir;
				// MONO_IOMAP=all lets Mono resolve paths written with backslashes or in a
				// different case.
				info.EnvironmentVariables["MONO_IOMAP"] = "all";
				// With HOME set to dir, Mono's personal folder is dir, so the log is looked for
				// there.
				info.EnvironmentVariables["HOME"] = dir;

				var lines = new List<string>();
				using (Process worker = Process.Start(info)) {
					worker.OutputDataReceived += (s, e) => { lock (lines) lines.Add(e.Data); };
					worker.BeginOutputReadLine();
					try {
						var watch = Stopwatch.StartNew();
						while (!lines.Contains(strExpected) && watch.Elapsed.TotalSeconds < 30) {
							System.Threading.Thread.Sleep(200);
						}
						Assert.Contains(strExpected, lines);
						// The worker must still be running while the product lives; only after the
						// kill may it exit, and it has 15 s to do so.
						Assert.False(worker.HasExited);

						product.Kill();
						Assert.True(worker.WaitForExit(15000), "OfficeWorker did not end after the product ended");
					} finally {
						if (!worker.HasExited) worker.Kill();
					}
				}
			}
			// 製品名のログ: 閉じる処理の失敗もここに残る
			string logPath = Path.Combine(dir, strProduct + ".log");
			string log = File.Exists(logPath) ? File.ReadAllText(logPath) : string.Empty;
			Directory.Delete(dir, true);
			return log;
		}

		[Fact]
		public void ExcelTemplate_OpensAndEndsWithTheProduct() {
			RunUntilProductEnds("OwExcelProd", "book.xlsx", "Event_Excel_WorkbookOpen book.xlsx");
		}

		[Fact]
		public void WordTemplate_OpensAndEndsWithTheProduct() {
			string log = RunUntilProductEnds("OwWordProd", "report.docx", "Word_ApplicationEvents_DocumentOpen report.docx");
			// timer2 と FormClosing の二度目の WordWorkerClose は、終了した Word に触れない
			Assert.DoesNotContain("WordWorkerClose", log);
		}

		[Fact]
		public void EmptyTemplate_ReachesTheMissingTemplateMessage() {
			// The "" passes an empty string as the template argument.
			var info = new ProcessStartInfo("mono", "OfficeWorker.exe OwEmptyProd \"\"") {
				UseShellExecute = false,
				WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
			};
			using (Process worker = Process.Start(info)) {
				// Load を終えると timer1 がテンプレートのない旨を示して待つ。Load で落ちると終わる
				bool bEnded = worker.WaitForExit(6000);
				if (!bEnded) worker.Kill();
				Assert.False(bEnded, "OfficeWorker ended with an empty template path");
			}
		}

		[Fact]
		public void IsWindow_IsTrueOnlyWhileTheWindowLives() {
			Assert.False(SysKobo.Win32Api.IsWindow(IntPtr.Zero));
			var form = new Form();
			IntPtr hWnd = form.Handle;
			Assert.True(SysKobo.Win32Api.IsWindow(hWnd));
			form.Dispose();
			// After Dispose the handle no longer maps to a control, so the same IntPtr reads
			// false.
			Assert.False(SysKobo.Win32Api.IsWindow(hWnd));
		}
	}
}
