// Stand-in for the Windows Phone SDK's XAML build step: for each .xaml with an x:Class it writes
// the partial class with a field per x:Name and InitializeComponent(), as the phone SDK does.
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace XamlBuild
{
    [Generator]
    public class XamlFields : IIncrementalGenerator
    {
        static readonly XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var files = context.AdditionalTextsProvider.Where(f => f.Path.EndsWith(".xaml"))
                .Select((f, ct) => new { name = Path.GetFileName(f.Path), text = f.GetText(ct)?.ToString() });
            context.RegisterSourceOutput(files.Combine(context.CompilationProvider), (spc, pair) =>
            {
                string code = generate(pair.Left.name, pair.Left.text, pair.Right.AssemblyName);
                if (code != null) spc.AddSource(pair.Left.name + ".g.cs", code);
            });
        }

        static string generate(string file, string text, string assembly)
        {
            XElement root = XDocument.Parse(text).Root;
            string cls = (string)root.Attribute(x + "Class");
            if (cls == null) return null;
            int dot = cls.LastIndexOf('.');
            var named = root.Descendants().Where(e => e.Attribute(x + "Name") != null
                && !e.Ancestors().Any(a => a.Name.LocalName.EndsWith("Template"))).ToList();

            var sb = new StringBuilder();
            sb.AppendLine("namespace " + cls.Substring(0, dot) + " {");
            foreach (string ns in new[] { "", ".Controls", ".Controls.Primitives", ".Media", ".Media.Animation", ".Media.Imaging", ".Shapes" })
                sb.AppendLine("using System.Windows" + ns + ";");
            sb.AppendLine("partial class " + cls.Substring(dot + 1) + " {");
            foreach (var e in named)
                sb.AppendLine("internal " + typeName(e.Name) + " " + e.Attribute(x + "Name").Value + ";");
            sb.AppendLine("private bool _contentLoaded;");
            sb.AppendLine("public void InitializeComponent() {");
            sb.AppendLine("if (_contentLoaded) return; _contentLoaded = true;");
            // The URI holds only the file name, so a page in a subfolder gets a component path
            // without its folder here, unlike the Windows Phone build, which keeps the
            // project-relative path.
            sb.AppendLine("System.Windows.Application.LoadComponent(this, new System.Uri(\"/" + assembly + ";component/" + file + "\", System.UriKind.Relative));");
            foreach (var e in named)
            {
                string n = e.Attribute(x + "Name").Value;
                sb.AppendLine(n + " = (" + typeName(e.Name) + ")FindName(\"" + n + "\");");
            }
            sb.AppendLine("}}}");
            return sb.ToString();
        }

        static string typeName(XName name)
        {
            string ns = name.NamespaceName;
            // Default-namespace elements give a bare type name that only the usings above resolve,
            // where the SDK writes full type names.
            if (!ns.StartsWith("clr-namespace:")) return name.LocalName;
            ns = ns.Substring(14).Split(';')[0];
            return "global::" + ns + "." + name.LocalName;
        }
    }
}
