/*
 * Converts objects to and from System.Xml.Linq element trees by reflecting over their public and
 * non-public instance properties; fields are not read. In its constructor, each side builds a map
 * from property type to converter by walking property types recursively. serialize and deserialize
 * then only look converters up and skip properties whose type has no entry. On both sides, array
 * items are named by their XmlStatic.TypeAliases alias or else their type name, so XmlDeserializer
 * can read back what XmlSerializer writes for the same type.
 */
using System;
using System.Collections.Generic;

namespace CardMaker.Common {
    internal static class XmlStatic {
        /// <summary>
        /// Element names used for array items of these types on both sides, so an int item is
        /// written and read as &lt;int&gt; rather than &lt;Int32&gt;.
        /// </summary>
        public static readonly Dictionary<Type, string> TypeAliases = new Dictionary<Type, string> {
			// primitive aliases
			{ typeof(byte),	"byte" },
            { typeof(sbyte),"sbyte" },
            { typeof(short),"short" },
            { typeof(ushort),"ushort" },
            { typeof(int),	"int" },
            { typeof(uint),	"uint" },
            { typeof(long),	"long" },
            { typeof(ulong),"ulong" },
            { typeof(float),"float" },
            { typeof(double),"double" },
            { typeof(bool),	"bool" },
            { typeof(string),"string" },
        };
    }

    public class XmlSerializer
    {
        private Type type_;
        private System.Reflection.PropertyInfo[] properties_;

        /// <summary>
        /// Converter per property type, taking the element name and the property value; it is
        /// filled once during construction and only read afterwards.
        /// </summary>
        private Dictionary<Type, Func<string, object, System.Xml.Linq.XElement>> typeToSerializer_
            = new Dictionary<Type, Func<string, object, System.Xml.Linq.XElement>>();

        public XmlSerializer(Type type) {
            type_ = type;

            // Registering these first makes traverse return at them at once; DateTime is not
            // primitive, so without its entry it would be walked as compound and written as its
            // properties.
            typeToSerializer_.Add(typeof(int),      createPrimitiveProperty);
            typeToSerializer_.Add(typeof(uint),     createPrimitiveProperty);
            typeToSerializer_.Add(typeof(float),    createPrimitiveProperty);
            typeToSerializer_.Add(typeof(string),   createPrimitiveProperty);
            typeToSerializer_.Add(typeof(bool),     createPrimitiveProperty);
            typeToSerializer_.Add(typeof(DateTime), createPrimitiveProperty);

            // 型情報の構築
            var pi = type_.GetProperties(System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance);

            // This is the declared root type's list, so serialize does not write extra properties
            // of a derived object at the top level.
            properties_ = pi;

            // Only property types are walked; the root type gets no converter because serialize
            // builds its element directly.
            foreach (var p in properties_)  {
                traverse(p.PropertyType);
            }
        }

        public System.Xml.Linq.XElement serialize(object obj) {
            // type_を基にシリアライズ
            var retValue = new System.Xml.Linq.XElement(type_.Name);

            // プロパティごとにシリアライズ
            foreach (var p in properties_) {
                var converter = default(Func<string, object, System.Xml.Linq.XElement>);

                // Properties whose type has no converter, such as a double, are silently left out
                // of the output.
                if (typeToSerializer_.TryGetValue(p.PropertyType, out converter)) {
                    var value = p.GetValue(obj, null);
                    // A converter returns null for a null array or compound value, and
                    // XElement.Add ignores null, so no child appears; a null string still gives an
                    // empty element.
                    var xmlProp = converter(p.Name, value);
                    retValue.Add(xmlProp);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Each type is registered before its property or element types are walked. A type that
        /// refers to itself therefore stops at the ContainsKey check instead of recursing forever.
        /// Every non-array, non-enum, non-primitive type, generic ones included, is treated as
        /// compound. Primitive types not registered in the constructor are left out and skipped.
        /// </summary>
        private void traverse(Type type) {
            if (typeToSerializer_.ContainsKey(type))
                return;

            if (type.IsArray) {
                typeToSerializer_.Add(type, createPrimitivePropertyArray);
                traverse(type.GetElementType());
            } else if (type.IsEnum) {
                typeToSerializer_.Add(type, createPrimitivePropertyEnum);
            } else if (!type.IsPrimitive) {
                typeToSerializer_.Add(type, createCompoundProperty);

                var pi = type.GetProperties(System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance);

                foreach (var p in pi) {
                    traverse(p.PropertyType);
                }
            }
        }

        /// <summary>
        /// XElement writes non-string content in XmlConvert form, so true becomes "true", which the
        /// explicit XElement casts on the reading side parse back.
        /// </summary>
        private System.Xml.Linq.XElement createPrimitiveProperty(string name, object value) {
            return new System.Xml.Linq.XElement(name, value);
        }

        /// <summary>
        /// Writes the member name; a value that matches no single defined member makes Enum.GetName
        /// return null and leaves the element empty.
        /// </summary>
        private System.Xml.Linq.XElement createPrimitivePropertyEnum(string name, object value) {
            return new System.Xml.Linq.XElement(name, System.Enum.GetName(value.GetType(), value));
        }

        /// <summary>
        /// Returns null when value is not an array, including when it is null. Each item becomes a
        /// child named after its element type's alias in XmlStatic.TypeAliases, or else its Name,
        /// so an int[] of {1, 2} gives
        /// &lt;name&gt;&lt;int&gt;1&lt;/int&gt;&lt;int&gt;2&lt;/int&gt;&lt;/name&gt;.
        /// </summary>
        private System.Xml.Linq.XElement createPrimitivePropertyArray(string name, object value) {
            var arr = value as System.Array;

            if (arr == null)
                return null;

            // XML要素を作成
            var retValue = new System.Xml.Linq.XElement(name);

            // TypeからArrayの要素の型を取り出す
            var arrType = value.GetType();
            var elemType = arrType.GetElementType();

            // ハッシュから型を基にシリアライザを取り出す
            var serializer = default(Func<string, object, System.Xml.Linq.XElement>);

            // When the element type has no converter, the container comes back empty, so a
            // double[] of {1.5} writes just <name/>.
            if (typeToSerializer_.TryGetValue(elemType, out serializer)) {
                string elemName;
                if (!XmlStatic.TypeAliases.TryGetValue(elemType, out elemName))
                    elemName = elemType.Name;
                for (int i = 0; i < arr.Length; i++) {
                    // 要素ごとにシリアライズ
                    var elem = serializer(elemName, arr.GetValue(i));

                    // Null compound or array items make their converter return null and are
                    // dropped, so the output can hold fewer children than arr.Length.
                    if (elem == null)
                        continue;

                    // 要素を追加する
                    elem.Name = elemName;
                    retValue.Add(elem);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Reads the properties of value's runtime type, so a derived object also writes properties
        /// its declared type lacks, provided their types were registered.
        /// </summary>
        private System.Xml.Linq.XElement createCompoundProperty(string name, object value) {
            if (value == null)
                return null;

            // XML要素を作成
            var retValue = new System.Xml.Linq.XElement(name);

            // 型情報の構築
            var pis = value.GetType().GetProperties(System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance);

            // プロパティごとにシリアライズ
            foreach (var pi in pis) {
                var converter = default(Func<string, object, System.Xml.Linq.XElement>);

                if (typeToSerializer_.TryGetValue(pi.PropertyType, out converter)) {
                    // Indexers cannot be read with a null index list, so they are skipped.
                    if (pi.GetIndexParameters().Length > 0)
                        continue;

                    var v = pi.GetValue(value, null);

                    if (v == null)
                        continue;

                    var xmlProp = converter(pi.Name, v);

                    if (xmlProp == null)
                        continue;

                    retValue.Add(xmlProp);
                }
            }

            return retValue;
        }
    }

    public class XmlDeserializer
    {
        private Type type_;
        /// <summary>
        /// Property list cached per type by traverse; deserialize and setCompoundProperty return
        /// null for a type without an entry.
        /// </summary>
        private Dictionary<Type, System.Reflection.PropertyInfo[]> typeToProperties_
            = new Dictionary<Type, System.Reflection.PropertyInfo[]>();
        /// <summary>
        /// Reader per type, taking the target type and the element and returning the value, or null
        /// to leave the property at its default.
        /// </summary>
        private Dictionary<Type, Func<Type, System.Xml.Linq.XElement, object>> typeToSerializer_
            = new Dictionary<Type, Func<Type, System.Xml.Linq.XElement, object>>();

        public XmlDeserializer(Type type) {
            type_ = type;

            typeToSerializer_.Add(typeof(int),      setPrimitivePropertyInt);
            typeToSerializer_.Add(typeof(uint),     setPrimitivePropertyUInt);
            typeToSerializer_.Add(typeof(float),    setPrimitivePropertyFloat);
            typeToSerializer_.Add(typeof(string),   setPrimitivePropertyString);
            typeToSerializer_.Add(typeof(bool),     setPrimitivePropertyBool);

            // 個別シリアライザ
            typeToSerializer_.Add(typeof(DateTime), setPrimitivePropertyDateTime);

            // Unlike XmlSerializer, the root type is traversed too, which registers a reader for
            // it and caches the property list deserialize needs.
            traverse(type_);
        }

        public object deserialize(System.Xml.Linq.XElement root) {
            var pis = default(System.Reflection.PropertyInfo[]);

            if (!typeToProperties_.TryGetValue(type_, out pis))
                return null;

            // Needs a public parameterless constructor or a value type; properties without a
            // matching child element keep their default values.
            var retValue = Activator.CreateInstance(type_);

            foreach (var p in pis) {
                // Children are matched by property name only, so element order and unknown
                // children do not matter, and with duplicates only the first is read.
                var xmlProp = root.Element(p.Name);

                if (xmlProp == null)
                    continue;

                var deserializer = default(Func<Type, System.Xml.Linq.XElement, object>);

                if (typeToSerializer_.TryGetValue(p.PropertyType, out deserializer)) {
                    var res = deserializer(p.PropertyType, xmlProp);
                    if (res == null)
                        continue;
                    p.SetValue(retValue, res, null);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Registers a reader for type itself unless one exists, caches its properties once, then
        /// registers and recurses into each property type not yet registered; that ContainsKey
        /// check keeps self-referencing types from recursing forever.
        /// </summary>
        private void traverse(Type type) {
            if (!typeToSerializer_.ContainsKey(type)) {
                if (type.IsEnum) {
                    typeToSerializer_.Add(type, setPrimitivePropertyEnum);
                } else if (type.IsArray) {
                    typeToSerializer_.Add(type, setPrimitivePropertyArray);
                    traverse(type.GetElementType());
                } else {
                    typeToSerializer_.Add(type, setCompoundProperty);
                }
            }

            var pis = default(System.Reflection.PropertyInfo[]);

            if (!typeToProperties_.TryGetValue(type, out pis)) {
                pis = type.GetProperties(System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance);
                typeToProperties_.Add(type, pis);
            }

            if (pis == null)
                return;

            foreach (var pi in pis) {
                var type_ = pi.PropertyType;

                if (typeToSerializer_.ContainsKey(type_))
                    continue;

                if (type_.IsEnum) {
                    typeToSerializer_.Add(type_, setPrimitivePropertyEnum);
                } else if (type_.IsArray) {
                    typeToSerializer_.Add(type_, setPrimitivePropertyArray);
                    traverse(type_.GetElementType());
                } else if (type_.IsGenericType) {
                    // Only the first type argument is used: T[] gets the array reader and the
                    // generic value is built from that array, e.g. a List<int> property reads its
                    // <int> children into an int[] first.
                    var typeArgs = type_.GetGenericArguments();
                    if(0<typeArgs.Length) {
                        typeToSerializer_[typeArgs[0].MakeArrayType()] = setPrimitivePropertyArray;
                        typeToSerializer_.Add(type_, setGenericProperty);
                        traverse(typeArgs[0]);
                    }
                } else {
                    typeToSerializer_.Add(type_, setCompoundProperty);
                    traverse(pi.PropertyType);
                }
            }
        }

        /// <summary>
        /// The explicit XElement casts parse text by XmlConvert rules and throw FormatException on
        /// text that does not fit the type, such as "abc" for int.
        /// </summary>
        private object setPrimitivePropertyInt(Type type, System.Xml.Linq.XElement elem) {
            return (int)elem;
        }

        private object setPrimitivePropertyUInt(Type type, System.Xml.Linq.XElement elem) {
            return (uint)elem;
        }

        private object setPrimitivePropertyFloat(Type type, System.Xml.Linq.XElement elem) {
            return (float)elem;
        }

        private object setPrimitivePropertyString(Type type, System.Xml.Linq.XElement elem) {
            return (string)elem;
        }

        private object setPrimitivePropertyBool(Type type, System.Xml.Linq.XElement elem) {
            return (bool)elem;
        }

        private object setPrimitivePropertyDateTime(Type type, System.Xml.Linq.XElement elem) {
            return (DateTime)elem;
        }

        /// <summary>
        /// Lookup is by member name and case-sensitive, so "Red" parses when defined, while "red"
        /// or "1" returns null.
        /// </summary>
        private object setPrimitivePropertyEnum(Type type, System.Xml.Linq.XElement elem) {
            var enumStr = (string)elem;
            if (!Enum.IsDefined(type, enumStr))
                return null;
            return Enum.Parse(type, enumStr);
        }

        private object setPrimitivePropertyArray(Type type, System.Xml.Linq.XElement elem) {
            var elemType = type.GetElementType();
            var elemSerializer = default(Func<Type, System.Xml.Linq.XElement, object>);


            if (typeToSerializer_.TryGetValue(elemType, out elemSerializer)) {
                var obj = new List<object>();
                string typeName;

                if (!XmlStatic.TypeAliases.TryGetValue(elemType, out typeName)) {
                    typeName = elemType.Name;
                }

                // Only children named by the item alias or type name are read, and items whose
                // reader returns null are dropped, so three enum items with one unknown name give
                // an array of length 2.
                foreach (var e in elem.Elements(typeName)) {
                    var r = elemSerializer(elemType, e);

                    if (r == null)
                        continue;

                    obj.Add(r);
                }

                // Passing the single int count builds the array at exactly the kept length before
                // the items are copied in.
                var retValue = Activator.CreateInstance(type, new object[] { obj.Count }) as System.Array;

                for (int i = 0; i < obj.Count; i++) {
                    retValue.SetValue(obj[i], i);
                }

                return retValue;
            }

            return null;
        }

        private object setGenericProperty(Type type, System.Xml.Linq.XElement elem) {
            var typeArgs = type.GetGenericArguments();
            var arrayType = typeArgs[0].MakeArrayType();
            var collectionSerializer = default(Func<Type, System.Xml.Linq.XElement, object>);

            if (typeToSerializer_.TryGetValue(arrayType, out collectionSerializer)) {
                var rawData = collectionSerializer(arrayType, elem);

                if (rawData == null)
                    return null;

                // Passes the T[] as the only constructor argument, so type needs a constructor
                // that accepts it, such as List<T>'s one taking IEnumerable<T>.
                var retValue = Activator.CreateInstance(type, new object[] { rawData });

                return retValue;
            }

            return null;
        }

        private object setCompoundProperty(Type type, System.Xml.Linq.XElement elem) {
            var pis = default(System.Reflection.PropertyInfo[]);

            if (!typeToProperties_.TryGetValue(type, out pis))
                return null;

            var retValue = Activator.CreateInstance(type);

            foreach (var p in pis) {
                var xmlProp = elem.Element(p.Name);

                if (xmlProp == null)
                    continue;

                var deserializer = default(Func<Type, System.Xml.Linq.XElement, object>);

                if (typeToSerializer_.TryGetValue(p.PropertyType, out deserializer)) {
                    var res = deserializer(p.PropertyType, xmlProp);
                    if (res == null)
                        continue;
                    p.SetValue(retValue, res, null);
                }
            }

            return retValue;
        }
    }
}
