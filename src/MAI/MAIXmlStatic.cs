/*
 * Maps the CLR types of primitive numbers, bool and string to their C# keyword names, e.g.
 * typeof(int) to "int". Other types, such as decimal or char, have no entry, so TryGetValue
 * returns false for them.
 */
using System;
using System.Collections.Generic;

namespace CardMaker.MAI {
    internal static class MAIXmlStatic {
        public static readonly Dictionary<Type, string> TypeAliases = new Dictionary<Type, string> {
            { typeof(byte), "byte" },
            { typeof(sbyte), "sbyte" },
            { typeof(short), "short" },
            { typeof(ushort), "ushort" },
            { typeof(int), "int" },
            { typeof(uint), "uint" },
            { typeof(long), "long" },
            { typeof(ulong), "ulong" },
            { typeof(float), "float" },
            { typeof(double), "double" },
            { typeof(bool), "bool" },
            { typeof(string), "string" }
        };
    }
}
