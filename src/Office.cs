/*
 * Builds PDF files from lists of input PDFs and edits Excel sheets through COM interop.
 * CommonControl merges a list into one timestamped PDF, splits files into one PDF per page,
 * rotates every page and deletes temporary files, writing all output under an OutPdf folder in
 * Tool.GetPersonalPath(). A merge needs _printInfo to be set, which the ExcelControl(ref
 * PrintInfo) constructor does, because GetPDFFileName puts the printer name into the merged file
 * name. ExcelControl replaces <<name>> placeholders in shapes, headers and footers, protects
 * sheets, gets a barcode image file by reflecting into UseVB.dll, and quits and releases Excel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using SysKobo.Stdlib;
using SysKobo.Forms;
using System.Drawing.Printing;
using System.IO;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using System.Security.Cryptography.X509Certificates;

using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Reflection;

namespace OfficeWorker
{
    /// <summary>
    /// Holds the PrintInfo shared with subclasses and the last merged file name, and does the PDF
    /// work on whole lists of file paths.
    /// </summary>
    public class CommonControl
    {
        public CommonControl()
        {
        }

        /// <summary>
        /// Stays null after the parameterless constructor, and GetPDFFileName reads strPName from
        /// it, so PdfBond throws inside its try block until this is assigned.
        /// </summary>
        protected PrintInfo _printInfo = null;
        /// <summary>
        /// Written by GetPDFFileName, so after a successful PdfBond it holds the merged file's full
        /// path.
        /// </summary>
        public string strTargetFile = "";

        /// <summary>
        /// PDFファイル名の生成
        /// </summary>
        /// <param name="FileName">入力ファイル名</param>
        /// <param name="strParam">出力ファイル識別</param>
        /// <returns>PDFファイル名</returns>
        public string GetPDFFileName(object FileName, string strParam)
        {
            // Reset first so that an empty input leaves both the field and the return value as
            // string.Empty.
            this.strTargetFile = string.Empty;
            if (Tool.IsNoEmpty(FileName))
            {
                string strFilename = FileName.ToString();

                //出力フォルダがなければ作る
                string strStartPath = Tool.GetPersonalPath();
                // The leading and trailing backslashes join the personal path and the file name
                // without any Path.Combine.
                string strSaveFolder = @"\OutPdf\";
                if (!Directory.Exists(strStartPath + strSaveFolder))
                {
                    Directory.CreateDirectory(strStartPath + strSaveFolder);
                }

                string strExtension = System.IO.Path.GetExtension(strFilename);
                // The arguments fill the format as parameter, printer name, then time, so
                // "report.xlsx" with strParam "A" and strPName "P" becomes "report_A_P_" followed
                // by the 19-digit timestamp and ".pdf". Replace swaps every occurrence of the
                // extension text in the name, not only the final one.
                string str = Path.GetFileName(strFilename).Replace(strExtension, string.Format("_{0}_{2}_{1}.pdf", strParam, DateTime.Now.ToString("yyyyMMddHHmmssfffff"), _printInfo.strPName));
                this.strTargetFile = strStartPath + strSaveFolder + str;
            }
            Console.WriteLine(this.strTargetFile);
            return this.strTargetFile;
        }

        /// <summary>
        /// Deletes each listed file and returns at once on an empty list; sender is cast to Form,
        /// giving null when it is not a Form, and passed to CCursor for the length of the loop.
        /// </summary>
        public void PdfTempFileDelete(object sender, List<string> list)
        {
            if (list.Count < 1)
            {
                return;
            }

            Form f = sender as Form;
            using (new CCursor(f))
            {
                foreach (string item in list)
                {
                    // Each deletion has its own try so that a file that fails is written to the
                    // console and the remaining files are still deleted.
                    try
                    {
                        System.IO.File.Delete(item);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// リストのPDFを結合して１ファイルにする
        /// </summary>
        /// <param name="sender">送り主</param>
        /// <param name="list">PDFファイルリスト</param>
        /// <param name="strPDFName">PDFのファイル名</param>
        /// <param name="strFileParam">出力ファイル識別</param>
        /// <returns>結果</returns>
        public string PdfBond(object sender, List<string> list, string strPDFName, string strFileParam)
        {
            // An empty list returns string.Empty before any output file or folder is created.
            if (list.Count < 1)
            {
                return string.Empty;
            }

            Form f = sender as Form;
            using (new CCursor(f))
            {
                iTextSharp.text.Document document = null;
                iTextSharp.text.pdf.PdfCopy pdf = null;
                string result = string.Empty;

                try
                {
                    // The output document is created lazily from the first readable input so that
                    // its page size can come from that file.
                    bool bCreate = true;
                    foreach (string item in list)
                    {
                        // The reader is disposed after each file because PdfCopy has already
                        // copied the imported pages into the output by then.
                        using (PdfReader read = new PdfReader(item, new byte[0]))
                        {
                            if (bCreate)
                            {
                                result = GetPDFFileName(strPDFName, strFileParam);
                                // Only the first input's first page, with its rotation applied,
                                // sets the document's initial page size; PdfCopy still copies each
                                // later page with its own size.
                                document = new iTextSharp.text.Document(read.GetPageSizeWithRotation(1));
                                // The FileStream is handed to PdfCopy and is not disposed here;
                                // closing the writer in the finally block completes the file.
                                pdf = new PdfCopy(document, new System.IO.FileStream(result, System.IO.FileMode.Create));
                                document.Open();
                                bCreate = false;
                            }
                            // iTextSharp page numbers are one-based, so a 3-page input adds pages
                            // 1, 2 and 3 in order, after all pages of the earlier inputs.
                            for (int page = 1; page <= read.NumberOfPages; page++)
                            {
                                PdfImportedPage importedPage = pdf.GetImportedPage(read, page);
                                pdf.AddPage(importedPage);
                            }
                            read.Close();
                        }
                    }
                }
                catch (Exception err)
                {
                    // Any failure, such as an unreadable input or a null _printInfo, shows the
                    // error and returns empty, and the finally block still closes whatever was
                    // opened.
                    errinfo.MsgShow(f, err);
                    return string.Empty;
                }
                finally
                {
                    // Both closes are guarded because a failure on the first file leaves pdf and
                    // document null.
                    if (pdf != null)
                    {
                        pdf.Close();
                    }
                    if (document != null)
                    {
                        document.Close();
                    }
                }
                // Holds the path built by GetPDFFileName from strPDFName, the first name in this
                // method rather than any input's name.
                return result;
            }
        }

        /// <summary>
        /// PDFファイルを分割する
        /// </summary>
        /// <param name="sender">送り主</param>
        /// <param name="list">引数</param>
        /// <param name="strFileParam">出力ファイル識別</param>
        /// <returns>結果</returns>
        public bool PdfSplit(object sender, List<string> list, string strFileParam)
        {
            // Starts true and becomes false at the first failing page; nothing in the method sets
            // it back to true, and it is the return value.
            bool check = true;
            //出力フォルダがなければ作る
            Directory.CreateDirectory(Tool.GetPersonalPath() + @"\OutPdf\");

            Form f = sender as Form;
            using (new CCursor(f))
            {
                foreach (string filePath in list)
                {
                    //分割したいファイルを読み込む
                    PdfReader Reader = new PdfReader(filePath);

                    //拡張子抜きのファイル名を取得
                    string fileNameWo = Path.GetFileNameWithoutExtension(filePath);

                    // Writes one output file for each page of the current input.
                    for (int i = 1; i <= Reader.NumberOfPages; i++)
                    {
                        //出力orで使用するもの
                        Document doc = null;
                        PdfWriter wri = null;
                        PdfContentByte byt = null;
                        PdfImportedPage imp = null;
                        // With input "c:\in\doc.pdf", strFileParam "X" and page 7, the file is
                        // doc_X_0007.pdf in OutPdf; the D4 pad keeps the numbers sortable up to
                        // page 9999.
                        try
                        {
                            //書き出すpdfのパスを指定
                            string writeFile = (Tool.GetPersonalPath() + @"\OutPdf\") + string.Format("{0}_{1}_{2:D4}.pdf", fileNameWo, strFileParam, i);
                            // Each new document takes the size of its single page as returned by
                            // GetPageSize, without applying the page's rotation.
                            doc = new Document(Reader.GetPageSize(i));
                            wri = PdfWriter.GetInstance(doc, new FileStream(writeFile, FileMode.Create));
                            wri.Open();
                            doc.Open();
                            // The imported page is drawn as a template at the origin of the direct
                            // content, so it fills the new page of the same size.
                            byt = wri.DirectContent;
                            doc.NewPage();
                            imp = wri.GetImportedPage(Reader, i);
                            byt.AddTemplate(imp, 0, 0);

                            //書き出せるように文字を入れておく
                            doc.AddKeywords("PDF分割してみた、キーワード");
                            // The metadata is set before doc.Close in the finally block, which is
                            // when the file is written out.
                            doc.AddAuthor("作者");
                            doc.AddTitle("PDFファイル分割");
                            doc.AddCreator("PDFファイル分割くん");
                            doc.AddSubject("分割してみた");

                            Console.WriteLine(writeFile);
                        }
                        catch (Exception err)
                        {
                            // A failing page shows only the exception message, then the page loop
                            // stops after closing that page's document and writer.
                            MessageBox.Show(err.Message);
                            check = false;
                        }
                        finally
                        {
                            if (doc != null)
                            {
                                doc.Close();
                            }
                            if (wri != null)
                            {
                                wri.Close();
                            }
                        }
                        if (!check)
                            break;
                    }
                    Reader.Close();
                }
            }
            return check;
        }

        /// <summary>
        /// PDFファイルを回転させる
        /// </summary>
        /// <param name="nRotation">回転する度数</param>
        /// <returns>回転操作したファイルパス</returns>
        public string PdfRotation(object sender, List<string> list, string strFileParam, int nRotation = 90)
        {
            // Stays true until a page fails; afterwards the stamping step is skipped for every
            // later file.
            bool check = true;

            Form f = sender as Form;
            string result = string.Empty;
            //出力フォルダがなければ作る
            Directory.CreateDirectory(Tool.GetPersonalPath() + @"\OutPdf\");
            using (new CCursor(f))
            {
                foreach (string filePath in list)
                {
                    // reader ファイルを開いてすごす
                    PdfReader reader = new PdfReader(filePath);
                    //拡張子抜きのファイル名を取得
                    string fileNameWo = Path.GetFileNameWithoutExtension(filePath);
                    //ページ毎にプロパティを探す

                    Console.WriteLine("Page count: {0}", reader.NumberOfPages);
                    Console.WriteLine("Page rotation: {0}", reader.GetPageRotation(1));
                    Console.WriteLine("Page size: {0}", reader.GetPageSize(1));
                    Console.WriteLine("Page size with rotation: {0}", reader.GetPageSizeWithRotation(1));

                    // One output per input file. result keeps only the last file's path, or is
                    // empty after a failure, since later files are not saved.
                    if (check)
                        result = (Tool.GetPersonalPath() + @"\OutPdf\") + string.Format("{0}_{1}.pdf", fileNameWo, strFileParam);
                    // Only the in-memory page dictionaries are changed here; nothing is written
                    // until the PdfStamper below.
                    for (int i = 1; i <= reader.NumberOfPages; i++)
                    {
                        try
                        {
                            // ページを取得して回転プロパティを取得
                            // Page, one-based 
                            PdfDictionary pag = reader.GetPageN(i);
                            // A page with no Rotate entry gets nRotation as given, while an
                            // existing value is added and wrapped: 270 plus 90 gives 0, and 180
                            // plus 90 gives 270.
                            PdfNumber rotate = pag.GetAsNumber(PdfName.Rotate);
                            // 管理に入れて度数などを調整
                            PdfNumber n = new PdfNumber(rotate == null ? nRotation : (rotate.IntValue + nRotation) % 360); // rotation in degrees

                            // 回転プロパティを入れる
                            pag.Put(PdfName.Rotate, n);
                        }
                        catch (Exception err)
                        {
                            // Clearing result marks the failure for the caller, and the break
                            // stops the remaining pages of this file.
                            result = string.Empty;
                            MessageBox.Show(err.Message);
                            check = false;
                        }
                        if (!check)
                            break;
                    }
                    // The file is written only when no page has failed so far, so on success each
                    // input gets a rotated copy named after it with strFileParam.
                    if (check)
                    {
                        // read write で修正したデータを保存する
                        FileStream s = new FileStream(result, System.IO.FileMode.Create);
                        using (s)
                        {
                            // Building the stamper on the changed reader and closing it at once
                            // writes the PDF with the new Rotate values to the stream.
                            PdfStamper stamper = new PdfStamper(reader, s);
                            stamper.Close();
                        }
                    }
                    // ファイルを閉じる
                    reader.Close();
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Excelを制御するクラス
    /// </summary>
    public class ExcelControl : CommonControl
    {
        /// <summary>
        /// デフォルトのコンストラクタ
        /// </summary>
        public ExcelControl()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="printInfo">印刷情報</param>
        public ExcelControl(ref PrintInfo printInfo)
        {
            // The shared reference is kept so that later changes to the PrintInfo are seen here.
            _printInfo = printInfo;
        }

        /// <summary>
        /// テンプレートファイル名をチェックする
        /// </summary>
        /// <param name="strTemplateFile">テンプレートファイル名</param>
        /// <returns>エクセルテンプレートならばTrue</returns>
        public bool IsExcel(string strTemplateFile)
        {
            // A case-insensitive substring test anywhere in the name, so "a.xlsx", "a.xlsm" and
            // "b.xltx" all pass, and so does any path whose folder names hold ".xls".
            return (strTemplateFile.ToLower().Contains(".xls")||strTemplateFile.ToLower().Contains(".xlt"));
        }

        /// <summary>
        /// シェイプの検索置換
        /// </summary>
        /// <param name="objSheet">シート</param>
        /// <param name="oldValue">検索する文字列</param>
        /// <param name="newValue">置換する文字列</param>
        /// <returns>成功 0以上/ 失敗 0</returns>
        public int ShapeSearchReplace(ref _Worksheet objSheet, object oldValue, object newValue)
        {
            // The returned number is the count of shapes on the sheet taken before replacing, not
            // a count of replacements, and is 0 for a sheet with no shapes.
            int nRet = objSheet.Shapes.Count;
            //シートの最後まで
            foreach( Shape s in objSheet.Shapes)
            {
                ShapeSearchReplace(s, oldValue, newValue);
            }
            // シート全体の＜＜ｘｘｘ＞＞を置き換える
            string strSearchValue = string.Format("<<{0}>>", oldValue.ToString());
            // The same <<oldValue>> marker is replaced in all three headers and all three footers;
            // for oldValue "NAME" and newValue "Tanaka", "<<NAME>>" in the center header becomes
            // "Tanaka".
            objSheet.PageSetup.CenterHeader = objSheet.PageSetup.CenterHeader.Replace(strSearchValue, newValue.ToString());
            objSheet.PageSetup.LeftHeader = objSheet.PageSetup.LeftHeader.Replace(strSearchValue, newValue.ToString());
            objSheet.PageSetup.RightHeader = objSheet.PageSetup.RightHeader.Replace(strSearchValue, newValue.ToString());

            objSheet.PageSetup.CenterFooter = objSheet.PageSetup.CenterFooter.Replace(strSearchValue, newValue.ToString());
            objSheet.PageSetup.LeftFooter = objSheet.PageSetup.LeftFooter.Replace(strSearchValue, newValue.ToString());
            objSheet.PageSetup.RightFooter = objSheet.PageSetup.RightFooter.Replace(strSearchValue, newValue.ToString());

            return nRet;
        }

        /// <summary>
        /// シェイプ単位で検索置き換え
        /// </summary>
        /// <param name="shape">シェイプ</param>
        /// <param name="oldValue">検索する文字列</param>
        /// <param name="newValue">置換する文字列</param>
        public void ShapeSearchReplace(Shape shape, object oldValue, object newValue)
        {
            //「msoGroup」はオートシェイプの配列処理
            if (shape.Type == MsoShapeType.msoGroup)
            {
                //一つのグループ配下だけ再帰する
                for (int j = 0; j < shape.GroupItems.Count; j++)
                {
                    // Group shapes hold no text of their own, so each member is passed back to
                    // this method, which also reaches groups nested inside groups.
                    foreach( Shape s in shape.GroupItems)
                    {
                        ShapeSearchReplace(s, oldValue, newValue);
                    }
                }
            }
            else
            {
                //msoTrue 使用可能
                if (shape.TextFrame2.HasText == MsoTriState.msoTrue)
                {
                    // Only the marker with double angle brackets is replaced, so the plain text
                    // "NAME" in a shape stays as it is; shapes without text are left untouched.
                    string strSearchValue = string.Format("<<{0}>>", oldValue.ToString());
                    Console.WriteLine("{0} {1} {2}", shape.TextFrame2.TextRange.Text, strSearchValue, newValue.ToString());
                    shape.TextFrame2.TextRange.Text = shape.TextFrame2.TextRange.Text.Replace(strSearchValue, newValue.ToString());
                }
            }
        }

        /// <summary>
        /// バーコード文字列を生成する
        /// </summary>
        /// <param name="strTitle">バーコードのタイトル</param>
        /// <param name="strParam">バーコードの文字列</param>
        /// <returns>生成したバーコードファイル名</returns>
        protected string CreateBarcode( string strTitle, string strParam, bool bQRCode)
        {
            // クリップボードをクリア
            Clipboard.Clear();
            // 引数戻し
            MenuParam arg = new MenuParam(this._printInfo.Owner, null, null, strTitle, bQRCode, 0, 0);

            //QRコード出力フォルダ
            arg.strOptions = Tool.GetPersonalPath() + @"\QRCode";
            // The folder is created on first use; reassigning strOptions below turns the folder
            // path into the image file path.
            if (!Directory.Exists(arg.strOptions))
            {
                Directory.CreateDirectory(arg.strOptions);
            }
            //作成ファイル名
            arg.strOptions = string.Format(@"{0}\{1}.jpg", arg.strOptions, strParam);

            // バーコード出力を呼ぶ
            Type type = Tool.LoadClass( arg.fOwner, "UseVB.dll", "UseVB.MainTabApp");

            // The image is named after strParam, so "A001" gives QRCode\A001.jpg under the
            // personal path, and a second call with the same value reuses that name.
            string strMsg;
            // A missing class or method is logged, shown to the owner form, and turned into an
            // empty return value instead of an exception.
            if (type == null)
            {
                strMsg = "クラスの読み込みに失敗しました。 CreateBarcode";
                errinfo.WarningLog(this, strMsg, MethodBase.GetCurrentMethod().Name);
                errinfo.MsgShow(arg.fOwner, strMsg);
                return string.Empty;
            }
            // インスタンスを生成
            ConstructorInfo info = type.GetConstructor(System.Type.EmptyTypes);
            // 取得したコンストラクタからインスタンスを生成する
            Object obj = info.Invoke(new object[] { });
            //メソッド情報取得
            MethodInfo member = type.GetMethod("CreateBarcodeToClipboard");
            if (member == null)
            {
                strMsg = "メソッドの読み込みに失敗しました。 CreateBarcode";
                errinfo.WarningLog(this, strMsg, MethodBase.GetCurrentMethod().Name);
                errinfo.MsgShow(arg.fOwner, strMsg);
                return string.Empty;
            }
            // メソッドの実行
            member.Invoke(obj, (new object[] { arg }));
            // キタ━━━(゚∀゚)━━━!!  QRを転送したファイル名 
            return arg.strOptions;
        }

        /// <summary>
        /// シートの編集制限
        /// </summary>
        /// <param name="objSheet">シート</param>
        /// <param name="bProtect">制限の状態</param>
        public void ProtectSheet(_Worksheet objSheet, bool bProtect)
        {
            //シートの編集を制限する
            if (bProtect)
            {
                // False is passed as DrawingObjects and Scenarios. Password and Contents are
                // omitted, so the contents are protected with no password.
                Object objPassword = false;
                objSheet.Protect(Missing.Value, objPassword, Missing.Value, objPassword, Missing.Value, 
                                 Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, 
                                 Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, 
                                 Missing.Value);
            }
        }

        /// <summary>
        /// Excelアプリケーションの解放
        /// </summary>
        /// <param name="objApp">Excelアプリケーションオブジェクト</param>
        /// <param name="objBook">Bookコレクションオブジェクト</param>
        /// <param name="objSheet">Sheetコレクションオブジェクト</param>
        public void ReleaseComObject(Microsoft.Office.Interop.Excel.Application objApp, _Workbook objBook, _Worksheet objSheet)
        {
            // Turning alerts off lets Quit close Excel without asking whether to save open books.
            objApp.DisplayAlerts = false;
            //終了
            objApp.Quit();

            #region 解放する

            // ブックの解放
            if (objBook!= null)
                System.Runtime.InteropServices.Marshal.ReleaseComObject(objBook);
            // シートの解放
            if (objSheet != null)
                System.Runtime.InteropServices.Marshal.ReleaseComObject(objSheet);
            // ブックコレクションを閉じて解放
            Workbooks objBooks = objApp.Workbooks;
            // The Workbooks collection is closed and released separately because reading
            // objApp.Workbooks returns another COM object that would otherwise keep a reference.
            if (objBooks != null)
            {
                objBooks.Close();
                System.Runtime.InteropServices.Marshal.ReleaseComObject(objBooks);
            }
            // アプリケーションの解放
            if( objApp != null )
                System.Runtime.InteropServices.Marshal.ReleaseComObject(objApp);

            // ガベージコレクションを強制的に実行しExcelを終了する
            GC.Collect();
            // Waiting for finalizers between two collections lets wrappers freed by finalizers be
            // collected in the second pass.
            GC.WaitForPendingFinalizers();
            GC.Collect();
            #endregion
        }
    }
}
