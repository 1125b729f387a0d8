/*
 * Carries the print settings and the owner form that ExcelControl and CommonControl share by
 * reference. Numeric fields hold option flags and counts, while strOptions and strListRow hold
 * comma-separated lists split on demand. The owner comes from the constructor, and the grid and
 * default printer are set or read through small methods.
 */
using System;

using SysKobo.Stdlib;
using SysKobo.Forms;
using System.Drawing.Printing;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using System.Security.Cryptography.X509Certificates;

using iTextSharp.text.pdf;
using iTextSharp.text;

namespace OfficeWorker
{
    public class PrintInfo
    {
        #region フィールド
        /// <summary>
        /// Plain public fields with defaults, filled by the caller before the PrintInfo is handed
        /// to ExcelControl; strPName becomes part of every merged PDF name.
        /// </summary>
        public int    nPdf = 0;
        public int    nSheet = 1;   // シート番号
        public int    nProtect = 1; // シートの編集制限する
        public int    nBusu = 1;    // 部数
        public int    nSList = 0;
        public int    nGList = 0;
        public int    nPrint = 0;
        public int    nMatome = 0;
        public int    nPreview = 0;     
        public int    vSheet = 0;     
        public int    nOReplace = 0;
        public bool bBlankPrinting = false;
        public string strTopAdrs = string.Empty;
        public string strPName = string.Empty;
        public string strOptions = string.Empty;
        public string strListRow = string.Empty;
        public formBase Owner = null;
        private DataGridView dgv = null;
        #endregion

        /// <summary>
        /// コンストラクタ(引き数付き)
        /// </summary>
        /// <param name="f">親</param>
        public PrintInfo(formBase f)
        {
            // The owner form is also passed to the barcode call as its owner when CreateBarcode
            // runs.
            this.Owner = f;
        }

        /// <summary>
        /// オプションをカンマで分割する
        /// </summary>
        /// <returns>分割したオプション</returns>
        public string[]  OptionsSplit()
        {
            // Empty items are kept, so "a,,b" gives three elements with an empty middle one, and
            // an empty strOptions gives one empty element.
            return strOptions.Split(new char[] { ',' });
        }

        /// <summary>
        /// 印刷Excelへ転送リストをカンマで分割する
        /// </summary>
        /// <returns>分割した転送リスト</returns>
        public string[] ListRowSplit()
        {
            // Splits in the same way as OptionsSplit, so the caller has to skip empty items
            // itself.
            return strListRow.Split(new char[] { ',' });
        }

        /// <summary>
        /// グリッドの設定
        /// </summary>
        /// <param name="dataGridView">グリッド</param>
        public void SetDataGridView(DataGridView dataGridView)
        {
            this.dgv = dataGridView;
        }

        /// <summary>
        /// プリンターから規定のプリンターを取得する
        /// </summary>
        /// <returns>プリンター名</returns>
        public string GtDefPrinterName()
        {
            // A new PrintDocument starts on the system default printer, so its PrinterName is the
            // default printer's name.
            PrintDocument pd = new PrintDocument();
            return pd.PrinterSettings.PrinterName;
        }
    }
}
