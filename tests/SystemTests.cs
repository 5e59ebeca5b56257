/*
 * Exercises the System extension methods by direct calls: lists, queues, null-aware binary data,
 * string editing and parsing, TimeSpan text and Type relations with generic parameters. The
 * expected values record edge cases such as null, empty, overflow and clamping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace SolmeTix.Tests;

public class SystemTests
{
    [Fact]
    public void ListsReorder()
    {
        var shuffled = new HashSet<string>();
        // With a uniform shuffle, all 20 runs give one order with chance 2 × (1/2)^20, about 1 in
        // 524,000, so seeing both orders is near certain.
        for (var i = 0; i < 20; i++)
        {
            var pair = new List<string> { "a", "b" };
            pair.Shuffle();
            shuffled.Add(string.Join(",", pair));
        }
        Assert.Equal(new[] { "a,b", "b,a" }, shuffled.Order());

        var list = new List<string> { "a", "b", "c" };
        // The ObservableCollection constructor copies the list, so collection stays a, b, c while
        // list is edited.
        var collection = new ObservableCollection<string>(list);
        list.Replace(item => item == "b", "x");
        list.Swap(0, 2);
        Assert.Equal(new[] { "c", "x", "a" }, list);
        list.MoveToStart("a");
        collection.MoveToStart("c");
        Assert.Equal(new[] { "a", "c", "x" }, list);
        // MoveToStart pulls a from the end of c, x, a to give a, c, x, and c from the end of a, b,
        // c to give c, a, b.
        Assert.Equal(new[] { "c", "a", "b" }, collection);
        list.MoveToEnd("a");
        collection.MoveToEnd("c");
        Assert.Equal(new[] { "c", "x", "a" }, list);
        Assert.Equal(new[] { "a", "b", "c" }, collection);
    }

    /// <summary>
    /// From a, b, c, d: a at 0 plus 2 lands at 2; b at 1 plus 10 is 11, clamped to 3; c at 2 minus
    /// 5 is -3, clamped to 0; absent x changes nothing.
    /// </summary>
    [Theory]
    [InlineData("a", 2, "b,c,a,d")]
    [InlineData("b", 10, "a,c,d,b")]
    [InlineData("c", -1, "a,c,b,d")]
    [InlineData("c", -5, "c,a,b,d")]
    [InlineData("x", 1, "a,b,c,d")]
    public void MoveByClampsTheSameOnListsAndObservableCollections(string item, int position, string expected)
    {
        var list = new List<string> { "a", "b", "c", "d" };
        var collection = new ObservableCollection<string>(list);

        list.MoveBy(item, position);
        collection.MoveBy(item, position);

        Assert.Equal(expected, string.Join(",", list));
        Assert.Equal(expected, string.Join(",", collection));
    }

    [Fact]
    public void ListsBuild()
    {
        IList<int> numbers = new List<int>();
        // Add returns the list so calls chain; AddIfNotContains skips the 2 already present and
        // appends 5.
        numbers.Add(1, 2).Add(3, 4);
        numbers.AddIfNotContains(2);
        numbers.AddIfNotContains(5);
        var pairs = new List<Tuple<int, string>>().AddTuple(1, "a").AddTuple(2, "b");
        var triples = new List<Tuple<int, string, bool>>().AddTuple(1, "a", true);

        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, numbers);
        Assert.Equal(new[] { Tuple.Create(1, "a"), Tuple.Create(2, "b") }, pairs);
        Assert.Equal(new[] { Tuple.Create(1, "a", true) }, triples);
    }

    [Fact]
    public void QueueTryDequeueReportsAnEmptyQueue()
    {
        var queue = new Queue<string>(new[] { "first" });

        // Called as a static method because Queue<T> has its own instance TryDequeue, which C#
        // would choose over the extension.
        Assert.True(QueueExtensionMethods.TryDequeue(queue, out var first));
        Assert.Equal("first", first);
        Assert.False(QueueExtensionMethods.TryDequeue(queue, out var none));
        Assert.Null(none);
    }

    [Fact]
    public void BinaryRoundTripKeepsNullApartFromEmpty()
    {
        using var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
        {
            writer.WriteStringSafety("text");
            // Null and empty strings and arrays are written so each reads back as itself, and the
            // reader must end exactly at the stream's length.
            writer.WriteStringSafety(null);
            writer.WriteStringSafety("");
            writer.Write(new[] { 1, -2 });
            writer.Write((int[])null);
            writer.Write(new int[0]);
        }
        stream.Position = 0;
        using var reader = new BinaryReader(stream);

        Assert.Equal("text", reader.ReadStringSafety());
        Assert.Null(reader.ReadStringSafety());
        Assert.Equal("", reader.ReadStringSafety());
        Assert.Equal(new[] { 1, -2 }, reader.ReadInt32Array());
        Assert.Null(reader.ReadInt32Array());
        Assert.Empty(reader.ReadInt32Array());
        Assert.Equal(stream.Length, stream.Position);
    }

    [Fact]
    public void StringsEditAndCheck()
    {
        Assert.Equal("hel", "hello".CutEnd(2));
        Assert.Equal("", "hi".CutEnd(5));
        Assert.Equal("File", "File.TXT".CutWhenEndsWith(".txt"));
        Assert.Equal("File", "File".CutWhenEndsWith(".txt"));
        Assert.Equal("bc", "abc".TrySubstring(1));
        // An index equal to the length gives null here, where Substring would return an empty
        // string.
        Assert.Null("abc".TrySubstring(3));
        Assert.Equal("abc...", "abcdef".ClipString(3));
        Assert.Equal("abc", "abc".ClipString(3));
        Assert.True("Hello".FastIgnoreCaseContains("ELL"));
        Assert.False("Hello".FastIgnoreCaseContains("lo!"));
        Assert.Equal("1-a", "{0}-{1}".FormatWith(1, "a"));
        Assert.True(((string)null).IsNullOrEmpty());
        Assert.False(" ".IsNullOrEmpty());
        Assert.True(" ".IsNullOrWhiteSpace());
        // Without an encoding each character becomes two bytes, low byte first; with UTF-8 an
        // ASCII character takes one.
        Assert.Equal(new byte[] { 97, 0, 98, 0 }, "ab".ToByteArray());
        Assert.Equal(new byte[] { 97, 98 }, "ab".ToByteArray(Encoding.UTF8));
    }

    [Fact]
    public void StringsParse()
    {
        Assert.Equal(12, "12".ParseToInt());
        Assert.Equal(2f, "2".ParseToFloat());
        Assert.Equal(-3L, "-3".ParseTolong());
        Assert.Equal(ulong.MaxValue, "18446744073709551615".ParseToUlong());
        Assert.Equal(1000, "1,000".ParseToIntOrDefault());
        Assert.Equal(7, "7".ParseToIntOrNull());
        Assert.Equal(5L, "5".ParseToLongOrDefault());
        Assert.Equal(5L, "5".ParseToLongOrNull());
        Assert.Equal(1.5m, "1.5".ParseToDecimalOrDefault());
        Assert.Equal(1.5m, "1.5".ParseToDecimalOrNull());
        Assert.Equal(1000d, "1e3".ParseToDoubleOrDefault());
        Assert.Equal(0.25d, "0.25".ParseToDoubleOrNull());
        // Without a style the text is read as UTC and converted to local time; with
        // DateTimeStyles.None the clock time stays as written.
        var utc = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc).ToLocalTime();
        Assert.Equal(utc, "2024-01-02 03:04:05".ParseToDateOrDefault());
        Assert.Equal(utc, "2024-01-02 03:04:05".ParseToDateOrNull());
        Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), "2024-01-02 03:04:05".ParseToDateOrDefault(DateTimeStyles.None));
        Assert.Equal(new byte[] { 1, 2 }, "AQI=".OfBase64());
        Assert.Equal("hi", "aGk=".OfBase64ToString());
        Assert.Equal(42, "NDI=".OfBase64ToInt());
        Assert.Equal(42UL, "NDI=".OfBase64ToUlong());
    }

    [Fact]
    public void StringsParseBadOrNullInputToTheFallback()
    {
        // Bad text falls back to DateTime.MinValue, 0 or null instead of throwing.
        Assert.Equal(DateTime.MinValue, "x".ParseToDateOrDefault());
        Assert.Null("x".ParseToDateOrNull());
        Assert.Equal(0L, "x".ParseToLongOrDefault());
        Assert.Null("x".ParseToLongOrNull());
        // 2147483648 is int.MaxValue + 1, so overflow takes the same fallback as unparsable text.
        Assert.Equal(0, "2147483648".ParseToIntOrDefault());
        Assert.Null("2147483648".ParseToIntOrNull());
        Assert.Equal(0m, ((string)null).ParseToDecimalOrDefault());
        Assert.Null("x".ParseToDecimalOrNull());
        Assert.Equal(0d, "x".ParseToDoubleOrDefault());
        Assert.Null(((string)null).ParseToDoubleOrNull());
        Assert.Null(((string)null).OfBase64());
        Assert.Equal("", ((string)null).OfBase64ToString());
        Assert.Equal(0, ((string)null).OfBase64ToInt());
        Assert.Equal(0UL, ((string)null).OfBase64ToUlong());
        // The plain parse and the Base64 decode throw FormatException instead of falling back.
        Assert.Throws<FormatException>(() => "x".ParseToInt());
        Assert.Throws<FormatException>(() => "!".OfBase64ToString());
    }

    [Fact]
    public void TimeSpansRead()
    {
        var span = new TimeSpan(1, 2, 3, 4);

        // Zero units are left out and a count of 1 takes the singular, so one hour is just "1
        // hour"; 500 ms drops the fraction and prints "0 seconds".
        Assert.Equal("1 day, 2 hours, 3 minutes, 4 seconds", span.ToReadableString());
        Assert.Equal("1 hour", TimeSpan.FromHours(1).ToReadableString());
        Assert.Equal("0 seconds", TimeSpan.FromMilliseconds(500).ToReadableString());
        Assert.Equal("0 days, 1 hour, 0 minutes, 5 seconds", new TimeSpan(1, 0, 5).ToReadableFullDescriptionString());
        // The short form counts total hours without padding: 1 day and 2 hours give 26.
        Assert.Equal("26:3:4", span.ToReadableShortDescriptionString());
    }

    [Fact]
    public void TypesRelate()
    {
        // T of Nullable<T>, carrying the struct constraint; with a generic parameter as target, Is
        // tests whether the type meets its constraints.
        var structParameter = typeof(Nullable<>).GetGenericArguments()[0];

        Assert.True(typeof(List<int>).Is(typeof(IEnumerable<int>)));
        Assert.False(typeof(int).Is(typeof(string)));
        Assert.False(((Type)null).Is(typeof(string)));
        // An open generic target matches a construction among the type's interfaces or base
        // classes; List<int> has no Collection<> base.
        Assert.True(typeof(List<int>).Is(typeof(IEnumerable<>)));
        Assert.False(typeof(int).Is(typeof(IEnumerable<>)));
        Assert.True(typeof(ObservableCollection<int>).Is(typeof(Collection<>)));
        Assert.False(typeof(List<int>).Is(typeof(Collection<>)));
        Assert.False(typeof(IList<int>).Is(typeof(Collection<>)));
        Assert.True(typeof(int).Is(structParameter));
        Assert.False(typeof(string).Is(structParameter));
        Assert.True(typeof(int).Is(typeof(IEquatable<>).MakeGenericType(structParameter)));
        Assert.False(typeof(string).Is(typeof(IEquatable<>).MakeGenericType(structParameter)));
        // Inside a constructed target the argument must meet the constraint too:
        // ObservableCollection<string> derives from Collection<string>, but string is not a
        // struct.
        Assert.True(typeof(ObservableCollection<int>).Is(typeof(Collection<>).MakeGenericType(structParameter)));
        Assert.False(typeof(ObservableCollection<string>).Is(typeof(Collection<>).MakeGenericType(structParameter)));
        // WeakReference<T> needs a class, so int fails; NeedsNew needs a parameterless
        // constructor, which object has and string lacks.
        Assert.False(typeof(int).Is(typeof(WeakReference<>).GetGenericArguments()[0]));
        Assert.False(typeof(string).Is(typeof(NeedsNew<>).GetGenericArguments()[0]));
        Assert.True(typeof(object).Is(typeof(NeedsNew<>).GetGenericArguments()[0]));
    }

    private class NeedsNew<T> where T : new() { }

    [Fact]
    public void GenericArgumentsAreFoundOrRefused()
    {
        // The argument is read off the matching construction: IComparable<decimal> gives decimal,
        // string[] through IList<string> gives string, and a base class such as Collection<int>
        // counts too.
        Assert.Equal(typeof(decimal), typeof(decimal).GetGenericArgument(typeof(IComparable<>)));
        Assert.Equal(new[] { typeof(string) }, typeof(string[]).GetGenericArguments(typeof(IList<>)));
        Assert.Equal(new[] { typeof(int) }, typeof(ObservableCollection<int>).GetGenericArguments(typeof(Collection<>)));
        Assert.Null(typeof(int).GetGenericArgument(typeof(IList<>)));

        // Null arguments throw ArgumentNullException naming the parameter, and a closed
        // genericBase such as IList<int> throws ArgumentException.
        Assert.Equal("type", Assert.Throws<ArgumentNullException>(() => ((Type)null).GetGenericArguments(typeof(IList<>))).ParamName);
        Assert.Equal("genericBase", Assert.Throws<ArgumentNullException>(() => typeof(int).GetGenericArguments(null)).ParamName);
        Assert.Equal("genericBase", Assert.Throws<ArgumentException>(() => typeof(int).GetGenericArguments(typeof(IList<int>))).ParamName);
    }
}
