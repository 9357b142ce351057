/*
 * Builds one merged schema from several Newtonsoft schemas and stores its constraints behind
 * get/set pairs. A new instance accepts anything: type Any, extra properties and items allowed,
 * not required, and every bound null. Combine starts from such an instance and folds each source
 * into it with CombineInto, which merges each constraint by its own rule: types by bitwise AND,
 * disallowed types by OR, flags by OR or AND, lengths and item counts toward the tighter range,
 * and enum values and patterns into growing lists. Items, properties, pattern properties and the
 * two additional schemas are never filled by combining.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Linq;

sealed class JsonSchema
{
    public JsonSchema()
    {
        // Combine relies on these starting values: Any leaves the type unchanged under AND, true
        // leaves the two allow flags unchanged under AND, and false leaves Required unchanged
        // under OR.
        this.SetSchemaType(JsonSchemaType.Any);
        this.SetAllowAdditionalProperties(true);
        this.SetAllowAdditionalItems(true);
        this.SetRequired(false);
    }

    public bool GetRequired()
    {
        return this.required;
    }

    public void SetRequired(bool value)
    {
        this.required = value;
    }

    public JsonSchemaType GetSchemaType()
    {
        return this.schemaType;
    }

    public void SetSchemaType(JsonSchemaType value)
    {
        this.schemaType = value;
    }

    public int? GetMinLength()
    {
        return this.minLength;
    }

    public void SetMinLength(int? value)
    {
        this.minLength = value;
    }

    public int? GetMaxLength()
    {
        return this.maxLength;
    }

    public void SetMaxLength(int? value)
    {
        this.maxLength = value;
    }

    public double? GetMinimum()
    {
        return this.minimum;
    }

    public void SetMinimum(double? value)
    {
        this.minimum = value;
    }

    public double? GetMaximum()
    {
        return this.maximum;
    }

    public void SetMaximum(double? value)
    {
        this.maximum = value;
    }

    public double? GetDivisibleBy()
    {
        return this.divisibleBy;
    }

    public void SetDivisibleBy(double? value)
    {
        this.divisibleBy = value;
    }

    public bool GetExclusiveMinimum()
    {
        return this.exclusiveMinimum;
    }

    public void SetExclusiveMinimum(bool value)
    {
        this.exclusiveMinimum = value;
    }

    public bool GetExclusiveMaximum()
    {
        return this.exclusiveMaximum;
    }

    public void SetExclusiveMaximum(bool value)
    {
        this.exclusiveMaximum = value;
    }

    public int? GetMinItems()
    {
        return this.minItems;
    }

    public void SetMinItems(int? value)
    {
        this.minItems = value;
    }

    public int? GetMaxItems()
    {
        return this.maxItems;
    }

    public void SetMaxItems(int? value)
    {
        this.maxItems = value;
    }

    /// <summary>
    /// Returns the stored list itself, so adding to it changes this schema.
    /// </summary>
    public IList<string> GetPatterns()
    {
        return this.patterns;
    }

    public void SetPatterns(IList<string> value)
    {
        this.patterns = value;
    }

    public IList<JsonSchema> GetItems()
    {
        return this.items;
    }

    public void SetItems(IList<JsonSchema> value)
    {
        this.items = value;
    }

    public IDictionary<string, JsonSchema> GetProperties()
    {
        return this.properties;
    }

    public void SetProperties(IDictionary<string, JsonSchema> value)
    {
        this.properties = value;
    }

    public IDictionary<string, JsonSchema> GetPatternProperties()
    {
        return this.patternProperties;
    }

    public void SetPatternProperties(IDictionary<string, JsonSchema> value)
    {
        this.patternProperties = value;
    }

    public JsonSchema GetAdditionalProperties()
    {
        return this.additionalProperties;
    }

    public void SetAdditionalProperties(JsonSchema value)
    {
        this.additionalProperties = value;
    }

    public JsonSchema GetAdditionalItems()
    {
        return this.additionalItems;
    }

    public void SetAdditionalItems(JsonSchema value)
    {
        this.additionalItems = value;
    }

    public bool GetUniqueItems()
    {
        return this.uniqueItems;
    }

    public void SetUniqueItems(bool value)
    {
        this.uniqueItems = value;
    }

    public bool GetAllowAdditionalProperties()
    {
        return this.allowAdditionalProperties;
    }

    public void SetAllowAdditionalProperties(bool value)
    {
        this.allowAdditionalProperties = value;
    }

    public bool GetAllowAdditionalItems()
    {
        return this.allowAdditionalItems;
    }

    public void SetAllowAdditionalItems(bool value)
    {
        this.allowAdditionalItems = value;
    }

    public bool GetPositionalItemsValidation()
    {
        return this.positionalItemsValidation;
    }

    public void SetPositionalItemsValidation(bool value)
    {
        this.positionalItemsValidation = value;
    }

    public IList<JToken> GetEnumValues()
    {
        return this.enumValues;
    }

    public void SetEnumValues(IList<JToken> value)
    {
        this.enumValues = value;
    }

    public JsonSchemaType GetDisallow()
    {
        return disallow;
    }

    public void SetDisallow(JsonSchemaType value)
    {
        disallow = value;
    }

    /// <summary>
    /// Sources fold in list order. An empty list returns the default schema, and a null list throws
    /// when foreach enumerates it.
    /// </summary>
    public static JsonSchema Combine(IList<Newtonsoft.Json.Schema.JsonSchema> schemas)
    {
        JsonSchema result = new JsonSchema();
        foreach (Newtonsoft.Json.Schema.JsonSchema current in schemas)
        {
            JsonSchema.CombineInto(result, current);
        }
        return result;
    }

    private static void CombineInto(JsonSchema target, Newtonsoft.Json.Schema.JsonSchema source)
    {
        // Required once any source is required; a null Required counts as false.
        target.SetRequired(target.GetRequired() || source.Required.GetValueOrDefault());
        JsonSchemaType? sourceType = source.Type;
        // A source without a type counts as Any and leaves the type unchanged. Otherwise only
        // types allowed by every source remain: String|Integer with Integer|Boolean gives Integer,
        // and disjoint types leave no type at all.
        target.SetSchemaType(target.GetSchemaType() & (sourceType.HasValue ? sourceType.GetValueOrDefault() : JsonSchemaType.Any));
        // Lower bounds take the larger and upper bounds the smaller value, narrowing the range:
        // minimum lengths 2 and 5 give 5, maximum lengths 10 and 8 give 8.
        target.SetMinLength(MathUtils.Max(target.GetMinLength(), source.MinimumLength));
        target.SetMaxLength(MathUtils.Min(target.GetMaxLength(), source.MaximumLength));
        target.SetMinimum(MathUtils.Max(target.GetMinimum(), source.Minimum));
        target.SetMaximum(MathUtils.Max(target.GetMaximum(), source.Maximum));
        target.SetDivisibleBy(MathUtils.Max(target.GetDivisibleBy(), source.DivisibleBy));
        // Once any source excludes a bound the result does too; a null flag counts as false.
        target.SetExclusiveMinimum(target.GetExclusiveMinimum() || source.ExclusiveMinimum.GetValueOrDefault());
        target.SetExclusiveMaximum(target.GetExclusiveMaximum() || source.ExclusiveMaximum.GetValueOrDefault());
        // Item counts narrow the same way as lengths: minimums 1 and 3 give 3, maximums 9 and 4
        // give 4.
        target.SetMinItems(MathUtils.Max(target.GetMinItems(), source.MinimumItems));
        target.SetMaxItems(MathUtils.Min(target.GetMaxItems(), source.MaximumItems));
        target.SetUniqueItems(target.GetUniqueItems() || source.UniqueItems);
        // Extra properties and items stay allowed only while every source allows them; a single
        // false sticks for all later sources.
        target.SetAllowAdditionalProperties(target.GetAllowAdditionalProperties() && source.AllowAdditionalProperties);
        target.SetAllowAdditionalItems(target.GetAllowAdditionalItems() && source.AllowAdditionalItems);
        // Set once any source validates items by position.
        target.SetPositionalItemsValidation(target.GetPositionalItemsValidation() || source.PositionalItemsValidation);
        // Enum values from all sources collect into one list, compared by JToken.EqualityComparer;
        // the list stays null until some source has an enum.
        if (source.Enum != null)
        {
            if (target.GetEnumValues() == null)
            {
                target.SetEnumValues(new List<JToken>());
            }
            CollectionUtils.AddRangeDistinct<JToken>(target.GetEnumValues(), source.Enum, JToken.EqualityComparer);
        }
        // A type disallowed by any source stays disallowed; a null Disallow adds nothing.
        target.SetDisallow(target.GetDisallow() | source.Disallow.GetValueOrDefault());
        // Like enum values, the pattern list is created only when a source has a pattern.
        if (source.Pattern != null)
        {
            if (target.GetPatterns() == null)
            {
                target.SetPatterns(new List<string>());
            }
            // Patterns collect into one list across sources, in the order the sources come.
            CollectionUtils.AddDistinct<string>(target.GetPatterns(), source.Pattern);
        }
    }

    private JsonSchemaType schemaType;
    private int? minLength;
    private int? maxLength;
    private double? minimum;
    private double? maximum;
    private double? divisibleBy;
    private int? minItems;
    private int? maxItems;
    private IList<string> patterns;
    /// <summary>
    /// Set only through their setters; CombineInto never reads or writes them.
    /// </summary>
    private IList<JsonSchema> items;
    private IDictionary<string, JsonSchema> properties;
    private IDictionary<string, JsonSchema> patternProperties;
    private JsonSchema additionalProperties;
    private JsonSchema additionalItems;
    private IList<JToken> enumValues;
    private bool required;
    private bool exclusiveMinimum;
    private bool exclusiveMaximum;
    private bool uniqueItems;
    private bool allowAdditionalProperties;
    private bool allowAdditionalItems;
    private bool positionalItemsValidation;
    /// <summary>
    /// Starts at zero, meaning no types, so the first OR in CombineInto just takes the source's
    /// value.
    /// </summary>
    private JsonSchemaType disallow;
}
