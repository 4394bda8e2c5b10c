/*
 * Runs the example in one of two modes: the argument "generate" writes C# bindings from the order
 * schema and returns. Any other run loads the order XML into an IOrder, prints it, changes that
 * same object, and prints the XML the mapper builds from it.
 */
using System;
using Xom.Generator;

namespace Xom.Example
{
    /// <summary>
    /// Run from the repository root: "generate" rewrites example/order.cs from example/order.xsd;
    /// without it, example/order.xml is read, changed and printed.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "generate")
            {
                BindingGenerator.Load(new[] { "example/order.xsd" }, "Xom.Example", "example");
                Console.WriteLine("Wrote example/order.cs");
                return;
            }

            var mapper = new XmlObjectMapper();
            var order = (IOrder)mapper.Load("example/order.xml", typeof(IOrder));
            Console.WriteLine("Customer: " + order.Customer + ", status: " + order.Status);
            foreach (ILine line in order.Lines)
            {
                Console.WriteLine("  " + line.Quantity + " x " + line.Product);
            }

            order.Lines.Add(new Line { Product = "Paper", Quantity = 10 });
            order.Status = StatusEnum.Shipped;
            // Save takes no object; it writes the one this mapper loaded, so the added line and
            // the new status appear without passing order back.
            Console.WriteLine(mapper.Save());
        }
    }
}
