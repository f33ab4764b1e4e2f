/*
 * Maps XML elements onto object properties by reflection, for a root type fixed at construction.
 * The constructor seeds converters for a few primitive types, then walks the root's property graph
 * once. That walk caches each type's properties and picks a converter per type: enum, array,
 * generic wrapper or compound. deserialize and setCompoundProperty then match each property to the
 * child element of the same name and run its converter; a missing element or a null conversion
 * leaves the property at its default.
 */
using System;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Reflection;

namespace CardMaker.CHU
{
	internal static class CHUXmlStatic
	{
		/// <summary>
		/// Arrays of these types read child elements named by the C# keyword, so an int[] reads
		/// &lt;int&gt; children. Other element types use Type.Name.
		/// </summary>
		public static readonly Dictionary<Type, string> TypeAliases = new Dictionary<Type, string>()
		{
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

	public class CHUXmlDeserializer
	{
		public CHUXmlDeserializer(Type type)
		{
			type_ = type;

			typeToSerializer_.Add(typeof(int), setPrimitivePropertyInt);
			typeToSerializer_.Add(typeof(uint), setPrimitivePropertyUInt);
			typeToSerializer_.Add(typeof(float), setPrimitivePropertyFloat);
			typeToSerializer_.Add(typeof(string), setPrimitivePropertyString);
			typeToSerializer_.Add(typeof(bool), setPrimitivePropertyBool);
			typeToSerializer_.Add(typeof(DateTime), setPrimitivePropertyDateTime);

			// Traversal comes after the primitive seeds, so those types are not classified as
			// compound.
			traverse(type_);
		}

		public object deserialize(XElement root)
		{
			PropertyInfo[] properties = null;
			if (!typeToProperties_.TryGetValue(type_, out properties))
			{
				return null;
			}

			// Needs a public parameterless constructor on the root type.
			object result = Activator.CreateInstance(type_);
			foreach (PropertyInfo property in properties)
			{
				XElement child = root.Element(property.Name);
				if (null == child)
				{
					continue;
				}

				Func<Type, XElement, object> serializer = null;
				// A property whose type has no converter is skipped without error.
				if (typeToSerializer_.TryGetValue(property.PropertyType, out serializer))
				{
					object value = serializer(property.PropertyType, child);
					if (null == value)
					{
						continue;
					}
					property.SetValue(result, value, null);
				}

			}

			return result;
		}

		/// <summary>
		/// Registers a converter for a type that has none, caches its public and non-public
		/// instance properties, then recurses into each property type not yet registered. Each type
		/// is registered before the recursion into it, so self-referencing or cyclic types stop the
		/// walk.
		/// </summary>
		private void traverse(Type type)
		{
			if (!typeToSerializer_.ContainsKey(type))
			{
				if (type.IsEnum)
				{
					typeToSerializer_.Add(type, setPrimitivePropertyEnum);
				}
				else if (type.IsArray)
				{
					typeToSerializer_.Add(type, setPrimitivePropertyArray);
					traverse(type.GetElementType() );
				}
				else
				{
					typeToSerializer_.Add(type, setCompoundProperty);
				}
			}

			PropertyInfo[] properties = null;
			if (!typeToProperties_.TryGetValue(type, out properties))
			{
				properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				typeToProperties_.Add(type, properties);
			}

			if (null == properties)
			{
				return;
			}

			foreach (PropertyInfo property in properties)
			{
				Type childType = property.PropertyType;
				if (typeToSerializer_.ContainsKey(childType))
				{
					continue;
				}

				if (childType.IsEnum)
				{
					typeToSerializer_.Add(childType, setPrimitivePropertyEnum);
				}
				else if (childType.IsArray)
				{
					typeToSerializer_.Add(childType, setPrimitivePropertyArray);
					traverse(childType.GetElementType() );
				}
				else if (childType.IsGenericType)
				{
					Type[] genericTypes = childType.GetGenericArguments();
					if (0 < genericTypes.Length)
					{
						Type typeOfArray = genericTypes[0].MakeArrayType();
						// The indexer is used instead of Add because another property may already
						// have registered this array type.
						typeToSerializer_[typeOfArray] = setPrimitivePropertyArray;
						typeToSerializer_.Add(childType, setGenericProperty);
						traverse(genericTypes[0]);
					}
				}
				else
				{
					typeToSerializer_.Add(childType, setCompoundProperty);
					traverse(property.PropertyType);
				}
			}
		}

		/// <summary>
		/// These casts use XElement's explicit operators. The numeric, bool and DateTime ones throw
		/// FormatException on malformed text instead of returning null.
		/// </summary>
		private object setPrimitivePropertyInt(Type type, XElement elem)
		{
			return( (int)elem );
		}
		private object setPrimitivePropertyUInt(Type type, XElement elem)
		{
			return((uint)elem);
		}
		private object setPrimitivePropertyFloat(Type type, XElement elem)
		{
			return( (float)elem );
		}
		private object setPrimitivePropertyString(Type type, XElement elem)
		{
			return( (string)elem );
		}
		private object setPrimitivePropertyBool(Type type, XElement elem)
		{
			return( (bool)elem );
		}
		private object setPrimitivePropertyDateTime(Type type, XElement elem)
		{
			return ((DateTime)elem);
		}

		/// <summary>
		/// Accepts only integer text naming a defined value, such as "2" for an enum with a member
		/// of value 2. A member name or an undefined number returns null.
		/// </summary>
		private object setPrimitivePropertyEnum(Type type, XElement elem)
		{
			string value	= (string)elem;
			int enumValue	= 0;
			if (!int.TryParse(value, out enumValue))
			{
				return null;
			}
			if (!Enum.IsDefined(type, enumValue))
			{
				return null;
			}
			return Enum.Parse(type, value);
		}
		/// <summary>
		/// Returns null when the element type has no converter.
		/// </summary>
		private object setPrimitivePropertyArray(Type type, XElement elem)
		{
			Type elementType = type.GetElementType();
			Func<Type, XElement, object> serializer = null;
			if (typeToSerializer_.TryGetValue(elementType, out serializer))
			{
				List<object> list = new List<object>();
				string elementTypeName;
				if (!CHUXmlStatic.TypeAliases.TryGetValue(elementType, out elementTypeName))
				{
					elementTypeName = elementType.Name;
				}
				foreach (XElement child in elem.Elements(elementTypeName))
				{
					object value = serializer(elementType, child);
					if (null == value)
					{
						continue;
					}
					list.Add(value);
				}
				// Children that fail to convert are dropped, so the array can be shorter than the
				// child count.
				Array result = Activator.CreateInstance(type, new object[] { list.Count }) as Array;
				for (int i = 0; i < list.Count; ++i)
				{
					result.SetValue(list[i], i);
				}
				return result;
			}

			return null;
		}
		/// <summary>
		/// Reads the children as an array of the first type argument, then passes that array to a
		/// one-argument constructor of the generic type.
		/// </summary>
		private object setGenericProperty(Type type, XElement elem)
		{
			Type[] genericTypes = type.GetGenericArguments();
			Type typeOfArray = genericTypes[0].MakeArrayType();

			Func<Type, XElement, object> serializer = null;
			if (typeToSerializer_.TryGetValue(typeOfArray, out serializer))
			{
				object innnerValue = serializer(typeOfArray, elem);
				if (null == innnerValue)
				{
					return null;
				}
				object result = Activator.CreateInstance(type, new object[] { innnerValue });
				return result;
			}

			return null;
		}
		/// <summary>
		/// Works like deserialize for nested types and returns null for types never traversed.
		/// </summary>
		private object setCompoundProperty(Type type, XElement elem)
		{
			PropertyInfo[] properties = null;
			if (!typeToProperties_.TryGetValue(type, out properties))
			{
				return null;
			}

			object result = Activator.CreateInstance(type);
			foreach (PropertyInfo property in properties)
			{
				XElement child = elem.Element(property.Name);
				if (null == child)
				{
					continue;
				}

				Func<Type, XElement, object> serializer = null;
				if (typeToSerializer_.TryGetValue(property.PropertyType, out serializer))
				{
					object value = serializer(property.PropertyType, child);
					if (null == value)
					{
						continue;
					}
					property.SetValue(result, value, null);
				}
			}

			return result;
		}

		private Type type_;
		/// <summary>
		/// Both caches are filled during construction and only read afterwards.
		/// </summary>
		private Dictionary<Type, PropertyInfo[]> typeToProperties_ = new Dictionary<Type, PropertyInfo[]>();
		private Dictionary<Type, Func<Type,XElement,object>> typeToSerializer_ = new Dictionary<Type, Func<Type, XElement, object>>();
	}
}
