/*
 * Converts a tree of plain values, lists and dictionaries into a compact tagged byte array and
 * back. Serialize runs the same Store methods twice over shared static fields. A measuring pass
 * with writes switched off sums each value's byte size; then a buffer of that size plus a
 * four-byte header is allocated and a second pass writes the data. Each value is one EDataType tag
 * byte followed by its payload, and lists and dictionaries carry a byte-size, a content type and a
 * count before their elements. Deserialize checks the header, then ReadObject dispatches on each
 * tag and recurses into containers, turning bounds failures into a logged null. All state is
 * static, so calls must not overlap.
 */
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenlara
{
    public static class BinSerializer
    {
        /// <summary>
        /// Prefix added to most of the log and exception messages raised in this class.
        /// </summary>
        private const string _TAG = "[BinarySerializer] ";

        /// <summary>
        /// The working byte array: the output being filled during Serialize, or the caller's own
        /// array during Deserialize. Serialize returns this same array.
        /// </summary>
        private static byte[] m_Buffer;
        /// <summary>
        /// Next byte to write or read in m_Buffer. Each Store and Read method advances it by
        /// exactly the bytes it handles, so values must be read in the order they were written.
        /// </summary>
        private static uint m_Pointer;
        /// <summary>
        /// False during Serialize's measuring pass, when Store methods only return sizes and write
        /// nothing. True while writing and throughout Deserialize.
        /// </summary>
        private static bool m_ReadWrite = false;

        /// <summary>
        /// Tag byte written before every value and also used as the content-type byte of lists and
        /// dictionaries. The numeric values are stored in the data, so reordering or renumbering
        /// members makes existing byte arrays read as other types. After NULL = 0 the members count
        /// up, giving QUAT 14 and ULONG 17.
        /// </summary>
        private enum EDataType
        {
            NULL = 0,
            BYTE,
            SHORT,
            INT,
            LONG,
            FLOAT,
            DOUBLE,
            BOOLEAN,
            LIST,
            STRING,
            DICTIONARY,
            VECTOR2,
            VECTOR3,
            VECTOR4,
            QUAT,
            USHORT,
            UINT,
            ULONG,
            /// <summary>
            /// Written only as a list or dictionary content type, for mixed or empty containers.
            /// ReadObject has no case for it as a value tag.
            /// </summary>
            OBJECT = 254,
            /// <summary>
            /// Returned by GetDataType for unsupported values, and used as a not-yet-set marker by
            /// CheckDictContent and the readers.
            /// </summary>
            INVALID = 255
        }

        /// <summary>
        /// Maps a value to the tag its Store method would write; it is used only to work out the
        /// shared content type of lists and dictionaries. The checks mirror StoreObject's branches.
        /// A char maps to STRING because it is stored as a one-character string, and a decimal maps
        /// to DOUBLE because it is converted before storing. Unity vector and quaternion types are
        /// matched by exact runtime type.
        /// </summary>
        private static EDataType GetDataType(object _Obj)
        {

            if (_Obj == null)
            {
                return EDataType.NULL;
            }
            if (_Obj is string)
            {
                return EDataType.STRING;
            }
            if (_Obj is bool)
            {
                return EDataType.BOOLEAN;
            }
            if (_Obj is IList)
            {
                return EDataType.LIST;
            }
            if (_Obj is IDictionary)
            {
                return EDataType.DICTIONARY;
            }
            if (_Obj is char)
            {
                return EDataType.STRING;
            }
            if (_Obj is byte)
            {
                return EDataType.BYTE;
            }
            if (_Obj is short)
            {
                return EDataType.SHORT;
            }
            if (_Obj is ushort)
            {
                return EDataType.USHORT;
            }
            if (_Obj is int)
            {
                return EDataType.INT;
            }
            if (_Obj is uint)
            {
                return EDataType.UINT;
            }
            if (_Obj is long)
            {
                return EDataType.LONG;
            }
            if (_Obj is ulong)
            {
                return EDataType.ULONG;
            }
            if (_Obj is float)
            {
                return EDataType.FLOAT;
            }
            if (_Obj is double || _Obj is decimal)
            {
                return EDataType.DOUBLE;
            }
            if (_Obj.GetType() == typeof(Quaternion))
            {
                return EDataType.QUAT;
            }
            if (_Obj.GetType() == typeof(Vector4))
            {
                return EDataType.VECTOR4;
            }
            if (_Obj.GetType() == typeof(Vector3))
            {
                return EDataType.VECTOR3;
            }
            if (_Obj.GetType() == typeof(Vector2))
            {
                return EDataType.VECTOR2;
            }
            // Unsupported values log here and map to INVALID; StoreObject logs its own error for
            // the same value.
            Debug.LogError(_TAG + "Unkown object type: " + (_Obj.GetType()));
            return EDataType.INVALID;
        }

        /// <summary>
        /// Each Store method writes a tag byte and its payload only when m_ReadWrite is set, but
        /// returns the same byte count either way. That is what lets the measuring pass size the
        /// buffer exactly. BYTE takes 2 bytes: the tag and the value.
        /// </summary>
        private static uint StoreByte(byte _Val)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.BYTE;
                m_Buffer[m_Pointer++] = _Val;
            }
            return 2;
        }

        /// <summary>
        /// Writes the value low byte first after the tag, 3 bytes in all. For -2 (0xFFFE) the bytes
        /// are FE, FF, because the &amp; 0xFF keeps only one byte's bits after the sign-extending
        /// shift.
        /// </summary>
        private static uint StoreShort(short _Val)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.SHORT;
                m_Buffer[m_Pointer++] = (byte)(_Val & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 8) & 0xFF);
            }
            return 3;
        }

        /// <summary>
        /// Same bytes as StoreShort but under the USHORT tag; 65535 is written as FF FF.
        /// </summary>
        private static uint StoreUShort(ushort _Val)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.USHORT;
                m_Buffer[m_Pointer++] = (byte)(_Val & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 8) & 0xFF);
            }
            return 3;
        }

        /// <summary>
        /// Four payload bytes, low byte first. After the INT tag, 258 is written as 02 01 00 00, 5
        /// bytes in total.
        /// </summary>
        private static uint StoreInt(int _Val)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.INT;
                m_Buffer[m_Pointer++] = (byte)(_Val & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 8) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 16) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 24) & 0xFF);
            }
            return 5;
        }

        /// <summary>
        /// Same layout as StoreInt under the UINT tag; 4294967295 becomes FF FF FF FF.
        /// </summary>
        private static uint StoreUInt(uint _Val)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.UINT;
                m_Buffer[m_Pointer++] = (byte)(_Val & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 8) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 16) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 24) & 0xFF);
            }
            return 5;
        }

        /// <summary>
        /// Eight payload bytes, low byte first, after the tag, 9 bytes in all. ReadLong reassembles
        /// them in the same order.
        /// </summary>
        private static uint StoreLong(long _Val)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.LONG;
                m_Buffer[m_Pointer++] = (byte)((_Val) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 8) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 16) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 24) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 32) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 40) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 48) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 56) & 0xFF);
            }
            return 9;
        }

        /// <summary>
        /// Same layout as StoreLong, so the two are told apart only by their tag byte.
        /// </summary>
        private static uint StoreULong(ulong _Val)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.ULONG;
                m_Buffer[m_Pointer++] = (byte)((_Val) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 8) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 16) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 24) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 32) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 40) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 48) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Val >> 56) & 0xFF);
            }
            return 9;
        }

        /// <summary>
        /// The float payload comes from BitConverter, so its byte order is the machine's own rather
        /// than the fixed low-byte-first order used for integers. ReadFloat also uses BitConverter
        /// and reads it back in that same machine order.
        /// </summary>
        private static uint StoreFloat(float _Val)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.FLOAT;
                byte[] buffer = System.BitConverter.GetBytes(_Val);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }
            }
            return 5;
        }

        /// <summary>
        /// Same scheme as StoreFloat with 8 payload bytes; decimals arrive here already converted
        /// to double by StoreObject.
        /// </summary>
        private static uint StoreDouble(double _Val)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.DOUBLE;
                byte[] buffer = System.BitConverter.GetBytes(_Val);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }
            }
            return 9;
        }

        /// <summary>
        /// true is stored as 1 and false as 0; ReadBool treats any non-zero byte as true.
        /// </summary>
        private static uint StoreBool(bool _Val)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.BOOLEAN;
                m_Buffer[m_Pointer++] = (byte)((_Val == false) ? 0 : 1);
            }
            return 2;
        }

        /// <summary>
        /// A null is only its tag byte, with no payload.
        /// </summary>
        private static uint StoreNull()
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.NULL;
            }
            return 1;
        }

        /// <summary>
        /// Writes the tag, then the UTF-8 byte length as four bytes low byte first, then the bytes.
        /// The length counts encoded bytes, not characters: "é" is 2 bytes, so "hé" stores length 3
        /// and takes 8 bytes in total.
        /// </summary>
        private static uint StoreString(string _Val)
        {
            // Encoding runs in both passes because the returned size depends on the encoded
            // length.
            byte[] buffer = Encoding.UTF8.GetBytes(_Val);
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.STRING;
                m_Buffer[m_Pointer++] = (byte)((buffer.Length) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((buffer.Length >> 8) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((buffer.Length >> 16) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((buffer.Length >> 24) & 0xFF);

                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }
            }
            return (uint)(5 + buffer.Length);
        }

        /// <summary>
        /// Returns the first element's tag if every element shares it, or OBJECT as soon as one
        /// differs. For [1, 2, 3] it yields INT; for [1, "a"] it yields OBJECT. ReadList uses this
        /// byte to choose a typed list.
        /// </summary>
        private static EDataType CheckListContent(IList _List)
        {
            if (_List.Count > 0)
            {
                EDataType baseType = GetDataType(_List[0]);
                for (int i = 1; i < _List.Count; i++)
                {
                    if (GetDataType(_List[i]) != baseType)
                    {
                        return EDataType.OBJECT;
                    }
                }
                return baseType;
            }
            // An empty list is marked OBJECT, which ReadList turns into an empty List<object>.
            Debug.LogWarning(_TAG + "Empty array or list doesn't have a data type!");
            return EDataType.OBJECT;
        }

        /// <summary>
        /// Layout is the LIST tag, four bytes of element-data size, a content-type byte, four bytes
        /// of count, then each element with its own tag. The header is 10 bytes, hence the + 10.
        /// The element-data size is unknown until the elements are stored, so those four bytes are
        /// skipped and filled in afterwards. For a List&lt;int&gt; holding 1 and 2, each element is
        /// 5 bytes, so _Remeasure is 10 and the list takes 20 bytes.
        /// </summary>
        private static uint StoreList(IList _List)
        {
            uint _Remeasure = 0;
            // Position of the LIST tag, kept so the size field in the next four bytes can be
            // patched once the elements are written.
            uint _RemeasurePointer = m_Pointer;

            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.LIST;
                // Leaves room for the size, which is not known yet.
                m_Pointer += 4;
                // CheckListContent is reached only in the writing pass, so its empty-list warning
                // is logged once per empty list in each Serialize call.
                m_Buffer[m_Pointer++] = (byte)CheckListContent(_List);
                m_Buffer[m_Pointer++] = (byte)(_List.Count & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_List.Count >> 8) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_List.Count >> 16) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_List.Count >> 24) & 0xFF);
            }

            // Elements are stored recursively in both passes. _Remeasure sums their sizes,
            // including each element's own tag byte, which ReadList skips for typed lists.
            for (int i = 0; i < _List.Count; i++)
            {
                object element = _List[i];
                _Remeasure += StoreObject(element);
            }
            if (m_ReadWrite)
            {
                // Backfills the size field now that the element bytes are counted; ReadList checks
                // this size against the bytes left in the buffer.
                m_Buffer[_RemeasurePointer + 1] = (byte)(_Remeasure & 0xFF);
                m_Buffer[_RemeasurePointer + 2] = (byte)((_Remeasure >> 8) & 0xFF);
                m_Buffer[_RemeasurePointer + 3] = (byte)((_Remeasure >> 16) & 0xFF);
                m_Buffer[_RemeasurePointer + 4] = (byte)((_Remeasure >> 24) & 0xFF);
            }
            return _Remeasure + 10;
        }

        /// <summary>
        /// Works like CheckListContent but over the dictionary's values only, since keys are stored
        /// as strings. INVALID marks that no value has been seen yet. An empty dictionary gives
        /// OBJECT, without a warning.
        /// </summary>
        private static EDataType CheckDictContent(IDictionary _Dict)
        {
            if (_Dict.Count > 0)
            {
                EDataType baseType = EDataType.INVALID;
                foreach (object element in _Dict.Values)
                {
                    if (baseType == EDataType.INVALID)
                    {
                        baseType = GetDataType(element);
                        continue;
                    }
                    else if (GetDataType(element) != baseType)
                    {
                        return EDataType.OBJECT;
                    }
                }
                return baseType;
            }
            return EDataType.OBJECT;
        }

        /// <summary>
        /// Uses the same 10-byte header as StoreList, with the size field backfilled. Each entry is
        /// a tagged string key followed by the tagged value. For { "a": 7 } the key takes 6 bytes
        /// and the value 5, so _Remeasure is 11 and the dictionary takes 21 bytes.
        /// </summary>
        private static uint StoreDictionary(IDictionary _Dict)
        {
            uint _Remeasure = 0;
            uint _RemeasurePointer = m_Pointer;

            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.DICTIONARY;
                m_Pointer += 4;
                m_Buffer[m_Pointer++] = (byte)CheckDictContent(_Dict);
                m_Buffer[m_Pointer++] = (byte)(_Dict.Count & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Dict.Count >> 8) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Dict.Count >> 16) & 0xFF);
                m_Buffer[m_Pointer++] = (byte)((_Dict.Count >> 24) & 0xFF);
            }

            foreach (object key in _Dict.Keys)
            {
                // Keys of any type are written through ToString, so reading back gives string
                // keys. If two keys have the same text, the later value wins when read.
                _Remeasure += StoreString(key.ToString());
                _Remeasure += StoreObject(_Dict[key]);
            }
            if (m_ReadWrite)
            {
                m_Buffer[_RemeasurePointer + 1] = (byte)(_Remeasure & 0xFF);
                m_Buffer[_RemeasurePointer + 2] = (byte)((_Remeasure >> 8) & 0xFF);
                m_Buffer[_RemeasurePointer + 3] = (byte)((_Remeasure >> 16) & 0xFF);
                m_Buffer[_RemeasurePointer + 4] = (byte)((_Remeasure >> 24) & 0xFF);
            }
            return _Remeasure + 10;
        }

        /// <summary>
        /// Tag plus x and y as 4-byte BitConverter floats, 9 bytes; ReadVector2 reads them in the
        /// same order.
        /// </summary>
        private static uint StoreVector2(Vector2 _Vec)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.VECTOR2;

                byte[] buffer = System.BitConverter.GetBytes(_Vec.x);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }

                buffer = System.BitConverter.GetBytes(_Vec.y);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }
            }
            return 9;
        }

        /// <summary>
        /// Tag plus x, y and z as 4-byte floats, 13 bytes.
        /// </summary>
        private static uint StoreVector3(Vector3 _Vec)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.VECTOR3;

                byte[] buffer = System.BitConverter.GetBytes(_Vec.x);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }

                buffer = System.BitConverter.GetBytes(_Vec.y);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }

                buffer = System.BitConverter.GetBytes(_Vec.z);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }
            }
            return 13;
        }

        /// <summary>
        /// Tag plus x, y, z and w as 4-byte floats, 17 bytes.
        /// </summary>
        private static uint StoreVector4(Vector4 _Vec)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.VECTOR4;

                byte[] buffer = System.BitConverter.GetBytes(_Vec.x);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }

                buffer = System.BitConverter.GetBytes(_Vec.y);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }

                buffer = System.BitConverter.GetBytes(_Vec.z);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }

                buffer = System.BitConverter.GetBytes(_Vec.w);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }
            }
            return 17;
        }

        /// <summary>
        /// Written in x, y, z, w order, 17 bytes, matching the constructor argument order ReadQuat
        /// uses.
        /// </summary>
        private static uint StoreQuat(Quaternion _Quat)
        {
            if (m_ReadWrite)
            {
                m_Buffer[m_Pointer++] = (byte)EDataType.QUAT;

                byte[] buffer = System.BitConverter.GetBytes(_Quat.x);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }

                buffer = System.BitConverter.GetBytes(_Quat.y);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }

                buffer = System.BitConverter.GetBytes(_Quat.z);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }

                buffer = System.BitConverter.GetBytes(_Quat.w);
                for (int i = 0; i < buffer.Length; i++)
                {
                    m_Buffer[m_Pointer] = buffer[i];
                    ++m_Pointer;
                }
            }
            return 17;
        }

        /// <summary>
        /// Sends a value to its Store method and returns that method's byte count, so the same call
        /// both measures and writes depending on m_ReadWrite. IList also matches arrays, so a
        /// byte[] is stored as a list of tagged bytes and read back as a List&lt;object&gt;. Each
        /// integer type goes to its own method, a char becomes a one-character string and a decimal
        /// becomes a double.
        /// </summary>
        private static uint StoreObject(object _Obj)
        {
            if (_Obj == null)
            {
                return StoreNull();
            }
            if (_Obj is string)
            {
                return StoreString(_Obj as string);
            }
            if (_Obj is bool)
            {
                return StoreBool((bool)_Obj);
            }
            if (_Obj is IList)
            {
                return StoreList(_Obj as IList);
            }
            if (_Obj is IDictionary)
            {
                return StoreDictionary(_Obj as IDictionary);
            }
            if (_Obj is char)
            {
                return StoreString(_Obj.ToString());
            }
            if (_Obj is byte)
            {
                return StoreByte(System.Convert.ToByte(_Obj));
            }
            // Unsigned types are checked before signed ones here, unlike in GetDataType. Each
            // boxed value matches only its exact type, so the order does not change the result.
            if (_Obj is ushort)
            {
                return StoreUShort(System.Convert.ToUInt16(_Obj));
            }
            if (_Obj is short)
            {
                return StoreShort(System.Convert.ToInt16(_Obj));
            }
            if (_Obj is uint)
            {
                return StoreUInt(System.Convert.ToUInt32(_Obj));
            }
            if (_Obj is int)
            {
                return StoreInt(System.Convert.ToInt32(_Obj));
            }
            if (_Obj is ulong)
            {
                return StoreULong(System.Convert.ToUInt64(_Obj));
            }
            if (_Obj is long)
            {
                return StoreLong(System.Convert.ToInt64(_Obj));
            }
            if (_Obj is float)
            {
                return StoreFloat((float)_Obj);
            }
            if (_Obj is double || _Obj is decimal)
            {
                return StoreDouble(System.Convert.ToDouble(_Obj));
            }
            if (_Obj is Vector2)
            {
                return StoreVector2((Vector2)_Obj);
            }
            if (_Obj is Vector3)
            {
                return StoreVector3((Vector3)_Obj);
            }
            if (_Obj is Vector4)
            {
                return StoreVector4((Vector4)_Obj);
            }
            if (_Obj is Quaternion)
            {
                return StoreQuat((Quaternion)_Obj);
            }

            // Unsupported values write nothing and count 0 bytes in both passes, so the buffer
            // size still matches what the writing pass fills.
            Debug.LogError(_TAG + "Unsupported object type: " + (_Obj.GetType()));
            return 0;
        }

        /// <summary>
        /// Throws ArgumentException when a length read from the data is negative or larger than the
        /// bytes left after m_Pointer; Deserialize catches it. With a 10-byte buffer and m_Pointer
        /// at 8, a length of 3 throws and a length of 2 passes. The long parameter keeps uint sizes
        /// above int range from wrapping before the comparison.
        /// </summary>
        private static void CheckRemaining(long _Bytes)
        {
            if (_Bytes < 0 || _Bytes > m_Buffer.Length - (long)m_Pointer)
            {
                throw new ArgumentException(_TAG + "Data exceeds buffer");
            }
        }

        /// <summary>
        /// Read methods run after ReadObject has consumed the tag byte and expect m_Pointer at the
        /// payload. Reading past the array end throws IndexOutOfRangeException, which Deserialize
        /// catches.
        /// </summary>
        private static byte ReadByte()
        {
            return m_Buffer[m_Pointer++];
        }

        /// <summary>
        /// Rebuilds the value low byte first: bytes 34 12 give 0x1234 (4660). The high byte is
        /// shifted as an int and cast back, so bytes 01 FF give -255, as StoreShort wrote it.
        /// </summary>
        private static short ReadShort()
        {
            short val = m_Buffer[m_Pointer++];
            val |= (short)(m_Buffer[m_Pointer++] << 8);
            return val;
        }

        private static ushort ReadUShort()
        {
            ushort val = m_Buffer[m_Pointer++];
            val |= (ushort)(m_Buffer[m_Pointer++] << 8);
            return val;
        }

        /// <summary>
        /// Four bytes, low byte first. The top byte shifted by 24 can set the sign bit, so 01 00 00
        /// 80 gives -2147483647.
        /// </summary>
        private static int ReadInt()
        {
            int val = 0;
            val = m_Buffer[m_Pointer++];
            val |= (int)(m_Buffer[m_Pointer++] << 8);
            val |= (int)(m_Buffer[m_Pointer++] << 16);
            val |= (int)(m_Buffer[m_Pointer++] << 24);
            return val;
        }

        private static uint ReadUInt()
        {
            uint val = 0;
            val = m_Buffer[m_Pointer++];
            val |= (uint)(m_Buffer[m_Pointer++] << 8);
            val |= (uint)(m_Buffer[m_Pointer++] << 16);
            val |= (uint)(m_Buffer[m_Pointer++] << 24);
            return val;
        }
        /// <summary>
        /// The lowest bytes stay in int range when shifted. The higher ones are widened to long
        /// before shifting so bits 32 to 63 are kept.
        /// </summary>
        private static long ReadLong()
        {
            long val = 0;
            val = (int)m_Buffer[m_Pointer++];
            val |= ((int)m_Buffer[m_Pointer++]) << 8;
            val |= ((int)m_Buffer[m_Pointer++]) << 16;
            val |= ((long)(int)m_Buffer[m_Pointer++]) << 24;
            val |= ((long)(int)m_Buffer[m_Pointer++]) << 32;
            val |= ((long)(int)m_Buffer[m_Pointer++]) << 40;
            val |= ((long)(int)m_Buffer[m_Pointer++]) << 48;
            val |= ((long)(int)m_Buffer[m_Pointer++]) << 56;
            return val;
        }

        /// <summary>
        /// Each byte is widened to ulong before shifting, so FF in the last position sets the top
        /// bit with no sign effects.
        /// </summary>
        private static ulong ReadULong()
        {
            ulong val = 0;
            val = (ulong)m_Buffer[m_Pointer++];
            val |= ((ulong)m_Buffer[m_Pointer++]) << 8;
            val |= ((ulong)m_Buffer[m_Pointer++]) << 16;
            val |= ((ulong)m_Buffer[m_Pointer++]) << 24;
            val |= ((ulong)m_Buffer[m_Pointer++]) << 32;
            val |= ((ulong)m_Buffer[m_Pointer++]) << 40;
            val |= ((ulong)m_Buffer[m_Pointer++]) << 48;
            val |= ((ulong)m_Buffer[m_Pointer++]) << 56;
            return val;
        }

        /// <summary>
        /// Reads four bytes with BitConverter at the current position, matching StoreFloat's byte
        /// order, then moves past them.
        /// </summary>
        private static float ReadFloat()
        {
            float val = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            return val;
        }

        private static double ReadDouble()
        {
            double val = System.BitConverter.ToDouble(m_Buffer, (int)m_Pointer);
            m_Pointer += 8;
            return val;
        }

        /// <summary>
        /// Any non-zero byte reads as true.
        /// </summary>
        private static bool ReadBool()
        {
            return m_Buffer[m_Pointer++] > 0;
        }

        /// <summary>
        /// Reads the four-byte UTF-8 length low byte first, then decodes that many bytes. A length
        /// with the top bit set comes out negative and CheckRemaining rejects it. CheckRemaining
        /// also rejects a length longer than the rest of the buffer, before GetString can read out
        /// of range.
        /// </summary>
        private static string ReadString()
        {
            int size = 0;
            size = m_Buffer[m_Pointer++];
            size |= (int)(m_Buffer[m_Pointer++] << 8);
            size |= (int)(m_Buffer[m_Pointer++] << 16);
            size |= (int)(m_Buffer[m_Pointer++] << 24);
            CheckRemaining(size);
            string result = string.Empty;
            if (m_ReadWrite)
            {
                result = System.Text.Encoding.UTF8.GetString(m_Buffer, (int)m_Pointer, size);
            }
            // The pointer moves by the byte length, not the character count, so it lands on the
            // next tag.
            m_Pointer += (uint)size;
            return result;
        }

        /// <summary>
        /// Reads x then y, 4 bytes each, in the order StoreVector2 wrote them.
        /// </summary>
        private static Vector2 ReadVector2()
        {
            float x = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            float y = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            return new Vector2(x, y);
        }

        private static Vector3 ReadVector3()
        {
            float x = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            float y = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            float z = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            return new Vector3(x, y, z);
        }

        private static Vector4 ReadVector4()
        {
            float x = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            float y = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            float z = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            float w = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            return new Vector4(x, y, z, w);
        }

        /// <summary>
        /// Reads x, y, z and w in the order StoreQuat wrote them and passes them to the constructor
        /// in that order.
        /// </summary>
        private static Quaternion ReadQuat()
        {
            float x = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            float y = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            float z = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            float w = System.BitConverter.ToSingle(m_Buffer, (int)m_Pointer);
            m_Pointer += 4;
            return new Quaternion(x, y, z, w);
        }

        /// <summary>
        /// Reads the rest of the header StoreList wrote, after ReadObject has taken the LIST tag:
        /// the element-data size, the content type and the count. For content types INT, UINT,
        /// LONG, FLOAT, DOUBLE, BOOLEAN and STRING it builds a List of that element type. Every
        /// other content type, including OBJECT, BYTE, SHORT and the vectors, yields a
        /// List&lt;object&gt; filled through ReadObject. So a serialized List&lt;short&gt; comes
        /// back as a List&lt;object&gt; of shorts.
        /// </summary>
        private static object ReadList()
        {
            uint _Size = 0;
            _Size = m_Buffer[m_Pointer++];
            _Size |= (uint)(m_Buffer[m_Pointer++] << 8);
            _Size |= (uint)(m_Buffer[m_Pointer++] << 16);
            _Size |= (uint)(m_Buffer[m_Pointer++] << 24);

            // Selects the branch below; bytes that match none of the typed cases fall to the
            // default branch.
            EDataType _BaseType = (EDataType)m_Buffer[m_Pointer++];

            int _Count = 0;
            _Count = m_Buffer[m_Pointer++];
            _Count |= (int)(m_Buffer[m_Pointer++] << 8);
            _Count |= (int)(m_Buffer[m_Pointer++] << 16);
            _Count |= (int)(m_Buffer[m_Pointer++] << 24);

            // Both header values are checked before the loop. The size must fit in the remaining
            // buffer, and so must the count, since every stored element takes at least one byte.
            CheckRemaining(_Size);
            CheckRemaining(_Count);

            if (m_ReadWrite)
            {
                switch (_BaseType)
                {
                    case EDataType.INT:
                        List<int> _IntList = new List<int>();
                        for (int _i = 0; _i < _Count; _i++)
                        {
                            // Skips each element's own tag byte, which the content type already
                            // gives. For [1, 2], the bytes INT 01 00 00 00 INT 02 00 00 00 are
                            // read as two skips and two ReadInt calls.
                            m_Pointer++;    //offset
                            _IntList.Add(ReadInt());
                        }
                        return _IntList;

                    case EDataType.UINT:
                        List<uint> _UIntList = new List<uint>();
                        for (int _i = 0; _i < _Count; _i++)
                        {
                            m_Pointer++;    //offset
                            _UIntList.Add(ReadUInt());
                        }
                        return _UIntList;

                    case EDataType.LONG:
                        List<long> _LongList = new List<long>();
                        for (int _i = 0; _i < _Count; _i++)
                        {
                            m_Pointer++;    //offset
                            _LongList.Add(ReadLong());
                        }
                        return _LongList;

                    case EDataType.FLOAT:
                        List<float> _FloatList = new List<float>();
                        for (int _i = 0; _i < _Count; _i++)
                        {
                            m_Pointer++;    //offset
                            _FloatList.Add(ReadFloat());
                        }
                        return _FloatList;

                    case EDataType.DOUBLE:
                        List<double> _DoubleList = new List<double>();
                        for (int _i = 0; _i < _Count; _i++)
                        {
                            m_Pointer++;    //offset
                            _DoubleList.Add(ReadDouble());
                        }
                        return _DoubleList;

                    case EDataType.BOOLEAN:
                        List<bool> _BoolList = new List<bool>();
                        for (int _i = 0; _i < _Count; _i++)
                        {
                            m_Pointer++;    //offset
                            _BoolList.Add(ReadBool());
                        }
                        return _BoolList;

                    case EDataType.STRING:
                        List<string> _StringList = new List<string>();
                        for (int _i = 0; _i < _Count; _i++)
                        {
                            m_Pointer++;    //offset
                            _StringList.Add(ReadString());
                        }
                        return _StringList;

                    // Mixed, empty and other element types are read one by one through ReadObject,
                    // each with its own tag, so nested lists and dictionaries recurse from here.
                    // The returned tag is not needed.
                    default:
                        List<object> _ObjList = new List<object>();
                        EDataType _ReadType = EDataType.INVALID;
                        for (int _i = 0; _i < _Count; _i++)
                        {
                            _ObjList.Add(ReadObject(out _ReadType));
                        }
                        return _ObjList;
                }
            }
            else
            {
                m_Pointer += _Size;     //skipping
            }

            return null;
        }

        /// <summary>
        /// Reads the same header as ReadList, then count entries, each made of a tag byte, a string
        /// key and a tagged value. Values are read through ReadObject into a Dictionary&lt;string,
        /// object&gt;, so a Dictionary&lt;int, float&gt; comes back with string keys and boxed
        /// float values.
        /// </summary>
        private static Dictionary<string, object> ReadDictionary()
        {
            uint _Size = 0;
            _Size = m_Buffer[m_Pointer++];
            _Size |= (uint)(m_Buffer[m_Pointer++] << 8);
            _Size |= (uint)(m_Buffer[m_Pointer++] << 16);
            _Size |= (uint)(m_Buffer[m_Pointer++] << 24);

            EDataType _BaseType = (EDataType)m_Buffer[m_Pointer++];

            int _Count = 0;
            _Count = m_Buffer[m_Pointer++];
            _Count |= (int)(m_Buffer[m_Pointer++] << 8);
            _Count |= (int)(m_Buffer[m_Pointer++] << 16);
            _Count |= (int)(m_Buffer[m_Pointer++] << 24);

            CheckRemaining(_Size);
            CheckRemaining(_Count);

            if (m_ReadWrite)
            {
                Dictionary<string, object> _Dict = new Dictionary<string, object>();
                for (int _i = 0; _i < _Count; _i++)
                {
                    // StoreDictionary writes every key as a tagged string, so this tag is expected
                    // to be STRING, and ReadString starts right after it.
                    EDataType _KeyType = (EDataType)m_Buffer[m_Pointer++];
                    if (_KeyType == EDataType.STRING)
                    {
                        string _Key = ReadString();
                        EDataType _ReadType = EDataType.INVALID;
                        object _Val = ReadObject(out _ReadType);
                        // Uses the indexer rather than Add, so a repeated key keeps the later
                        // value instead of throwing.
                        _Dict[_Key] = _Val;
                    }
                }
                return _Dict;
            }
            else
            {
                m_Pointer += _Size;     //skipping
            }

            return null;
        }

        /// <summary>
        /// Reads one tag byte and dispatches to the matching Read method, returning the boxed value
        /// and passing the tag out through _Type. Every value passes through here, including each
        /// element of mixed lists and every dictionary value, so it recurses once per level of
        /// nesting.
        /// </summary>
        private static object ReadObject(out EDataType _Type)
        {
            // Throws InsufficientExecutionStackException when nesting is too deep for the
            // remaining stack; Deserialize turns that into a logged null rather than a stack
            // overflow.
            RuntimeHelpers.EnsureSufficientExecutionStack();
            // Running off the end yields null with INVALID instead of an exception.
            if (m_Pointer >= m_Buffer.Length)
            {
                _Type = EDataType.INVALID;
                return null;
            }
            _Type = (EDataType)m_Buffer[m_Pointer++];
            switch (_Type)
            {
                case EDataType.NULL:
                    return null;
                case EDataType.BYTE:
                    return ReadByte();
                case EDataType.SHORT:
                    return ReadShort();
                case EDataType.USHORT:
                    return ReadUShort();
                case EDataType.INT:
                    return ReadInt();
                case EDataType.UINT:
                    return ReadUInt();
                case EDataType.LONG:
                    return ReadLong();
                case EDataType.ULONG:
                    return ReadULong();
                case EDataType.BOOLEAN:
                    return ReadBool();
                case EDataType.FLOAT:
                    return ReadFloat();
                case EDataType.DOUBLE:
                    return ReadDouble();
                case EDataType.LIST:
                    return ReadList();
                case EDataType.DICTIONARY:
                    return ReadDictionary();
                case EDataType.STRING:
                    return ReadString();
                case EDataType.VECTOR2:
                    return ReadVector2();
                case EDataType.VECTOR3:
                    return ReadVector3();
                case EDataType.VECTOR4:
                    return ReadVector4();
                case EDataType.QUAT:
                    return ReadQuat();
            }

            // Tag bytes with no case, OBJECT and INVALID among them, log here and give null after
            // consuming only the tag byte.
            Debug.LogError("Unsupported object type: " + _Type + "(" + ((int)_Type) + ")");
            _Type = EDataType.INVALID;
            return null;
        }

        /// <summary>
        /// Runs StoreObject twice: first with writes off to get the exact size, then into a new
        /// array of that size plus the 4-byte header. An int 7 measures 5 bytes, so the result is 9
        /// bytes: three marker letters, version 1, the INT tag and 07 00 00 00. The returned array
        /// is m_Buffer itself.
        /// </summary>
        public static byte[] Serialize(object _Data)
        {
            // Measuring pass: Store methods only return sizes, so m_Buffer is not indexed here.
            m_ReadWrite = false;
            m_Pointer = 0;
            uint _RemeasuredSize = StoreObject(_Data);

            m_Buffer = new byte[_RemeasuredSize + 4];
            // Three fixed marker bytes and a format version byte, which Deserialize checks before
            // reading any value.
            m_Buffer[0] = (byte)'S';
            m_Buffer[1] = (byte)'H';
            m_Buffer[2] = (byte)'I';
            m_Buffer[3] = 1;

            // The writing pass starts after the header. It must produce the same sizes as the
            // measuring pass, so the data must not change between the two StoreObject calls.
            m_Pointer = 4;
            m_ReadWrite = true;
            StoreObject(_Data);
            return m_Buffer;
        }

        /// <summary>
        /// Reads one value from a byte array produced by Serialize, using the array in place as
        /// m_Buffer. A bad header or version returns null with a logged error. Bounds, length and
        /// stack exceptions raised while reading are also caught and turned into a logged null.
        /// Bytes after the first value are ignored.
        /// </summary>
        public static object Deserialize(byte[] _Data)
        {
            m_Buffer = _Data;
            m_ReadWrite = true;
            m_Pointer = 0;

            // Needs at least the four header bytes, and the marker letters must match what
            // Serialize writes.
            if (m_Buffer.Length < 4 || m_Buffer[0] != (byte)'S' || m_Buffer[1] != (byte)'H' || m_Buffer[2] != (byte)'I')
            {
                Debug.LogError(_TAG + "Invalid buffer");
                return null;
            }

            // Only version 1 is accepted.
            if (m_Buffer[3] != 1)
            {
                Debug.LogError(_TAG + "Invalid version number (" + m_Buffer[3] + ")");
                return null;
            }

            m_Pointer = 4;

            EDataType _DataType = EDataType.INVALID;
            object _Object = null;
            // IndexOutOfRangeException covers fixed-size reads past the end. ArgumentException
            // comes from CheckRemaining and from BitConverter reads near the end.
            // InsufficientExecutionStackException comes from overly deep nesting.
            try
            {
                _Object = ReadObject(out _DataType);
            }
            catch (IndexOutOfRangeException)
            {
                Debug.LogError(_TAG + "Invalid buffer");
                return null;
            }
            catch (ArgumentException)
            {
                Debug.LogError(_TAG + "Invalid buffer");
                return null;
            }
            catch (InsufficientExecutionStackException)
            {
                Debug.LogError(_TAG + "Invalid buffer");
                return null;
            }

            // The tag in _DataType is not passed on, so callers get null both for a stored null
            // and for a failure.
            return _Object;
        }
    }
}
