using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using SysKobo.Stdlib;
using Xunit;

namespace OfficeWorker.Tests {
	/// <summary>
	/// 製品の ExcelControl と同じく、CreateBarcode を呼ぶ派生クラス
	/// </summary>
	class ProductExcelControl : ExcelControl {
		public ProductExcelControl(ref PrintInfo printInfo) : base(ref printInfo) {
		}

		public string Barcode(string strText) {
			return CreateBarcode("Title", strText, true);
		}
	}

	public class LibraryTests : IDisposable {
		readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		/// <summary>
		/// The first 8 hex digits of a fresh Guid, enough to tell this instance's outputs from any
		/// others in OutPdf.
		/// </summary>
		readonly string param = Guid.NewGuid().ToString("N").Substring(0, 8);
		readonly string outDir = Path.Combine(Tool.GetPersonalPath(), "OutPdf");
		readonly ProductExcelControl control;

		public LibraryTests() {
			Directory.CreateDirectory(dir);
			Directory.CreateDirectory(outDir);
			PrintInfo printInfo = new PrintInfo(null) { strPName = "Job" };
			control = new ProductExcelControl(ref printInfo);
		}

		public void Dispose() {
			Directory.Delete(dir, true);
			// Only files whose names contain param are deleted, such as out_<param>_Job_… and
			// s_<param>_0001.pdf, because OutPdf is the user's own folder.
			foreach (string f in Directory.GetFiles(outDir, "*" + param + "*")) File.Delete(f);
		}

		string MakePdf(string name, int nPages) {
			string path = Path.Combine(dir, name);
			// Document and PageSize come from iTextSharp here; closing the document also closes
			// the FileStream that PdfWriter writes to.
			var doc = new Document(PageSize.A4);
			PdfWriter.GetInstance(doc, new FileStream(path, FileMode.Create));
			doc.Open();
			// iText ignores NewPage on a page that is still empty, so the loop makes exactly
			// nPages pages, with page i holding "name i".
			for (int i = 1; i <= nPages; i++) {
				doc.NewPage();
				doc.Add(new Paragraph(name + " " + i));
			}
			doc.Close();
			return path;
		}

		static int[] Rotations(string path) {
			var reader = new PdfReader(path);
			var ret = new int[reader.NumberOfPages];
			for (int i = 0; i < ret.Length; i++) ret[i] = reader.GetPageRotation(i + 1);
			reader.Close();
			return ret;
		}

		[Fact]
		public void PdfBond_MergesTheListInOrder() {
			string merged = control.PdfBond(null, new List<string> { MakePdf("a.pdf", 2), MakePdf("b.pdf", 2) }, "out.pdf", param);

			// The output name is built from the stem of "out.pdf", then param, then the
			// PrintInfo's strPName "Job".
			Assert.StartsWith(Tool.GetPersonalPath() + @"\OutPdf\out_" + param + "_Job_", merged);
			var reader = new PdfReader(merged);
			Assert.Equal(4, reader.NumberOfPages);
			// a.pdf supplies pages 1 and 2, so page 3 holds "b.pdf 1" only if the list is merged
			// in order.
			Assert.Contains("b.pdf 1", System.Text.Encoding.ASCII.GetString(reader.GetPageContent(3)));
			reader.Close();
		}

		[Fact]
		public void EmptyLists_AreAnsweredWithoutWork() {
			// An empty list returns the empty string, and PdfTempFileDelete must return without
			// throwing on an empty list.
			Assert.Equal(string.Empty, control.PdfBond(null, new List<string>(), "out.pdf", param));
			control.PdfTempFileDelete(null, new List<string>());
		}

		[Fact]
		public void PdfSplit_WritesOneFileAPage() {
			Assert.True(control.PdfSplit(null, new List<string> { MakePdf("s.pdf", 3) }, param));

			for (int i = 1; i <= 3; i++) {
				// Pages are numbered from 1 and padded to four digits, so page 3 of s.pdf is
				// s_<param>_0003.pdf; the absence of 0004 shows that no extra file was written.
				var reader = new PdfReader(Path.Combine(outDir, string.Format("s_{0}_{1:D4}.pdf", param, i)));
				Assert.Equal(1, reader.NumberOfPages);
				reader.Close();
			}
			Assert.False(File.Exists(Path.Combine(outDir, string.Format("s_{0}_0004.pdf", param))));
		}

		[Fact]
		public void PdfRotation_AddsToEachPagesOwnRotation() {
			string once = control.PdfRotation(null, new List<string> { MakePdf("r.pdf", 2) }, param, 90);
			Assert.Equal(Tool.GetPersonalPath() + @"\OutPdf\r_" + param + ".pdf", once);
			Assert.Equal(new[] { 90, 90 }, Rotations(once));

			// 90 + 180 = 270、270 + 90 = 360 は 0
			string twice = control.PdfRotation(null, new List<string> { once }, "180", 180);
			Assert.Equal(new[] { 270, 270 }, Rotations(twice));
			string full = control.PdfRotation(null, new List<string> { twice }, "90", 90);
			Assert.Equal(new[] { 0, 0 }, Rotations(full));
		}

		[Fact]
		public void PdfRotationAndSplit_CreateTheOutputFolder() {
			// 初めての実行と同じく OutPdf がない状態にする
			string aside = outDir + "." + param;
			Directory.Move(outDir, aside);
			try {
				string pdf = MakePdf("f.pdf", 1);
				Assert.True(File.Exists(control.PdfRotation(null, new List<string> { pdf }, param, 90)));
				// The folder is removed again so that PdfSplit, too, has to create OutPdf itself.
				Directory.Delete(outDir, true);
				// 失敗すると MessageBox が待つので、別のスレッドで時間を限る
				bool bSplit = false;
				// A background thread cannot keep the test process alive if a message box leaves
				// it blocked, and Join waits at most 20 s.
				var split = new System.Threading.Thread(() => bSplit = control.PdfSplit(null, new List<string> { pdf }, param)) { IsBackground = true };
				split.Start();
				Assert.True(split.Join(20000) && bSplit);
			} finally {
				if (Directory.Exists(outDir)) Directory.Delete(outDir, true);
				// The finally block puts the user's own OutPdf back even when an assertion fails.
				Directory.Move(aside, outDir);
			}
		}

		[Fact]
		public void PdfTempFileDelete_DeletesEachFile() {
			var list = new List<string> { MakePdf("t1.pdf", 1), MakePdf("t2.pdf", 1) };
			control.PdfTempFileDelete(null, list);
			Assert.False(File.Exists(list[0]) || File.Exists(list[1]));
		}

		[Fact]
		public void IsExcel_KnowsExcelNames() {
			// Case and folders don't matter, and the .xltx template counts as Excel.
			Assert.True(control.IsExcel(@"C:\Tpl\Book.XLSX"));
			Assert.True(control.IsExcel("form.xltx"));
			Assert.False(control.IsExcel("report.docx"));
		}

		[Fact]
		public void ShapeSearchReplace_ReplacesInTextBoxesGroupsHeadersAndFooters() {
			var app = new Microsoft.Office.Interop.Excel.Application();
			_Worksheet sheet = (_Worksheet)app.Workbooks.Open("book.xlsx").Worksheets[1];
			Shape box1 = sheet.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 0, 0, 100, 20);
			Shape box2 = sheet.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 0, 30, 100, 20);
			Shape inner1 = sheet.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 0, 60, 100, 20);
			Shape inner2 = sheet.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 0, 90, 100, 20);
			box1.TextFrame2.TextRange.Text = "No. <<KEY>>";
			inner1.TextFrame2.TextRange.Text = "<<KEY>>-<<KEY>>";
			inner2.TextFrame2.TextRange.Text = "<<OTHER>>";
			// Grouping moves inner1 and inner2 out of the top-level Shapes into the group's
			// GroupItems, so the replacement has to look inside groups to reach them.
			sheet.Shapes.get_Range(new[] { inner1.Name, inner2.Name }).Group();
			sheet.PageSetup.RightHeader = "<<KEY>>";
			sheet.PageSetup.CenterFooter = "p <<KEY>>";

			// "KEY" is given without brackets and replaces the <<KEY>> marks with 42; <<OTHER>>
			// and the empty box2 must stay unchanged.
			Assert.Equal(3, control.ShapeSearchReplace(ref sheet, "KEY", 42));

			Assert.Equal("No. 42", box1.TextFrame2.TextRange.Text);
			Assert.Equal(string.Empty, box2.TextFrame2.TextRange.Text);
			Assert.Equal("42-42", inner1.TextFrame2.TextRange.Text);
			Assert.Equal("<<OTHER>>", inner2.TextFrame2.TextRange.Text);
			Assert.Equal("42", sheet.PageSetup.RightHeader);
			Assert.Equal("p 42", sheet.PageSetup.CenterFooter);
			app.Quit();
		}

		[Fact]
		public void ProtectSheet_ProtectsOnlyWhenAsked() {
			var app = new Microsoft.Office.Interop.Excel.Application();
			_Worksheet sheet = (_Worksheet)app.Workbooks.Open("book.xlsx").Worksheets[1];
			control.ProtectSheet(sheet, false);
			Assert.False(sheet.ProtectContents);
			control.ProtectSheet(sheet, true);
			Assert.True(sheet.ProtectContents);
			app.Quit();
		}

		[Fact]
		public void CreateBarcode_WritesAQRCodeOfTheText() {
			string path = control.Barcode("OW-" + param);

			Assert.Equal(Tool.GetPersonalPath() + @"\QRCode\OW-" + param + ".jpg", path);
			using (var fs = new FileStream(path, FileMode.Open))
			using (var bmp = new Bitmap(fs)) {
				// Decoding the JPEG with ZXing must give back the exact text, so the image is a
				// readable code.
				Assert.Equal("OW-" + param, new ZXing.BarcodeReader().Decode(bmp).Text);
			}
			File.Delete(path);
		}

		[Fact]
		public void PrintInfo_SplitsItsListsAndReadsTheDefaultPrinter() {
			var printInfo = new PrintInfo(null) { strOptions = "a,,b", strListRow = "" };
			// Splitting keeps empty fields: "a,,b" gives three items, and "" gives one empty item,
			// not an empty array.
			Assert.Equal(new[] { "a", "", "b" }, printInfo.OptionsSplit());
			Assert.Equal(new[] { "" }, printInfo.ListRowSplit());
			// ここには印刷システムの既定のプリンターが無い
			Assert.Equal(string.Empty, printInfo.GtDefPrinterName());
		}
	}
}
