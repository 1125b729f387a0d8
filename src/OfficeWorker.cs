/*
 * Opens an Office file named on the command line and watches the Office application until it
 * finishes, then closes itself. Load reads the arguments: args[1] sets Tool.ProductName, args[2]
 * is the file, and its extension picks Excel, Word, PowerPoint, InfoPath or none; args[3] is
 * either a semicolon list or InfoPath data. With fewer than three arguments it goes straight to
 * Excel. timer1 starts the chosen worker once, and timer2 then polls each second for bExit or a
 * lost process or window. The Excel and Word event handlers and WndProc only set flags and fields,
 * and timer2 acts on them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;

using SysKobo.Forms;
using SysKobo.Stdlib;
using CBase = SysKobo.Win32Api;


namespace OfficeWorker {
	partial class OfficeWorker : formBase {

#region Excel
		Microsoft.Office.Interop.Excel._Workbook myExcelWB = null;
		/// <summary>
		/// ExcelWorkerClose quits and releases this object and then sets it to null, so the Excel
		/// branches in IsExcelClose and ExcelWorkerClose run only while it is non-null.
		/// </summary>
		Microsoft.Office.Interop.Excel.Application myExcel = null;
		
#endregion

#region Word
		Microsoft.Office.Interop.Word._Document myWordDoc = null;
		/// <summary>
		/// WordWorkerClose closes myWordDoc before it quits this application; when there is no
		/// document it only quits.
		/// </summary>
		Microsoft.Office.Interop.Word.Application myWord = null;
#endregion

		/// <summary>
		/// timer2 and IsExcelClose test this handle with CBase.IsWindow, and each close method
		/// resets it to IntPtr.Zero.
		/// </summary>
		IntPtr hOfficeWnd;                                        //ワークシート(メイン)ウィンドウ
		public const string HideRibbon = "HideRibbon";

		/// <summary>
		/// When false, OfficeVisible depends only on whether a file was given. When true, the Excel
		/// handlers set Visible and DisplayAlerts from OfficeVisible and hide Excel when the last
		/// workbook deactivates.
		/// </summary>
		private bool bBackground = false;
		/// <summary>
		/// Filled by Excel_WorkbookOpen, and by Excel_WorkbookActivate when only one workbook is
		/// open; OfficeVisible reads it in background mode.
		/// </summary>
		string strBookName = string.Empty;
		/// <summary>
		/// Matched as a substring of workbook names; in background mode such books are marked Saved
		/// and stay hidden while fewer than two workbooks are open.
		/// </summary>
		const string strMegaOak = "OutOfMemoryData";

#region NameObjects

		/// <summary>
		/// Path from args[2] after Tool.PathReplace. When empty, no watcher is created and
		/// OfficeVisible returns false in foreground mode.
		/// </summary>
		string strFile = string.Empty;
		/// <summary>
		/// Taken from args[3] only for InfoPath, and passed as the data argument to
		/// NewFromSolutionWithData.
		/// </summary>
		string strData = string.Empty;
		string strApp = string.Empty;
		/// <summary>
		/// It is filled from the app setting first and then from the INI file under the form's
		/// Name, with the setting as the default, so an INI value wins; it only appears in the
		/// InfoPath error message.
		/// </summary>
		string strInfoPathAppPath = string.Empty;
#endregion

#region Infopath

		Microsoft.Office.Interop.InfoPath.XDocument myXDoc = null;
		Microsoft.Office.Interop.InfoPath.Application myInfoPath = null;
#endregion

		/// <summary>
		/// IsExtension chooses the value. non falls to the default branches, which hand the file to
		/// the shell.
		/// </summary>
		private enum enApp {
			non,excel,word,infopath,pp};

		/// <summary>
		/// Holds the Process objects started for PowerPoint. Close releases this program's handle
		/// on each one; it does not end the Office process.
		/// </summary>
		List<object> lProcess;
		private enApp enTargetApp;

		/// <summary>
		/// args[3] split on ';' for Excel, Word and PowerPoint; it stays null when there is no
		/// fourth argument.
		/// </summary>
		string[] strParam;
		/// <summary>
		/// Exact, case-sensitive match against each entry, logged to the list box; returns false
		/// when no list was given.
		/// </summary>
		bool FindParam(string str) {
			listBox1.Items.Add("FindParam:"+str);
			if(strParam == null) return false;
			foreach(string s in strParam) {
				if(s == str) return true;
			}
			return false;
		}

		public OfficeWorker() {
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			// Stops here in the designer so runtime setup is skipped.
			if (DesignMode) {
				return ;
			}

			lProcess = new List<object>();
		}

		/// <summary>
		/// メッセージボックスに新しいウィンドウ メッセージを処理するオーバーライド WndProc。 
		/// </summary>
		/// <param name="m">処理する、Windows の Message。</param>
		protected override void WndProc (ref Message m)
		{
			//ユーザの定義したMsgを取得する
			switch ((KoboProcessMessage)m.Msg)
			{
				// Only sets bExit. The shutdown happens on the next timer2 tick, so the message
				// has no effect until timer2 has been started.
				case KoboProcessMessage.WM_OW_MESSAGE_QUIT:
					listBox1.Items.Add("WM_OW_MESSAGE_QUIT:");
					bExit = true;
					break;
				default:
					break;
			};

			//残りのメッセージをディフォルトのウィンドウ プロージャで処理する
			base.WndProc(ref m);
		}

		private void OfficeWorker_Load(object sender, System.EventArgs e) {

			// The app setting is read first and then passed as the default to the INI lookup.
			strInfoPathAppPath = Tool.GetAppSettings("INFOPATH", "", false);

			SysKobo.Stdlib.IniFileHandler iniFile = new SysKobo.Stdlib.IniFileHandler();
			strInfoPathAppPath = iniFile.GetIniString (this.Name, "INFOPATH", strInfoPathAppPath);

			// Both timers stay stopped until the path is chosen; only the full-argument path below
			// starts timer1.
			timer1.Stop();
			timer2.Stop();

			string[] args = Environment.GetCommandLineArgs();
			foreach(string s in args) listBox1.Items.Add(s);

			// Running the program with no arguments gives args.Length 1, so it takes this branch:
			// ExcelWorker runs directly, the form shows in the taskbar, and neither timer is
			// started.
			if(args.Length < 3) {
				enTargetApp = enApp.excel;
				ExcelWorker();
				this.ShowInTaskbar = true;
				OfficeWorker_show(100);

				return;
			}
			
			//メインアプリケーションの指定

			Tool.ProductName = args[1];

			//テンプレートファイル指定

			strFile = args[2];
			// An empty name skips the existence check; IsExtension("") gives non, and timer1_Tick
			// then fails File.Exists, shows its message and closes.
			if(strFile != string.Empty) {
				strFile = Tool.PathReplace(strFile);
				// A missing file leaves the form visible with its log and never starts timer1, so
				// nothing is launched.
				if(!File.Exists(strFile)) {
					listBox1.Items.Add("FileNot : " + strFile);
					this.ShowInTaskbar = true;
					OfficeWorker_show(100);

					return;
				}
			}

			//拡張子でアプリケーション判断
			enTargetApp = IsExtension(strFile);

			// The Office types make the form fully transparent through opacity 0.0 and keep
			// args[3] as a parameter list. InfoPath keeps args[3] whole as data, and non keeps
			// nothing.
			switch (enTargetApp) {
				case enApp.excel:
				case enApp.word:
				case enApp.pp:
					if(args.Length > 3) strParam = args[3].Split(';');
					OfficeWorker_show();
					break;
				case enApp.infopath:
					if(args.Length > 3) strData = args[3];
					break;
			}


			// The worker is started from the timer, after Load has returned, rather than inside
			// Load.
			timer1.Start();
			//ハンドル取得
			listBox1.Items.Add("Handle:" + Handle.ToString());
		}

		/// <summary>
		/// Opacity 0.0 hides the form while it keeps its message loop for the timers and WndProc.
		/// </summary>
		private void OfficeWorker_show(double nOpacity = 0.0) {
			this.Opacity = nOpacity;
		}

		/// <summary>
		/// Compares the lower-cased extension, so "Report.XLSM" gives ".xlsm" and then excel, while
		/// "a.csv" or a name with no extension gives non.
		/// </summary>
		private enApp IsExtension(string fileName) {

			var ret = enApp.non;
			string ext = Path.GetExtension(fileName);

			switch (ext.ToLower()) {
				case ".xlsx": //"Excelファイルブック"
				case ".xlsm": //"Excelファイル 「マクロ有効」ブック"
				case ".xls":  //"Excel Microsoft Excel ワークシート"
					ret = enApp.excel;
					break;
				case ".docx": //Wordファイルブック
				case ".docm": //Wordファイル Macro有功
				case ".doc":
					ret = enApp.word;
					break;
				case ".pptx":
				case ".pptm":
				case ".ppt":
					ret = enApp.pp;
					break;
				case ".xsn":  //InfoPath ファイルテンプレートブック
					ret = enApp.infopath;
					break;
			}

			return ret ;
		}

		private Exception NewFromFormTemplate(Stream stream) {

			Exception eError = null;

			try {
			}
			catch(Exception ex) {
				eError = ex;
			}

			try {
			}
			catch(Exception ex) {
				eError = ex;
			}

			return eError;
		}

		/// <summary>
		/// The cast means it may only be attached to a Process.Exited event; it sets bExit, which
		/// the next timer2 tick acts on.
		/// </summary>
		private void p_Exited(object sender, EventArgs e) {
			listBox1.Items.Add("p_Exited:");
			Process ps = (Process)sender;

			System.Console.WriteLine(ps.Id.ToString() + " 終了しました。");
			System.Console.WriteLine(e.ToString());

			bExit = true;
			
			return;
		}

#region FileSystemWatcher
		FileSystemWatcher fileSystemWatcher1;

		/// <summary>
		/// For C:\t\a.xsn it watches C:\t and its subdirectories with filter "*.xsn". A second call
		/// returns early because the watcher already exists, and FormClosing disposes it.
		/// </summary>
		private void fileSystemWatcher () {

			if(strFile == string.Empty) return;

			if(fileSystemWatcher1 != null) return;

			fileSystemWatcher1 = new FileSystemWatcher();

			FileInfo info = new FileInfo(strFile);

			fileSystemWatcher1.Path = info.DirectoryName;
			fileSystemWatcher1.IncludeSubdirectories = true;
			fileSystemWatcher1.NotifyFilter = NotifyFilters.FileName
				| NotifyFilters.DirectoryName
				| NotifyFilters.LastWrite;

			fileSystemWatcher1.Filter = "*" + info.Extension;

			fileSystemWatcher1.Changed +=
				new FileSystemEventHandler(filewatcher_Changed);
			fileSystemWatcher1.Created +=
				new FileSystemEventHandler(filewatcher_Changed);
			fileSystemWatcher1.Deleted +=
				new FileSystemEventHandler(filewatcher_Changed);
			fileSystemWatcher1.Renamed +=
				new RenamedEventHandler(filewatcher_Renamed);

			fileSystemWatcher1.EnableRaisingEvents = true; //監視を開始する。
		}

		/// <summary>
		/// In foreground mode the result is true exactly when a file was given. In background mode
		/// it is false until a book name is known, and for a strMegaOak name a count of 1 gives
		/// false while 2 gives true. Word passes 0, so such a name keeps Word hidden.
		/// </summary>
		private bool OfficeVisible(int nwkcount) {

			if(bBackground == false) {
				if(strFile == string.Empty) return false;
				return true;
			}

			if(strBookName == string.Empty) return false;
			if(0 <= strBookName.IndexOf(strMegaOak)) {
				if(nwkcount < 2) return false;
			}
			return true;
		}

		// ファイルの状態をチェックする
		private void filewatcher_Changed(object source, FileSystemEventArgs e) {

			// Only writes to the console; Renamed events go to filewatcher_Renamed instead.
			switch (e.ChangeType) {
				case WatcherChangeTypes.Changed:
					Console.WriteLine("ファイル 「" + e.FullPath + "」が変更されました。"
					);
					break;
				case WatcherChangeTypes.Created:
					Console.WriteLine("ファイル 「" + e.FullPath + "」が作成されました。"
					);
					break;
				case WatcherChangeTypes.Deleted:
					Console.WriteLine("ファイル 「" + e.FullPath + "」が削除されました。"
					);
					break;
				default:
					break;
			}
		}

		private void filewatcher_Renamed(object source, RenamedEventArgs e) {

			return;
		}

		private void Excel_SheetChange(object Sh, Microsoft.Office.Interop.Excel.Range  Target)
		{
			Console.WriteLine("Excel_SheetChange {0}, {1}", Sh, Target);
			errinfo.WarningLog(this, string.Format("Excel_SheetChange {0}, {1}, {2}", hOfficeWnd, Sh.ToString(), Target.Name), System.Reflection.MethodBase.GetCurrentMethod().Name);

		}
		
		private void Excel_WorkbookBeforePrint(Microsoft.Office.Interop.Excel.Workbook Wb,ref bool Cancel)
		{
			Console.WriteLine("Event_Excel_WorkbookBeforePrint {0}, {1}", Wb.Name, Cancel);
			errinfo.WarningLog(this, string.Format("Event_Excel_WorkbookBeforePrint {0}, {1}, {2}", hOfficeWnd, Wb.Name, Cancel), System.Reflection.MethodBase.GetCurrentMethod().Name);
		}

		private void Excel_WorkbookBeforeSave(Microsoft.Office.Interop.Excel.Workbook Wb, bool SaveAsUI, ref bool Cancel)
		{
			Console.WriteLine("Event_Excel_WorkbookBeforeSave {0}, {1}, {2}", Wb.Name, SaveAsUI, Cancel);
			errinfo.WarningLog(this, string.Format("Event_Excel_WorkbookBeforeSave {0}, {1}, {2}, {3}", hOfficeWnd, Wb.Name, SaveAsUI, Cancel), System.Reflection.MethodBase.GetCurrentMethod().Name);

			var xls = Wb.Application;
			{
				// OnKey with the procedure omitted returns Ctrl+X and Ctrl+Q to Excel's normal
				// behaviour before each save.
				xls.OnKey("^x", System.Reflection.Missing.Value);
				xls.OnKey("^q", System.Reflection.Missing.Value);
			}
		}
		
		private void Excel_WorkbookOpen (Microsoft.Office.Interop.Excel.Workbook Wb)
		{
			Console.WriteLine("Event_Excel_WorkbookOpen {0}", Wb.Name);
			errinfo.WarningLog(this, string.Format("Event_Excel_WorkbookOpen {0}, {1}, {2}", hOfficeWnd, Wb.Application.Hwnd, Wb.Name), System.Reflection.MethodBase.GetCurrentMethod().Name);

			var xls = Wb.Application;

			strBookName = Wb.Name;

			// DisplayAlerts follows Visible, so a hidden Excel raises no dialogs.
			if(bBackground == true) {
				xls.Visible = OfficeVisible(xls.Workbooks.Count);
				xls.DisplayAlerts = xls.Visible;
			}

			return;
		}

		bool bWbDeactivate = false;
		bool bWbClose = false;
		bool bExit = false;
		bool bSave = false;

		private void Excel_WorkbookActivate(Microsoft.Office.Interop.Excel.Workbook Wb) {
			Console.WriteLine("Event_Excel_WorkbookActivate {0}", Wb.Name);
			errinfo.WarningLog(this, string.Format("Event_Excel_WorkbookActivate {0}, {1}, {2}", hOfficeWnd, Wb.Application.Hwnd, Wb.Name), System.Reflection.MethodBase.GetCurrentMethod().Name);

			var xls = Wb.Application;

			// Activating any workbook clears both flags, so a workbook that is reactivated cancels
			// a pending exit.
			bWbDeactivate = false;
			bWbClose = false;

			if(xls.Workbooks.Count == 1) strBookName = Wb.Name;

			if(bBackground == true) {
				xls.Visible = OfficeVisible(xls.Workbooks.Count);
				xls.DisplayAlerts = xls.Visible;
				// Marking the book Saved lets it close without a save prompt.
				if(0 <= Wb.Name.IndexOf(strMegaOak)) Wb.Saved = true;
			}

			return;
		}

		private void Excel_WorkbookDeactivate (Microsoft.Office.Interop.Excel.Workbook Wb)
		{
			Console.WriteLine("Event_Excel_WorkbookDeactivate {0}", Wb.Name);
			errinfo.WarningLog(this, string.Format("Event_Excel_WorkbookDeactivate {0}, {1}, {2}", hOfficeWnd, Wb.Application.Hwnd, Wb.Name), System.Reflection.MethodBase.GetCurrentMethod().Name);

			var xls = Wb.Application;

			// In foreground mode with one workbook left, this only records the deactivation;
			// IsExcelClose needs this flag together with bWbClose.
			if(xls.Workbooks.Count == 1) {
				if(bBackground == false) {
					bWbDeactivate = true;

					return;
				}
				xls.Visible = false;
			}
			return;
		}

		private void Excel_WindowActivate(Microsoft.Office.Interop.Excel.Workbook Wb, Microsoft.Office.Interop.Excel.Window Wn)
		{
			Console.WriteLine("Event_Excel_WindowActivate {0}  {1}", Wb.Name, Wn.Caption);
			errinfo.WarningLog(this, string.Format("Event_Excel_WindowActivate {0}, {1}, {2}", hOfficeWnd, Wb.Name, Wn.Caption), System.Reflection.MethodBase.GetCurrentMethod().Name);
		}

		private void Excel_WindowDeactivate(Microsoft.Office.Interop.Excel.Workbook Wb, Microsoft.Office.Interop.Excel.Window Wn)
		{
			Console.WriteLine("Event_Excel_WindowDeactivate {0}  {1}", Wb.Name, Wn.Caption);
			errinfo.WarningLog(this, string.Format("Event_Excel_WindowDeactivate {0}, {1}, {2}", hOfficeWnd, Wb.Name, Wn.Caption), System.Reflection.MethodBase.GetCurrentMethod().Name);
		}

		private void Excel_AfterCalculate()
		{
			Console.WriteLine("Event_Excel_AfterCalculate ");
			errinfo.WarningLog(this, string.Format("Event_Excel_AfterCalculate "), System.Reflection.MethodBase.GetCurrentMethod().Name);
		}

		private void Excel_WorkbookAfterSave(Microsoft.Office.Interop.Excel.Workbook Wb, bool Success)
		{
			Console.WriteLine("Event_Excel_WorkbookBeforeSave {0}, {1}", Wb.Name, Success);
			errinfo.WarningLog(this, string.Format("Event_Excel_WorkbookBeforeSave {0}, {1}, {2}", hOfficeWnd, Wb.Name, Success), System.Reflection.MethodBase.GetCurrentMethod().Name);

			// Records that a save finished; the Success value is only logged.
			bSave = true;

			return ;
		}
		
		private void Excel_WorkbookBeforeClose(Microsoft.Office.Interop.Excel.Workbook Wb, ref bool Cancel)
		{
			Console.WriteLine("Event_Excel_WorkbookBeforeClose {0}, {1}", Wb.Name, Cancel);
			errinfo.WarningLog(this, string.Format("Event_Excel_WorkbookBeforeClose {0}, {1}, {2}, {3}", hOfficeWnd, Wb.Application.Hwnd, Wb.Name, Cancel), System.Reflection.MethodBase.GetCurrentMethod().Name);

			var xls = Wb.Application;
			// When the last workbook closes in foreground mode this sets bWbClose and returns.
			// Cancel is never changed, so Excel always goes on closing.
			switch (xls.Workbooks.Count) {
				case 1:
					if(bBackground == false) {
						bWbClose = true;
						return;
					}
					break;
			}

			if(bBackground == true) {
				// In background mode a strMegaOak book is marked Saved so its close skips the
				// prompt.
				if(0 <= Wb.Name.IndexOf(strMegaOak)) Wb.Saved = true;
			}
			return;
		}

#endregion

		private void Word_ApplicationEvents_DocumentBeforeClose(Microsoft.Office.Interop.Word.Document Doc,
			ref bool Cancel)
		{
			Console.WriteLine("Word_ApplicationEvents_DocumentBeforeClose {0} {1}", Doc, Cancel);
			return;
		}

		private void Word_ApplicationEvents_DocumentBeforePrint(
			Microsoft.Office.Interop.Word.Document Doc,
			ref bool Cancel) {
			Console.WriteLine("Word_ApplicationEvents_DocumentBeforePrint {0},{1}", Doc, Cancel);
		}

		private void Word_ApplicationEvents_DocumentBeforeSave(
			Microsoft.Office.Interop.Word.Document Doc, 
			ref bool SaveAsUI, ref bool Cancel) {
			Console.WriteLine("Word_ApplicationEvents_DocumentBeforeSave {0},{1},{2}", Doc, SaveAsUI, Cancel);

			// Sets bSave before Word saves; the other Word handlers only log.
			bSave = true;
		}

		private void Word_ApplicationEvents_DocumentOpen(Microsoft.Office.Interop.Word.Document Doc) {
			Console.WriteLine("Word_ApplicationEvents_DocumentOpen {0}", Doc);

			var word = Doc.Application;

			// Passes 0 as the workbook count, since Word has none to give.
			word.Visible = OfficeVisible(0);

			return;
		}

		private void Word_ApplicationEvents3_Event_DocumentChange() {
			Console.WriteLine("Word_ApplicationEvents3_Event_DocumentChange");
		}

		public void InfoPathWorker() {

			try {
				using(new SysKobo.Stdlib.CCursor(this)) {

					fileSystemWatcher();

					// Creates the COM object registered under this CLSID and casts it to the
					// InfoPath Application interface.
					myInfoPath = (Microsoft.Office.Interop.InfoPath.Application)Activator.CreateInstance(
					Marshal.GetTypeFromCLSID( new Guid("8075735F-5146-11D5-A672-00B0D022E945") ) );

					// The interop call takes object arguments, so the strings are boxed here.
					object objTemplate = strFile;
					object objData = strData;

					//テンプレートファイルからXml文書を作成する
					myXDoc = ((Microsoft.Office.Interop.InfoPath.XDocuments2)myInfoPath.XDocuments).NewFromSolutionWithData(objData, objTemplate, 1);

					// The form closes as soon as the document is created, whether or not it
					// succeeded; a failure shows the paths and exception first.
					this.Close();
				}
			} catch (Exception ex) {
				MessageBox.Show(   (strInfoPathAppPath + "\r\n" + strData + "\r\n" + strFile + "\r\n" + ex.ToString())
				               ,  SysKobo.Stdlib.Tool.ProductName );

				this.Close();
			}

		}

		public void InfoPathWorkerClose() {
			// It does not call anything on myInfoPath. The first collection frees the runtime
			// wrappers, finalizers run, and the second collection gathers what the finalizers
			// released.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		private void timer1_Tick(object sender,System.EventArgs e) {
			// Stopped first, so this tick runs only once even when a worker takes longer than the
			// interval.
			timer1.Stop();

			// The file is checked again, since it can be removed between Load and this tick.
			if(File.Exists(strFile) == false) {
				MessageBox.Show(   strFile + "\r\n" + "テンプレートファイルがありません。",  SysKobo.Stdlib.Tool.ProductName );
				this.Close();
				return ;
			}

			switch (enTargetApp) {
				case enApp.word:
					WordWorker();
					break;
				case enApp.excel:
					ExcelWorker();
					break;
				case enApp.pp:
					using(var proc = Process.Start (strFile)) {
						// Start returns null when a running instance takes the file, and then there
						// is no process to watch.
						if(proc == null) {
							this.Close();
							break;
						}
						// WaitForInputIdle throws if the process has no message loop.
						proc.WaitForInputIdle();

						// Only a process still running is kept, and timer2 then polls for it.
						if(proc.HasExited == false) {
							lProcess.Add(proc);
							timer2.Start();
						}
					}
					break;
				case enApp.infopath:
					InfoPathWorker();
					timer2.Start();

					break;
				// Covers non. When the opened program has already exited by input idle,
				// Environment.Exit(100) ends the process at once, skipping FormClosing; otherwise
				// the form closes and leaves that program running.
				default:
					using(var proc = Process.Start (strFile)) {
						if(proc == null) {
							this.Close();
							break;
						}
						proc.WaitForInputIdle();

						if(proc.HasExited) {
							MessageBox.Show(this, "サポートしていません。", "Error",
								MessageBoxButtons.OK, MessageBoxIcon.Error);

							Environment.Exit(100);
						}
					}
					this.Close();
					break;
			}
		}

		/// <summary>
		/// Releases the worker for the chosen application first, then stops and disposes the
		/// watcher.
		/// </summary>
		private void OfficeWorker_FormClosing(object sender, FormClosingEventArgs e) {

			switch (enTargetApp) {
				case enApp.word:
					WordWorkerClose();
					break;
				case enApp.excel:
					ExcelWorkerClose();
					break;
				case enApp.pp:
					foreach(Process ps in lProcess) ps.Close();
					break;
				case enApp.infopath:
					InfoPathWorkerClose();
					break;
				default:
					foreach(Process ps in lProcess) ps.Close();
					break;
			}

			if (fileSystemWatcher1 != null) {
				fileSystemWatcher1.EnableRaisingEvents = false; //監視を終了する。
				fileSystemWatcher1.Dispose ();
				fileSystemWatcher1 = null;

				System.Console.WriteLine("監視を終了しました。");
			}
		}

		private void timer2_Tick(object sender, EventArgs e) {

			// Looks up processes by the ProductName setting, defaulting to args[1]; no match means
			// the Office program has gone.
			var strProcName = Tool.GetAppSettings("ProductName", Tool.ProductName, false);
			var proclists = Process.GetProcessesByName(strProcName);
			if(proclists.Length < 1) bExit = true;

			// Once a close method has reset the handle to IntPtr.Zero, this check sets bExit on
			// the next tick.
			if(CBase.IsWindow(hOfficeWnd) == false) bExit = true;

			try
			{
				if (bExit == true) {
					listBox1.Items.Add("bExit:" + bExit.ToString());
					timer2.Stop();

					// The close steps here repeat the ones in FormClosing. ExcelWorkerClose and
					// WordWorkerClose null their fields, so running them a second time does nothing to
					// Excel or Word.
					switch (enTargetApp) {
						case enApp.word:
							WordWorkerClose();
							break;
						case enApp.excel:
							ExcelWorkerClose();
							break;
						case enApp.pp:
							foreach(Process ps in lProcess) ps.Close();
							break;
						case enApp.infopath:
							InfoPathWorkerClose();
							break;
						default:
							foreach(Process ps in lProcess) ps.Close();
							break;
					}

					this.Close();
					return;

				} else {
					// On a normal tick Excel checks its flags; PowerPoint releases its process
					// handles.
					switch (enTargetApp) {
						case enApp.excel:
							IsExcelClose();
							break;
						case enApp.pp:
							foreach(Process ps in lProcess) {
								ps.Close();
							}
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("WordWorkerClose {0}", hOfficeWnd);
				errinfo.WarningLog(this, string.Format("timer2_Tick {0}, {1} ", hOfficeWnd, ex.ToString()), System.Reflection.MethodBase.GetCurrentMethod().Name);

				// Any failure during a tick closes the form, and FormClosing then runs its own
				// release steps.
				this.Close();
			}
		}

#region Word
		/// <summary>
		/// Document Close and Quit get Missing.Value for their optional arguments, so Word's
		/// defaults apply. If a call throws, it is only logged, and the fields keep their values.
		/// </summary>
		public void WordWorkerClose() {
			try {
				if(myWordDoc != null) {
					myWordDoc.Close(Missing.Value, Missing.Value, Missing.Value);
					myWord.Quit(Missing.Value, Missing.Value, Missing.Value);
				} else {
					if(myWord != null) {
						myWord.Quit(Missing.Value, Missing.Value, Missing.Value);
					}
				}

				// Clearing the fields makes a second call, as timer2 and FormClosing both make,
				// leave the closed Word alone.
				myWordDoc = null;
				myWord = null;
				hOfficeWnd = IntPtr.Zero;

				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();

			} catch (Exception ex) {
				Console.WriteLine("WordWorkerClose {0}", hOfficeWnd);
				errinfo.WarningLog(this, string.Format("WordWorkerClose {0}, {1} ", hOfficeWnd, ex.ToString()), System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}
#endregion

#region Excel
		/// <summary>
		/// When the window is gone it closes the form at once. When both flags are set it only sets
		/// bExit, so closing the last workbook leads to shutdown on the following tick, about one
		/// second later.
		/// </summary>
		public void IsExcelClose() {

			try {
				if(myExcel != null) {

					if(CBase.IsWindow(hOfficeWnd) == false) {
						Console.WriteLine("IsExcelClose {0}", hOfficeWnd);
						errinfo.WarningLog(this, string.Format("IsExcelClose {0}", hOfficeWnd), System.Reflection.MethodBase.GetCurrentMethod().Name);

						this.Close();
					}

					if(bWbDeactivate == true && bWbClose == true) {
						bExit = true;
					}
				}
			} catch (Exception ex) {
				Console.WriteLine("IsExcelClose {0}", hOfficeWnd);
				errinfo.WarningLog(this, string.Format("IsExcelClose {0}, {1} ", hOfficeWnd, ex.ToString()), System.Reflection.MethodBase.GetCurrentMethod().Name);

				this.Close();
			}
		}

		/// <summary>
		/// Quit comes before ReleaseComObject, and the double collection runs even when myExcel is
		/// already null.
		/// </summary>
		public void ExcelWorkerClose() {
			try {

				if(myExcel != null) {
					myExcel.Quit();
					Marshal.ReleaseComObject(myExcel);
					myExcel = null;
					hOfficeWnd = IntPtr.Zero;
				}

				GC.Collect();
				GC.WaitForPendingFinalizers();
				GC.Collect();

			} catch (Exception ex) {
				Console.WriteLine("ExcelWorkerClose {0}", hOfficeWnd);
				errinfo.WarningLog(this, string.Format("ExcelWorkerClose {0}, {1} ", hOfficeWnd, ex.ToString()), System.Reflection.MethodBase.GetCurrentMethod().Name);
			}
		}
#endregion Excel

		/// <summary>
		/// 使用されているすべてのリソースをクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The designer components own both timers, so this disposes them.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OfficeWorker));
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.timer2 = new System.Windows.Forms.Timer(this.components);
			this.listBox1 = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// timer2
			// 
			this.timer2.Interval = 1000;
			this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
			// 
			// listBox1
			// 
			this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listBox1.FormattingEnabled = true;
			this.listBox1.ItemHeight = 12;
			this.listBox1.Location = new System.Drawing.Point(0, 0);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new System.Drawing.Size(268, 187);
			this.listBox1.TabIndex = 0;
			// 
			// OfficeWorker
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(268, 187);
			this.Controls.Add(this.listBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OfficeWorker";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = "OfficeWorker";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OfficeWorker_FormClosing);
			this.Load += new System.EventHandler(this.OfficeWorker_Load);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// A one-shot launcher; Load starts it and the first tick stops it.
		/// </summary>
		private System.Windows.Forms.Timer timer1;
		/// <summary>
		/// Polls every 1000 ms for bExit, a missing process or a dead window.
		/// </summary>
		private System.Windows.Forms.Timer timer2;
		/// <summary>
		/// Shows each log line, including the command-line arguments.
		/// </summary>
		private System.Windows.Forms.ListBox listBox1;

		private System.ComponentModel.IContainer components;
	}
}
