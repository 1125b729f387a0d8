// Stand-in for Microsoft Excel (Microsoft.Office.Interop.Excel): a window of its own and only the
// members that OfficeWorker calls, under Excel's names. It is not Excel: it reads no book.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel {
	public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
	public delegate void AppEvents_WorkbookBeforePrintEventHandler(Workbook Wb, ref bool Cancel);
	public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
	public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
	public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
	public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);
	public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);
	public delegate void AppEvents_WindowDeactivateEventHandler(Workbook Wb, Window Wn);
	public delegate void AppEvents_AfterCalculateEventHandler();
	public delegate void AppEvents_WorkbookAfterSaveEventHandler(Workbook Wb, bool Success);
	public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

	public class Application {
		readonly System.Windows.Forms.Form window = new System.Windows.Forms.Form();

		public Application() {
			Workbooks = new Workbooks(this);
			window.Text = "Microsoft Excel";
			// ユーザーがウィンドウを閉じると、ブックを閉じてからウィンドウが消える
			window.FormClosing += (s, e) => Workbooks.Close();
		}

		public event AppEvents_SheetChangeEventHandler SheetChange;
		public event AppEvents_WorkbookBeforePrintEventHandler WorkbookBeforePrint;
		public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
		public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
		public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
		public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
		public event AppEvents_WindowActivateEventHandler WindowActivate;
		public event AppEvents_WindowDeactivateEventHandler WindowDeactivate;
		public event AppEvents_AfterCalculateEventHandler AfterCalculate;
		public event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;
		public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;

		public Workbooks Workbooks { get; private set; }
		public bool DisplayAlerts { get; set; } = true;
		public int Hwnd { get { return (int)window.Handle; } }

		public bool Visible {
			get { return window.Visible; }
			set { window.Visible = value; }
		}

		/// <summary>
		/// This stub only logs the key; Excel assigns or resets the key's action.
		/// </summary>
		public void OnKey(string Key, object Procedure) {
			Console.WriteLine("Excel: OnKey " + Key);
		}

		/// <summary>
		/// This stub only writes the macro to the console and returns true; Excel runs the macro
		/// and returns its result.
		/// </summary>
		public object ExecuteExcel4Macro(string String) {
			Console.WriteLine("Excel: ExecuteExcel4Macro " + String);
			return true;
		}

		public void Quit() {
			Workbooks.Close();
			window.Dispose();
		}

		internal void Opened(Workbook Wb) {
			window.Text = "Microsoft Excel - " + Wb.Name;
			if (WorkbookOpen != null) WorkbookOpen(Wb);
			if (WorkbookActivate != null) WorkbookActivate(Wb);
			if (WindowActivate != null) WindowActivate(Wb, new Window { Caption = Wb.Name });
		}

		// 閉じる前のイベントはブックがまだ数えられている間に起こす
		internal void Closed(Workbook Wb) {
			bool Cancel = false;
			// A handler that sets Cancel does not stop the close in this stub; Excel keeps the
			// book open when Cancel is true.
			if (WorkbookBeforeClose != null) WorkbookBeforeClose(Wb, ref Cancel);
			if (WorkbookDeactivate != null) WorkbookDeactivate(Wb);
			Workbooks.books.Remove(Wb);
			window.Text = "Microsoft Excel";
		}
	}

	public class Workbooks {
		readonly Application app;
		internal readonly List<Workbook> books = new List<Workbook>();

		internal Workbooks(Application app) {
			this.app = app;
		}

		public int Count { get { return books.Count; } }

		public Workbook Open(string Filename) {
			// No file is read, so a missing or empty path still gives a book in this stub, where
			// Excel raises a COM error.
			var Wb = new Workbook(app, Path.GetFileName(Filename.Replace('\\', '/')));
			books.Add(Wb);
			app.Opened(Wb);
			return Wb;
		}

		public void Close() {
			foreach (Workbook Wb in books.ToArray()) Wb.Close();
		}
	}

	public class _Workbook {
		internal _Workbook(Application app, string name) {
			Application = app;
			Name = name;
		}

		public Application Application { get; private set; }
		public string Name { get; private set; }
		public bool Saved { get; set; }
		public Sheets Worksheets { get; } = new Sheets();

		public void Close() {
			Application.Closed((Workbook)this);
		}
	}

	public class Workbook : _Workbook {
		internal Workbook(Application app, string name) : base(app, name) {
		}
	}

	public class Window {
		public string Caption { get; internal set; }
	}

	public class Range {
		public object Name { get; set; }
	}

	/// <summary>ブックのシート: このスタンドインでは 1 枚</summary>
	public class Sheets {
		readonly object[] sheets = { new Worksheet() };

		/// <summary>
		/// Only index 1 works in this stub, and a sheet name throws InvalidCastException; Excel
		/// also accepts sheet names.
		/// </summary>
		public object this[object Index] { get { return sheets[(int)Index - 1]; } }
	}

	public class _Worksheet {
		public Shapes Shapes { get; } = new Shapes();
		public PageSetup PageSetup { get; } = new PageSetup();
		public bool ProtectContents { get; private set; }

		public void Protect(object Password, object DrawingObjects, object Contents, object Scenarios,
			object UserInterfaceOnly, object AllowFormattingCells, object AllowFormattingColumns,
			object AllowFormattingRows, object AllowInsertingColumns, object AllowInsertingRows,
			object AllowInsertingHyperlinks, object AllowDeletingColumns, object AllowDeletingRows,
			object AllowSorting, object AllowFiltering, object AllowUsingPivotTables) {
			// Excel と同じく、Contents を省略すると内容が保護される
			ProtectContents = Contents is bool ? (bool)Contents : true;
		}
	}

	public class Worksheet : _Worksheet {
	}

	public class PageSetup {
		public string LeftHeader { get; set; } = string.Empty;
		public string CenterHeader { get; set; } = string.Empty;
		public string RightHeader { get; set; } = string.Empty;
		public string LeftFooter { get; set; } = string.Empty;
		public string CenterFooter { get; set; } = string.Empty;
		public string RightFooter { get; set; } = string.Empty;
	}

	public class GroupShapes : IEnumerable {
		internal readonly List<Shape> items = new List<Shape>();

		public int Count { get { return items.Count; } }

		public IEnumerator GetEnumerator() {
			return items.GetEnumerator();
		}
	}

	/// <summary>シートの最上位のシェイプ</summary>
	public class Shapes : GroupShapes {
		int nextId = 0;

		public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height) {
			var shape = new Shape(MsoShapeType.msoTextBox, "TextBox " + ++nextId);
			items.Add(shape);
			return shape;
		}

		/// <summary>名前の配列で選んだシェイプ</summary>
		public ShapeRange get_Range(object Index) {
			var range = new ShapeRange(this, "Group " + ++nextId);
			// A name that matches no shape adds null in this stub; Excel raises an error for an
			// unknown shape name.
			foreach (object name in (IEnumerable)Index) range.items.Add(items.Find(s => s.Name == (string)name));
			return range;
		}
	}

	public class ShapeRange : GroupShapes {
		readonly Shapes sheetShapes;
		readonly string groupName;

		internal ShapeRange(Shapes sheetShapes, string groupName) {
			this.sheetShapes = sheetShapes;
			this.groupName = groupName;
		}

		public Shape Group() {
			var group = new Shape(MsoShapeType.msoGroup, groupName);
			foreach (Shape s in items) {
				sheetShapes.items.Remove(s);
				group.GroupItems.items.Add(s);
			}
			sheetShapes.items.Add(group);
			return group;
		}
	}

	public class Shape {
		internal Shape(MsoShapeType type, string name) {
			Type = type;
			Name = name;
		}

		public string Name { get; set; }
		public MsoShapeType Type { get; private set; }
		public GroupShapes GroupItems { get; } = new GroupShapes();
		public TextFrame2 TextFrame2 { get; } = new TextFrame2();
	}

	public class TextFrame2 {
		public TextRange2 TextRange { get; } = new TextRange2();

		public MsoTriState HasText {
			get { return TextRange.Text.Length > 0 ? MsoTriState.msoTrue : MsoTriState.msoFalse; }
		}
	}
}
