/*
 * Helps the tests compile generated code at runtime. Compile builds an in-memory assembly with
 * Roslyn against the running framework and the Xom assembly. Orders generates and compiles the
 * order schema on first use and caches the result. OrderType looks up one of its types by name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Xom.Elements;
using Xom.Generator;
using Xunit;

// BindingGenerator keeps its documents in static state, so its callers must not run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Xom.Tests
{
    /// <summary>
    /// Compiles generated code with Roslyn against Xom, as a user's project would.
    /// </summary>
    internal static class GeneratedCode
    {
        public const string NameSpace = "Xom.Tests.Orders";
        /// <summary>
        /// The schema is read from the Data folder beside the test binaries.
        /// </summary>
        public static readonly string SchemaPath = Path.Combine(AppContext.BaseDirectory, "Data", "order.xsd");

        /// <summary>
        /// Filled once, by the first caller of Orders. Tests run one at a time, so the unguarded
        /// check is not raced.
        /// </summary>
        private static Assembly _orders;

        /// <summary>
        /// The classes generated from Data/order.xsd.
        /// </summary>
        public static Assembly Orders
        {
            get
            {
                if (_orders == null)
                {
                    using (Stream schema = File.OpenRead(SchemaPath))
                    {
                        _orders = Compile(BindingGenerator.Load(new[] { schema }, NameSpace).Single());
                    }
                }
                return _orders;
            }
        }

        public static Type OrderType(string name)
        {
            return Orders.GetType(NameSpace + "." + name, true);
        }

        public static Assembly Compile(string code)
        {
            // TRUSTED_PLATFORM_ASSEMBLIES lists the running runtime's framework assemblies, joined
            // by the path separator. Xom's own assembly is added because generated code uses its
            // types.
            var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
                .Select(path => MetadataReference.CreateFromFile(path))
                .Append(MetadataReference.CreateFromFile(typeof(IXomElement).Assembly.Location));
            // A unique assembly name per compile lets several generated assemblies be loaded side
            // by side.
            CSharpCompilation compilation = CSharpCompilation.Create("Generated" + Guid.NewGuid().ToString("N"),
                new[] { CSharpSyntaxTree.ParseText(code, new CSharpParseOptions(LanguageVersion.CSharp7_3)) },
                references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using (var stream = new MemoryStream())
            {
                var result = compilation.Emit(stream);
                // On failure, the message lists only the compiler errors.
                Assert.True(result.Success, string.Join(Environment.NewLine, result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));
                return Assembly.Load(stream.ToArray());
            }
        }
    }
}
