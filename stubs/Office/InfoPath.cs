// Stand-in for Microsoft InfoPath's interop types: only the types InfoPathWorker names. There is
// no COM here, so nothing creates an InfoPath Application.
namespace Microsoft.Office.Interop.InfoPath {
	public interface Application {
		XDocuments XDocuments { get; }
	}

	public interface XDocuments {
	}

	public interface XDocuments2 : XDocuments {
		XDocument NewFromSolutionWithData(object varData, object bstrSolutionURI, int dwBehavior);
	}

	public interface XDocument {
	}
}
