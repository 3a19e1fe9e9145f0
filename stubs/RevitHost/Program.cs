// Stand-in for Revit: RevitHost.exe COMMAND [PROJECT] runs a command of ZenneLio.addin on the
// project whose types PROJECT lists, then prints the result and the model.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

static class Program
{
    static void Main(string[] args)
    {
        Document doc = args.Length > 1 ? Document.Load(File.ReadAllLines(args[1])) : null;
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        XElement addIn = XDocument.Load(Path.Combine(folder, "ZenneLio.addin")).Descendants("AddIn").First(a => a.Element("FullClassName").Value.EndsWith("." + args[0]));
        object command = System.Reflection.Assembly.LoadFrom(Path.Combine(folder, addIn.Element("Assembly").Value)).CreateInstance(addIn.Element("FullClassName").Value);
        string message = "";
        ExternalCommandData data = new ExternalCommandData { Application = new UIApplication { ActiveUIDocument = doc == null ? null : new UIDocument { Document = doc } } };
        Console.WriteLine(((IExternalCommand)command).Execute(data, ref message, null) + " " + message);
        if (doc != null) Console.WriteLine(string.Join(Environment.NewLine, new FilteredElementCollector(doc)));
    }
}
