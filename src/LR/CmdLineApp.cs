/*
 * Base for console programs: a subclass registers options, and Enter parses the arguments against
 * them and lets the subclass check the result. On failure it prints usage to standard error and
 * returns 1; otherwise it runs the subclass's Main. Values collect per option in the order given,
 * so GetOption yields the last and GetOptionStar all.
 */
using System;
using System.Collections;
using System.IO;

namespace LR.App {
public abstract class CmdLineApp {

	//-------------------------
	//-- option table ---------
	//-------------------------

	private class Option {
		public String LongName, DefVal, ArgDisplay, Help;
		public char Char;
		public bool HasArg, Required;
		/// <summary>
		/// Each occurrence appends one value. A flag without an argument appends an empty string,
		/// so GetOption returns "" when the flag was given and DefVal when it was not.
		/// </summary>
		public ArrayList Values = new ArrayList();
	}

	private ArrayList m_options = new ArrayList();

	protected void AddCmdLineOption(String longName, char c, bool hasArg, bool required, String defval, String argDisplay, String help) {
		Option o = new Option();
		o.LongName = longName; o.Char = c; o.HasArg = hasArg; o.Required = required;
		o.DefVal = defval; o.ArgDisplay = argDisplay; o.Help = help;
		m_options.Add(o);
	}

	//-- an option with an argument, given any number of times.
	protected void AddCmdLineOptionStar(String longName, char c, String argDisplay, String help) {
		AddCmdLineOption(longName, c, true, false, null, argDisplay, help);
	}

	private Option Find(char c) {
		foreach (Option o in m_options) { if (o.Char == c) return o; }
		return null;
	}

	//-- the last value given, or the default.
	protected String GetOption(char c) {
		Option o = Find(c);
		// With "-x a -x b" this returns b; with no -x it returns DefVal.
		return o.Values.Count > 0 ? (String)o.Values[o.Values.Count - 1] : o.DefVal;
	}

	protected String[] GetOptionStar(char c) {
		return (String[])Find(c).Values.ToArray(typeof(String));
	}

	//-------------------------
	//-- running --------------
	//-------------------------

	protected virtual String[] UsageLines { get { return new String[0]; } }
	protected virtual String[] UsageLinesAfter { get { return new String[0]; } }
	protected virtual bool AdjustCmdLineOptions() { return true; }
	protected abstract int Main();

	protected TextWriter StdOut { get { return Console.Out; } }

	public int Enter(String[] args) {
		// AdjustCmdLineOptions runs only after a successful parse.
		if (!ParseCmdLine(args) || !AdjustCmdLineOptions()) {
			Usage();
			return 1;
		}
		return Main();
	}

	//-- false on an unknown option, a missing argument or a missing required option.
	private bool ParseCmdLine(String[] args) {
		for (int i = 0; i < args.Length; i++) {
			Option o = null;
			foreach (Option x in m_options) {
				// There is no break, so if two options share a char or long name, the
				// later-registered one wins. Option values are never matched here because i has
				// already stepped past them.
				if (args[i] == "-" + x.Char || args[i] == "--" + x.LongName) o = x;
			}
			// The pre-increment moves i onto the argument, so a final "-x" fails instead of
			// reading past the end.
			if (o == null || (o.HasArg && ++i == args.Length)) return false;
			o.Values.Add(o.HasArg ? args[i] : "");
		}
		foreach (Option o in m_options) {
			if (o.Required && o.Values.Count == 0) return false;
		}
		return true;
	}

	private void Usage() {
		foreach (String s in UsageLines) Console.Error.WriteLine(s);
		foreach (Option o in m_options) {
			// Columns are the argument display padded to 15 and the long name to 10, then help;
			// the short char is not printed.
			Console.Error.WriteLine("  {0,-15} --{1,-10} {2}", o.ArgDisplay, o.LongName, o.Help);
		}
		foreach (String s in UsageLinesAfter) Console.Error.WriteLine(s);
	}

	//-- ends the program.
	protected void Fatal(Exception e, String format, params Object[] args) {
		Console.Error.WriteLine(format, args);
		Console.Error.WriteLine(e.Message);
		Environment.Exit(1);
	}

}
}
