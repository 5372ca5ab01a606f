/*
 * Renders a Scriban template with a model's members, and optionally an extension type's static
 * members, as globals; a template with parse errors throws, with all messages joined by
 * semicolons.
 */
using System;
using System.Text;
using Scriban;
using Scriban.Runtime;

namespace Core.Utils
{
    /// <summary>A model whose properties a template reads by name.</summary>
    public interface DataInterface
    {
    }

    /// <summary>Renders Scriban templates from a model's properties, named as declared.</summary>
    public static class XmlEngineUtil
    {
        public static string RunCompile(string source, Encoding encoding, DataInterface model, Type extension = default)
        {
            var template = Template.Parse(source);
            if (template.HasErrors) throw new InvalidOperationException(string.Join("; ", template.Messages));
            var globals = new ScriptObject();
            // Identity renamers keep declared names, so a template writes TotalPrice rather than
            // Scriban's default snake_case total_price.
            globals.Import(model, renamer: member => member.Name);
            if (extension != null) globals.Import(extension, renamer: member => member.Name);
            var context = new TemplateContext { MemberRenamer = member => member.Name };
            context.PushGlobal(globals);
            return template.Render(context);
        }
    }
}
