/*
 * Writes and reads a nullable string or int array with a BinaryWriter and BinaryReader, putting a
 * bool flag first so that null survives the round trip. Each read method must be called in the
 * same order as its matching write.
 */
using System.IO;

namespace System;

public static class SerializationExtensionMethods
{
    public static void WriteStringSafety(this BinaryWriter self, string value)
    {
        if (value == null)
        {
            self.Write(false);
        }
        else
        {
            self.Write(true);
            self.Write(value);
        }
    }

    public static string ReadStringSafety(this BinaryReader self)
    {
        bool notNull = self.ReadBoolean();
        if (!notNull)
            return null;
        return self.ReadString();
    }

    public static void Write(this BinaryWriter self, int[] array)
    {
        if (array == null)
        {
            self.Write(false);
            return;
        }
        self.Write(true);
        // The count comes before the items so the reader can size its array: {7, 9} is written as
        // true, 2, 7, 9.
        self.Write(array.Length);
        for (int i = 0; i < array.Length; i++)
            self.Write(array[i]);
    }

    public static int[] ReadInt32Array(this BinaryReader self)
    {
        bool notNull = self.ReadBoolean();
        if (!notNull)
            return null;
        // A count of zero yields an empty array, which is distinct from null.
        int[] array = new int[self.ReadInt32()];
        for (int i = 0; i < array.Length; i++)
            array[i] = self.ReadInt32();
        return array;
    }
}
