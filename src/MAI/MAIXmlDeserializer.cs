/*
 * Maps XML elements onto objects by reflection. The constructor registers converters for int,
 * uint, float, string, bool and DateTime, then walks the target type's property graph once. It
 * caches each type's properties and a converter for each property type it meets. deserialize
 * creates the root type and fills each property from the child element of the same name. Nested
 * classes, arrays, enums and generic types recurse through the shared converter table.
 */
using System;
using System.Xml.Linq;
using System.Reflection;

namespace CardMaker {
namespace MAI {

	public class MAIXmlDeserializer {

		private Type type_ = null;
		/// <summary>
		/// Property lists per type, filled by traverse and read by deserialize and
		/// setCompoundProperty.
		/// </summary>
		private System.Collections.Generic.Dictionary<Type, PropertyInfo []> typeToProperties_ = new System.Collections.Generic.Dictionary<Type, PropertyInfo []>();
		/// <summary>
		/// Converter per type; each takes the target type and the element and returns the value, or
		/// null to leave the property at its default.
		/// </summary>
		private System.Collections.Generic.Dictionary<Type, Func<Type, XElement, object>> typeToSerializer_ = new System.Collections.Generic.Dictionary<Type, Func<Type, XElement, object>>();


		public MAIXmlDeserializer(Type type) {
			type_ = type;
			typeToSerializer_.Add(typeof(int), setPrimitivePropertyInt);
			typeToSerializer_.Add(typeof(uint), setPrimitivePropertyUInt);
			typeToSerializer_.Add(typeof(float), setPrimitivePropertyFloat);
			typeToSerializer_.Add(typeof(string), setPrimitivePropertyString);
			typeToSerializer_.Add(typeof(bool), setPrimitivePropertyBool);
			typeToSerializer_.Add(typeof(DateTime), setPrimitivePropertyDateTime);

			// The walk must finish here, because both fill methods look up cached property lists
			// and return null for a type they do not find.
			traverse(type_);
		}

		public object deserialize(XElement root) {

			PropertyInfo [] properties = null;
			if (false == this.typeToProperties_.TryGetValue(this.type_, out properties)) {
				return null;
			}

			// Activator.CreateInstance(Type) needs a public parameterless constructor and throws
			// without one.
			object inst = Activator.CreateInstance(type_);

			foreach (PropertyInfo property in properties) {
				XElement elem = root.Element(property.Name);
				if (null == elem) {
					continue;
				}

				Func<Type, XElement, object> serializer = null;
				// A property whose type has no converter is skipped and keeps its default.
				if (typeToSerializer_.TryGetValue(property.PropertyType, out serializer)) {
					object value = serializer(property.PropertyType, elem);
					if (null == value) {
						continue;
					}

					property.SetValue(inst, value, null);
				}

			}

			return inst;

		}

		private void traverse(Type type) {

			if (false == typeToSerializer_.ContainsKey(type)) {
				if (type.IsEnum) {
					typeToSerializer_.Add(type, setPrimitivePropertyEnum);
				} else if (type.IsArray) {
					typeToSerializer_.Add(type, setPrimitivePropertyArray);
					traverse(type.GetElementType());
				} else {
					typeToSerializer_.Add(type, setCompoundProperty);
				}
			}

			PropertyInfo [] properties = null;

			//初期化済みか？
			if (false == typeToProperties_.TryGetValue(type, out properties)) {
				// Non-public instance properties are included, so they are also filled from
				// elements of the same name.
				properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				typeToProperties_.Add(type, properties);
			}

			if (null == properties) {
				return;
			}

			foreach (PropertyInfo property in properties) {

				Type prop_type = property.PropertyType;

				// A type is registered before it is walked, so a type that appears again,
				// including one that refers to itself, stops here instead of recursing forever.
				if (typeToSerializer_.ContainsKey(prop_type)) {
					continue;
				}

				if (prop_type.IsEnum) {
					typeToSerializer_.Add(prop_type, setPrimitivePropertyEnum);
				} else if (prop_type.IsArray) {
					typeToSerializer_.Add(prop_type, setPrimitivePropertyArray);
					traverse(prop_type.GetElementType());
				} else if (prop_type.IsGenericType) {
					Type[] generic_arguments = prop_type.GetGenericArguments();
					if (0 < generic_arguments.Length) {
						// Only the first generic argument is used; e.g. List<StringID> registers
						// StringID[] for array reading, and setGenericProperty then builds the
						// list from that array. The indexer avoids a duplicate-key throw when T[]
						// is already known.
						typeToSerializer_[generic_arguments[0].MakeArrayType()] = setPrimitivePropertyArray;
						typeToSerializer_.Add(prop_type, setGenericProperty);
						traverse(generic_arguments[0]);
					}
				} else {
					typeToSerializer_.Add(prop_type, setCompoundProperty);
					traverse(property.PropertyType);
				}

			}
		}

		private object setPrimitivePropertyInt(Type type, XElement elem) {
			// The explicit XElement conversions parse the element's text and throw FormatException
			// on text that does not parse.
			return (int)elem;
		}
		private object setPrimitivePropertyUInt(Type type, XElement elem) {
			return (uint)elem;
		}
		private object setPrimitivePropertyFloat(Type type, XElement elem) {
			return (float)elem;
		}
		private object setPrimitivePropertyString(Type type, XElement elem) {
			return (string)elem;
		}
		private object setPrimitivePropertyBool(Type type, XElement elem) {
			return (bool)elem;
		}
		private object setPrimitivePropertyDateTime(Type type, XElement elem) {
			return (DateTime)elem;
		}

		private object setPrimitivePropertyEnum(Type type, XElement elem) {
			string str = (string)elem;
			// The match against enum member names is exact. An unknown name returns null, so the
			// property keeps its default.
			if (false == Enum.IsDefined(type, str)) {
				return null;
			}

			return Enum.Parse(type, str);
		}

		private object setPrimitivePropertyArray(Type type, XElement elem) {

			Type element_type = type.GetElementType();
			Func<Type, XElement, object> serializer = null;
			if (typeToSerializer_.TryGetValue(element_type, out serializer)) {
				System.Collections.Generic.List<object> list = new System.Collections.Generic.List<object>();

				string alias;
				// Child element names come from the alias table when it has the element type,
				// otherwise from the type's short name.
				if (false == MAIXmlStatic.TypeAliases.TryGetValue(element_type, out alias)) {
					alias = element_type.Name;
				}

				foreach (XElement child in elem.Elements(alias)) {
					object value = serializer(element_type, child);
					// Items that convert to null are dropped, so the array can be shorter than the
					// number of child elements.
					if (null == value) {
						continue;
					}
					list.Add(value);
				}
				Array array = Activator.CreateInstance(type, new object[]{list.Count}) as Array;
				for (int i = 0; i < list.Count; i++) {
					array.SetValue(list[i], i);
				}
				return array;
			}
			return null;
		}

		private object setGenericProperty(Type type, XElement elem) {

			Type [] types = type.GetGenericArguments();
			Type array_type = types[0].MakeArrayType();

			Func<Type, XElement, object> serializer = null;
			if (typeToSerializer_.TryGetValue(array_type, out serializer)) {
				object value = serializer(array_type, elem);
				if (null == value) {
					return null;
				}
				
				// The generic type needs a constructor that takes the array, such as
				// List<T>(IEnumerable<T>).
				object array = Activator.CreateInstance(type, new object [] {value});

				return array;
			}

			return null;
		}

		/// <summary>
		/// Works like deserialize, but for a nested type whose properties were cached during the
		/// constructor's walk.
		/// </summary>
		private object setCompoundProperty(Type type, XElement elem) {

			PropertyInfo [] properties = null;
			if (false == typeToProperties_.TryGetValue(type, out properties)) {
				return null;
			}

			object inst = Activator.CreateInstance(type);

			foreach (PropertyInfo property in properties) {
				XElement child = elem.Element(property.Name);
				if (null == child) {
					continue;
				}

				Func<Type, XElement, object> serializer = null;
				if (typeToSerializer_.TryGetValue(property.PropertyType, out serializer)) {
					object value = serializer(property.PropertyType, child);
					if (null == value) {
						continue;
					}

					property.SetValue(inst, value, null);
				}

			}

			return inst;

		}
	}
}
}
