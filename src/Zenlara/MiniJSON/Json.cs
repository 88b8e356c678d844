using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Zenlara.MiniJSON
{
	public static class Json
	{
		// Dictionary<string, object>, List<object>, string, long, double, bool or null; null for text that isn't JSON.
		public static object Deserialize(string _Json)
		{
			if (_Json == null)
			{
				return null;
			}

			try
			{
				// The document is disposed on leaving this block, so ToObject must copy everything
				// out first; the returned objects hold no reference to it.
				using (JsonDocument Document = JsonDocument.Parse(_Json))
				{
					return ToObject(Document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object _Object, bool _Pretty)
		{
			using (MemoryStream Stream = new MemoryStream())
			{
				using (Utf8JsonWriter Writer = new Utf8JsonWriter(Stream, new JsonWriterOptions { Indented = _Pretty, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				{
					Write(Writer, _Object);
				}

				return Encoding.UTF8.GetString(Stream.ToArray());
			}
		}

		private static object ToObject(JsonElement _Element)
		{
			switch (_Element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> Dict = new Dictionary<string, object>();
					// A repeated key keeps its last value because the indexer overwrites it:
					// {"a":1,"a":2} gives a = 2.
					foreach (JsonProperty Property in _Element.EnumerateObject())
					{
						Dict[Property.Name] = ToObject(Property.Value);
					}
					return Dict;

				case JsonValueKind.Array:
					List<object> Items = new List<object>();
					foreach (JsonElement Item in _Element.EnumerateArray())
					{
						Items.Add(ToObject(Item));
					}
					return Items;

				case JsonValueKind.String:
					return _Element.GetString();

				case JsonValueKind.Number:
					long Integer;
					// For example, 3 gives a long 3, while 3.5 or 1e30 fail TryGetInt64 and come
					// back as a double.
					if (_Element.TryGetInt64(out Integer))
					{
						return Integer;
					}
					return _Element.GetDouble();

				case JsonValueKind.True:
					return true;

				case JsonValueKind.False:
					return false;

				// Both Null and Undefined end up here and give null.
				default:
					return null;
			}
		}

		private static void Write(Utf8JsonWriter _Writer, object _Value)
		{
			switch (_Value)
			{
				case null:
					_Writer.WriteNullValue();
					break;

				case string Text:
					_Writer.WriteStringValue(Text);
					break;

				case bool Flag:
					_Writer.WriteBooleanValue(Flag);
					break;

				// Keys are written with ToString, so an int key 1 becomes the property name "1".
				case IDictionary Dict:
					_Writer.WriteStartObject();
					foreach (DictionaryEntry Entry in Dict)
					{
						_Writer.WritePropertyName(Entry.Key.ToString());
						Write(_Writer, Entry.Value);
					}
					_Writer.WriteEndObject();
					break;

				case IList Items:
					_Writer.WriteStartArray();
					foreach (object Item in Items)
					{
						Write(_Writer, Item);
					}
					_Writer.WriteEndArray();
					break;

				// Every signed type and the narrower unsigned ones widen to long. ulong has its
				// own case because a value above long.MaxValue would overflow Convert.ToInt64.
				case sbyte or byte or short or ushort or int or uint or long:
					_Writer.WriteNumberValue(Convert.ToInt64(_Value));
					break;

				case ulong Big:
					_Writer.WriteNumberValue(Big);
					break;

				case decimal Dec:
					_Writer.WriteNumberValue(Dec);
					break;

				// JSON has no NaN nor infinity: those are written null.
				case float Single:
					if (float.IsFinite(Single))
						_Writer.WriteNumberValue(Single);
					else
						_Writer.WriteNullValue();
					break;

				case double Real:
					if (double.IsFinite(Real))
						_Writer.WriteNumberValue(Real);
					else
						_Writer.WriteNullValue();
					break;

				// Any other type, such as a char or an enum, is written as its ToString text in
				// quotes; an enum gives its member name.
				default:
					_Writer.WriteStringValue(_Value.ToString());
					break;
			}
		}
	}
}
