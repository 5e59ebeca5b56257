/*
 * Prints results of the extension methods: an ObservableCollection move, a readable TimeSpan and
 * two Type.Is checks, one against an open generic interface.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SolmeTix.Trimming;

namespace Example;

public partial class MainPage
{
}

[KeepForReflection]
public class Greeter
{
    public string Greet(string name) => "Hello, " + name;
}

public static class Program
{
    public static void Main()
    {
        var letters = new ObservableCollection<string> { "a", "b", "c", "d" };
        // "b" is at index 1, so 1 + 10 = 11 passes the end and, as the tests expect, is clamped to
        // the last place: a, c, d, b.
        letters.MoveBy("b", 10);
        Console.WriteLine("MoveBy(\"b\", 10): " + string.Join(", ", letters));
        Console.WriteLine("TimeSpan: " + new TimeSpan(1, 2, 3, 4).ToReadableString());
        Console.WriteLine("Greeter is object: " + typeof(Greeter).Is(typeof(object)));
        Console.WriteLine("List<Greeter> is IEnumerable<>: " + typeof(List<Greeter>).Is(typeof(IEnumerable<>)));
    }
}
