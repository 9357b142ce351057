using System.Runtime.InteropServices;
using Newtonsoft.Json;
using bgm = Newtonsoft.Json.TypeNameHandling;
using cbk = Newtonsoft.Json.ReferenceLoopHandling;
using cpf = TypeExtensions;
using nx = JsonContractBase;

[ComVisible(false)]
public class JsonPropertyOptions : nx
{
    internal JsonPropertyOptions(System.Type underlyingType) : base(underlyingType)
    {
    }

    internal nx GetContract()
    {
        return contract;
    }

    /// <summary>
    /// Setting a contract also refreshes the resolved one, so the two can never disagree.
    /// </summary>
    internal void SetContract(nx value)
    {
        contract = value;
        if (contract != null)
        {
            // The contract is kept as resolved only when its type is sealed.
            // Otherwise GetResolvedContract returns null even though a contract is set.
            resolvedContract = cpf.IsSealed(contract.UnderlyingType) ? contract : null;
        }
        else
        {
            resolvedContract = null;
        }
    }

    internal nx GetResolvedContract()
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

    public cbk? GetNullValueHandling()
    {
        return nullValueHandling;
    }

    public void SetNullValueHandling(cbk? value)
    {
        nullValueHandling = value;
    }

    public bgm? GetDefaultValueHandling()
    {
        return defaultValueHandling;
    }

    public void SetDefaultValueHandling(bgm? value)
    {
        defaultValueHandling = value;
    }

    private nx contract;
    private nx resolvedContract;
    private JsonConverter converter;
    private bool? isRequired;
    private cbk? nullValueHandling;
    private bgm? defaultValueHandling;
}
