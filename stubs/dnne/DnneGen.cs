// stubs/dnne: a stand-in for DNNE's generator (DNNE is not served). It reads an assembly's metadata
// with Mono.Cecil and writes a C file that includes shim.template.c and defines one C export per
// [UnmanagedCallersOnly] public static method, named as the method (or the attribute's EntryPoint),
// with the C types of its parameters and return; gcc builds that file into the native shim.
// Usage: mono DnneGen.exe ASSEMBLY.dll OUT.c
using System.IO;
using System.Linq;
using System.Text;
using Mono.Cecil;

namespace Sig.Stubs;

public static class DnneGen
{
    public static int Main(string[] args)
    {
        using var assembly = AssemblyDefinition.ReadAssembly(args[0]);
        var c = new StringBuilder()
            .AppendLine($"/* Written by stubs/dnne/DnneGen.exe from {Path.GetFileName(args[0])}; do not edit. */")
            .AppendLine($"#define DNNE_ASSEMBLY \"{Path.GetFileName(args[0])}\"")
            .AppendLine("#include \"shim.template.c\"");
        foreach (var m in assembly.MainModule.GetTypes().SelectMany(t => t.Methods).Where(m => m.IsStatic && m.IsPublic))
        {
            var attribute = m.CustomAttributes.FirstOrDefault(a =>
                a.AttributeType.FullName == "System.Runtime.InteropServices.UnmanagedCallersOnlyAttribute");
            if (attribute == null) continue;
            var name = attribute.Fields.Concat(attribute.Properties)
                .Where(a => a.Name == "EntryPoint").Select(a => a.Argument.Value as string).FirstOrDefault() ?? m.Name;
            var ret = CType(m.ReturnType);
            var types = m.Parameters.Select(p => CType(p.ParameterType)).ToList();
            var top = m.DeclaringType;
            var type = top.Name;
            while (top.DeclaringType != null) { top = top.DeclaringType; type = top.Name + "/" + type; }
            string Args(string last) => string.Join(", ", types.Select((t, i) => $"a{i}").Append(last));
            c.AppendLine()
                .AppendLine($"{ret} {name}({(types.Count == 0 ? "void" : string.Join(", ", types.Select((t, i) => $"{t} a{i}")))})")
                .AppendLine("{")
                .AppendLine("    static dnne_slot slot;")
                .AppendLine($"    {ret} (*f)({string.Join(", ", types.Append("void **"))}) =")
                .AppendLine($"        dnne_thunk(&slot, \"{top.Namespace}\", \"{type}\", \"{m.Name}\", {types.Count});")
                .AppendLine("    void *e = NULL;")
                .AppendLine(ret == "void"
                    ? $"    if (f) f({Args("&e")});\n    dnne_ok(e);"
                    : $"    {ret} r = f ? f({Args("&e")}) : 0;\n    return dnne_ok(e) ? r : 0;")
                .AppendLine("}");
        }
        File.WriteAllText(args[1], c.ToString());
        return 0;
    }

    static string CType(TypeReference t) => t.IsPointer || t.IsFunctionPointer ? "void *" : t.MetadataType switch
    {
        MetadataType.Void => "void",
        MetadataType.SByte => "int8_t", MetadataType.Byte => "uint8_t",
        MetadataType.Int16 => "int16_t", MetadataType.UInt16 or MetadataType.Char => "uint16_t",
        MetadataType.Int32 => "int32_t", MetadataType.UInt32 => "uint32_t",
        MetadataType.Int64 => "int64_t", MetadataType.UInt64 => "uint64_t",
        MetadataType.Single => "float", MetadataType.Double => "double",
        MetadataType.IntPtr or MetadataType.UIntPtr => "void *",
        _ => throw new System.NotSupportedException($"dnne: no C type for {t.FullName}")
    };
}
