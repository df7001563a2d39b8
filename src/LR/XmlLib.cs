using System;
using System.Xml;

namespace LR.Xml {
public static class XmlLib {

	//-- returns the xml file name, loaded.
	public static XmlDocument LoadFile(String name) {
		XmlDocument doc = new XmlDocument();
		doc.Load(name);
		return doc;
	}

}
}
