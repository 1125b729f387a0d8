// Stand-in for Microsoft Office (office.dll, Microsoft.Office.Core): only the members that
// OfficeWorker calls. It is not Office.
namespace Microsoft.Office.Core {
	public enum MsoShapeType {
		msoGroup = 6,
		msoTextBox = 17
	}

	public enum MsoTriState {
		msoTrue = -1,
		msoFalse = 0
	}

	public enum MsoTextOrientation {
		msoTextOrientationHorizontal = 1
	}

	public class TextRange2 {
		public string Text { get; set; } = string.Empty;
	}
}
