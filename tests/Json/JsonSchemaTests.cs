/*
 * Checks how JsonSchema.Combine merges several Newtonsoft schemas into one model.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Schema;
using Xunit;
using SchemaModel = JsonSchema;
using Schema = Newtonsoft.Json.Schema.JsonSchema;

public class JsonSchemaTests
{
    [Fact]
    public void ModelIsBuiltFromSchemas()
    {
        SchemaModel model = SchemaModel.Combine(new List<Schema>
        {
            Schema.Parse("{'type':['string','integer'],'minimum':1,'maximum':9,'divisibleBy':2,'maxItems':4,'uniqueItems':true,'enum':[1,2]}"),
            Schema.Parse("{'type':'integer','required':true,'minimum':3,'maximum':5,'maxItems':6,'additionalProperties':false,'enum':[2,3]}"),
        });

        // Traced: the types string|integer and integer give integer; minimums 1 and 3 give 3;
        // maximums 9 and 5 give 9; maxItems 4 and 6 give 4; required and the false
        // additionalProperties come from the second schema; the enums join into 1, 2, 3 with the
        // repeated 2 kept once.
        Assert.Equal(JsonSchemaType.Integer, model.GetSchemaType());
        Assert.True(model.GetRequired());
        Assert.Equal(3, model.GetMinimum());
        Assert.Equal(9, model.GetMaximum());
        Assert.Equal(2, model.GetDivisibleBy());
        Assert.Equal(4, model.GetMaxItems());
        Assert.True(model.GetUniqueItems());
        Assert.False(model.GetAllowAdditionalProperties());
        Assert.Equal(new[] { 1, 2, 3 }, model.GetEnumValues().Select(v => (int)v));
        // With no schemas there are no enum values at all, not an empty list.
        Assert.Null(SchemaModel.Combine(new List<Schema>()).GetEnumValues());
    }
}
