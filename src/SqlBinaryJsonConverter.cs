/*
 * Converts System.Data.Linq.Binary and SqlBinary values to and from JSON. Writing pulls out the
 * bytes and writes them as one value. Reading accepts a Base64 string or an array of integers and
 * rebuilds the target type. Linq Binary is matched by its full type name and handled through a
 * cached ReflectionObject, so that type is never referenced directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

[ComVisible(false)]
public sealed class SqlBinaryJsonConverter : Newtonsoft.Json.JsonConverter
{
    /// <summary>
    /// This is built on first use from the first Binary type seen. It holds that type's byte[]
    /// constructor as Creator and its ToArray member, and it is shared by every instance.
    /// </summary>
    private static ReflectionObject _binaryConstructor;

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        byte[] data = GetByteArray(value);
        writer.WriteValue(data);
    }

    private byte[] GetByteArray(object value)
    {
        // The type name is compared as a string because Binary is never referenced as a type here;
        // ToArray is then called through reflection.
        if (value.GetType().FullName == "System.Data.Linq.Binary")
        {
            EnsureBinaryConstructor(value.GetType());
            return (byte[])_binaryConstructor.GetValue(value, "ToArray");
        }
        if (value is System.Data.SqlTypes.SqlBinary)
        {
            return ((System.Data.SqlTypes.SqlBinary)value).Value;
        }

        // Any other type throws, so CanConvert should only let these two types through.
        throw new JsonSerializationException(StringUtils.FormatWith("Unexpected value when converting binary value to byte array: {0}", CultureInfo.InvariantCulture, value.GetType()));
    }

    private static void EnsureBinaryConstructor(Type t)
    {
        if (_binaryConstructor == null)
        {
            _binaryConstructor = ReflectionObject.Create(t, t.GetConstructor(new Type[] { typeof(byte[]) }), new string[] { "ToArray" });
        }
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == Newtonsoft.Json.JsonToken.Null)
        {
            // A null token is allowed only for a nullable target; for example, SqlBinary? gives
            // null while SqlBinary throws.
            if (!ReflectionUtils.IsNullable(objectType))
                throw JsonExceptions.Create(reader, StringUtils.FormatWith("Cannot convert null value to {0}.", CultureInfo.InvariantCulture, objectType));
            else
                return null;
        }

        byte[] data;
        if (reader.TokenType == Newtonsoft.Json.JsonToken.StartArray)
        {
            data = ReadByteArray(reader);
        }
        else if (reader.TokenType == Newtonsoft.Json.JsonToken.String)
        {
            // The string is decoded as Base64, so text that is not valid Base64 throws a
            // FormatException.
            data = Convert.FromBase64String(reader.Value.ToString());
        }
        else
        {
            throw JsonExceptions.Create(reader, StringUtils.FormatWith("Unexpected token parsing binary. Expected String or StartArray, got {0}.", CultureInfo.InvariantCulture, reader.TokenType));
        }

        // Nullable<SqlBinary> is unwrapped so that the same SqlBinary branch builds both forms.
        Type t = (ReflectionUtils.IsNullableType(objectType))
            ? Nullable.GetUnderlyingType(objectType)
            : objectType;

        if (t.FullName == "System.Data.Linq.Binary")
        {
            EnsureBinaryConstructor(t);
            return _binaryConstructor.Creator.Invoke(new object[] { data });
        }
        else if (t == typeof(System.Data.SqlTypes.SqlBinary))
        {
            return new System.Data.SqlTypes.SqlBinary(data);
        }

        throw JsonExceptions.Create(reader, StringUtils.FormatWith("Unexpected object type when writing binary: {0}", CultureInfo.InvariantCulture, objectType));
    }

    private byte[] ReadByteArray(JsonReader reader)
    {
        List<byte> byteList = new List<byte>();

        // Each Integer token becomes one byte through Convert.ToByte, which throws outside 0..255,
        // so [1,2,300] fails at 300. Comments are skipped, any other token throws, and input that
        // ends before EndArray reaches the end-of-input error below.
        while (reader.Read())
        {
            switch (reader.TokenType)
            {
                case Newtonsoft.Json.JsonToken.Integer:
                    byteList.Add(Convert.ToByte(reader.Value, CultureInfo.InvariantCulture));
                    break;
                case Newtonsoft.Json.JsonToken.EndArray:
                    return byteList.ToArray();
                case Newtonsoft.Json.JsonToken.Comment:
                    // skip
                    break;
                default:
                    throw JsonExceptions.Create(reader, StringUtils.FormatWith("Unexpected token when reading bytes: {0}", CultureInfo.InvariantCulture, reader.TokenType));
            }
        }

        throw JsonExceptions.Create(reader, "Unexpected end when reading bytes.");
    }

    public override bool CanConvert(Type objectType)
    {
        // Binary is matched by name, while SqlBinary and its nullable form are matched by type.
        if (objectType.FullName == "System.Data.Linq.Binary")
            return true;
        if (objectType == typeof(System.Data.SqlTypes.SqlBinary) || objectType == typeof(System.Nullable<System.Data.SqlTypes.SqlBinary>))
            return true;

        return false;
    }
}
