/*
 * Adapts Json.NET's untyped converter to a typed one. The sealed overrides check the runtime type,
 * then call the abstract typed WriteJson or ReadTypedJson. CanConvert accepts T and every type
 * assignable to it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

[ComVisible(false)]
public abstract class TypedJsonConverter<T> : Newtonsoft.Json.JsonConverter
{
    public sealed override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // Null passes only when ReflectionUtils.IsNullable is true for typeof(T); any non-T value
        // throws.
        if (!(value != null ? value is T : ReflectionUtils.IsNullable(typeof(T)))) throw new JsonSerializationException(StringUtils.FormatWith("Type is not {0}.", CultureInfo.InvariantCulture, typeof(T)));

        WriteJson(writer, (T)value, serializer);
    }

    public sealed override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // A null existing value reaches ReadTypedJson as default(T) with hasExistingValue false;
        // any other existing value must be a T.
        bool isNull = existingValue == null;
        if (!isNull && !(existingValue is T)) throw new JsonSerializationException(StringUtils.FormatWith("Converter cannot read JSON for type {0}.", CultureInfo.InvariantCulture, typeof(T)));

        return ReadTypedJson(reader, objectType, isNull ? default(T) : (T)existingValue, !isNull, serializer);
    }

    public sealed override bool CanConvert(Type objectType)
    {
        return typeof(T).IsAssignableFrom(objectType);
    }

    /// <summary>
    /// Writes the JSON representation of the object.
    /// </summary>
    /// <param name="writer">The <see cref="JsonWriter"/> to write to.</param>
    /// <param name="value">The value.</param>
    /// <param name="serializer">The calling serializer.</param>
    public abstract void WriteJson(JsonWriter writer, [AllowNull] T value, JsonSerializer serializer);

    public abstract T ReadTypedJson(JsonReader reader, Type objectType, [AllowNull] T existingValue, bool hasExistingValue, JsonSerializer serializer);
}
