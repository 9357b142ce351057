/*
 * Holds per-property serialization settings: a contract, a converter, and nullable overrides for
 * required, reference-loop and type-name handling. Setting the contract also sets a second,
 * resolved contract, so SetContract is the only way to fill it.
 */
using System.Runtime.InteropServices;
using Newtonsoft.Json;

[ComVisible(false)]
public class JsonPropertyOptions : JsonContractBase
{
    /// <summary>
    /// The underlying type goes only to the base constructor; this class keeps no copy of it.
    /// </summary>
    internal JsonPropertyOptions(System.Type underlyingType) : base(underlyingType)
    {
    }

    /// <summary>
    /// Returns the last contract set, sealed or not, unlike GetResolvedContract.
    /// </summary>
    internal JsonContractBase GetContract()
    {
        return contract;
    }

    internal void SetContract(JsonContractBase value)
    {
        contract = value;
        // Passing null clears both the contract and the resolved contract.
        if (contract != null)
        {
            // The contract is kept as resolved only when its type is sealed.
            // Otherwise GetResolvedContract returns null even though a contract is set.
            resolvedContract = TypeExtensions.IsSealed(contract.UnderlyingType) ? contract : null;
        }
        else
        {
            resolvedContract = null;
        }
    }

    /// <summary>
    /// Stays null until SetContract is called with a contract of a sealed type.
    /// </summary>
    internal JsonContractBase GetResolvedContract()
    {
        return resolvedContract;
    }

    public JsonConverter GetConverter()
    {
        return converter;
    }

    public void SetConverter(JsonConverter value)
    {
        converter = value;
    }

    public bool? GetIsRequired()
    {
        return isRequired;
    }

    public void SetIsRequired(bool? value)
    {
        isRequired = value;
    }

    public ReferenceLoopHandling? GetReferenceLoopHandling()
    {
        return referenceLoopHandling;
    }

    public void SetReferenceLoopHandling(ReferenceLoopHandling? value)
    {
        referenceLoopHandling = value;
    }

    public TypeNameHandling? GetTypeNameHandling()
    {
        return typeNameHandling;
    }

    public void SetTypeNameHandling(TypeNameHandling? value)
    {
        typeNameHandling = value;
    }

    /// <summary>
    /// All of these start null; the class assigns no defaults.
    /// </summary>
    private JsonContractBase contract;
    private JsonContractBase resolvedContract;
    private JsonConverter converter;
    private bool? isRequired;
    private ReferenceLoopHandling? referenceLoopHandling;
    private TypeNameHandling? typeNameHandling;
}
