namespace Shell.NET.XmlTransform { internal class NamespaceDoc{} }
