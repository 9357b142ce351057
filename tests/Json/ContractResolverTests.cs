/*
 * Checks the JSON naming helpers: a caching resolver that camel-cases property names and
 * dictionary keys, a naming strategy that writes kebab case, and the rule for when an item
 * contract is resolved.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xunit;

public class ContractResolverTests
{
    [Fact]
    public void ResolverGivesCamelCaseNamesAndSharesItsContracts()
    {
        var value = new { FirstName = "a", Scores = new Dictionary<string, int> { { "TopScore", 1 } } };
        JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new CachingContractResolver() };
        Assert.Equal("{\"firstName\":\"a\",\"scores\":{\"topScore\":1}}", JsonConvert.SerializeObject(value, settings));
        // Two separate resolvers return the same contract object, so the cache is shared between
        // instances.
        Assert.Same(new CachingContractResolver().ResolveContract(value.GetType()), new CachingContractResolver().ResolveContract(value.GetType()));
    }

    [Fact]
    public void NameFormatterGivesKebabCaseNames()
    {
        JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new DefaultContractResolver { NamingStrategy = new NameFormatter() } };
        // A run of capitals splits before the capital that starts the next word: MyURLValue
        // becomes my-url-value and HPDrainRate becomes hp-drain-rate.
        Assert.Equal("{\"my-url-value\":1,\"hp-drain-rate\":2}", JsonConvert.SerializeObject(new { MyURLValue = 1, HPDrainRate = 2 }, settings));
    }

    [Fact]
    public void ItemContractIsResolvedOnlyForSealedItemTypes()
    {
        JsonPropertyOptions options = new JsonPropertyOptions(typeof(List<string>));
        JsonPropertyOptions sealedItem = new JsonPropertyOptions(typeof(string));
        options.SetContract(sealedItem);
        Assert.Same(sealedItem, options.GetResolvedContract());
        // When the contract is set to object, which is not sealed, it is kept but not resolved.
        options.SetContract(new JsonPropertyOptions(typeof(object)));
        Assert.NotNull(options.GetContract());
        Assert.Null(options.GetResolvedContract());
    }
}
