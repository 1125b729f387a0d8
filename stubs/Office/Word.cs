// Stand-in for Microsoft Word (Microsoft.Office.Interop.Word): a window of its own and only the
// members that OfficeWorker calls, under Word's names. It is not Word: it reads no document.
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Word {
	public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
	public delegate void ApplicationEvents4_DocumentChangeEventHandler();
	public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
	public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
	public delegate void ApplicationEvents4_DocumentBeforePrintEventHandler(Document Doc, ref bool Cancel);

	public class Application {
		readonly System.Windows.Forms.Form window = new System.Windows.Forms.Form();

		public Application() {
			Documents = new Documents(this);
			ActiveWindow = new Window(window);
			window.Text = "Word";
			// ユーザーがウィンドウを閉じると、文書を閉じてからウィンドウが消える
			window.FormClosing += (s, e) => Documents.CloseAll();
		}

		public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
		public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
		public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
		public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
		public event ApplicationEvents4_DocumentBeforePrintEventHandler DocumentBeforePrint;

		public Documents Documents { get; private set; }
		public Window ActiveWindow { get; private set; }

		public bool Visible {
			get { return window.Visible; }
			set { window.Visible = value; }
		}

		bool bQuit = false;

		public void Quit(object SaveChanges, object OriginalFormat, object RouteDocument) {
			// 終了した Word は COM の呼び出しに応えない
			if (bQuit) throw new System.Runtime.InteropServices.COMException("Word has quit.");
			bQuit = true;
			Documents.CloseAll();
			window.Dispose();
		}

		internal void Opened(Document Doc) {
			window.Text = Doc.Name + " - Word";
			if (DocumentOpen != null) DocumentOpen(Doc);
			if (DocumentChange != null) DocumentChange();
		}

		internal void Closed(Document Doc) {
			if (!Documents.docs.Contains(Doc)) return;
			bool Cancel = false;
			// A handler that sets Cancel does not stop the close in this stub; Word keeps the
			// document open when Cancel is true.
			if (DocumentBeforeClose != null) DocumentBeforeClose(Doc, ref Cancel);
			Documents.docs.Remove(Doc);
			window.Text = "Word";
		}
	}

	public class Window {
		readonly System.Windows.Forms.Form form;

		internal Window(System.Windows.Forms.Form form) {
			this.form = form;
		}

		public int Hwnd { get { return (int)form.Handle; } }
	}

	public class Documents {
		readonly Application app;
		internal readonly List<Document> docs = new List<Document>();

		internal Documents(Application app) {
			this.app = app;
		}

		public int Count { get { return docs.Count; } }

		public Document Open(object FileName) {
			// No file is read, so a missing or empty path still opens a document in this stub,
			// where Word raises a COM error.
			var Doc = new Document(app, Path.GetFileName(FileName.ToString().Replace('\\', '/')));
			docs.Add(Doc);
			app.Opened(Doc);
			return Doc;
		}

		internal void CloseAll() {
			foreach (Document Doc in docs.ToArray()) Doc.Close(null, null, null);
		}
	}

	public class _Document {
		internal _Document(Application app, string name) {
			Application = app;
			Name = name;
		}

		public Application Application { get; private set; }
		public string Name { get; private set; }

		public void Close(object SaveChanges, object OriginalFormat, object RouteDocument) {
			Application.Closed((Document)this);
		}

		public override string ToString() {
			return Name;
		}
	}

	public class Document : _Document {
		internal Document(Application app, string name) : base(app, name) {
		}
	}
}
