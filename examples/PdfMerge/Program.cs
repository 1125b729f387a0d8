/*
 * Merges the PDFs named on the command line with PdfBond, then hands the merged file's path to
 * PdfSplit and to PdfRotation and prints each result. All three calls share one ExcelControl built
 * from the same PrintInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OfficeWorker;

namespace PdfMerge {
	/// <summary>
	/// 例: コマンドラインの PDF を PdfBond で結合し、結合したファイルを PdfSplit で分割し、
	/// PdfRotation で 90 度回転する
	/// </summary>
	static class Program {
		static void Main(string[] args) {
			PrintInfo printInfo = new PrintInfo(null) { strPName = "Example" };
			ExcelControl control = new ExcelControl(ref printInfo);

			string strMerged = control.PdfBond(null, args.ToList(), "merged.pdf", "bond");
			Console.WriteLine("merged: " + strMerged);

			var merged = new List<string> { strMerged };
			Console.WriteLine("split: " + control.PdfSplit(null, merged, "page"));
			Console.WriteLine("rotated: " + control.PdfRotation(null, merged, "rotated", 90));
		}
	}
}
