/*
 * Starts Excel or Word through COM interop, attaches the form's handlers to the application's
 * events and opens the template in strFile. It then decides visibility, records the main window
 * handle in hOfficeWnd and starts timer2 last. Both workers run under a wait cursor on the form.
 * Any exception along the way goes to WorkerFailed, which shows it and closes the form.
 */
using System;
using System.Windows.Forms;

using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeWorker {
	partial class OfficeWorker {

		public void ExcelWorker() {

			try {
				// Leaving this using block restores the form's cursor even when a step throws, so
				// the cursor is back to normal before WorkerFailed shows its message.
				using(new SysKobo.Stdlib.CCursor(this)) {

					fileSystemWatcher();

					myExcel = new Excel.Application();

					// The handlers are attached before the template is opened, so the open and
					// activate events raised while opening it already reach the form.
					myExcel.SheetChange += new Excel.AppEvents_SheetChangeEventHandler(Excel_SheetChange);
					myExcel.WorkbookBeforePrint += new Excel.AppEvents_WorkbookBeforePrintEventHandler(Excel_WorkbookBeforePrint);
					myExcel.WorkbookBeforeSave += new Excel.AppEvents_WorkbookBeforeSaveEventHandler(Excel_WorkbookBeforeSave);
					myExcel.WorkbookOpen += new Excel.AppEvents_WorkbookOpenEventHandler(Excel_WorkbookOpen);
					myExcel.WorkbookActivate += new Excel.AppEvents_WorkbookActivateEventHandler(Excel_WorkbookActivate);
					myExcel.WorkbookDeactivate += new Excel.AppEvents_WorkbookDeactivateEventHandler(Excel_WorkbookDeactivate);
					myExcel.WindowActivate += new Excel.AppEvents_WindowActivateEventHandler(Excel_WindowActivate);
					myExcel.WindowDeactivate += new Excel.AppEvents_WindowDeactivateEventHandler(Excel_WindowDeactivate);
					myExcel.AfterCalculate += new Excel.AppEvents_AfterCalculateEventHandler(Excel_AfterCalculate);
					myExcel.WorkbookAfterSave += new Excel.AppEvents_WorkbookAfterSaveEventHandler(Excel_WorkbookAfterSave);
					myExcel.WorkbookBeforeClose += new Excel.AppEvents_WorkbookBeforeCloseEventHandler(Excel_WorkbookBeforeClose);

					//テンプレートファイルを開く (引数なしのときは開かない)
					if(strFile != string.Empty) myExcelWB = myExcel.Workbooks.Open(strFile);

					if(FindParam(HideRibbon)) myExcel.ExecuteExcel4Macro("SHOW.TOOLBAR(\"Ribbon\",False)");

					// Visibility is decided after the template has been opened, from the number of
					// open books, which is zero when strFile is empty.
					myExcel.Visible = OfficeVisible(myExcel.Workbooks.Count);

					//ハンドル取得
					hOfficeWnd = (IntPtr)myExcel.Hwnd;

					// timer2 starts last, so it only runs once the application, template and
					// hOfficeWnd are all set; if an earlier step throws, it is never started.
					timer2.Start();
				}
			} catch (Exception ex) {
				WorkerFailed(ex);
			}
		}

		public void WordWorker() {

			try {
				using(new SysKobo.Stdlib.CCursor(this)) {

					fileSystemWatcher();

					myWord = new Word.Application();

					myWord.DocumentBeforeClose += new Word.ApplicationEvents4_DocumentBeforeCloseEventHandler(Word_ApplicationEvents_DocumentBeforeClose);
					myWord.DocumentBeforePrint += new Word.ApplicationEvents4_DocumentBeforePrintEventHandler(Word_ApplicationEvents_DocumentBeforePrint);
					myWord.DocumentBeforeSave += new Word.ApplicationEvents4_DocumentBeforeSaveEventHandler(Word_ApplicationEvents_DocumentBeforeSave);
					myWord.DocumentOpen += new Word.ApplicationEvents4_DocumentOpenEventHandler(Word_ApplicationEvents_DocumentOpen);
					myWord.DocumentChange += new Word.ApplicationEvents4_DocumentChangeEventHandler(Word_ApplicationEvents3_Event_DocumentChange);

					//テンプレートファイルを開く
					myWordDoc = myWord.Documents.Open(strFile);

					myWord.Visible = OfficeVisible(myWord.Documents.Count);

					//ハンドル取得
					hOfficeWnd = (IntPtr)myWord.ActiveWindow.Hwnd;

					timer2.Start();
				}
			} catch (Exception ex) {
				WorkerFailed(ex);
			}
		}

		// InfoPathWorker と同じメッセージを出して閉じる
		private void WorkerFailed(Exception ex) {
			MessageBox.Show(   (strInfoPathAppPath + "\r\n" + strData + "\r\n" + strFile + "\r\n" + ex.ToString())
			               ,  SysKobo.Stdlib.Tool.ProductName );

			this.Close();
		}
	}
}
