/*
 * Runs an XSLT stylesheet over an XML file from the command line. The constructor registers the
 * options, and AdjustCmdLineOptions reads them into the fields: output file, encoding, and
 * stylesheet parameters. It returns false when the source or stylesheet name is missing or a
 * parameter is malformed. After that, Main calls ApplyXsl, which compiles the stylesheet, loads
 * the source, and writes the result to the output file or to standard output.
 */
using System;
using LR.App;
using System.Collections;
using LR.Xml;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace Shell.NET.XmlTransform {
public class App : LR.App.CmdLineApp {

	[STAThread]
	static void Main(string[] args) {
		CmdLineApp app = new App();
		// The value returned by Enter becomes the process exit code.
		Environment.Exit(app.Enter(args));
	}

	//-------------------------
	//-- cmdline options ------
	//-------------------------

	private String m_xslName = "";
	private String m_srcName = "";
	private String m_dstName = "";
	/// <summary>
	/// Each entry is a two-element string array of parameter name and value. ParseXslArg adds the
	/// entries and ApplyXsl reads them.
	/// </summary>
	private ArrayList m_args = new ArrayList();
	private Encoding m_dstEncoding = Encoding.UTF8;

	protected App() {
		//-- o longname   char   hasArg required defval
		AddCmdLineOption("src",      'i',  true, true,  "", "-i src",  "name of the source xml file.");
		AddCmdLineOption("xsl",      'x',  true, true,  "", "-x xsl",  "name of the xsl stylesheet to apply.");
		AddCmdLineOption("dst",      'o',  true, false, "", "-o dst",  "name of the output file [default is stdout].");
		AddCmdLineOption("encoding", 'e',  true, false, "ascii", "-e type", "encoding type of the output.");
		AddCmdLineOptionStar("arg",  'a',  "-a name=value", "add a parameter to pass to the xsl stylesheet.");
	}

	//-- help info -----------------------

	override protected string[] UsageLines { get { return new String[] {
		"usage: XmlTransform [options] [-a name=value]* -i src -x xsl",
	};
	}}

	override protected string[] UsageLinesAfter { get { return new String[] {
		"Notes:",
		"------",
		" * The -a name=value option can be given as many time as required.",
		"",
		" * The output encoding type can be any of the .NET supported encoding,",
		"   including default, ascii, utf-7, utf-8, and utf-16.",
	};
	}}

	/// <summary>
	/// Any false return rejects the command line; the base class is consulted only after every
	/// check here passes.
	/// </summary>
	override protected bool AdjustCmdLineOptions() {
		m_srcName = GetOption('i');
		m_dstName = GetOption('o');
		m_xslName = GetOption('x');
		try {
			// Lower-casing makes "Default" match too; other names go to Encoding.GetEncoding,
			// which throws for names it does not know.
			String encoding = GetOption('e').ToLower();
			if (encoding == "default") { m_dstEncoding = Encoding.Default; }
			else { m_dstEncoding = Encoding.GetEncoding(encoding); }
		} catch (Exception e) {
			Fatal(e, "Invalid encoding type {0}", GetOption('e'));	// can't recover from this
		}
		String[] args = GetOptionStar('a');
		if (args != null && args.Length > 0) foreach (String s in args) {
			if (!ParseXslArg(s)) return false;
		}

		if (m_srcName == null || m_srcName.Equals("")) return false;
		if (m_xslName == null || m_xslName.Equals("")) return false;
		if (m_dstName == null || m_dstName.Equals("")) {
			m_dstEncoding = Encoding.ASCII;
		}
		return base.AdjustCmdLineOptions();
	}

	override protected int Main() {
		ApplyXsl();
		return 0;
	}

	//-- helpers -------------------------

	private bool ParseXslArg(String pair) {
		// Splitting into at most two parts keeps later '=' in the value: "a=b=c" gives name "a"
		// and value "b=c".
		String[] x = pair.Split(new char[]{'='}, 2);
		if (x == null || x.Length < 1 || x[0] == null) return false;
		// A blank name such as " =x" trims to "" and fails the whole command line.
		x[0] = x[0].Trim();  if (x[0] == "") return false;
		// A bare "name" with no '=' becomes a parameter with an empty value.
		if (x.Length == 1) { x = new String[]{x[0],""}; }
		else if (x[1] == null) { x[1] = ""; }
		else { x[1] = x[1].Trim(); }
		m_args.Add(x);
		return true;
	}

	private void ApplyXsl() {
		XsltSettings settings = new XsltSettings();
		// Enables the document() function and embedded script; the XmlUrlResolver resolves the
		// URIs the stylesheet loads.
		settings.EnableDocumentFunction = true;
		settings.EnableScript = true;
		XmlResolver xr = new XmlUrlResolver();

		XslCompiledTransform xct = new XslCompiledTransform();
		xct.Load(m_xslName, settings, xr);

		XsltArgumentList xsltargs = new XsltArgumentList();
		// Each parameter is passed as a string in the empty namespace, so the stylesheet must
		// declare it without a prefix.
		foreach (String[] x in m_args) { xsltargs.AddParam(x[0], "", x[1]); }  //  "" is xmlns

		XmlDocument src = LoadSource(m_srcName);
		XmlWriter dst;
		if (m_dstName == null || m_dstName == "") {
			dst = new XmlTextWriter(StdOut);
		} else {
			dst = new XmlTextWriter(m_dstName, m_dstEncoding);
		}
		xct.Transform(src, xsltargs, dst);
		// Only the file writer is closed here.
		if (m_dstName != null && m_dstName != "") { dst.Close(); }
	}

	private XmlDocument LoadSource(String src) {
		return XmlLib.LoadFile(src);
	}

}
}
