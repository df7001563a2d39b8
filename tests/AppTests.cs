/*
 * End-to-end tests that run the built transform program under mono as a separate process and check
 * its combined output, exit code or written files. Each test runs in its own temporary folder
 * holding in.xml and a stylesheet s.xsl. xUnit builds a fresh instance per test, so the
 * constructor's files, and the folder Dispose deletes, are never shared between tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace Shell.NET.XmlTransform.Tests {
//-- runs the built XmlTransform.exe with mono in a temporary folder, as a user does.
public class AppTests : IDisposable {

	private const String In = "-i in.xml -x s.xsl ";
	private String m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

	public AppTests() {
		// The é is non-ASCII, so the encoding tests can tell outputs apart.
		Write("in.xml", "<r>caf\u00e9</r>");
		WriteXsl("", "<xsl:value-of select='r'/>");
	}

	public void Dispose() { Directory.Delete(m_dir, true); }

	private String Read(String name, Encoding e) { return e.GetString(File.ReadAllBytes(Path.Combine(m_dir, name))); }
	private void Write(String name, String text) { File.WriteAllText(Path.Combine(m_dir, name), text); }

	private void WriteXsl(String top, String body) {
		Write("s.xsl", "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:msxsl='urn:schemas-microsoft-com:xslt'"
			+ " xmlns:u='urn:u' exclude-result-prefixes='msxsl u'>" + top + "<xsl:template match='/'><o>" + body + "</o></xsl:template></xsl:stylesheet>");
	}

	/// <summary>
	/// ok states whether exit code 0 is expected. The captured output is the assertion message, so
	/// a failure shows what the program printed.
	/// </summary>
	private String Run(bool ok, String args) {
		ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + typeof(App).Assembly.Location + "\" " + args);
		psi.WorkingDirectory = m_dir;
		psi.UseShellExecute = false;
		psi.RedirectStandardOutput = psi.RedirectStandardError = true;
		Process p = Process.Start(psi);
		String output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
		p.WaitForExit();
		Assert.True(ok == (p.ExitCode == 0), output);
		return output;
	}

	[Fact]
	public void TransformsToStdOut() {
		Assert.Contains("<o>caf\u00e9</o>", Run(true, In));
		Assert.Contains("<o>caf\u00e9</o>", Run(true, "--src in.xml --xsl s.xsl"));
	}

	[Fact]
	public void PassesParameters() {
		WriteXsl("<xsl:param name='a'/><xsl:param name='sep'/><xsl:param name='title' select='1'/>",
			"<xsl:value-of select='$a'/>|<xsl:value-of select='$sep'/>|<xsl:value-of select='$title'/>");
		// Expected: names and values are trimmed (" a = 1 2 " gives a = "1 2"), and only the first
		// '=' splits (sep gets a=b). A bare name passes an empty value that overrides the select
		// default.
		Assert.Contains("<o>1 2|a=b|</o>", Run(true, In + "-a \" a = 1 2 \" -a sep=a=b -a title"));
	}

	[Fact]
	public void WritesFileInEncoding() {
		Run(true, In + "-o 16.xml -e utf-16");
		Assert.StartsWith("\ufeff<o>caf\u00e9</o>", Read("16.xml", Encoding.Unicode));
		Run(true, In + "-o d.xml -e default");
		Assert.Contains("<o>caf\u00e9</o>", Read("d.xml", Encoding.Default));
		Run(true, In + "-o a.xml");
		// With no -e the file is expected in ASCII, with é written as '?'.
		Assert.Equal("<o>caf?</o>", Read("a.xml", Encoding.ASCII));
	}

	[Fact]
	public void RunsDocumentAndScript() {
		Write("other.xml", "<x>doc</x>");
		WriteXsl("<msxsl:script language='C#' implements-prefix='u'>public String Up(String s) { return s.ToUpper(); }</msxsl:script>",
			"<xsl:value-of select=\"u:Up(document('other.xml')/x)\"/>");
		Assert.Contains("<o>DOC</o>", Run(true, In));
	}

	/// <summary>
	/// Cases: -x missing, -x with no argument, unknown -q, and a parameter with an empty name.
	/// </summary>
	[Theory]
	[InlineData("-i in.xml")]
	[InlineData("-i in.xml -x")]
	[InlineData(In + "-q")]
	[InlineData(In + "-a =x")]
	public void ShowsUsageOnWrongCommandLine(String args) {
		String output = Run(false, args);
		foreach (String s in new[]{"usage: XmlTransform", "-o dst", "Notes:"}) Assert.Contains(s, output);
	}

	[Fact]
	public void RefusesUnknownEncoding() {
		Assert.Contains("Invalid encoding type bogus", Run(false, In + "-o out.xml -e bogus"));
		// The encoding must be rejected before the output file is created.
		Assert.False(File.Exists(Path.Combine(m_dir, "out.xml")));
	}

}
}
